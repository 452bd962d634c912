/*
 * While applied, adds one shield point each time a dungeon is generated. Removal only
 * unsubscribes, so shield already granted stays. Here the active flag is set after the base call.
 */
using UnityEngine;

public class ArmorAmuletEffect : AmuletMoonlighterEffect {
    
	private HeroMerchant 	heroMerchant;
    [Range(0.0f, 1.0f)]
	public float 			percentMoreFallDamage;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant) {
		heroMerchant = merchant;
		DungeonGenerator.OnGeneratedDungeon += AddNewWillStatsWithAmuletStats; 

		base.ApplyToHeroMerchant (merchant);
        OnEffectEnabled();
    }

    protected override void RemoveFromHeroMerchant() {
		DungeonGenerator.OnGeneratedDungeon -= AddNewWillStatsWithAmuletStats; 

		base.RemoveFromHeroMerchant ();
        OnEffectDisabled();
    }

	private void AddNewWillStatsWithAmuletStats() {
		heroMerchant.heroMerchantStats.shield.Value += 1;
	}
}
