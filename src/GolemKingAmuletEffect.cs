/*
 * Trades speed for max health. On apply it adds a share of base-plus-gear health to max health and
 * subtracts a share of base-plus-gear speed. Both amounts are stored so removal restores exactly
 * those values.
 */
using UnityEngine;
using System.Collections.Generic;

public class GolemKingAmuletEffect : AmuletMoonlighterEffect {
    
	private HeroMerchant 	heroMerchant;
    [Range(0.0f, 1.0f)]
	public float 			effectHealthToAddPercent;
    [Range(0.0f, 1.0f)]
	public float 			effectSpeedToSubstractPercent;
	private float 			willHealthWithModifiers;
	private float 			willSpeedWithModifiers;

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
		willHealthWithModifiers = Constants.GetFloat ("kBaseHealth");
		willSpeedWithModifiers = Constants.GetFloat ("kBaseSpeed");
		List<ItemStack> armorPieces = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();
		// Null entries in the gear list are skipped.
		for (int i = 0; i < armorPieces.Count; i++) {
			if (armorPieces [i] != null) {
				willHealthWithModifiers += armorPieces [i].Equipment.GetEquipmentStats ().modificator.health;
				willSpeedWithModifiers += armorPieces [i].Equipment.GetEquipmentStats ().modificator.speed;
			}
		}

		willHealthWithModifiers *= effectHealthToAddPercent;
		// Example: base speed 5 plus gear 1 at 0.2 removes 1.2 speed, while base health 100 plus
		// gear 20 at 0.3 adds 36 max health.
		willSpeedWithModifiers *= effectSpeedToSubstractPercent;
		heroMerchant.heroMerchantStats.currentHealth.maxValue += willHealthWithModifiers;
		heroMerchant.heroMerchantStats.speed.Value -= willSpeedWithModifiers;

		OnEffectEnabled ();
	}

	private void SubstractNewWillStatsWithAmuletStats() {
		heroMerchant.heroMerchantStats.currentHealth.maxValue -= willHealthWithModifiers;
		heroMerchant.heroMerchantStats.speed.Value += willSpeedWithModifiers;

		OnEffectDisabled ();
	}

    public override void OnSetChange() {
        // Recomputes after a gear change: removes the stored amounts if active, then applies fresh
        // ones, which also enables the effect if it was inactive.
        if (isEffectActive) {
            SubstractNewWillStatsWithAmuletStats();
        }
        AddNewWillStatsWithAmuletStats();
    }
}
