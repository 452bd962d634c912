/*
 * Raises the hero's max health by a share of base health plus gear health on apply, and removes
 * that stored amount on removal; current health is untouched.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnergyFluxAmuletEffect : AmuletMoonlighterEffect {
    
	private HeroMerchant 	heroMerchant;
    [Range(0.0f, 1.0f)]
	public float 			effectHealthToAddPercent;
	private float 			willHealthWithModifiers;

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
		List<ItemStack> armorPieces = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();
		for (int i = 0; i < armorPieces.Count; i++) {
			if (armorPieces [i] != null) {
				willHealthWithModifiers += armorPieces [i].Equipment.GetEquipmentStats ().modificator.health;
			}
		}

		// Example: base 100 plus gear 40 at 0.1 adds 14 to max health.
		willHealthWithModifiers *= effectHealthToAddPercent;
		heroMerchant.heroMerchantStats.currentHealth.maxValue += willHealthWithModifiers;

		OnEffectEnabled ();
	}

	private void SubstractNewWillStatsWithAmuletStats() {
		heroMerchant.heroMerchantStats.currentHealth.maxValue -= willHealthWithModifiers;

		OnEffectDisabled ();
	}

    public override void OnSetChange() {
        // Takes back the old bonus if one is active, then adds one recomputed from the current
        // gear, so a gear change never leaves two bonuses stacked. If the effect was inactive,
        // this call applies it.
        if (isEffectActive) {
            SubstractNewWillStatsWithAmuletStats();
        }
        AddNewWillStatsWithAmuletStats();
    }
}
