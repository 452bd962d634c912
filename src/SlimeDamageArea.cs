/*
 * Turns a slime area into a damaging one: the player gets a damage-over-time effect on every stay
 * event, and items inside lose one point of damage at a fixed interval. Items are tracked from
 * trigger entry until they are added to a container. Lazily created EnemyStats, initialised from
 * the settings asset, are passed as the damage source.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlimeDamageArea : SlimeArea
{
    /// <summary>
    /// Seconds until each item's next hit; the list beside it is iterated so that values here can
    /// be rewritten during the loop.
    /// </summary>
    private Dictionary<ItemStack, float> _affectedItems = new Dictionary<ItemStack, float>();
    private List<ItemStack> _affectedItemsList = new List<ItemStack>();
    public SlimeDamageAreaInfo slimeDamageAreaInfo;
    private EnemyStats _enemyStats;
    public EnemyStats enemyStats
    {
        get
        {
            // Added to this GameObject on first use and reused afterwards.
            if (_enemyStats == null)
            {
                _enemyStats = this.gameObject.AddComponent<EnemyStats>();
                _enemyStats.Init(slimeDamageAreaInfo.enemyStatsName);
            }

            return _enemyStats;
        }
    }
    
    protected override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        if (slimeDamageAreaInfo.itemDamageTime > 0)
        {
            ApplyItemDamageEffect(Time.deltaTime);
        }
    }

    protected override void OnItemEnter(ItemStack itemStack)
    {
        base.OnItemEnter(itemStack);
        AddAffectedItem(itemStack);
    }

    void AddAffectedItem(ItemStack itemStack)
    {
        if (!_affectedItems.ContainsKey(itemStack))
        {
            itemStack.onAddedToContainer += RemoveAffectedItem;
            
            // A new item starts at 0, so the first Update hits it at once; with itemDamageTime 2
            // the next hit follows about 2 s later.
            _affectedItems.Add(itemStack, 0f);
            _affectedItemsList.Add(itemStack);
        }
    }

    void RemoveAffectedItem(ItemStack itemStack)
    {
        if (_affectedItems.ContainsKey(itemStack))
        {
            itemStack.onAddedToContainer -= RemoveAffectedItem;
            
            _affectedItems.Remove(itemStack);
            _affectedItemsList.Remove(itemStack);
        }
    }

    void ApplyItemDamageEffect(float elapsedTime)
    {
        float remainingTime;
        foreach (var itemStack in _affectedItemsList)
        {
            // Skips destroyed items and items already removed from the dictionary.
            if (itemStack && _affectedItems.ContainsKey(itemStack))
            {
                remainingTime = _affectedItems[itemStack] - elapsedTime;
                if (remainingTime <= 0)
                {
                    itemStack.ApplyDamage(1);
                    remainingTime = slimeDamageAreaInfo.itemDamageTime;
                }

                _affectedItems[itemStack] = remainingTime;
            }
        }
    }

    /// <summary>
    /// Replaces the slow with damage and does not call the base, so this area never creates the
    /// shared speed effect.
    /// </summary>
    protected override void OnPlayerEnter()
    {
        if (!HeroMerchant.Instance.heroMerchantController.currentEquipedAbility.isInUse && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
        {
            ApplyPlayerDamageEffect();
        }
    }

    protected override void OnEffectDestroyed()
    {
    }
    
    void ApplyPlayerDamageEffect()
    {
        MoonlighterEffect.Create(slimeDamageAreaInfo.damageEffectPrefab, HeroMerchant.Instance.gameObject, enemyStats);
    }
}
