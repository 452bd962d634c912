/*
 * Raises max health by a share of base-plus-gear health and lowers defense by a share of
 * base-plus-gear defense as soon as it is applied; removal reverses both. The stored amounts let
 * removal undo exactly what was applied. With no OnSetChange override, they are not recomputed
 * when gear changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarnivorousMutaeAmuletEffect : AmuletMoonlighterEffect {
    
	private HeroMerchant 	heroMerchant;
    [Range(0.0f, 1.0f)]
	public float 			effectHealthToAddPercent;
    [Range(0.0f, 1.0f)]
	public float 			effectDefenseToSubstractPercent;
	private float 			willHealthWithModifiers;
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

	private void AddNewWillStatsWithAmuletStats () {
		willHealthWithModifiers = Constants.GetFloat ("kBaseHealth");
		willDefenseWithModifiers = Constants.GetFloat ("kBaseDefense");
		List<ItemStack> armorPieces = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();
		for (int i = 0; i < armorPieces.Count; i++) {
			// Null entries in the gear list are skipped.
			if (armorPieces [i] != null) {
				willHealthWithModifiers += armorPieces [i].Equipment.GetEquipmentStats ().modificator.health;
				willDefenseWithModifiers += armorPieces [i].Equipment.GetEquipmentStats ().modificator.armor;
			}
		}

		// Example: base health 100 plus gear 20 at 0.25 adds 30 to max health; current health
		// itself is not changed here.
		willHealthWithModifiers *= effectHealthToAddPercent;
		willDefenseWithModifiers *= effectDefenseToSubstractPercent;
		heroMerchant.heroMerchantStats.currentHealth.maxValue += willHealthWithModifiers;
		heroMerchant.heroMerchantStats.defense.Value -= willDefenseWithModifiers;

		OnEffectEnabled ();
	}

	private void SubstractNewWillStatsWithAmuletStats() {
		heroMerchant.heroMerchantStats.currentHealth.maxValue -= willHealthWithModifiers;
		heroMerchant.heroMerchantStats.defense.Value += willDefenseWithModifiers;

		OnEffectDisabled ();
	}
}
