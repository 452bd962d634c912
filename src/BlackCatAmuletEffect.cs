/*
 * Flags itself active when applied and inactive when removed, raising the state-change event each
 * time; this class changes no hero stats on apply or removal.
 */
using UnityEngine;

public class BlackCatAmuletEffect : AmuletMoonlighterEffect {
    
	private HeroMerchant 	heroMerchant;
    [Range(0.0f, 1.0f)]
	public float 			lessDropFromEnemiesPercent;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant) {
		heroMerchant = merchant;
        OnEffectEnabled();

		base.ApplyToHeroMerchant (merchant);
    }

    protected override void RemoveFromHeroMerchant() {
        OnEffectDisabled();

		base.RemoveFromHeroMerchant ();
    }
}
