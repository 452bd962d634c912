/// <summary>
/// Lowers attack by a fraction of base strength plus equipment strength, and heals the hero by a
/// fraction of the damage enemies take. Applying subscribes to the static enemy damage event, so
/// removal must unsubscribe or the handler keeps healing through the stored hero. The strength
/// penalty is stored. It is given back only if the base attack, calculated again, still equals the
/// value used to compute it.
/// </summary>
public class VampireAmuletEffect : AmuletMoonlighterEffect
{
    [UnityEngine.Range(0, 1)]
    public float effectAttackToSubstractPercent;

    [UnityEngine.Range(0, 1)] 
    public float percentOfDamageTransformToHelath;
    
    /// <summary>
    /// Base attack at the moment the penalty was computed, compared again later to decide whether
    /// the penalty is returned.
    /// </summary>
    private float willAttackWithoutModifications;
    private float willAttackWithModifiers;

    private HeroMerchant heroMerchant;

    private float totalToHeal;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        Enemy.OnEnemyRecivesDamage += Enemy_OnEnemyRecivesDamage;

        heroMerchant = merchant;

        AddNewWillStatsWithAmuletStats();
        OnEffectEnabled();
        base.ApplyToHeroMerchant(merchant);
    }

    private void Enemy_OnEnemyRecivesDamage(Enemy enemy, float damage, Enemy.EnemyDamageReceivedType enemyDamageReceivedType)
    {
        if(enemy.enemyBehaviour is BreakableObjectBehaviour)
            return;
        
        // Because effect damage is skipped, healing comes only from other damage types.
        if (enemyDamageReceivedType == Enemy.EnemyDamageReceivedType.Effect) //Done to avoid infinite life
        {
            return;
        }
        // Example: 40 damage with a percent of 0.1 heals 4.
        totalToHeal = damage * percentOfDamageTransformToHelath;
        heroMerchant.heroMerchantStats.currentHealth.Value += totalToHeal;
    }

    protected override void RemoveFromHeroMerchant()
    {
        Enemy.OnEnemyRecivesDamage -= Enemy_OnEnemyRecivesDamage;

        SubstractNewWillStatsWithAmuletStats();

        OnEffectDisabled();
        base.RemoveFromHeroMerchant();
    }

    private void AddNewWillStatsWithAmuletStats()
    {
        willAttackWithoutModifications = CalculateWillsBaseAttack();
        // Example: base 10 plus 6 from the weapon with a percent of 0.25 removes 4 strength.
        willAttackWithModifiers = willAttackWithoutModifications * effectAttackToSubstractPercent;

        heroMerchant.heroMerchantStats.strength.Value -= willAttackWithModifiers;
    }

    private float CalculateWillsBaseAttack()
    {
        float baseWill = Constants.GetFloat("kBaseStrength");
        var equippedItems = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();

        for (int i = 0; i < equippedItems.Count; i++)
        {
            if (equippedItems[i] != null)
            {
                baseWill += equippedItems[i].Equipment.GetEquipmentStats().modificator.strength;
            }
        }

        return baseWill;
    }

    private void SubstractNewWillStatsWithAmuletStats()
    {
        if(!isEffectActive) return;

        // If the equipment changed the base attack since the penalty was computed, strength is
        // left as it is.
        if (willAttackWithoutModifications == CalculateWillsBaseAttack())
        {
            heroMerchant.heroMerchantStats.strength.Value += willAttackWithModifiers;
        }
        
    }
    
    public override void OnSetChange()
    {
        if (isEffectActive)
        {
            SubstractNewWillStatsWithAmuletStats();
        }
        AddNewWillStatsWithAmuletStats();
    }
    
}
