/*
 * Raises strength by a fraction of base strength plus equipment strength, and on each qualifying
 * hit on an enemy it may spawn the wanderer in the current dungeon. Applying subscribes to the
 * static enemy damage event and adds the bonus. Removing unsubscribes and subtracts the stored
 * bonus. OnSetChange replaces the bonus when the equipment set changes.
 */
using UnityEngine;

public class WandererAmuletEffect : AmuletMoonlighterEffect
{
    [UnityEngine.Range(0, 1)]
    public float effectAttackToAddPercent;

    [UnityEngine.Range(0, 1)] 
    public float probToCallWanderer;
    
    private float willAttackWithModifiers;

    private HeroMerchant heroMerchant;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        Enemy.OnEnemyRecivesDamage += Enemy_OnEnemyRecivesDamage;
       
        heroMerchant = merchant;

        AddNewWillStatsWithAmuletStats();
        
        base.ApplyToHeroMerchant(merchant);
    }

    private void Enemy_OnEnemyRecivesDamage(Enemy enemy, float damage, Enemy.EnemyDamageReceivedType enemyDamageReceivedType)
    {
        // Hits on breakable objects and damage from effects never roll for the wanderer.
        if(enemy.enemyBehaviour is BreakableObjectBehaviour)
            return;

        if (enemyDamageReceivedType == Enemy.EnemyDamageReceivedType.Effect)
        {
            return;
        }

        // With no dungeon manager there is nowhere to spawn, so the hit is ignored.
        if (!DungeonManager.Instance)
        {
            return;
        }

        // Example: probToCallWanderer 0.05 gives about a 5% chance per hit, and no roll is made
        // while a wanderer is already active.
        if (!DungeonManager.Instance.isWandererActive && Random.value < probToCallWanderer)
        {
            DungeonManager.Instance.SpawnWanderer();
        }
    }

    protected override void RemoveFromHeroMerchant()
    {
        Enemy.OnEnemyRecivesDamage -= Enemy_OnEnemyRecivesDamage;
        
        SubstractNewWillStatsWithAmuletStats();
        
        base.RemoveFromHeroMerchant();
    }

    protected override void OnDestroy() 
    {
        base.OnDestroy();
    }

    private void AddNewWillStatsWithAmuletStats()
    {
        willAttackWithModifiers = Constants.GetFloat("kBaseStrength");

        var equippedItems = heroMerchant.heroMerchantInventory.GetEquippedArmorAndCurrentWeapon();
        
        for (int i = 0; i < equippedItems.Count; i++)
        {
            if (equippedItems[i] != null)
            {
                willAttackWithModifiers += equippedItems[i].Equipment.GetEquipmentStats().modificator.strength;
            }
        }

        // Example: base 10 plus 5 from items with a percent of 0.2 adds 3 strength.
        willAttackWithModifiers *= effectAttackToAddPercent;

        heroMerchant.heroMerchantStats.strength.Value += willAttackWithModifiers;

        OnEffectEnabled();
    }

    private void SubstractNewWillStatsWithAmuletStats()
    {
        heroMerchant.heroMerchantStats.strength.Value -= willAttackWithModifiers;

        OnEffectDisabled();
    }
    
    public override void OnSetChange()
    {
        if (isEffectActive)
        {
            // Removes the old bonus first so that the recomputed one replaces it and does not
            // stack on top of it.
            SubstractNewWillStatsWithAmuletStats();
        }
        AddNewWillStatsWithAmuletStats();
    }
}
