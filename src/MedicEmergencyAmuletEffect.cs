/*
 * Watches the hero's current health and switches the amulet's effect on and off through the base
 * enable and disable hooks as health crosses a set fraction of max health. Applying subscribes to
 * health updates and checks the current value at once. Removing unsubscribes and disables the
 * effect if it is still on.
 */
using DG.Tweening;
using UnityEngine;

public class MedicEmergencyAmuletEffect : AmuletMoonlighterEffect
{
    [Range(0,1)]
    public float moreHealingPotionsPercent;
    
    [Range(0,1)]
    public float percentHelathDownToApplyEffect;

    private HeroMerchant heroMerchant;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        heroMerchant = merchant;

        heroMerchant.heroMerchantStats.currentHealth.OnStateUpdated += CurrentHealth_OnStateUpdated;
        // Checks at once so that a hero already below the threshold when equipping gets the effect
        // without waiting for the next health change.
        CurrentHealth_OnStateUpdated(heroMerchant.heroMerchantStats.currentHealth.Value);

        base.ApplyToHeroMerchant(merchant);
    }

    private void CurrentHealth_OnStateUpdated(float currentHealth)
    {

        // Example: maxValue 100 and percent 0.3 give a threshold of 30, so health 29 enables the
        // effect and 30 or more disables it; the isEffectActive checks stop repeated updates on
        // the same side from toggling again.
        if (!isEffectActive && currentHealth < heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHelathDownToApplyEffect)
        {
            AddNewWillStatsWithAmuletStats();
        }
        else if (isEffectActive && currentHealth >= heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHelathDownToApplyEffect)
        {
            SubstractNewWillStatsWithAmuletStats();
        }
        
    }

    protected override void RemoveFromHeroMerchant()
    {
        heroMerchant.heroMerchantStats.currentHealth.OnStateUpdated -= CurrentHealth_OnStateUpdated;
        if (isEffectActive)
        {
            SubstractNewWillStatsWithAmuletStats();
        }


        base.RemoveFromHeroMerchant();
    }

    private void AddNewWillStatsWithAmuletStats()
    {
        OnEffectEnabled();
    }

    private void SubstractNewWillStatsWithAmuletStats()
    {
      
        OnEffectDisabled();
    }
}
