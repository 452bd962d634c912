/*
 * Drives a hero weapon's combat feedback and enchantment visuals as a Unity component placed
 * beside an Equipment. Init must run first. It stores the master data, resolves the hit, charge
 * and miss effect prefabs by name, and subscribes OnEnchanted to the equipment; later code reads
 * weaponMaster.weaponType throughout. Attack start, end and charge calls only raise static events
 * shared by every Weapon. Hit calls go through Unity SendMessage into OnMainAttackHit or
 * OnSecondaryAttackHit, which apply shake, slowdown, knockback, particles and, for main attacks,
 * damage and chance-based effects. The enchantment methods swap the combat, secondary and slime
 * familiar effects and spawn or destroy their particle helpers under the art's Effect child.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Manages the behaviours of all weapon types in the game.
/// </summary>
public class Weapon : MonoBehaviour
{
    /// <summary>
    /// Master data handed to Init. Its weaponType selects shake constants, sound cues and the Bow
    /// exception to combo damage, and its push forces drive knockback, so the hit methods depend on
    /// Init having run.
    /// </summary>
    public WeaponEquipmentMaster weaponMaster;

    /// <summary>
    /// Returned by CanUseMainAttack; ResetMainAttackCooldown, an Animator callback, sets it to
    /// true.
    /// </summary>
    bool _isMainAttackActive = false;

    /// <summary>
    /// Returned by CanUseSecondaryAttack; ResetSecondaryAttackCooldown, an Animator callback, sets
    /// it to true.
    /// </summary>
    bool _isSecondaryAttackActive = false;

    /// <summary>
    /// Hit particle prefab for combo step 1, resolved by name in Init. It stays null when the
    /// master leaves the name empty, and InstantiateMainAttackVisualEffect then spawns nothing for
    /// that step.
    /// </summary>
    GameObject _mainHit1EffectPrefab;

    /// <summary>
    /// Hit particle prefab for combo step 2; null when the master names none.
    /// </summary>
    GameObject _mainHit2EffectPrefab;

    /// <summary>
    /// Hit particle prefab for combo step 3; null when the master names none.
    /// </summary>
    GameObject _mainHit3EffectPrefab;

    GameObject _secondaryHitEffectPrefab;

    /// <summary>
    /// Prefab used for the charged secondary attack effect, and also for the miss effect placed in
    /// the facing direction.
    /// </summary>
    GameObject _secondaryAttackChargedEffect;

    GameObject _missAttackEffect;

    /// <summary>
    /// Chance-on-hit effect. Init first takes it from the master's combatEffect prefab, and the
    /// enchantment methods later replace or clear it. It is protected so subclasses can read it
    /// directly.
    /// </summary>
    protected MoonlighterEffect _combatEffect;

    /// <summary>
    /// Second chance-on-hit effect, set only through AddSecondaryEffect and cleared by
    /// RemoveSecondaryEffect.
    /// </summary>
    MoonlighterEffect _secondaryEffect;

    /// <summary>
    /// The reference to the enchanted combat effect of the weapon.
    /// </summary>
    public MoonlighterEffect CombatEffect
    {
        get { return _combatEffect; }
    }

    /// <summary>
    /// The reference to the enchanted secondary effect of the weapon.
    /// </summary>
    public MoonlighterEffect SecondaryEffect
    {
        get { return _secondaryEffect; }
    }

    /// <summary>
    /// Rolled at a fixed 20% chance on main attack hits against Enemy objects; the slime familiar
    /// methods set and clear it together with its particle helper.
    /// </summary>
    MoonlighterEffect _slimeFamiliarEffect;

    /// <summary>
    /// The reference to the enchanted slime familiar effect of the weapon.
    /// </summary>
    public MoonlighterEffect SlimeFamiliarEffect
    {
        get { return _slimeFamiliarEffect; }
    }

    /// <summary>
    /// This event is triggered when the main or secondary attacks were used by the hero.
    /// </summary>
    public static event System.Action<Weapon> OnWeaponUsed;

    /// <summary>
    /// This event is triggered when the main attack was used by the hero.
    /// </summary>
    public static event System.Action<Weapon> OnMainAttackUsed;

    /// <summary>
    /// This event is triggered when the main attack has ended.
    /// </summary>
    public static event System.Action<Weapon> OnMainAttackEnded;

    /// <summary>
    /// This event is triggered when the secondary attack was used by the hero.
    /// </summary>
    public static event System.Action<Weapon> OnSecondaryAttackUsed;

    /// <summary>
    /// This event is triggered when the secondary attack has ended.
    /// </summary>
    public static event System.Action<Weapon> OnSecondaryAttackEnded;

    /// <summary>
    /// This event is triggered when the main attack hits an enemy.
    /// </summary>
    public static event System.Action<Weapon, GameObject> OnMainAttackHitEvent;

    /// <summary>
    /// This event is triggered when the secondary attack hits an enemy.
    /// </summary>
    public static event System.Action<Weapon, GameObject> OnSecondaryAttackHitEvent;

    /// <summary>
    /// This event is triggered when the secondary attack is fully charged.
    /// </summary>
    public static event System.Action<Weapon> OnSecondaryAttackFullyCharged;

    /// <summary>
    /// This event is triggered when the secondary attack has been released.
    /// </summary>
    public static event System.Action<Weapon> OnSecondaryAttackReleased;

    /// <summary>
    /// Equipment on this GameObject, cached on the first access of the equipment property.
    /// </summary>
    protected Equipment _equipment;

    /// <summary>
    /// The equipment that holds the weapon.
    /// </summary>
    public Equipment equipment
    {
        get
        {
            // Unity's bool test also treats a destroyed component as missing, so the lookup runs
            // again in that case.
            if (!_equipment)
            {
                _equipment = GetComponent<Equipment>();
            }

            return _equipment;
        }
    }

    protected Animator _animator;

    /// <summary>
    /// Weapon animator component.
    /// </summary>
    public Animator Animator
    {
        get
        {
            if (!_animator)
            {
                // Taken from the Equipment rather than from this GameObject, so it needs the
                // equipment property to resolve.
                _animator = equipment.Animator;
            }
            return _animator;
        }
    }

    public void Init(WeaponEquipmentMaster master)
    {
        // The master is stored first because later hit and shake code reads its weaponType and
        // push forces.
        weaponMaster = master;

        // Each prefab is looked up only when the master names one. Empty names leave the field
        // null, and every spawn method checks for null before instantiating.
        if (!string.IsNullOrEmpty(master.mainAttackEffectCombo1))
        {
            _mainHit1EffectPrefab = PrefabRegister.Instance.GetPrefabByName(master.mainAttackEffectCombo1);
        }
        if (!string.IsNullOrEmpty(master.mainAttackEffectCombo2))
        {
            _mainHit2EffectPrefab = PrefabRegister.Instance.GetPrefabByName(master.mainAttackEffectCombo2);
        }
        if (!string.IsNullOrEmpty(master.mainAttackEffectCombo3))
        {
            _mainHit3EffectPrefab = PrefabRegister.Instance.GetPrefabByName(master.mainAttackEffectCombo3);
        }
        if (!string.IsNullOrEmpty(master.secondaryAttackEffect))
        {
            _secondaryHitEffectPrefab = PrefabRegister.Instance.GetPrefabByName(master.secondaryAttackEffect);
        }
        if (!string.IsNullOrEmpty(master.secondaryAttackChargedEffect))
        {
            _secondaryAttackChargedEffect = PrefabRegister.Instance.GetPrefabByName(master.secondaryAttackChargedEffect);
        }
        if (!string.IsNullOrEmpty(master.missAttackEffect))
        {
            _missAttackEffect = PrefabRegister.Instance.GetPrefabByName(master.missAttackEffect);
        }
        if (!string.IsNullOrEmpty(master.combatEffect))
        {
            // The looked-up object's MoonlighterEffect becomes the combat effect that main attack
            // hits on an Enemy roll for.
            _combatEffect = PrefabRegister.Instance.GetPrefabByName(master.combatEffect).GetComponent<MoonlighterEffect>();
        }

        // Starting the timer at the full tick time lets the first secondary hit pass the throttle
        // in OnSecondaryAttackHit at once.
        currentSecondaryAttackCollidedTime = Constants.GetFloat("attackTickTime");

        // Removing before adding keeps a single subscription when Init runs more than once on the
        // same weapon, so OnEnchanted fires once per enchantment.
        equipment.onEquipmentEnchanted -= OnEnchanted;
        equipment.onEquipmentEnchanted += OnEnchanted;
    }

    /// <summary>
    /// Called when the weapon is equipped on the hero.
    /// </summary>
    public void OnEquipped()
    {
        // Only a weapon with an Animator is registered as the controller's current weapon, and
        // root motion is turned off while it is held.
        if (Animator != null)
        {
            HeroMerchant.Instance.heroMerchantController.weaponAnimator = Animator;
            HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon = this;
            Animator.applyRootMotion = false;
        }
    }

    /// <summary>
    /// Called when the weapon is unequipped from the hero.
    /// </summary>
    public virtual void OnUnequipped()
    {
        // Clears the controller's references in every case, even when OnEquipped skipped
        // registering because the Animator was null.
        HeroMerchant.Instance.heroMerchantController.weaponAnimator = null;
        HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon = null;
    }

    /// <summary>
    /// Called when the weapon is dropped from the hero.
    /// </summary>
    public void OnDropped()
    {
        // Hands movement back to animation root motion and a non-kinematic Rigidbody2D and resets
        // the local rotation. This needs both an Animator and a Rigidbody2D on this GameObject.
        this.gameObject.GetComponent<Animator>().applyRootMotion = true;

        this.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;

        this.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
    }

    public void OnAddedToContainer()
    {

    }

    public void OnRemovedFromContainer()
    {

    }

    /// <summary>
    /// Returns if the main attack is cooled down
    /// </summary>
    public bool CanUseMainAttack()
    {
        // Returns the flag that the Animator-invoked ResetMainAttackCooldown sets; no timing is
        // checked here.
        return _isMainAttackActive;
    }

    /// <summary>
    /// Called by the Animator to reset the main attack cooldown
    /// </summary>
    void ResetMainAttackCooldown()
    {
        _isMainAttackActive = true;
    }

    /// <summary>
    /// Returns if the secondary attack is cooled down
    /// </summary>
    public bool CanUseSecondaryAttack()
    {
        return _isSecondaryAttackActive;
    }

    /// <summary>
    /// Raises the generic OnWeaponUsed before OnMainAttackUsed. Both events are static, so
    /// listeners hear every Weapon instance and receive the sender as the argument.
    /// </summary>
    public virtual void UseMainAttack()
    {
        if (OnWeaponUsed != null)
        {
            OnWeaponUsed(this);
        }

        if (OnMainAttackUsed != null)
        {
            OnMainAttackUsed(this);
        }
    }

    /// <summary>
    /// Raises the static OnMainAttackEnded with this weapon as the sender.
    /// </summary>
    public virtual void EndedMainAttack()
    {
        if (OnMainAttackEnded != null)
        {
            OnMainAttackEnded(this);
        }
    }

    public virtual void EndedSecondaryAttack()
    {
        if (OnSecondaryAttackEnded != null)
        {
            OnSecondaryAttackEnded(this);
        }
    }

    /// <summary>
    /// Same order as UseMainAttack: the generic OnWeaponUsed first, then OnSecondaryAttackUsed.
    /// </summary>
    public virtual void UseSecondaryAttack()
    {
        if (OnWeaponUsed != null)
        {
            OnWeaponUsed(this);
        }

        if (OnSecondaryAttackUsed != null)
        {
            OnSecondaryAttackUsed(this);
        }
    }

    /// <summary>
    /// Raises OnSecondaryAttackFullyCharged; this method spawns no charge particles itself.
    /// </summary>
    public virtual void SecondaryAttackFullyCharged()
    {
        if (OnSecondaryAttackFullyCharged != null)
        {
            OnSecondaryAttackFullyCharged(this);
        }
    }

    /// <summary>
    /// Raises OnSecondaryAttackReleased, so listeners subscribe under that name rather than a
    /// Finished one.
    /// </summary>
    public virtual void SecondaryAttackFinished()
    {
        if (OnSecondaryAttackReleased != null)
        {
            OnSecondaryAttackReleased(this);
        }
    }

    /// <summary>
    /// Called by the Animator to reset the secondary attack cooldown
    /// </summary>
    void ResetSecondaryAttackCooldown()
    {
        _isSecondaryAttackActive = true;
    }

    /// <summary>
    /// Sends a message to the caller GameObject to indicate that the main attack hit another GameObject
    /// </summary>
    public void SendMainAttackHit(GameObject other)
    {
        // SendMessage calls OnMainAttackHit on every component of this GameObject that defines it,
        // this Weapon included, and does nothing if none does.
        gameObject.SendMessage("OnMainAttackHit", other, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Sends a message to the caller GameObject to indicate that the secondary attack hit another GameObject
    /// </summary>
    public void SendSecondaryAttackHit(GameObject other)
    {
        // Same routing as SendMainAttackHit, reaching OnSecondaryAttackHit, which subclasses may
        // override.
        gameObject.SendMessage("OnSecondaryAttackHit", other, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Called when the main attack hits another GameObject
    /// </summary>
    public void OnMainAttackHit(GameObject other)
    {
        // The event fires first, before any tag is checked, for every object hit, level boundaries
        // included.
        if (OnMainAttackHitEvent != null)
        {
            OnMainAttackHitEvent(this, other);
        }

        // Both enemy tags share one path: shake, vibration, knockback, then effects and damage
        // only if an Enemy component is present, then a brief slowdown.
        if (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy"))
        {
            Vector2 direction = (Vector2)(other.transform.position - transform.position);

            direction.Normalize();

            // Camera Shake
            if (HeroMerchant.Instance.heroMerchantController.comboCounter < 3)
            {
                // Combo steps below 3 get the normal shake, and step 3 or higher gets the stronger
                // last-hit shake. For example, counter 2 uses the weapon's normal strength and
                // counter 3 its LastHit strength.
                DoWeaponMainAttackScreenShake();
            }
            else
            {
                DoWeaponMainAttackLastHitScreenShake();
            }

            // Vibration Shake
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("shortSwordMainAttackVibrationIntensity"),
                                                                            Constants.GetFloat("attackHitVibrationDuration"));

            // Push enemy away
            PushEnemyBackwards(other, weaponMaster.mainAttackPushBackwardsForce);

            // That collider has an enemy script
            Enemy attackedEnemy = other.GetComponent<Enemy>();
            if (attackedEnemy)
            {
                // The hit particle is skipped while the enemy is already playing its damaged
                // effect.
                if (!attackedEnemy.enemyBehaviour.IsEnemyPlayingDamagedEffect())
                {
                    // Instantiate Effect
                    InstantiateMainAttackVisualEffect(other);
                }

                if (_combatEffect)
                {
                    // Rolls a uniform value in 0..1 against a chance stored under the effect's
                    // name. A stored 0.25 passes about one hit in four, and a stored 1 passes on
                    // every hit.
                    if (Random.Range(0.0f,1.0f) <= Constants.GetFloat(_combatEffect.effectName))
                    {
                        MoonlighterEffect.Create(_combatEffect, other, HeroMerchant.Instance.heroMerchantStats);
                    }
                }

                if (_secondaryEffect)
                {
                    if (Random.Range(0.0f,1.0f) <= Constants.GetFloat(_secondaryEffect.effectName))
                    {
                        MoonlighterEffect.Create(_secondaryEffect, other, HeroMerchant.Instance.heroMerchantStats);
                    }
                }

                if (_slimeFamiliarEffect)
                {
                    // Unlike the other two effects, the slime familiar chance is fixed at 0.2
                    // rather than read from Constants.
                    if (Random.Range(0.0f,1.0f) <= 0.2f)
                    {
                        MoonlighterEffect.Create(_slimeFamiliarEffect, other, HeroMerchant.Instance.heroMerchantStats);
                    }
                }

                // Apply Damage
                if (HeroMerchant.Instance.heroMerchantController.comboCounter == HeroMerchant.Instance.heroMerchantController.maxComboCounter && weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
                {
                    // Strength is multiplied only when the combo counter equals maxComboCounter
                    // and the weapon is not a Bow. For example, strength 10 with multiplier 1.5
                    // deals 15 on that hit, and every other hit deals 10.
                    attackedEnemy.DealDamageToEnemy(HeroMerchant.Instance.heroMerchantStats.strength.Value
                                                    * HeroMerchant.Instance.heroMerchantController.lastComboHitDamageMultiplier, null, Enemy.EnemyDamageReceivedType.Normal);
                }
                else
                {
                    attackedEnemy.DealDamageToEnemy(HeroMerchant.Instance.heroMerchantStats.strength.Value, null, Enemy.EnemyDamageReceivedType.Normal);
                }
            }

            // Enemy Hit Time Scale Effect
            GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("hitToEnemyEffectTimeScale"),
                                                        Constants.GetFloat("hitToEnemyEffectDuration"));
        }
        else if (other.CompareTag("EnemyDamageReceiver"))
        {
            // Damage receivers take the same combo-dependent damage as Enemy objects but get no
            // knockback, vibration, hit particles or chance effects.
            EnemyDamageReceiver attackedDamageReceiver = other.GetComponent<EnemyDamageReceiver>();
            if (attackedDamageReceiver)
            {
                if (HeroMerchant.Instance.heroMerchantController.comboCounter == HeroMerchant.Instance.heroMerchantController.maxComboCounter && weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
                {
                    attackedDamageReceiver.DealDamageToEnemy(HeroMerchant.Instance.heroMerchantStats.strength.Value
                                                    * HeroMerchant.Instance.heroMerchantController.lastComboHitDamageMultiplier, Enemy.EnemyDamageReceivedType.Normal);
                }
                else
                {
                    attackedDamageReceiver.DealDamageToEnemy(HeroMerchant.Instance.heroMerchantStats.strength.Value, Enemy.EnemyDamageReceivedType.Normal);
                }
            }


            // Here a Bow always gets the normal shake, while in the enemy branch above a Bow at
            // combo 3 or more gets the last-hit shake.
            if (HeroMerchant.Instance.heroMerchantController.comboCounter < 3 || weaponMaster.weaponType == WeaponEquipmentMaster.WeaponType.Bow)
            {
                DoWeaponMainAttackScreenShake();
            }
            else
            {
                DoWeaponMainAttackLastHitScreenShake();
            }

             // Enemy Hit Time Scale Effect
            GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("hitToEnemyEffectTimeScale"),
                                                        Constants.GetFloat("hitToEnemyEffectDuration"));
        }
        else if (other.CompareTag("LevelBoundary"))
        {

        }
    }

    protected void MissedAttack()
    {
        // Nothing happens while the controller's isMissed flag is set. Otherwise the miss particle
        // spawns now and the controller's miss handling follows 0.12 seconds later.
        if(!HeroMerchant.Instance.heroMerchantController.isMissed)
        {
            InstantiateMissAttackVisualEffect();
            // Invoke finds the method by its string name, so renaming ApplyMissedAttack breaks
            // this call. The delay counts in scaled game time.
            Invoke("ApplyMissedAttack", 0.12f);
        }

    }

    void ApplyMissedAttack()
    {
        HeroMerchant.Instance.heroMerchantController.ApplyMissedAttack();
    }

    /// <summary>
    /// Seconds since the last throttled secondary hit effect. Update advances it every frame, and a
    /// hit that passes the attackTickTime check resets it to 0.
    /// </summary>
    float currentSecondaryAttackCollidedTime = 0;

    public void Update()
    {
        // Uses scaled delta time, so hit slowdowns also slow this throttle.
        currentSecondaryAttackCollidedTime += Time.deltaTime;
    }

    /// <summary>
    /// Helper for the general enchantment glow. OnEnchanted creates or finds it once and afterwards
    /// only updates its level.
    /// </summary>
    EnchantedParticlesHelper _enchantedParticlesHelper;

    /// <summary>
    /// Particle helper for the combat enchantment effect, destroyed by
    /// RemoveCombatEffectFromEnchantment.
    /// </summary>
    ElementalEnchantedParticlesHelper _elementalEnchantedParticlesHelper;

    /// <summary>
    /// Particle helper for the slime familiar effect, destroyed by RemoveSlimeFamiliarEffect.
    /// </summary>
    ElementalEnchantedParticlesHelper _slimeFamiliarEffectParticlesHelper;

    /// <summary>
    /// Called when the secondary attack hits another GameObject
    /// </summary>
    public virtual void OnSecondaryAttackHit(GameObject other)
    {
        // Make contact with Hard Enemies, like Golems
        if (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy"))
        {
            // Shake and slowdown run at most once per attackTickTime. With a 0.2 s tick and hits
            // every 0.05 s, roughly every fourth hit shakes, while push and particles happen on
            // every call.
            if (currentSecondaryAttackCollidedTime >= Constants.GetFloat("attackTickTime"))
            {
                // Camera Shake
                DoWeaponSecondaryAttackScreenShake();

                // The secondary slowdown starts only when game speed already matches the default
                // scale, so it does not start over a slowdown still running.
                if (Mathf.Approximately(GameManager.Instance.GetCurrentGameSpeed(), Constants.GetFloat("defaultGameTimeScale")))
                {
                    // Enemy Hit Time Scale Effect
                    GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("secondaryAttackHitToEnemyEffectTimeScale"),
                                                                Constants.GetFloat("secondaryAttackHitToEnemyEffectDuration"));
                }

                currentSecondaryAttackCollidedTime = 0.0f;
            }

            // Push enemy away
            PushEnemyBackwards(other, weaponMaster.secondaryAttackPushBackwardsForce);

            // Instantiate Effect
            InstantiateSecondaryAttackVisualEffect(other);
        }
        else if (other.CompareTag("EnemyDamageReceiver"))
        {
            // For receivers, knockback and particles go to the receiver's gameObjectToAdvise
            // object instead of the object that was hit.
            EnemyDamageReceiver attackedEnemy = other.GetComponent<EnemyDamageReceiver>();
            if (attackedEnemy)
            {
                if (currentSecondaryAttackCollidedTime >= Constants.GetFloat("attackTickTime"))
                {
                    // Camera Shake
                    DoWeaponSecondaryAttackScreenShake();

                    if (Mathf.Approximately(GameManager.Instance.GetCurrentGameSpeed(), Constants.GetFloat("defaultGameTimeScale")))
                    {
                        // Enemy Hit Time Scale Effect
                        GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("secondaryAttackHitToEnemyEffectTimeScale"),
                                                                    Constants.GetFloat("secondaryAttackHitToEnemyEffectDuration"));
                    }

                    currentSecondaryAttackCollidedTime = 0.0f;
                }

                // Push enemy away
                PushEnemyBackwards(attackedEnemy.gameObjectToAdvise.gameObject, weaponMaster.secondaryAttackPushBackwardsForce);

                // Instantiate Effect
                InstantiateSecondaryAttackVisualEffect(attackedEnemy.gameObjectToAdvise.gameObject);
            }


        }

        // Output weapon event
        if (OnSecondaryAttackHitEvent != null)
        {
            // The event fires after the handling above, for every object hit, whatever its tag.
            OnSecondaryAttackHitEvent(this, other);
        }
    }

    public void PushEnemyBackwards(GameObject enemy, float attackPushForce)
    {
        // Push enemy away
        EnemyBehaviour enemyBehaviour = enemy.GetComponent<EnemyBehaviour>();
        // Knockback applies only to non-boss EnemyBehaviour objects with stats and a weight below
        // 48; heavier enemies and bosses stay in place. The enemy also needs a Rigidbody2D.
        if (enemyBehaviour != null && (enemyBehaviour is BossBehaviour == false) && enemyBehaviour.enemy != null &&
            enemyBehaviour.enemy.enemyStats != null && enemyBehaviour.enemy.enemyStats.weight < 48)
        {
            // Direction runs from the hero, not the weapon, to the enemy and is normalized, so the
            // impulse size equals attackPushForce. For example, force 5 toward an enemy directly
            // to the right gives an impulse of (5, 0).
            Vector2 direction = (Vector2)(enemy.transform.position - HeroMerchant.Instance.transform.position);

            direction.Normalize();

            enemy.GetComponent<Rigidbody2D>().AddForce(direction * attackPushForce, ForceMode2D.Impulse);
        }
    }

    public void PlayMainAttackSound()
    {
        switch (weaponMaster.weaponType)
        {
            case WeaponEquipmentMaster.WeaponType.ShortSword:
                break;
            case WeaponEquipmentMaster.WeaponType.BigSword:
                break;
            case WeaponEquipmentMaster.WeaponType.Spear:
                break;
            case WeaponEquipmentMaster.WeaponType.Gloves:
                break;
            case WeaponEquipmentMaster.WeaponType.Bow:
                break;
        }
    }

    public void PlaySecondaryAttackSound()
    {
        // Picks a MasterAudio cue by weapon type; None or any unlisted type plays nothing.
        switch (weaponMaster.weaponType)
        {
            case WeaponEquipmentMaster.WeaponType.ShortSword:
                MasterAudio.PlaySound("short_sword_main_attack_swing");
                break;
            case WeaponEquipmentMaster.WeaponType.BigSword:
                MasterAudio.PlaySound("big_sword_main_attack_swing");
                break;
            case WeaponEquipmentMaster.WeaponType.Spear:
                MasterAudio.PlaySound("spear_main_attack_swing");
                break;
            case WeaponEquipmentMaster.WeaponType.Gloves:
                MasterAudio.PlaySound("gloves_main_attack_swing");
                break;
            case WeaponEquipmentMaster.WeaponType.Bow:
                MasterAudio.PlaySound("bow_main_attack_shoot");
                break;
        }
    }

    public void DoWeaponMainAttackScreenShake()
    {
        // Duration and strength stay 0 for None or unknown types, and the rumble call below still
        // runs with those zeros.
        float duration = 0;
        float strength = 0;
        switch (weaponMaster.weaponType)
        {
            case WeaponEquipmentMaster.WeaponType.None:
                break;
            case WeaponEquipmentMaster.WeaponType.ShortSword:
                duration = Constants.GetFloat("screenShakeMainAttackShortSwordDuration");
                strength = Constants.GetFloat("screenShakeShortSwordStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.BigSword:
                duration = Constants.GetFloat("screenShakeMainAttackBigSwordDuration");
                strength = Constants.GetFloat("screenShakeBigSwordStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.Spear:
                duration = Constants.GetFloat("screenShakeMainAttackSpearDuration");
                strength = Constants.GetFloat("screenShakeSpearStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.Gloves:
                duration = Constants.GetFloat("screenShakeMainAttackGlovesDuration");
                strength = Constants.GetFloat("screenShakeGlovesStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.Bow:
                duration = Constants.GetFloat("screenShakeMainAttackBowDuration");
                strength = Constants.GetFloat("screenShakeBowStrength");
                break;
            default:
                duration = 0;
                strength = 0;
                break;
        }

        // Shake direction follows the hero's facing: left and front use negated right and up
        // vectors, and any other facing gets a random normalized direction.
        switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
        {
            case HeroMerchantController.Direction.Left:
                CameraManager.Instance.Rumble(duration, strength, Vector3.right * -1f);
                break;
            case HeroMerchantController.Direction.Right:
                CameraManager.Instance.Rumble(duration, strength, Vector3.right);
                break;
            case HeroMerchantController.Direction.Back:
                CameraManager.Instance.Rumble(duration, strength, Vector3.up);
                break;
            case HeroMerchantController.Direction.Front:
                CameraManager.Instance.Rumble(duration, strength, Vector3.up * -1f);
                break;
            default:
                CameraManager.Instance.Rumble(duration, strength, Random.insideUnitSphere.normalized);
                break;
        }


    }

    public void DoWeaponMainAttackLastHitScreenShake()
    {
        // Uses the same durations as the normal main attack shake but the LastHit strength
        // constant for each weapon type.
        float duration = 0;
        float strength = 0;
        switch (weaponMaster.weaponType)
        {
            case WeaponEquipmentMaster.WeaponType.None:
                break;
            case WeaponEquipmentMaster.WeaponType.ShortSword:
                duration = Constants.GetFloat("screenShakeMainAttackShortSwordDuration");
                strength = Constants.GetFloat("screenShakeLastHitShortSwordStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.BigSword:
                duration = Constants.GetFloat("screenShakeMainAttackBigSwordDuration");
                strength = Constants.GetFloat("screenShakeLastHitBigSwordStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.Spear:
                duration = Constants.GetFloat("screenShakeMainAttackSpearDuration");
                strength = Constants.GetFloat("screenShakeLastHitSpearStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.Gloves:
                duration = Constants.GetFloat("screenShakeMainAttackGlovesDuration");
                strength = Constants.GetFloat("screenShakeLastHitGlovesStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.Bow:
                duration = Constants.GetFloat("screenShakeMainAttackBowDuration");
                strength = Constants.GetFloat("screenShakeLastHitBowStrength");
                break;
            default:
                duration = 0;
                strength = 0;
                break;
        }

        switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
        {
            case HeroMerchantController.Direction.Left:
                CameraManager.Instance.Rumble(duration, strength, Vector3.right * -1f);
                break;
            case HeroMerchantController.Direction.Right:
                CameraManager.Instance.Rumble(duration, strength, Vector3.right);
                break;
            case HeroMerchantController.Direction.Back:
                CameraManager.Instance.Rumble(duration, strength, Vector3.up);
                break;
            case HeroMerchantController.Direction.Front:
                CameraManager.Instance.Rumble(duration, strength, Vector3.up * -1f);
                break;
            default:
                CameraManager.Instance.Rumble(duration, strength, Random.insideUnitSphere.normalized);
                break;
        }
    }

    public void DoWeaponSecondaryAttackScreenShake()
    {
        // Reads the SecondaryAttack duration constants while reusing the normal strength constant
        // for each weapon type.
        float duration = 0;
        float strength = 0;
        switch (weaponMaster.weaponType)
        {
            case WeaponEquipmentMaster.WeaponType.None:
                break;
            case WeaponEquipmentMaster.WeaponType.ShortSword:
                duration = Constants.GetFloat("screenShakeSecondaryAttackShortSwordDuration");
                strength = Constants.GetFloat("screenShakeShortSwordStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.BigSword:
                duration = Constants.GetFloat("screenShakeSecondaryAttackBigSwordDuration");
                strength = Constants.GetFloat("screenShakeBigSwordStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.Spear:
                duration = Constants.GetFloat("screenShakeSecondaryAttackSpearDuration");
                strength = Constants.GetFloat("screenShakeSpearStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.Gloves:
                duration = Constants.GetFloat("screenShakeSecondaryAttackGlovesDuration");
                strength = Constants.GetFloat("screenShakeGlovesStrength");
                break;
            case WeaponEquipmentMaster.WeaponType.Bow:
                duration = Constants.GetFloat("screenShakeSecondaryAttackBowDuration");
                strength = Constants.GetFloat("screenShakeBowStrength");
                break;
            default:
                duration = 0;
                strength = 0;
                break;
        }

        switch (HeroMerchant.Instance.heroMerchantController.heroDirection)
        {
            case HeroMerchantController.Direction.Left:
                CameraManager.Instance.Rumble(duration, strength, Vector3.right * -1f);
                break;
            case HeroMerchantController.Direction.Right:
                CameraManager.Instance.Rumble(duration, strength, Vector3.right);
                break;
            case HeroMerchantController.Direction.Back:
                CameraManager.Instance.Rumble(duration, strength, Vector3.up);
                break;
            case HeroMerchantController.Direction.Front:
                CameraManager.Instance.Rumble(duration, strength, Vector3.up * -1f);
                break;
            default:
                CameraManager.Instance.Rumble(duration, strength, Random.insideUnitSphere.normalized);
                break;
        }
    }

    public void InstantiateMainAttackVisualEffect(GameObject other)
    {
        // Only combo steps 1, 2 and 3 map to a prefab. Step 0, any step above 3, or an unset
        // prefab for the step gives null and no effect.
        int combo = HeroMerchant.Instance.heroMerchantController.comboCounter;
        GameObject prefab = combo == 1 && _mainHit1EffectPrefab != null
            ? _mainHit1EffectPrefab
            : combo == 2 && _mainHit2EffectPrefab != null
            ? _mainHit2EffectPrefab
            : combo == 3 && _mainHit3EffectPrefab != null
            ? _mainHit3EffectPrefab : null;

        if (prefab == null)
            return;

        Vector3 position = other.transform.position;

        var effectInstance = GameObject.Instantiate(prefab, position, Quaternion.identity);

        // The prefab needs a ParticleSystem on itself or a child. The main module is a view of it,
        // so setting startRotationZ below changes the spawned instance.
        var mainModule = effectInstance.GetComponentInChildren<ParticleSystem>().main;

        var rotation = 0f;
        Vector3 hitOffset = other.transform.position - transform.position;
        // The dominant axis of the offset from weapon to target picks the angle. Horizontal gives
        // 0 for right or 180 for left, vertical gives 90 for up or 270 for down, and an exact tie
        // counts as vertical.
        if (Mathf.Abs((hitOffset).x) > Mathf.Abs((other.transform.position - this.transform.position).y))
        {
            if (other.transform.position.x < this.transform.position.x)
            {
                rotation = 180f;
            }
            else
            {
                rotation = 0f;
            }
        }
        else
        {
            if (other.transform.position.y < this.transform.position.y)
            {
                rotation = 270f;
            }
            else
            {
                rotation = 90f;
            }
        }

        ParticleSystem.MinMaxCurve startRotationZ = mainModule.startRotationZ;
        // Start rotation is stored in radians as 360 minus the angle. For example, a target to the
        // left gives 180 and then π, and a target above gives 90 and then 3π/2.
        startRotationZ.constant = (360f - rotation) * Mathf.Deg2Rad;
        mainModule.startRotationZ = startRotationZ;
    }

    public void InstantiateSecondaryAttackVisualEffect(GameObject other)
    {
        // Returns early when Init found no secondary hit prefab.
        if (_secondaryHitEffectPrefab == null)
            return;

        Vector3 position = other.transform.position;

        var effectInstance = GameObject.Instantiate(_secondaryHitEffectPrefab, position, Quaternion.identity);

        var mainModule = effectInstance.GetComponentInChildren<ParticleSystem>().main;

        var rotation = 0f;
        // Uses the same dominant-axis angle choice and radian conversion as the main attack
        // effect.
        Vector3 hitOffset = other.transform.position - transform.position;
        if (Mathf.Abs((hitOffset).x) > Mathf.Abs((other.transform.position - this.transform.position).y))
        {
            if (other.transform.position.x < this.transform.position.x)
            {
                rotation = 180f;
            }
            else
            {
                rotation = 0f;
            }
        }
        else
        {
            if (other.transform.position.y < this.transform.position.y)
            {
                rotation = 270f;
            }
            else
            {
                rotation = 90f;
            }
        }

        ParticleSystem.MinMaxCurve startRotationZ = mainModule.startRotationZ;
        startRotationZ.constant = (360f - rotation) * Mathf.Deg2Rad;
        mainModule.startRotationZ = startRotationZ;
    }

    public void InstantiateSecondaryAttackChargedVisualEffect()
    {
        Vector3 position = this.transform.position;

        if (_secondaryAttackChargedEffect != null)
        {
            GameObject effect = GameObject.Instantiate(_secondaryAttackChargedEffect, position, Quaternion.identity);

            // Spawned unparented at the weapon's position and played at once; the prefab needs a
            // ParticleSystem on its root.
            effect.GetComponent<ParticleSystem>().Play();
        }

    }

    public void InstantiateMissAttackVisualEffect()
    {
        // Unit vector for the hero's facing; any other facing leaves it zero, which puts the
        // effect on the weapon itself.
        Vector3 direction = Vector2.zero;
        HeroMerchantController.Direction heroDirection = HeroMerchant.Instance.heroMerchantController.heroDirection;

        switch (heroDirection)
        {
            case HeroMerchantController.Direction.Back:
                direction.y = 1;
                break;
            case HeroMerchantController.Direction.Front:
                direction.y = -1;
                break;
            case HeroMerchantController.Direction.Right:
                direction.x = 1;
                break;
            case HeroMerchantController.Direction.Left:
                direction.x = -1;
                break;
        }

        // Places the effect 32 world units ahead of the weapon in the facing direction; facing
        // right, for example, puts it at x + 32.
        Vector3 position = this.transform.position + direction * 32;

        // The miss effect reuses the charged secondary prefab, so a weapon without that prefab
        // shows no miss effect.
        if (_secondaryAttackChargedEffect != null)
        {

            GameObject effect = GameObject.Instantiate(_secondaryAttackChargedEffect, position, Quaternion.identity);
            // Horizontal facings turn the effect about the up axis, 90 degrees for left and -90
            // for right. Vertical facings turn it about the left axis, 90 for front and -90 for
            // back. A zero vector is treated as back because Mathf.Sign(0) is 1.
            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
            {
                if (Mathf.Sign(direction.x) < 0)
                {
                    effect.transform.Rotate(Vector3.up, 90f);
                }
                else
                {
                    effect.transform.Rotate(Vector3.up, -90f);
                }
            }
            else
            {
                if (Mathf.Sign(direction.y) < 0)
                {
                    effect.transform.Rotate(Vector3.left, 90f);
                }
                else
                {
                    effect.transform.Rotate(Vector3.left, -90f);
                }
            }
            effect.GetComponent<ParticleSystem>().Play();
        }
    }

    public void AddSecondaryEffect(MoonlighterEffect effect)
    {
        // Only replaces the reference; unlike the combat and slime familiar methods, it spawns no
        // particles.
        _secondaryEffect = effect;
    }

    public void AddSlimeFamiliarEffect(MoonlighterEffect effect)
    {
        _slimeFamiliarEffect = effect;

        if(_slimeFamiliarEffect)
        {
            // Needs equipment.InGameArt. Particles load from Resources at WeaponEffects/<effect
            // object name>Particles and are parented under the Effect child, so a missing child or
            // asset leaves the effect active with no visuals.
            Transform effectContainer = equipment.InGameArt.transform.Find("Effect");
            
            string effectName = SlimeFamiliarEffect.name;
            
            if (effectContainer)
            {
                //Check if enchanted effect already exists
                string enchantedEffectParticlesPath = string.Format("WeaponEffects/{0}Particles", effectName);
                GameObject enchantedEffectInstance = Resources.Load<GameObject>(enchantedEffectParticlesPath);

                if (enchantedEffectInstance)
                {
                    _slimeFamiliarEffectParticlesHelper = Instantiate(enchantedEffectInstance, effectContainer).GetComponent<ElementalEnchantedParticlesHelper>();
                    
                    // The helper receives the first ParticleSystem under the container, counting
                    // inactive ones.
                    _slimeFamiliarEffectParticlesHelper.Initialize(effectContainer.GetComponentInChildren<ParticleSystem>(true));
                }
            }
        }
    }

    public void RemoveSecondaryEffect()
    {
        _secondaryEffect = null;
    }

    public void RemoveSlimeFamiliarEffect()
    {
        _slimeFamiliarEffect = null;
        
        // Destroys the particle object only when a helper exists; the field keeps its reference
        // afterwards.
        if (_slimeFamiliarEffectParticlesHelper != null && _slimeFamiliarEffectParticlesHelper.gameObject != null)
           Destroy(_slimeFamiliarEffectParticlesHelper.gameObject);
    }

    public void AddCombatEffectFromEnchantment(MoonlighterEffect effect)
    {
        // A null argument only clears the reference, and existing particles stay until
        // RemoveCombatEffectFromEnchantment destroys them.
        _combatEffect = effect;        
        if (_combatEffect)
        {
            // Equipment's visual effect bloom container
            Transform effectContainer = equipment.InGameArt.transform.Find("Effect");
            
            // The effect object's name builds the Resources path of its particle prefab.
            string effectName = CombatEffect.name;
            
            if (effectContainer)
            {
                //Check if enchanted effect already exists
                string enchantedEffectParticlesPath = string.Format("WeaponEffects/{0}Particles", effectName);
                GameObject enchantedEffectInstance = Resources.Load<GameObject>(enchantedEffectParticlesPath);

                if (enchantedEffectInstance)
                {
                    _elementalEnchantedParticlesHelper = Instantiate(enchantedEffectInstance, effectContainer).GetComponent<ElementalEnchantedParticlesHelper>();
                    _elementalEnchantedParticlesHelper.Initialize(effectContainer.GetComponentInChildren<ParticleSystem>(true));
                }
            }
        }
    }

    public void OnEnchanted()
    {
        // Runs on each enchantment event subscribed in Init; nothing happens when the art has no
        // Effect child.
        Transform effectContainer = equipment.InGameArt.transform.Find("Effect");
        if (effectContainer)
        {
            if (_enchantedParticlesHelper == null)
            {
                // If the container already has a helper that this field doesn't reference, that
                // helper is reused and none is created.
                _enchantedParticlesHelper = effectContainer.GetComponentInChildren<EnchantedParticlesHelper>();
                if (_enchantedParticlesHelper == null)
                {
                    GameObject enchantedParticlesAsset = Resources.Load<GameObject>("WeaponEffects/EnchantedWeaponParticles");
                    _enchantedParticlesHelper = Instantiate(enchantedParticlesAsset, effectContainer).GetComponent<EnchantedParticlesHelper>();
                }

                // Reads the ParticleSystem on the container's first child, so the container must
                // have at least one child.
                ParticleSystem particles = effectContainer.GetChild(0).GetComponent<ParticleSystem>();

                _enchantedParticlesHelper.Initialize(particles, equipment.enchantmentLevel);
            }
            else
            {
                // Later enchantments only pass the new level to the existing helper.
                _enchantedParticlesHelper.SetEnchantedLevel(equipment.enchantmentLevel);
            }
        }
    }

    public void RemoveCombatEffectFromEnchantment()
    {        
        // Also clears a combat effect that Init loaded from the master data, not only one set by
        // an enchantment.
        _combatEffect = null;
        if (_elementalEnchantedParticlesHelper != null)
            Destroy(_elementalEnchantedParticlesHelper.gameObject);
    }

}
