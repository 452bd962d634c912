/*
 * Lowers the hero's defense by a share of base-plus-gear defense when applied, and adds the stored
 * amount back on removal. The penalty is not recomputed on gear changes, and no drop logic runs in
 * this class.
 */
using UnityEngine;
using System.Collections.Generic;

public class LuckAmuletEffect : AmuletMoonlighterEffect {
    
	private HeroMerchant 	heroMerchant;
    [Range(0.0f, 1.0f)]
	public float 			effectDefenseToSubstractPercent;
    [Range(0.0f, 1.0f)]
    public float 			moreDropFromEnemiesPercent;
	private float 			willDefenseWithModifiers;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant) {
		heroMerchant = merchant;
		AddNewWillStatsWithAmuletStats ();
		
		base.ApplyToHeroMerchant (merchant);
    }

    protected override void RemoveFromHeroMerchant() {
		SubstractNewWillStatsWithAmuletStats ();

		base.RemoveFromHeroMerchant ();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
    }

	private void AddNewWillStatsWithAmuletStats() {
		willDefenseWithModifiers = Constants.GetFloat ("kBaseDefense");
		List<ItemStack> armorPieces = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();
		for (int i = 0; i < armorPieces.Count; i++) {
			if (armorPieces [i] != null) {
				willDefenseWithModifiers += armorPieces [i].Equipment.GetEquipmentStats ().modificator.armor;
			}
		}

		// Example: base defense 10 plus gear 6 at 0.25 removes 4 defense, and the same 4 is
		// restored on removal even if gear changed in between.
		willDefenseWithModifiers *= effectDefenseToSubstractPercent;
		heroMerchant.heroMerchantStats.defense.Value -= willDefenseWithModifiers;

		OnEffectEnabled ();
	}

	private void SubstractNewWillStatsWithAmuletStats() {
		heroMerchant.heroMerchantStats.defense.Value += willDefenseWithModifiers;

		OnEffectDisabled ();
	}
}
