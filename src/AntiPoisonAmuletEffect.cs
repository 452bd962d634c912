/*
 * Marks itself active on apply and inactive on removal, raising the state-change event both times;
 * it changes no hero stats itself.
 */
using UnityEngine;

public class AntiPoisonAmuletEffect : AmuletMoonlighterEffect {
	
	private HeroMerchant heroMerchant;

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
