/*
 * Fires an extra projectile when the hero uses the final attack of a combo at full health with any
 * weapon other than a bow. Applying subscribes Weapon_OnAttackUsed to the main and secondary
 * attack-used events. After a per-weapon delay, it calls CreateAndLaunchProjectile, which spawns
 * the prefab near the hero on the facing side, initialises it with the hero and direction, and
 * starts its move. heroMerchant is cached in Start, so a launch needs Start to have run first.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class HeroRingAmuletEffect : AmuletMoonlighterEffect
    {
        [BoxGroup("Projectile"), PropertyTooltip("A reference to the projectile Will shoots")]
        public GameObject projectile;
        [BoxGroup("Projectile")]
        public float speed;
        [BoxGroup("Projectile")]
        public float knockbackDistance;
        [BoxGroup("Projectile")]
        public float knockbackDuration;

        /// <summary>
        /// Cached from HeroMerchant.Instance in Start and used for the facing direction and spawn
        /// position in CreateAndLaunchProjectile.
        /// </summary>
        private HeroMerchant heroMerchant;
        /// <summary>
        /// Holds the projectile most recently spawned by the delayed call.
        /// </summary>
        private GameObject lastProjectile;

        private List<Enemy> _enemiesHit = new List<Enemy>();

        private void Start()
        {
            heroMerchant = HeroMerchant.Instance;
        }

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            base.ApplyToHeroMerchant(merchant);
            Weapon.OnMainAttackUsed += Weapon_OnAttackUsed;
            Weapon.OnSecondaryAttackUsed += Weapon_OnAttackUsed;

            OnEffectEnabled();
        }

        protected override void RemoveFromHeroMerchant()
        {
            base.RemoveFromHeroMerchant();
            Weapon.OnMainAttackUsed -= Weapon_OnAttackUsed;
            Weapon.OnSecondaryAttackUsed -= Weapon_OnAttackUsed;

            OnEffectDisabled();
        }


        private void Weapon_OnAttackUsed(Weapon weapon)
        {
            // For example, with maxComboCounter 3, an attack used while comboCounter is 2 gives 3
            // and fires; any earlier attack in the combo does not.
            int comboCounter = HeroMerchant.Instance.heroMerchantController.comboCounter + 1;// Add 1 as the combo is not used: current + usage = combo
            int maxComboCounter = HeroMerchant.Instance.heroMerchantController.maxComboCounter;
            if (comboCounter == maxComboCounter)
            {
                float currentHealth = (float)HeroMerchant.Instance.heroMerchantStats.currentHealth.Value;
                float maxHealth = (float)HeroMerchant.Instance.heroMerchantStats.currentHealth.maxValue;
                // Exact float equality: any missing health, however small, blocks the projectile.
                if (currentHealth == maxHealth)
                {
                    WeaponEquipmentMaster.WeaponType weaponType = weapon.weaponMaster.weaponType;
                    if (weaponType != WeaponEquipmentMaster.WeaponType.Bow)
                    {
                        // Delay before spawning, chosen by weapon type; types not listed keep 0
                        // and spawn at once.
                        float timeToDelay = 0f;
                        switch (weaponType)
                        {
                            case WeaponEquipmentMaster.WeaponType.Spear:
                                timeToDelay = 0.1f;
                                break;
                            case WeaponEquipmentMaster.WeaponType.BigSword:
                                timeToDelay = 0.3f;
                                break;
                            case WeaponEquipmentMaster.WeaponType.Gloves:
                                timeToDelay = 0.2f;
                                break;
                            case WeaponEquipmentMaster.WeaponType.ShortSword:
                                timeToDelay = 0.1f;
                                break;
                        }

                        // DOTween runs the callback after timeToDelay seconds, so the spawn uses
                        // the hero's position and facing at that later moment, not at the time of
                        // the attack.
                        DOVirtual.DelayedCall(timeToDelay, () =>
                        {
                            lastProjectile = CreateAndLaunchProjectile(projectile);
                        });
                    }
                }
            }
        }

        public GameObject CreateAndLaunchProjectile(GameObject projectilePrefab, float timeToReachDestiny = 1f, bool isMainAttack = true)
        {
            GameObject spawnedProjectile;

            HeroMerchantController.Direction heroDirection = heroMerchant.heroMerchantController.heroDirection;

            // Each facing gets its own offset from the hero's position; an unlisted direction
            // spawns exactly on the hero.
            switch (heroDirection)
            {
                case HeroMerchantController.Direction.Right:
                    spawnedProjectile = Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(10, 0), Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Left:
                    spawnedProjectile = Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(-10, 0), Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Front:
                    spawnedProjectile = Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(0, -10), Quaternion.identity);
                    break;
                case HeroMerchantController.Direction.Back:
                    spawnedProjectile = Instantiate(projectilePrefab, heroMerchant.transform.position + new Vector3(0, 25), Quaternion.identity);
                    break;
                default:
                    spawnedProjectile = Instantiate(projectilePrefab, heroMerchant.transform.position, Quaternion.identity);
                    break;
            }

            HeroMerchantProjectile spawnedHeroProjectile = spawnedProjectile.GetComponent<HeroMerchantProjectile>();
            // The projectile gets the hero and the current facing; the third argument is the
            // negation of isMainAttack, so the default call passes false.
            spawnedHeroProjectile.InitializeProjectile(HeroMerchant.Instance, heroMerchant.heroMerchantController.heroDirection, !isMainAttack);
            // Copies this effect object's scale onto the projectile.
            spawnedProjectile.transform.localScale = transform.localScale;
            // timeToReachDestiny defaults to 1, and Weapon_OnAttackUsed always uses that default.
            spawnedHeroProjectile.StartMove(timeToReachDestiny);

            return spawnedProjectile;
        }
    }
}
