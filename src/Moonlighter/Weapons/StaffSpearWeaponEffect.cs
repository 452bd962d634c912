/*
 * Trick weapon effect that, while applied, takes a share of the hero's max health 0.1 s after each
 * main attack of the equipped trick weapon and launches one fire projectile toward the hero's
 * facing direction. It uses the secondary prefab when the combo counter is at its maximum. Before
 * spawning, a raycast from the hero toward the target point looks for obstacle or boundary
 * colliders. When something blocks the line, the projectile appears at the hit point and is made
 * to hit at once instead of moving. Each launch also plays a directional sprite animation on the
 * next renderer in a round-robin pool. RemoveFromHeroMerchant and Destroy kill any pending delayed
 * call.
 */
using DG.Tweening;
using Moonlighter.Weapons;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class StaffSpearWeaponEffect : TrickWeaponEffect
    {
        /// <summary>
        /// Percent of max health taken as self-damage per attack; 25 on a max of 120 takes 30.
        /// </summary>
        [Range(0f, 100f)]
        public float percentHealthDownToDamage;
        [Range(0f, 100f)]
        public float fireProjectileDamagePercentOfAttack;

        private HeroMerchant heroMerchant;
        /// <summary>
        /// Weapon equipped on apply; only its main attacks trigger the effect, and projectile hits
        /// are credited to it.
        /// </summary>
        private TrickWeapon trickWeapon;

        public GameObject fireProjectile;
        public GameObject fireSecundaryProjectile;

        public SpriteAnimationData trickEffectDown;
        public SpriteAnimationData trickEffectLeft;
        public SpriteAnimationData trickEffectRight;
        public SpriteAnimationData trickEffectUp;
        /// <summary>
        /// Pool of renderers used in turn for the trick animation, so several animations can play
        /// at once.
        /// </summary>
        public SpriteRenderer[] trickEffectRenderers;
        /// <summary>
        /// Particle prefab spawned by InstantiateFireProjectileHitVisualEffect; when null, that
        /// method does nothing.
        /// </summary>
        public GameObject fireAreaEffect;

        Tween damageCall;

        /// <summary>
        /// Index of the next renderer to use in trickEffectRenderers; wraps back to 0.
        /// </summary>
        private int _spriteAnimationIndex;

        private GameObject lastFireProjectile;

#region unity methods

        void Start()
        {
            heroMerchant = HeroMerchant.Instance;
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            this.heroMerchant = merchant;
            this.trickWeapon = (heroMerchant.heroMerchantController.currentEquippedWeapon as TrickWeapon);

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
#endregion

#region main methods

        public void AttackUsed(Weapon weapon)
        {
            if (weapon is TrickWeapon && weapon == trickWeapon)
            {
                // Each matching attack replaces damageCall, so DisableEffect can kill only the
                // latest pending call.
                damageCall = DOVirtual.DelayedCall(.1f, UseStaffAttack);
            }
        }

        public override void Destroy()
        {
            // Kills the pending call before the base destroy, so it cannot fire on a destroyed
            // effect.
            DisableEffect();
            base.Destroy();
        }

        void UseStaffAttack()
        {
            // Self-damage is max health times percent over 100, taken before the projectile is
            // spawned.
            heroMerchant.DealDamageToPlayer((heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToDamage) / 100, "StaffSpearEffect", HeroMerchant.DamageType.Self);
            if (heroMerchant.heroMerchantController.comboCounter == heroMerchant.heroMerchantController.maxComboCounter)
            {
                lastFireProjectile = CreateAndLaunchProjectile(fireSecundaryProjectile);
            }
            else
            {
                lastFireProjectile = CreateAndLaunchProjectile(fireProjectile);
            }
        }

        private bool IsThereAnObstacleInTheFront(Vector3 target, out Vector2 hitPosition)
        {
            // Shift binds tighter than |, so the mask is the OR of the two named layer bits.
            int obstaclesLayer = 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("LevelBoundary");
            var heroPosition = heroMerchant.transform.position;
            Vector3 direction = target - heroPosition;
            // The ray starts at the hero and reaches exactly as far as the target, so obstacles
            // beyond the spawn point are not counted.
            var raycastHit = Physics2D.Raycast(heroPosition, direction, Vector2.Distance(heroPosition, target), obstaclesLayer);

            // hitPosition is zero whenever no collider is hit; callers use it only when the method
            // returns true.
            hitPosition = Vector2.zero;

            if (!raycastHit)
            {
                return false;
            }

            hitPosition = raycastHit.point;
            return true;
        }

        public GameObject CreateAndLaunchProjectile(GameObject projectilePrefab, float timeToReachDestiny = 1, bool isMainAttack = true)
        {
            // Integer Random.Range excludes its max, giving an offset of -4 to 3.
            var randomDisplacementSpawn = Random.Range(-4, 4);
            Vector3 pos = Vector3.zero;
            SpriteAnimationData trickEffectAnimationData = trickEffectLeft;
            Vector3 incrementalVector = Vector3.zero;
            Vector2 hitPosition = Vector2.zero;
            bool obstacledOnSight = false;


            var direction = heroMerchant.heroMerchantController.heroDirection;
            // Offsets from the hero: Right (40, r - 3), Left (-40, r - 3), Front (r, -45), Back
            // (r, 35); with r = -4 facing Right, the target is 40 right and 7 down.
            switch (direction)
            {
                case HeroMerchantController.Direction.Right:
                    incrementalVector = heroMerchant.transform.position + new Vector3(40f, randomDisplacementSpawn - 3f);
                    obstacledOnSight = IsThereAnObstacleInTheFront(incrementalVector, out hitPosition);
                    pos = incrementalVector;
                    trickEffectAnimationData = trickEffectRight;
                    break;
                case HeroMerchantController.Direction.Left:
                    incrementalVector = heroMerchant.transform.position + new Vector3(-40f, randomDisplacementSpawn - 3f);
                    obstacledOnSight = IsThereAnObstacleInTheFront(incrementalVector, out hitPosition);
                    pos = incrementalVector;
                    trickEffectAnimationData = trickEffectLeft;
                    break;
                case HeroMerchantController.Direction.Front:
                    incrementalVector = heroMerchant.transform.position + new Vector3(randomDisplacementSpawn, -45f);
                    obstacledOnSight = IsThereAnObstacleInTheFront(incrementalVector, out hitPosition);
                    pos = incrementalVector;
                    trickEffectAnimationData = trickEffectDown;
                    break;
                case HeroMerchantController.Direction.Back:
                    incrementalVector = heroMerchant.transform.position + new Vector3(randomDisplacementSpawn, 35f);
                    obstacledOnSight = IsThereAnObstacleInTheFront(incrementalVector, out hitPosition);
                    pos = incrementalVector;
                    trickEffectAnimationData = trickEffectUp;
                    break;
                default:
                    // Any other direction uses the Right offset with the Left animation.
                    incrementalVector = heroMerchant.transform.position + new Vector3(40f, randomDisplacementSpawn - 3f);
                    obstacledOnSight = IsThereAnObstacleInTheFront(incrementalVector, out hitPosition);
                    pos = incrementalVector;
                    trickEffectAnimationData = trickEffectLeft;
                    break;
            }

            // When blocked, the spawn point ends up at the hit point on the obstacle.
            if (obstacledOnSight)
            {
                // Keeps the original z and takes only x and y from the 2D hit point.
                pos = new Vector3(hitPosition.x, hitPosition.y, pos.z);
            }

            var projectile = Instantiate(projectilePrefab, pos, Quaternion.identity);
            //add visual effect
            var trickEffectRenderer = trickEffectRenderers[_spriteAnimationIndex];
            // Round-robin step: with three renderers, successive launches use 0, 1, 2, 0, and so
            // on.
            _spriteAnimationIndex = (_spriteAnimationIndex + 1) % trickEffectRenderers.Length;
            // Animate the new instance
            trickEffectAnimationData.PlayOnSpriteRenderer(trickEffectRenderer).OnComplete(() => {
                // Reset the renderer after completion
                trickEffectRenderer.sprite = null;
            });


            TrickWeaponProjectile trickWeaponProjectile = projectile.GetComponent<TrickWeaponProjectile>();
            trickWeaponProjectile.InitializeProjectile(HeroMerchant.Instance, heroMerchant.heroMerchantController.heroDirection, !isMainAttack);

            // The projectile's damage modifier is set from this effect's percent field.
            trickWeaponProjectile.damageModifier = fireProjectileDamagePercentOfAttack;

            projectile.transform.localScale = this.transform.localScale;

            if (obstacledOnSight)
            {
                // The zero-delay call runs on a later tween update, after this method has set the
                // collision weapon; it calls Hit with no target, and the projectile is never
                // moved.
                DOVirtual.DelayedCall(0f, () =>
                {
                    projectile.GetComponent<TrickWeaponProjectile>().Hit(null);
                }, true);
            }
            else
            {
                // Projectiles with a clear path travel for timeToReachDestiny, which defaults to
                // 1.
                projectile.GetComponent<HeroMerchantProjectile>().StartMove(timeToReachDestiny);
            }

            projectile.GetComponent<WeaponCollisionDetection>()._weapon = this.trickWeapon;

            return projectile;
        }


        public void InstantiateFireProjectileHitVisualEffect(Vector3 pos)
        {
            if (fireAreaEffect != null)
            {
                // The effect object itself moves to pos, and the spawned particles become its
                // children, so they follow it afterwards.
                transform.position = pos;
                var areaEffect = Instantiate(fireAreaEffect, pos, Quaternion.identity);
                areaEffect.GetComponent<ParticleSystem>().Play();
                areaEffect.transform.parent = this.transform;
            }
        }

        void EnableEffect()
        {
        }

        void DisableEffect()
        {
            // Called from RemoveFromHeroMerchant and Destroy, so a queued self-damage call cannot
            // fire once the effect is gone.
            damageCall.Kill();
        }
#endregion
    }
}
