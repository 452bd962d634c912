/*
 * Adds a share of the hero's base-plus-gear strength while current health is below a share of max
 * health, and takes it back when health recovers. Applying subscribes to health updates and checks
 * the current value at once. Removal unsubscribes and undoes any active bonus.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackEmergencyAmuletEffect : AmuletMoonlighterEffect {

    [Range(0.0f, 1.0f)]
	public float 			effectAttackToAddPercent;
	[Range(0.0f, 1.0f)]
	public float 			percentHealthDownToApplyEffect;

	private HeroMerchant 	heroMerchant;
	private float 			willAttackWithModifiers;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant) {
		heroMerchant = merchant;
		heroMerchant.heroMerchantStats.currentHealth.OnStateUpdated += CurrentHealth_OnStateUpdated; 
		CurrentHealth_OnStateUpdated ((float)heroMerchant.heroMerchantStats.currentHealth.Value);

		base.ApplyToHeroMerchant (merchant);
    }

	private void CurrentHealth_OnStateUpdated (float currentHealth) {
		// Example: max 100 and percent 0.3 give a threshold of 30, so health 29 adds the bonus and
		// 30 or more removes it. The isEffectActive checks stop the bonus from stacking on
		// repeated updates.
		if (!isEffectActive && currentHealth < heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToApplyEffect) {
			AddNewWillStatsWithAmuletStats ();
		} else if (isEffectActive && currentHealth >= heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToApplyEffect) {
			SubstractNewWillStatsWithAmuletStats ();
		}
	}

    protected override void RemoveFromHeroMerchant() {
		heroMerchant.heroMerchantStats.currentHealth.OnStateUpdated -= CurrentHealth_OnStateUpdated; 
		if (isEffectActive) {
			SubstractNewWillStatsWithAmuletStats ();
		} 
        OnEffectDisabled();

		base.RemoveFromHeroMerchant ();
    }

    protected override void OnDestroy() {
        base.OnDestroy();
    }

	private void AddNewWillStatsWithAmuletStats() {
		willAttackWithModifiers = Constants.GetFloat ("kBaseStrength");
		List<ItemStack> armorPieces = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();
		for (int i = 0; i < armorPieces.Count; i++) {
			if (armorPieces [i] != null) {
				willAttackWithModifiers += armorPieces [i].Equipment.GetEquipmentStats ().modificator.strength;
			}
		}

		// The amount is stored so removal subtracts exactly what was added; for example, base 10
		// plus gear 5 at 0.2 adds 3.
		willAttackWithModifiers *= effectAttackToAddPercent;
		heroMerchant.heroMerchantStats.strength.Value += willAttackWithModifiers;
		OnEffectEnabled ();
	}

	private void SubstractNewWillStatsWithAmuletStats() {
		heroMerchant.heroMerchantStats.strength.Value -= willAttackWithModifiers;
		OnEffectDisabled ();
	}

    public override void OnSetChange() {
        // Recomputes the bonus from the current gear, but only while it is active.
        if(isEffectActive) {
			SubstractNewWillStatsWithAmuletStats();
            AddNewWillStatsWithAmuletStats();
        }
    }
}
