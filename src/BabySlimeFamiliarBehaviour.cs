/*
 * Gives Will's equipped weapons a secondary effect and makes the familiar fight enemies in melee.
 * Init subscribes to the static inventory equip and unequip events and applies effectToApply to
 * both weapon slots. OnDestroy undoes both steps. In combat, Decide moves into a lambda state that
 * runs WaitingToAttack. That state closes in on the target, sets a directional attack trigger and
 * then waits in an empty state. The familiar leaves that state only when an attack animation event
 * reaches DoAttack, which deals the hit, starts the cooldown and returns to Decide.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class BabySlimeFamiliarBehaviour : FamiliarBase

{
    /// <summary>
    /// Effect given to each equipped weapon and spawned on each target hit by DoAttack.
    /// </summary>
    [Header("Effect")] public MoonlighterEffect effectToApply;

    public override void Init()
    {
        base.Init();
        // Clears the sprite on the effect's DamageOverTimeEffect component, if it has one, before
        // the effect is attached to any weapon or used on a hit.
        if (effectToApply)
        {
            var dot = effectToApply.GetComponent<DamageOverTimeEffect>();
            if (dot)
            {
                dot.sprite = null;
            }
        }

        // After subscribing, weapons equipped later get the effect through the equip handler,
        // while the direct call covers what the two slots already hold.
        HeroMerchantInventory.OnItemEquipped += HeroMerchantInventory_OnItemEquipped;
        HeroMerchantInventory.OnItemUnequipped += HeroMerchantInventory_OnItemUnequipped;
        AddEffectToWeapons(effectToApply);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The events are static, so they must be unsubscribed here or they keep calling into this
        // destroyed familiar; the effect is then stripped from both weapon slots.
        HeroMerchantInventory.OnItemEquipped -= HeroMerchantInventory_OnItemEquipped;
        HeroMerchantInventory.OnItemUnequipped -= HeroMerchantInventory_OnItemUnequipped;
        RemoveEffectFromWeapons(effectToApply);
    }


    #region Inventory events

    /// <summary>
    /// Only weapon slots matter; the stack's Weapon takes precedence, and its TrickWeapon is
    /// cleared only when there is no Weapon.
    /// </summary>
    void HeroMerchantInventory_OnItemUnequipped(ItemStack stack, HeroMerchantInventory.EquipmentSlot slot)
    {
        if (IsWeapon(slot))
        {
            if (stack.Weapon)
            {
                stack.Weapon.RemoveSlimeFamiliarEffect();
            }
            else if (stack.TrickWeapon)
            {
                stack.TrickWeapon.RemoveSlimeFamiliarEffect();
            }
        }
    }

    /// <summary>
    /// Unlike the unequip handler, Weapon and TrickWeapon are checked independently, so a stack
    /// holding both gets the effect on each.
    /// </summary>
    void HeroMerchantInventory_OnItemEquipped(ItemStack stack, HeroMerchantInventory.EquipmentSlot slot)
    {
        if (IsWeapon(slot))
        {
            if (stack.Weapon)
            {
                stack.Weapon.AddSlimeFamiliarEffect(effectToApply);
            }
            if (stack.TrickWeapon)
            {
                stack.TrickWeapon.AddSlimeFamiliarEffect(effectToApply);
            }
        }
    }

    /// <summary>
    /// Requires HeroMerchant.Instance and its inventory to exist. In each of the two weapon slots,
    /// an empty slot is skipped, a Weapon takes precedence, and a TrickWeapon is used only when
    /// there is no Weapon.
    /// </summary>
    void AddEffectToWeapons(MoonlighterEffect effect)
    {
        ItemStack weapon1 =
            HeroMerchant.Instance.heroMerchantInventory.GetEquippedStackBySlot(
                HeroMerchantInventory.EquipmentSlot.Weapon1);
        if (weapon1 != null && weapon1.Weapon != null)
        {
            weapon1.Weapon.AddSlimeFamiliarEffect(effect);
        }
        else if (weapon1 != null && weapon1.TrickWeapon != null)
        {
            weapon1.TrickWeapon.AddSlimeFamiliarEffect(effect);
        }

        ItemStack weapon2 =
            HeroMerchant.Instance.heroMerchantInventory.GetEquippedStackBySlot(
                HeroMerchantInventory.EquipmentSlot.Weapon2);
        if (weapon2 != null && weapon2.Weapon != null)
        {
            weapon2.Weapon.AddSlimeFamiliarEffect(effect);
        }
        else if (weapon2 != null && weapon2.TrickWeapon != null)
        {
            weapon2.TrickWeapon.AddSlimeFamiliarEffect(effect);
        }
    }

    void RemoveEffectFromWeapons(MoonlighterEffect effect)
    {
        // Returns quietly when the hero instance is already gone, so destruction after it does not
        // throw.
        if (HeroMerchant.Instance == null)
        {
            return;
        }

        ItemStack weapon1 =
            HeroMerchant.Instance.heroMerchantInventory.GetEquippedStackBySlot(
                HeroMerchantInventory.EquipmentSlot.Weapon1);

        if (weapon1 != null && weapon1.Weapon != null)
        {
            weapon1.Weapon.RemoveSlimeFamiliarEffect();
        }
        else if (weapon1 != null && weapon1.TrickWeapon != null)
        {
            weapon1.TrickWeapon.RemoveSlimeFamiliarEffect();
        }

        ItemStack weapon2 =
            HeroMerchant.Instance.heroMerchantInventory.GetEquippedStackBySlot(
                HeroMerchantInventory.EquipmentSlot.Weapon2);
        if (weapon2 != null && weapon2.Weapon != null)
        {
            weapon2.Weapon.RemoveSlimeFamiliarEffect();
        }
        else if (weapon2 != null && weapon2.TrickWeapon != null)
        {
            weapon2.TrickWeapon.RemoveSlimeFamiliarEffect();
        }
    }

    void AddEffectToWeapon(ItemStack item, MoonlighterEffect effect)
    {
        if (item)
        {
            if (item.Weapon)
            {
                item.Weapon.AddSlimeFamiliarEffect(effect);
            }
            else if (item.TrickWeapon)
            {
                item.TrickWeapon.AddSlimeFamiliarEffect(effect);
            }
        }
    }

    /// <summary>
    /// Removes only when the weapon's SecondaryEffect has the same name as the given effect, so an
    /// effect with another name stays in place.
    /// </summary>
    void RemoveEffectFromWeapon(ItemStack item, MoonlighterEffect effect)
    {
        if (item)
        {
            if (item.Weapon && item.Weapon.SecondaryEffect.name == effect.name)
            {
                item.Weapon.RemoveSlimeFamiliarEffect();
            } else if (item.TrickWeapon && item.TrickWeapon.SecondaryEffect.name == effect.name)
            {
                item.TrickWeapon.RemoveSlimeFamiliarEffect();
            }
        }
    }


    /// <summary>
    /// Only Weapon1 and Weapon2 count; both handlers ignore every other equipment slot.
    /// </summary>
    bool IsWeapon(HeroMerchantInventory.EquipmentSlot slot)
    {
        return slot == HeroMerchantInventory.EquipmentSlot.Weapon1 ||
               slot == HeroMerchantInventory.EquipmentSlot.Weapon2;
    }

    bool HasWeaponEffect(ItemStack stack)
    {
        return stack.Weapon != null && stack.Weapon.CombatEffect != null;
    }

    /// <summary>
    /// Compares CombatEffect by reference once HasWeaponEffect has ruled out a missing weapon or
    /// effect; a TrickWeapon is never checked.
    /// </summary>
    bool HasWeaponEffect(ItemStack stack, MoonlighterEffect effect)
    {
        return HasWeaponEffect(stack) && stack.Weapon.CombatEffect == effect;
    }

    #endregion

    #region Animator Events

    /// <summary>
    /// All four attack clips funnel into DoAttack, so damage lands on the frame that carries the
    /// event, not when the trigger is set.
    /// </summary>
    public void OnAttackLeftAnimationEvent()
    {
        OnAttacked();
    }

    public void OnAttackRightAnimationEvent()
    {
        OnAttacked();
    }

    public void OnAttackUpAnimationEvent()
    {
        OnAttacked();
    }

    public void OnAttackDownAnimationEvent()
    {
        OnAttacked();
    }

    void OnAttacked()
    {
        DoAttack();
    }

    #endregion

    #region State Machine

    /// <summary>
    /// Each decision first stops movement. If ShouldAttack holds, the new state is a lambda that
    /// ignores delta and runs WaitingToAttack every tick; otherwise the familiar follows Will.
    /// </summary>
    protected override void Decide(float delta)
    {
        StopMovement();
        if (ShouldAttack())
        {
            SetState(x =>
            {
                WaitingToAttack();
            });
            return;
        }
        
        SetState(FollowWill);
    }

    /// <summary>
    /// Runs each tick until CorrectDistanceToAttack allows the hit. It then faces the target along
    /// the larger axis offset and parks in an idle state until an attack animation event calls
    /// DoAttack.
    /// </summary>
    void WaitingToAttack()
    {
        if (!CorrectDistanceToAttack())
        {
            return;
        }

        Enemy target = GetPreferredEnemy();
        Vector3 my_pos = transform.position;
        Vector3 target_pos = target.transform.position;

        float diff_x = target_pos.x - my_pos.x;
        float diff_y = target_pos.y - my_pos.y;
        
        // Example: a target at (+30, -10) from the familiar gives |30| > |10|, so AttackRight;
        // equal offsets such as (5, 5) fall to the vertical branch and give AttackUp.
        if (Mathf.Abs(diff_x) > Mathf.Abs(diff_y))
        {
            animator.SetTrigger(diff_x >= 0 ? AttackRight : AttackLeft);
        }
        else
        {
            animator.SetTrigger(diff_y >= 0 ? AttackUp : AttackDown);
        }
        
        // WaitingToFinishAttack does nothing, so the familiar stays here until DoAttack sets
        // Decide again.
        SetState(x =>
        {
            WaitingToFinishAttack();
        });
    }

    static void WaitingToFinishAttack()
    {
        
    }

    /// <summary>
    /// Returns true only when a target exists, is in melee range and IsCooldown is false. With no
    /// target the machine goes back to Decide. Out of range, the familiar moves toward the target's
    /// damageable position at the attack stopping distance. In range but on cooldown, it stands
    /// still.
    /// </summary>
    bool CorrectDistanceToAttack()
    {
        Enemy target = GetPreferredEnemy();
        if (target == null)
        {
            SetState(Decide);
            return false;
        }
        
        if (!IsInMeleeRange(target))
        {
            SetStoppingDistance(stoppingDistance_attack);
            SetAcceleration(regularAcceleration);
            MoveTo(target.GetEnemyDamageablePosition());
            return false;
        }
        
        FamiliarMovement.StopMoving();
        if (!IsCooldown())
        {
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Same target, range and cooldown checks as CorrectDistanceToAttack, but the hit is dealt at
    /// once through DoAttack without setting a directional animation.
    /// </summary>
    protected override void Attack(float delta)
    {
        Enemy target = GetPreferredEnemy();
        if (target == null)
        {
            SetState(Decide);
            return;
        }

        
        if (!IsInMeleeRange(target))
        {
            SetStoppingDistance(stoppingDistance_attack);
            SetAcceleration(regularAcceleration);
            MoveTo(target.GetEnemyDamageablePosition());
            return;
        }

        FamiliarMovement.StopMoving();
        if (!IsCooldown())
        {
            DoAttack();
        }
    }

    protected override void FollowWill(float delta)
    {
        if (ShouldAttack())
        {
            SetState(Decide);
            return;
        }

        // If Will's destination is unreachable, the familiar teleports in front of Will when his
        // position is walkable; otherwise it stops and still falls through to the follow setup
        // below.
        if (!CheckIfWillDestinationIsReachable())
        {
            if (CheckIfWillPositionIsWalkable())
            {
                FamiliarMovement.StopMoving();
                TeleportInFrontOfWill(true, true);
                return;
            }
            else
            {
                FamiliarMovement.StopMoving();
            }
        }
        // Clears all stored data except the cooldown, so the cooldown keeps running while the
        // familiar follows.
        DeleteAllDataExcept(this.ATTACK_COOLDOWN_KEY);
        SetStoppingDistance(this.stoppingDistance_followWill);
        SetMaxSpeed(this.followWillSpeed);
        SetAcceleration(this.regularAcceleration);
        this.MoveFollowWill();

    }

    #endregion 

    protected void StopMovement()
    {
        FamiliarMovement.StopMoving();
    }

    /// <summary>
    /// Adds the cooldown check, so no attack starts while IsCooldown is true.
    /// </summary>
    protected override bool ShouldAttack()
    {
        return base.ShouldAttack() && !IsCooldown();
    }

    /// <summary>
    /// The target comes from TARGET_KEY data, not GetPreferredEnemy. With a target, this starts the
    /// cooldown, lunges 48 units toward the target's damageable position, deals damage and spawns
    /// effectToApply on it. Decide follows whether or not there was a target.
    /// </summary>
    protected void DoAttack()
    {
        Enemy target = GetData<Enemy>(TARGET_KEY);

        if (target != null)
        {
            SetData(this.ATTACK_COOLDOWN_KEY, attackCooldown);
            
            // Example: a target 100 units to the right normalizes to (1, 0), giving a destination
            // 48 units to the right whatever the real distance.
            Vector2 diffPos = ((Vector2)target.GetEnemyDamageablePosition() - this.position2D);
            float dist = diffPos.magnitude;

            diffPos.Normalize();
            diffPos *= 48f;
            MoveTo(diffPos + position2D);
            
            SetData(this.ATTACK_COOLDOWN_KEY, attackCooldown);
            DealDamageToEnemy(target);
            if (effectToApply)
            {
                MoonlighterEffect.Create(effectToApply, target.gameObject);
            }
            
        }

        SetState(Decide);
    }

    /// <summary>
    /// Hashed once, so SetTrigger does not hash the trigger names on every attack.
    /// </summary>
    static readonly int AttackRight = Animator.StringToHash("AttackRight");
    static readonly int AttackLeft = Animator.StringToHash("AttackLeft");
    static readonly int AttackUp = Animator.StringToHash("AttackUp");
    static readonly int AttackDown = Animator.StringToHash("AttackDown");
}
