/*
 * Adds a delayed slam and a room-wide confusion to the combo of the trick weapon captured at apply
 * time. Every main attack of that weapon except at combo count 1 schedules a slam half a second
 * later. The slam is self-damage outside town, damage to every enemy in the current room and a
 * camera shake. At combo count 2, a main attack also schedules confusion of all room enemies one
 * second later. DisableEffect unsubscribes the handler.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class MorningStarWeaponEffect : TrickWeaponEffect
    {
        [Range(0f, 100f)] public float percentHealthDownToDamage;
        [Range(0f, 100f)] public float percentDamage;
        HeroMerchant heroMerchant;
        private TrickWeapon trickWeapon;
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
                // These delayed calls are not stored, so this class cannot cancel them once they
                // are scheduled.
                if (heroMerchant.heroMerchantController.comboCounter != 1)
                {
                    // Damage player
                    DOVirtual.DelayedCall(0.5f, ApplyPercentualDamageToPlayerAndCreateSlam, false);
                }
            }

            // This check is outside the weapon test, so it fires for any weapon's main attack
            // while comboCounter is 2.
            if (heroMerchant.heroMerchantController.comboCounter == 2)
            {
                DOVirtual.DelayedCall(1.0f, ConfuseAllEnemiesInRoom, false);
            }
        }

        private void ApplyPercentualDamageToPlayerAndCreateSlam()
        {
            // In town the hero takes no self-damage, but the enemy damage and the shake below
            // still run.
            if(!GameManager.Instance.IsTownSceneLoaded())
            {
                // Here the percentage is divided first: max health 200 at 10 percent costs 200 *
                // 0.1 = 20.
                heroMerchant.DealDamageToPlayer(((int)heroMerchant.heroMerchantStats.currentHealth.maxValue * (percentHealthDownToDamage / 100)), $"MorningStarEffect", HeroMerchant.DamageType.Self);
            }

            // Looping over a copy keeps the loop valid if damaging an enemy changes the room's
            // list.
            List<Enemy> enemies = new List<Enemy>(DungeonManager.Instance.currentDungeonRoom.roomEnemies);
            if (enemies != null)
            {
                foreach (var enemyToDamage in enemies)
                {
                    // Each enemy takes strength * percentDamage / 100, e.g. strength 40 at 25
                    // percent deals 10.
                    enemyToDamage.DealDamageToEnemy((HeroMerchant.Instance.heroMerchantStats.strength.Value * (percentDamage / 100)), null);
                }
            }

            CameraManager.Instance.Rumble(Constants.GetFloat("golemHeadCrashScreenShakeTime"),
                Constants.GetFloat("golemHeadCrashScreenShakeValue"), Random.insideUnitSphere.normalized, Constants.GetInt("golemKingAttacksShakeVibration"));

        }

        public void ConfuseAllEnemiesInRoom()
        {
            // Confuses every enemy in the current room for the fixed 2.333 passed in.
            DungeonManager.Instance.currentDungeonRoom.ApplyConfusionEffectToAllEnemies(2.333f);
        }

        private void EnableEffect()
        {
            Debug.Log("Enabling Morning Star Weapon Effect");
        }

        private void DisableEffect()
        {
            Debug.Log("Desabling Morning Star Weapon Effect");
            Weapon.OnMainAttackUsed -= AttackUsed;

            base.CancelInvoke("ApplyPercentualDamageToPlayer");
        }
    }
}
