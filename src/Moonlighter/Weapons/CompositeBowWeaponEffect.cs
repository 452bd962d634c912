/*
 * Turns the main attack of the trick weapon equipped at apply time into a faster attack that costs
 * the hero health. Each matching attack deals self-damage and speeds up the character, armor and
 * weapon animators. A DOTween delayed call puts them back to a default speed one clip length
 * later. DisableEffect cancels that pending call and restores the speeds at once.
 */
using DG.Tweening;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class CompositeBowWeaponEffect : TrickWeaponEffect
    {
        [Range(0f, 100f)] public float percentHealthDownToDamage;
        [Range(0f, 200f)] public float shootingSpeedIncrement;

        HeroMerchant heroMerchant;
        private TrickWeapon trickWeapon;
        Tween damageCall;

        private GameObject lastExplosionProjectile;

        void Start()
        {
            heroMerchant = HeroMerchant.Instance;
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            heroMerchant = merchant;
            // Captured once at apply time, and AttackUsed ignores every other weapon; the cast
            // gives null when the equipped weapon is not a TrickWeapon.
            this.trickWeapon = heroMerchant.heroMerchantController.currentEquippedWeapon as TrickWeapon;
            EnableEffect();
            Weapon.OnMainAttackUsed += AttackUsed;

            base.ApplyToHeroMerchant(merchant);
        }

        protected override void RemoveFromHeroMerchant()
        {
            DisableEffect();
            Weapon.OnMainAttackUsed -= AttackUsed;

            base.RemoveFromHeroMerchant();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void AttackUsed(Weapon weapon)
        {
            // The cost is ((int)maxHealth) * percent / 100 in float, e.g. max 150 at 10 percent
            // costs 15; the speed is 1 + increment / 100, e.g. 50 sets all three animators to 1.5.
            if (weapon is TrickWeapon && weapon == trickWeapon)
            {
                //Damage player
                heroMerchant.DealDamageToPlayer(((int)heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage / 100),
                    $"Effect", HeroMerchant.DamageType.Self);

                //Increase animation speeds
                heroMerchant.heroMerchantController.characterAnimator.speed =
                    1f + shootingSpeedIncrement / 100f;

                //Increase equipment animation speeds
                heroMerchant.heroMerchantController.SetArmorAnimatorSpeed(1f + shootingSpeedIncrement / 100f);
                heroMerchant.heroMerchantController.SetWeaponAnimatorSpeed(1f + shootingSpeedIncrement / 100f);

                // The reset is rescheduled on each attack, so rapid attacks keep the boost until
                // one clip length after the latest; that length is of the clip playing on layer 0
                // right now.
                damageCall.Kill();
                damageCall = DOVirtual.DelayedCall(
                    heroMerchant.heroMerchantController.characterAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.length,
                    AttackEnded, false);
            }
        }

        public override void Destroy()
        {
            DisableEffect();

            base.Destroy();
        }

        private void AttackEnded()
        {
            // Speeds return to this constant, not to a value saved before the boost.
            float animatorDefaultSpeed = Constants.GetFloat("enemyAnimatorDefaultSpeed");
            heroMerchant.heroMerchantController.characterAnimator.speed = animatorDefaultSpeed;
            heroMerchant.heroMerchantController.characterAnimator.speed = animatorDefaultSpeed;
            heroMerchant.heroMerchantController.SetArmorAnimatorSpeed(animatorDefaultSpeed);
            heroMerchant.heroMerchantController.SetWeaponAnimatorSpeed(animatorDefaultSpeed);
        }

        private void EnableEffect()
        {
            
        }

        /// <summary>
        /// Shared by removal and Destroy, so either one leaves the hero at default speed with no
        /// reset pending.
        /// </summary>
        private void DisableEffect()
        {
            damageCall.Kill();
            AttackEnded();
            Weapon.OnMainAttackUsed -= AttackUsed;
        }
    }
}
