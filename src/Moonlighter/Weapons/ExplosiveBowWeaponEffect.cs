/*
 * Makes the trick weapon equipped at apply time fire explosiveProjectile and charges the hero
 * health for each of its main attacks. EnableEffect stores the weapon's current arrow prefab and
 * swaps in the new one; DisableEffect restores the stored prefab and unsubscribes.
 */
using DG.Tweening;
using UnityEngine;

namespace Moonlighter.Weapons

{
    public class ExplosiveBowWeaponEffect : TrickWeaponEffect
    {
        [Range(0f, 100f)] public float percentHealthDownToDamage;
        
        HeroMerchant heroMerchant;
        private TrickWeapon trickWeapon;

        public GameObject explosiveProjectile;
        private GameObject previousBowProjectile;
        Tween damageCall;

        private GameObject lastExplosionProjectile;

        void Start()
        {
            heroMerchant = HeroMerchant.Instance;
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            heroMerchant = merchant;
            // EnableEffect runs next and dereferences this, so the equipped weapon must be a
            // TrickWeapon when the effect is applied.
            this.trickWeapon = heroMerchant.heroMerchantController.currentEquippedWeapon as TrickWeapon;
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

        public void AttackUsed(Weapon weapon)
        {
            if (weapon is TrickWeapon && weapon == trickWeapon)
            {
                // A zero delay defers the self-damage to DOTween's next update; only the latest
                // call is kept, so DisableEffect can cancel just that one.
                damageCall = DOVirtual.DelayedCall(0f,UseAttack, false);
            }
        }

        public override void Destroy()
        {
            DisableEffect();

            base.Destroy();
        }

        /// <summary>
        /// Costs ((int)maxHealth) * percent / 100, e.g. max 200 at 5 percent costs 10.
        /// </summary>
        private void UseAttack()
        {
            //Damage player
            heroMerchant.DealDamageToPlayer(((int)heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage / 100),
                    $"Effect", HeroMerchant.DamageType.Self);
        }

        private void EnableEffect()
        {
            previousBowProjectile = trickWeapon._attackArrowPrefab;
            trickWeapon._attackArrowPrefab = explosiveProjectile;
        }

        private void DisableEffect()
        {
            damageCall.Kill();
            Weapon.OnMainAttackUsed -= AttackUsed;
            // Clearing the stored prefab after restoring it means a second DisableEffect call,
            // such as Destroy after removal, leaves the weapon's prefab alone.
            if (previousBowProjectile != null)
            {
                trickWeapon._attackArrowPrefab = previousBowProjectile;
                previousBowProjectile = null;
            }
        }
    }
}
