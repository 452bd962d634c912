/// <summary>
/// Grants a speed bonus only while the hero's health is below a set fraction of max health. The
/// bonus is a fraction of base speed plus the speed modifiers of the equipped armor and current
/// weapon, and it is stored so that it can be subtracted exactly. Health updates add or remove it
/// as the threshold is crossed, and OnSetChange recomputes it for new equipment only while it is
/// applied.
/// </summary>
public class SpeedEmergencyAmuletEffect : AmuletMoonlighterEffect
{
    [UnityEngine.Range(0, 1)]
    public float effectSpeedToAddPercent;
    
    [UnityEngine.Range(0,1)]
    public float percentHealthDownToApplyEffect;

    private HeroMerchant heroMerchant;

    /// <summary>
    /// Amount currently added to speed; it only means something while isEffectActive is set.
    /// </summary>
    private float willSpeedWithModifiers;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        heroMerchant = merchant;

        heroMerchant.heroMerchantStats.currentHealth.OnStateUpdated += CurrentHealth_OnStateUpdated;
        // Checks the current health at once so that a hero who is already low gets the bonus on
        // equip.
        CurrentHealth_OnStateUpdated(heroMerchant.heroMerchantStats.currentHealth.Value);
        
        if (isEffectActive)
        {
            OnEffectEnabled();
        }
        base.ApplyToHeroMerchant(merchant);
    }

    private void CurrentHealth_OnStateUpdated(float currentHealth)
    {

        // Example: max health 200 and percent 0.25 give a threshold of 50; health 49 adds the
        // bonus, and rising to 50 or above removes it.
        if (!isEffectActive && currentHealth < heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToApplyEffect)
        {
            AddNewWillStatsWithAmuletStats();
        }
        else if (isEffectActive && currentHealth >= heroMerchant.heroMerchantStats.currentHealth.maxValue * percentHealthDownToApplyEffect)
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

        OnEffectDisabled();
        
        base.RemoveFromHeroMerchant();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private void AddNewWillStatsWithAmuletStats()
    {
        willSpeedWithModifiers = Constants.GetFloat("kBaseSpeed");

        var equippedItems = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();
        
        for (int i = 0; i < equippedItems.Count; i++)
        {
            if (equippedItems[i] != null)
            {
                willSpeedWithModifiers += equippedItems[i].Equipment.GetEquipmentStats().modificator.speed;
            }
        }

        // Example: base speed 5 plus 1 from items, times a percent of 0.2, adds 1.2 to speed.
        willSpeedWithModifiers *= effectSpeedToAddPercent;


        heroMerchant.heroMerchantStats.speed.Value += willSpeedWithModifiers;
        
        OnEffectEnabled();
    }

    private void SubstractNewWillStatsWithAmuletStats()
    {
        heroMerchant.heroMerchantStats.speed.Value -= willSpeedWithModifiers;

        OnEffectDisabled();
    }
    
    public override void OnSetChange()
    {
        if (isEffectActive)
        {
            SubstractNewWillStatsWithAmuletStats();
            // Subtracting before adding keeps the old bonus from stacking with the new one.
            AddNewWillStatsWithAmuletStats();
        }
    }
}
