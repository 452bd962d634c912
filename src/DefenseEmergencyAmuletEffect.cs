/*
 * Adds a share of the hero's base-plus-gear defense while current health is below a share of max
 * health, and removes it when health climbs back. It listens to health updates from apply until
 * removal and checks the current health right away. The bonus is computed when health crosses the
 * threshold and is not refreshed on gear changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefenseEmergencyAmuletEffect : AmuletMoonlighterEffect {

    [Range(0.0f, 1.0f)]
	public float 			effectDefenseToAddPercent;
	[Range(0.0f, 1.0f)]
	public float 			percentHelathDownToApplyEffect;

	private HeroMerchant 	heroMerchant;
	private float 			willDefenseWithModifiers;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant) {
		heroMerchant = merchant;
		heroMerchant.heroMerchantStats.currentHealth.OnStateUpdated += CurrentHealth_OnStateUpdated; 
		CurrentHealth_OnStateUpdated ((float)heroMerchant.heroMerchantStats.currentHealth.Value);

		base.ApplyToHeroMerchant (merchant);
    }

	private void CurrentHealth_OnStateUpdated (float currentHealth) {
		// Example: max 80 and percent 0.25 give a threshold of 20, so health 19 adds the bonus and
		// 20 or more removes it. The isEffectActive checks stop double adds or removals.
		if (!isEffectActive && currentHealth < heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHelathDownToApplyEffect) {
			AddNewWillStatsWithAmuletStats ();
		} else if (isEffectActive && currentHealth >= heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHelathDownToApplyEffect) {
			SubstractNewWillStatsWithAmuletStats ();
		}
	}

    protected override void RemoveFromHeroMerchant() {
		heroMerchant.heroMerchantStats.currentHealth.OnStateUpdated -= CurrentHealth_OnStateUpdated; 
		// Only an active bonus is undone, and undoing it also raises the disabled event.
		if (isEffectActive) {
			SubstractNewWillStatsWithAmuletStats ();
		}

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

		willDefenseWithModifiers *= effectDefenseToAddPercent;
		heroMerchant.heroMerchantStats.defense.Value += willDefenseWithModifiers;
		OnEffectEnabled ();
	}

	private void SubstractNewWillStatsWithAmuletStats() {
		heroMerchant.heroMerchantStats.defense.Value -= willDefenseWithModifiers;
		OnEffectDisabled ();
	}
}
