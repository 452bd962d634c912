/*
 * Trick weapon effect that, while applied, takes a share of the hero's max health 0.1 s after each
 * main attack of the equipped trick weapon and then fires two projectiles toward the hero's facing
 * direction. The secondary prefab is used when the combo counter is at its maximum.
 * ApplyToHeroMerchant caches the hero and weapon and subscribes to the attack and hero-damage
 * events. RemoveFromHeroMerchant unsubscribes and kills any pending delayed call. While
 * subscribed, each hit on the hero that has an enemy source places a venom effect on that enemy.
 */
using DG.Tweening;
using Moonlighter.Weapons;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class SporeSwordWeaponEffect : TrickWeaponEffect
    {
        /// <summary>
        /// Percent of the hero's max health taken as self-damage per attack; 10 on a max of 200
        /// takes 20.
        /// </summary>
        [Range(0f, 100f)]
        public float percentHealthDownToDamage;
        /// <summary>
        /// Copied into each spawned projectile's damageModifier.
        /// </summary>
        [Range(0f, 100f)]
        public float sporeProjectileDamagePercentOfAttack;
        public GameObject sporeSwordProjectile;
        public GameObject sporeSwordSecundaryProjectile;

        private HeroMerchant heroMerchant;
        /// <summary>
        /// Weapon equipped when the effect was applied; AttackUsed ignores attacks from any other
        /// weapon.
        /// </summary>
        private TrickWeapon trickWeapon;

        /// <summary>
        /// Pending delayed self-damage call, kept so DisableEffect can kill it if the effect is
        /// removed before it fires.
        /// </summary>
        private Tween damageCall;

#region unity methods

        void Start()
        {
            heroMerchant = HeroMerchant.Instance;
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            this.heroMerchant = merchant;
            // The cast gives null when the equipped weapon is not a TrickWeapon, and then
            // AttackUsed never matches.
            this.trickWeapon = (heroMerchant.heroMerchantController.currentEquippedWeapon as TrickWeapon);
            EnableEffect();
            HeroMerchant.OnDealedDamage += PlayerDamaged;
            Weapon.OnMainAttackUsed += AttackUsed;
            base.ApplyToHeroMerchant(merchant);
        }

        protected override void RemoveFromHeroMerchant()
        {
            DisableEffect();
            HeroMerchant.OnDealedDamage -= PlayerDamaged;
            Weapon.OnMainAttackUsed -= AttackUsed;
            base.RemoveFromHeroMerchant();
        }

#endregion

#region main methods

        public void AttackUsed(Weapon weapon)
        {
            if (weapon is TrickWeapon && weapon == trickWeapon)
            {
                // Each matching attack starts a new delayed call and replaces damageCall, so only
                // the latest call is reachable for killing.
                damageCall = DOVirtual.DelayedCall(.1f, UseAttack);
            }
        }

        void UseAttack()
        {
            // Self-damage is max health times percent over 100; with a max of 150 and 20 percent,
            // 150 × 20 / 100 = 30.
            heroMerchant.DealDamageToPlayer((heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage) / 100, "Effect", HeroMerchant.DamageType.Self);

            // The combo check reads the HeroMerchant.Instance singleton, not the cached
            // heroMerchant.
            if (HeroMerchant.Instance.heroMerchantController.comboCounter == HeroMerchant.Instance.heroMerchantController.maxComboCounter)
            {
                CreateAndLaunchProjectile(sporeSwordSecundaryProjectile);
                CreateAndLaunchProjectile(sporeSwordSecundaryProjectile);
            }
            else
            {
                CreateAndLaunchProjectile(sporeSwordProjectile);
                CreateAndLaunchProjectile(sporeSwordProjectile);
            }
        }

        public GameObject CreateAndLaunchProjectile(GameObject projectilePrefab, float timeToReachDestiny = 1, bool isMainAttack = true)
        {
            GameObject projectile;
            // Integer Random.Range excludes its max, so the offset across the firing line is -3 to
            // 5.
            int randomDisplacementSpawn = Random.Range(-3, 6);
            var direction = heroMerchant.heroMerchantController.heroDirection;
            // The spawn sits 10 units to the right or left, 10 below for Front or 25 above for
            // Back, with the random offset on the other axis; any other direction spawns at the
            // hero.
            switch (direction)
            {
                case HeroMerchantController.Direction.Right:
                    projectile = Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(10f, randomDisplacementSpawn), Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Left:
                    projectile = Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(-10f, randomDisplacementSpawn), Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Front:
                    projectile = Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(randomDisplacementSpawn, -10f), Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Back:
                    projectile = Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(randomDisplacementSpawn, 25f), Quaternion.identity);
                    break;
                default:
                    projectile = Instantiate(projectilePrefab, heroMerchant.transform.position, Quaternion.identity);
                    break;
            }

            TrickWeaponProjectile trickWeaponProjectile = projectile.GetComponent<TrickWeaponProjectile>();
            // The third argument is the negation of isMainAttack, so it is false with the default.
            trickWeaponProjectile.InitializeProjectile(HeroMerchant.Instance, heroMerchant.heroMerchantController.heroDirection, !isMainAttack);

            trickWeaponProjectile.damageModifier = sporeProjectileDamagePercentOfAttack;

            // The projectile takes this effect's scale.
            projectile.transform.localScale = this.transform.localScale;

            projectile.GetComponent<HeroMerchantProjectile>().StartMove(timeToReachDestiny);

            // Hits from the projectile are credited to the trick weapon cached on apply.
            projectile.GetComponent<WeaponCollisionDetection>()._weapon = this.trickWeapon;

            return projectile;
        }

        void ApplyPercentualDamageToPlayer()
        {
            heroMerchant.DealDamageToPlayer((heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage) / 100, "Effect", HeroMerchant.DamageType.Self);
        }


        void EnableEffect()
        {
        }

        public void PlayerDamaged(float quantity, Enemy enemySource)
        {
            // Damage with no enemy source adds nothing; otherwise a VenomEffect is created from
            // the registered prefab on the attacking enemy.
            if (enemySource != null)
            {
                MoonlighterEffect.Create(PrefabRegister.Instance.GetPrefabByName("VenomEffect").GetComponent<MoonlighterEffect>(), enemySource.gameObject, heroMerchant.heroMerchantStats);
            }
        }

        void DisableEffect()
        {
            damageCall.Kill();
        }
#endregion
    }
}
