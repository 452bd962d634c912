/*
 * Makes the hero take more damage from enemies in exchange for healing on combo hits.
 * GetEnemyExtraDamageValue returns the extra damage as a percentage of the incoming amount. While
 * the effect is applied, any enemy damage event raised when the hero's combo counter is exactly 3
 * heals the hero by a percentage of its strength.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class LifeDrainAmuletEffect : AmuletMoonlighterEffect, IModifyEnemyDamage
    {
        [BoxGroup("Life drain Properties")]
        [PropertyTooltip("How much x% of extra damage receives Will")]
        public float increasedDamagePercent = 15f;
        [BoxGroup("Life drain Properties")]
        [PropertyTooltip("How much x% of extra damage receives Will")]
        public float stolenHealthPercent = 10f;

        protected override void ApplyToHeroMerchant(HeroMerchant merchant)
        {
            base.ApplyToHeroMerchant(merchant);
            Enemy.OnEnemyRecivesDamage += Weapon_OnAttackHitEvent;

            OnEffectEnabled();
        }

        protected override void RemoveFromHeroMerchant()
        {
            Enemy.OnEnemyRecivesDamage -= Weapon_OnAttackHitEvent;

            OnEffectDisabled();
        }

        void Weapon_OnAttackHitEvent(Enemy enemy, float damage, Enemy.EnemyDamageReceivedType damageType)
        {
            if (HeroMerchant.Instance.heroMerchantController.comboCounter == 3)
            {
                // For example, strength 40 with stolenHealthPercent 10 heals 4; the heal depends
                // on strength, not on the damage dealt.
                float healthToRecover = ((float)HeroMerchant.Instance.heroMerchantStats.strength.Value) * stolenHealthPercent * (1f / 100f);

                HeroMerchantStats heroMerchantStats = HeroMerchant.Instance.heroMerchantStats;
                // The previous variableStat flag is saved and put back, so it is set only for this
                // health change.
                bool variableStat = heroMerchantStats.currentHealth.variableStat;
                heroMerchantStats.currentHealth.variableStat = true;
                heroMerchantStats.currentHealth.Value += healthToRecover;
                heroMerchantStats.currentHealth.variableStat = variableStat;
            }
        }

        public float GetEnemyExtraDamageValue(float actualAppliedDamage, HeroMerchant.DamageType damageType)
        {
            // With the default 15, 100 incoming damage adds 15.
            return actualAppliedDamage * increasedDamagePercent * (1f / 100f);
        }
    }
}
