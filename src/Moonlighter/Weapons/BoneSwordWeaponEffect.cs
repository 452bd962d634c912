/*
 * Grants the hero a strength bonus while the effect is applied. On each main attack with the trick
 * weapon that was equipped at apply time, it hurts the hero for a share of max health and speeds
 * up the character, armor and weapon animators until the current clip ends. ApplyToHeroMerchant
 * adds the strength and subscribes to Weapon.OnMainAttackUsed. RemoveFromHeroMerchant, reached
 * through the base class on removal, cancels the pending speed reset, restores speeds,
 * unsubscribes and subtracts the same stored bonus.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Moonlighter.Weapons
{
    public class BoneSwordWeaponEffect : TrickWeaponEffect
    {
        [Range(0,100)]
        public float percentAttackToAdd;

        [Range(0, 100)]
        public float percentSpeedToAdd;

        [Range(0, 100)]
        public float percentHealthDownToDamage;
        
        private HeroMerchant heroMerchant;
        private TrickWeapon trickWeapon;

        private Tween damageCall;
        /// <summary>
        /// Strength bonus added by EnableEffect, kept so DisableEffect subtracts exactly that
        /// amount even if equipment changes in between.
        /// </summary>
        private float willAttackWithModifiers;

        void Start()
        {
            heroMerchant = HeroMerchant.Instance;
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            heroMerchant = merchant;
            // Captured once here; AttackUsed ignores attacks from any other weapon, including a
            // trick weapon equipped later.
            trickWeapon = merchant.heroMerchantController.currentEquippedWeapon as TrickWeapon;
            EnableEffect();
            Weapon.OnMainAttackUsed += AttackUsed;
            base.ApplyToHeroMerchant(merchant);
        }

        protected override void RemoveFromHeroMerchant()
        {
            DisableEffect();
            base.RemoveFromHeroMerchant();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void ApplyPercentualDamageToPlayer()
        {
            // Self damage is a percentage of max health: with max 120 and 5 percent, 6 is dealt.
            heroMerchant.DealDamageToPlayer(heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage /100f, "Effect", HeroMerchant.DamageType.Self);
        }

        public void AttackUsed(Weapon weapon)
        {
            if (weapon is TrickWeapon && weapon == trickWeapon)
            {
                ApplyPercentualDamageToPlayer();
                // Speed factor is 1 plus the percentage, so 25 gives 1.25 for all three animators.
                heroMerchant.heroMerchantController.characterAnimator.speed = 1 + percentSpeedToAdd/100;
                heroMerchant.heroMerchantController.SetArmorAnimatorSpeed(1 + percentSpeedToAdd / 100);
                heroMerchant.heroMerchantController.SetWeaponAnimatorSpeed(1 + percentSpeedToAdd / 100);

                damageCall.Kill();
                // Resets speeds after the length of the clip playing now on layer 0. A new attack
                // kills the earlier delayed call, so only the newest one resets the speeds.
                damageCall = DOVirtual.DelayedCall(heroMerchant.heroMerchantController.characterAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.length, AttackEnded, false);
            }
        }

        private void AttackEnded()
        {
            float normalSpeed = Constants.GetFloat("enemyAnimatorDefaultSpeed");
            heroMerchant.heroMerchantController.characterAnimator.speed = normalSpeed;
            heroMerchant.heroMerchantController.characterAnimator.speed = normalSpeed;
            heroMerchant.heroMerchantController.SetArmorAnimatorSpeed(normalSpeed);
            heroMerchant.heroMerchantController.SetWeaponAnimatorSpeed(normalSpeed);
        }

        private void EnableEffect()
        {
            // Bonus is a percentage of base strength plus the strength modifiers of worn armor and
            // the current weapon: base 10 with modifiers 4 and 6 at 20 percent adds 4.
            willAttackWithModifiers = Constants.GetFloat("kBaseStrength");
            var equipped = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();
            foreach (var equipment in equipped)
            {
                willAttackWithModifiers += equipment.Equipment.GetEquipmentStats().modificator.strength;
            }

            willAttackWithModifiers *= percentAttackToAdd/100f;
            heroMerchant.heroMerchantStats.strength.Value += willAttackWithModifiers;
        }

        private void DisableEffect()
        {
            // Kills the pending reset without running its callback, then resets speeds directly so
            // removal does not wait for the clip to end.
            damageCall.Kill(false);
            AttackEnded();
            Weapon.OnMainAttackUsed -= AttackUsed;
            heroMerchant.heroMerchantStats.strength.Value -= willAttackWithModifiers;
        }
    }
}
