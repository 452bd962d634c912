/*
 * Adds a ghost projectile to each main attack of the trick weapon captured at apply time, at a
 * health cost. AttackUsed schedules UseAttack 0.1 seconds later. UseAttack deals the self-damage,
 * then launches the secondary projectile, set to pass through enemies, on the final combo hit, or
 * the normal projectile otherwise. CreateAndLaunchProjectile places the prefab beside the hero
 * according to facing, sets its damage modifier and gives it the weapon for collision handling.
 * DisableEffect unsubscribes and kills the pending call.
 */
using DG.Tweening;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class GhostGlovesWeaponEffect : TrickWeaponEffect
    {
        [Range(0f, 100f)] public float percentHealthDownToDamage;
        [Range(0f, 100f)] public float ghostProjectileDamagePercentOfAttack;
        
        HeroMerchant heroMerchant;
        private TrickWeapon trickWeapon;

        public GameObject ghostProjectile;
        public GameObject ghostSecundaryProjectile;
        public GameObject ghostAreaEffect;

        Tween damageCall;

        private GameObject lastProjectile;

        void Start()
        {
            heroMerchant = HeroMerchant.Instance;
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            heroMerchant = merchant;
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
                // Only the latest delayed call is stored, so DisableEffect cancels only that one;
                // the delay follows time scale.
                damageCall = DOVirtual.DelayedCall(0.1f, UseAttack, false);
            }
        }

        public override void Destroy()
        {
            Weapon.OnMainAttackUsed -= AttackUsed;
            DisableEffect();

            base.Destroy();
        }

        private void UseAttack()
        {
            //Damage player
            heroMerchant.DealDamageToPlayer(((int)heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage / 100)
                , $"Effect", HeroMerchant.DamageType.Self);

            // The final combo hit is when comboCounter equals maxComboCounter.
            if (heroMerchant.heroMerchantController.comboCounter == heroMerchant.heroMerchantController.maxComboCounter)
            {
                lastProjectile = CreateAndLaunchProjectile(ghostSecundaryProjectile, 1f);
                lastProjectile.GetComponent<TrickWeaponProjectile>().goTroughEnemies = true;
            }
            else
            {
                lastProjectile = CreateAndLaunchProjectile(ghostProjectile, 1f);
            }
        }

        /// <summary>
        /// The prefab must carry the TrickWeaponProjectile, HeroMerchantProjectile and
        /// WeaponCollisionDetection components that are read below; isMainAttack is passed to
        /// InitializeProjectile negated, and timeToReachDestiny goes to StartMove.
        /// </summary>
        public GameObject CreateAndLaunchProjectile(GameObject projectilePrefab, float timeToReachDestiny = 1f, bool isMainAttack = true)
        {
            GameObject projectileGO;
            // Unity's integer Range excludes its upper bound, so the jitter is a whole number from
            // -6 to 5.
            int valueBetween = Random.Range(-6, 6);
            // Spawns 10 units to the right or left, 10 units down for Front, or 25 units up for
            // Back, with the jitter on the other axis; e.g. facing Right with jitter 3 spawns at
            // hero + (10, 3). Any other direction spawns on the hero.
            switch (heroMerchant.heroMerchantController.heroDirection)
            {
                case HeroMerchantController.Direction.Right:
                    projectileGO = UnityEngine.Object.Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(10f, valueBetween), Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Left:
                    projectileGO = UnityEngine.Object.Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(-10f, valueBetween), Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Front:
                    projectileGO = UnityEngine.Object.Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(valueBetween, -10f), Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Back:
                    projectileGO = UnityEngine.Object.Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(valueBetween, 25f), Quaternion.identity);
                    break;
                default:
                    projectileGO = UnityEngine.Object.Instantiate(projectilePrefab, heroMerchant.transform.position, Quaternion.identity);
                    break;

            }
            
            TrickWeaponProjectile trickWeaponProjectile = projectileGO.GetComponent<TrickWeaponProjectile>();
            trickWeaponProjectile.InitializeProjectile(HeroMerchant.Instance, heroMerchant.heroMerchantController.heroDirection, !isMainAttack);
            // The modifier receives the inspector percentage as entered, from 0 to 100.
            trickWeaponProjectile.damageModifier = ghostProjectileDamagePercentOfAttack;
            // The projectile copies this effect object's scale.
            projectileGO.transform.localScale = this.transform.localScale;

            projectileGO.GetComponent<HeroMerchantProjectile>().StartMove(timeToReachDestiny);
            projectileGO.GetComponent<WeaponCollisionDetection>()._weapon = trickWeapon;
            return projectileGO;
        }

        /// <summary>
        /// Does nothing when no ghostAreaEffect is set. Otherwise it moves this effect object to
        /// pos and parents the playing particle system to it, so the visual is destroyed along with
        /// this object.
        /// </summary>
        public void InstantiateGhostProjectileHitVisualEffect(Vector3 pos)
        {
            if (ghostAreaEffect != null)
            {
                this.transform.position = pos;
                GameObject visualEffectGO = GameObject.Instantiate(ghostAreaEffect, pos, Quaternion.identity);
                visualEffectGO.GetComponent<ParticleSystem>().Play();
                visualEffectGO.transform.parent = this.transform;
            }
        }

        private void EnableEffect()
        {
            
        }

        /// <summary>
        /// Destroy unsubscribes before calling this; removing a handler that is not subscribed has
        /// no effect in C#.
        /// </summary>
        private void DisableEffect()
        {
            Weapon.OnMainAttackUsed -= AttackUsed;
            damageCall.Kill();
        }
    }
}
