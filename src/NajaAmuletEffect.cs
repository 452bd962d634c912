/// <summary>
/// Trades attack for health while equipped. It totals base health and base strength plus the
/// modifiers of the equipped armor and current weapon, adds a fraction of that health to max health
/// and subtracts a fraction of that strength from strength. Both applied amounts are stored so that
/// removal takes back exactly what was applied, and OnSetChange redoes the calculation when the
/// equipment set changes.
/// </summary>
public class NajaAmuletEffect : AmuletMoonlighterEffect
{
    [UnityEngine.Range(0, 1)]
    public float effectHealthToAddPercent;

    [UnityEngine.Range(0, 1)]
    public float effectAttackToSubstractPercent;  

    private HeroMerchant heroMerchant;

    /// <summary>
    /// Exact amounts applied to max health and strength; they must not be overwritten while
    /// applied, or removal would undo the wrong amounts.
    /// </summary>
    private float willHealthWithModifiers;
    private float willAttackWithModifiers;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        heroMerchant = merchant;

        AddNewWillStatsWithAmuletStats();

        base.ApplyToHeroMerchant(merchant);
    }

    protected override void RemoveFromHeroMerchant()
    {
        SubstractNewWillStatsWithAmuletStats();

        base.RemoveFromHeroMerchant();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private void AddNewWillStatsWithAmuletStats()
    {
        // Example: base health 100 plus 20 from items, times a percent of 0.5, raises max health
        // by 60.
        willHealthWithModifiers = Constants.GetFloat("kBaseHealth");
        willAttackWithModifiers = Constants.GetFloat("kBaseStrength");

        var equippedItems = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();
        
        for (int i = 0; i < equippedItems.Count; i++)
        {
            if (equippedItems[i] != null)
            {
                willHealthWithModifiers += equippedItems[i].Equipment.GetEquipmentStats().modificator.health;
                willAttackWithModifiers += equippedItems[i].Equipment.GetEquipmentStats().modificator.strength;
            }
        }

        willHealthWithModifiers *= effectHealthToAddPercent;
        willAttackWithModifiers *= effectAttackToSubstractPercent;

        heroMerchant.heroMerchantStats.currentHealth.maxValue += willHealthWithModifiers;
        heroMerchant.heroMerchantStats.strength.Value -= willAttackWithModifiers;

        OnEffectEnabled();
    }

    private void SubstractNewWillStatsWithAmuletStats()
    {
        heroMerchant.heroMerchantStats.currentHealth.maxValue -= willHealthWithModifiers;
        heroMerchant.heroMerchantStats.strength.Value += willAttackWithModifiers;

        OnEffectDisabled();
    }
    
    public override void OnSetChange()
    {
        if (isEffectActive)
        {
            SubstractNewWillStatsWithAmuletStats();
        }
        // Recomputes for the new equipment, and runs whether or not the effect was active before.
        AddNewWillStatsWithAmuletStats();
    }
}
