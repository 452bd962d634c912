/*
 * Adds bonus player damage while the hero's health is at or below a set fraction of its maximum.
 * GetPlayerExtraDamageValue, from IModifyPlayerDamage, reads current and max health from the
 * HeroMerchant singleton on each call and returns only the extra amount, not the total.
 */
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class EmergencyDamageAmuletEffect : AmuletMoonlighterEffect, IModifyPlayerDamage
    {
        [Space, Header("Specific variable"), Tooltip("At which % of Will's health this effect starts. Default: 0.35")]
        public float effectStartsAtThisPercent = 0.35f;
        [Tooltip("How much % of extra damage Will does when the effect is active")]
        public float extraDamagePercent = 0.1f;

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            OnEffectEnabled();

            base.ApplyToHeroMerchant(merchant);
        }

        protected override void RemoveFromHeroMerchant()
        {
            OnEffectDisabled();

            base.RemoveFromHeroMerchant();
        }


        public float GetPlayerExtraDamageValue(float actualAppliedDamage, Enemy.EnemyDamageReceivedType damageType)
        {
            HeroMerchantStats merchantStats = HeroMerchant.Instance.heroMerchantStats;

            float currentHealth = (float)merchantStats.currentHealth.Value;
            float maxHealth = (float)merchantStats.currentHealth.maxValue;

            // For example, 30 of 100 health gives 0.3, which is at or below the default 0.35
            // threshold.
            float healthPercent = currentHealth / maxHealth;

            if (healthPercent <= effectStartsAtThisPercent)
            {
                // Returns just the bonus: with extraDamagePercent 0.1 and 50 damage, 1.1 × 50 − 50
                // = 5.
                return ((extraDamagePercent + 1) * actualAppliedDamage) - actualAppliedDamage;
            }

            return 0f;
        }
    }
}
