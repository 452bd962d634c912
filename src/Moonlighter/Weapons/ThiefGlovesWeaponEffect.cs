/*
 * Trick weapon effect that, while applied, takes a share of the hero's max health shortly after
 * each main attack of the equipped trick weapon and gives a chance to steal an item from an enemy
 * on every main or secondary hit. Hits that reach an enemy directly, or through an
 * EnemyDamageReceiver, roll the steal chance. A successful roll picks one of the enemy's drops,
 * and the drop spawns near the enemy. A StolenItemsList component added to the enemy makes sure
 * the same drop is never stolen twice from it. Bosses are never stolen from. DisableEffect removes
 * every subscription and kills any pending delayed call.
 */
using DG.Tweening;
using Moonlighter.Weapons;
using Moonlighter.Weapons.TrickWeapons.Effects;
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class ThiefGlovesWeaponEffect : TrickWeaponEffect
    {
        [Range(0f, 100f)]
        public float percentProbItemDrop;
        [Range(0f, 100f)]
        public float percentHealthDownToDamage;

        private HeroMerchant heroMerchant;
        private TrickWeapon trickWeapon;

        private float willDefenseWithModifiers;
        private float willSpeedWithModifiers;

        private Tween damageCall;

        public SoundThiefGloves weaponSounds;



#region unity methods

        void Start()
        {
            this.heroMerchant = HeroMerchant.Instance;

            // Falls back to a SoundThiefGloves on the same object when none is assigned.
            if (weaponSounds == null)
            {
                weaponSounds = GetComponent<SoundThiefGloves>();
            }
        }


        private void Weapon_OnMainOrSecundaryAttackHitEvent(Weapon weapon, GameObject other)
        {
            // Enemies are found either by tag on the hit object or through a damage receiver that
            // points at its enemy; other objects roll nothing.
            if (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy"))
            {
                Enemy enemy = other.GetComponent<Enemy>();
                if (enemy)
                {
                    CalculateAndResolveItemDrop(enemy);
                }
            }
            else if (other.CompareTag("EnemyDamageReceiver"))
            {
                EnemyDamageReceiver receiver = other.GetComponent<EnemyDamageReceiver>();
                if (receiver)
                {
                    CalculateAndResolveItemDrop(receiver.gameObjectToAdvise.enemy);
                }
            }

            // The steal sound plays on every hit, whatever was hit and whether or not an item
            // dropped.
            weaponSounds.PlayStealSound();

        }

        void CalculateAndResolveItemDrop(Enemy enemy)
        {
            // The roll is checked first, and then the enemy needs at least one drop and must still
            // be alive; with 25 percent, a Random.value of 0.3 fails.
            if (UnityEngine.Random.value < percentProbItemDrop / 100 && enemy.itemDrops.Count > 0 && enemy.enemyStats.isAlive)
            {
                ItemDrop drop = enemy.itemDrops.GetRandom();
                // The item is created only if this drop has not been stolen from this enemy
                // before.
                bool itemReallyDropped = TryAddItemToList(enemy, drop);
                if (itemReallyDropped)
                {
                    // The stack amount is a random value between the drop's min and max rates.
                    var stack = ItemStack.Create(ItemDatabase.GetItemByName(drop.item), UnityEngine.Random.Range(drop.minDropRate, drop.maxDropRate));
                    if (stack != null)
                    {
                        // The stack drops at the enemy's position and is parented under the
                        // current dungeon room.
                        stack.Drop(enemy.transform.position, 30, DungeonManager.Instance.currentDungeonRoom.transform);
                    }
                }
            }
        }

        void MakeSelfDamageToHero()
        {
            heroMerchant.DealDamageToPlayer((heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage) / 100, "ThiefGlovesEffect", HeroMerchant.DamageType.Self);
        }

#endregion

#region main methods

        public void AttackUsed(Weapon weapon)
        {
            if (weapon is TrickWeapon && weapon == trickWeapon)
            {
                damageCall = DOVirtual.DelayedCall(.1f, MakeSelfDamageToHero);
            }
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            this.heroMerchant = merchant;
            this.trickWeapon = (heroMerchant.heroMerchantController.currentEquippedWeapon as TrickWeapon);
            // Main and secondary hits share one handler.
            Weapon.OnMainAttackHitEvent += Weapon_OnMainOrSecundaryAttackHitEvent;
            Weapon.OnSecondaryAttackHitEvent += Weapon_OnMainOrSecundaryAttackHitEvent;
            Weapon.OnMainAttackUsed += AttackUsed;
            EnableEffect();
            base.ApplyToHeroMerchant(merchant);
        }

        protected override void RemoveFromHeroMerchant()
        {
            DisableEffect();
            base.RemoveFromHeroMerchant();
        }

        protected override void OnDestroy()
        {
            DisableEffect();
            base.OnDestroy();
        }

        void EnableEffect()
        {

        }

        void DisableEffect()
        {
            // Removing handlers that are not subscribed has no effect, so calling this from both
            // RemoveFromHeroMerchant and OnDestroy is harmless.
            Weapon.OnMainAttackHitEvent -= Weapon_OnMainOrSecundaryAttackHitEvent;
            Weapon.OnSecondaryAttackHitEvent -= Weapon_OnMainOrSecundaryAttackHitEvent;
            Weapon.OnMainAttackUsed -= AttackUsed;
            damageCall.Kill();
        }

#endregion

#region helper methods

        /// <summary>
        /// Returns true only when the drop is new for this enemy; it records the drop as a side
        /// effect.
        /// </summary>
        bool TryAddItemToList(Enemy enemy, ItemDrop drop)
        {
            //prevent boss ridiculous item drop:
            if (enemy.IsBoss())
            {
                return false;
            }

            // The list component is added on the first steal from an enemy and holds that first
            // drop.
            StolenItemsList stolenItems = enemy.GetComponent<StolenItemsList>();
            if (stolenItems == null)
            {
                stolenItems = enemy.gameObject.AddComponent<StolenItemsList>();
                stolenItems.stolenItems = new List<ItemDrop>();
                stolenItems.stolenItems.Add(drop);
                return true;
            }
            else
            {
                // A drop that is already listed returns false, so each distinct drop can be stolen
                // at most once per enemy.
                if (stolenItems.stolenItems.Contains(drop))
                {
                    return false;
                }
                else
                {
                    stolenItems.stolenItems.Add(drop);
                    return true;
                }
            }

        }

#endregion
    }
}
