/*
 * Trades player damage for familiar damage: the IModifyPlayerDamage and IModifyFamiliarDamage
 * methods each return a percentage of the incoming damage as an extra amount. With the defaults,
 * 100 player damage yields −25 extra and 100 familiar damage yields +100, which doubles it.
 */
using Sirenix.OdinInspector;

namespace Moonlighter.DLC.WandererDungeon
{
    public class FamiliarAmuletEffect : AmuletMoonlighterEffect, IModifyPlayerDamage, IModifyFamiliarDamage
    {
        /// <summary>
        /// Both modifiers are percentages, and negative values reduce damage.
        /// </summary>
        [BoxGroup("Damage Modifiers")]
        public float extraPlayerDamage = -25f;
        [BoxGroup("Damage Modifiers")]
        public float extraFamiliarDamage = 100f;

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
            return actualAppliedDamage * extraPlayerDamage * (1f / 100f);
        }

        public float GetFamiliarExtraDamageValue(float actualAppliedDamage)
        {
            return actualAppliedDamage * extraFamiliarDamage * (1f / 100f);
        }
    }
}
