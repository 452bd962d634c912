/*
 * Keeps a pricing record per item name, filled from the current game slot by Init, extended when a
 * new item is discovered, and copied back into the slot when the game saves to the dungeon. Price
 * bands come from a base price (recipe cost or gold value), the item's popularity and tunable
 * constants, and each band's bound is derived from the one below it. Customer opinions record the
 * highest price still judged cheap and the lowest price judged expensive. At the end of each cycle
 * of runs, popularity moves down after heavy sales and up after runs with none. The shared
 * instance is found or created lazily, and the two event handlers are attached only when the
 * instance is created.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ItemPriceManager : ScriptableObject , ISerializationCallbackReceiver
{
	#region Static

    static ItemPriceManager _instance;

    public static ItemPriceManager Instance
    {
        get
        {
            // The negated Unity object test is true both for a null reference and for an instance
            // Unity has already destroyed.
            if (!_instance)
            {
                // FindObjectsOfTypeAll also returns loaded assets that are not in a scene, and the
                // first match found is used.
                ItemPriceManager[] resources = Resources.FindObjectsOfTypeAll<ItemPriceManager>();
                _instance = resources.Length > 0 ? resources[0] : null;
            }

            if (!_instance)
            {
                // The save and discovery handlers are subscribed only on this path, so an instance
                // found by the search above never receives those events.
                _instance = CreateInstance<ItemPriceManager>();
                GameManager.Instance.OnSaveToDungeon += _instance.GameManager_OnSaveToDungeon;
                CultureManager.Instance.OnItemDiscovered += _instance.CultureManager_OnItemDiscovered;
            }
            return _instance;
        }
    }

	#endregion

    /// <summary>
    /// Raised after every opinion registration with the item, the unit price shown and the opinion,
    /// even when the item has no pricing record.
    /// </summary>
    public event Action<ItemMaster, int, ItemPriceValoration> OnValorationMade;

    /// <summary>
    /// Keyed by item name; this is the working data for every query, and the serialized list below
    /// is only refreshed from it.
    /// </summary>
    Dictionary<string, ItemPriceInfo> _itemPrizeInfos = new Dictionary<string, ItemPriceInfo>();
    
    /// <summary>
    /// Filled from the dictionary just before Unity serializes; OnAfterDeserialize leaves it
    /// unused, so the dictionary is filled only by Init and item discovery.
    /// </summary>
    [SerializeField] List<ItemPriceInfo> priceInfos = new List<ItemPriceInfo>();

    /// <summary>
    /// Counts runs down to the next popularity update in RegisterEndOfRun; it is loaded in Init and
    /// written back on save.
    /// </summary>
    public int runsToEndCycle;

    public void OnBeforeSerialize()
    {
        if (_itemPrizeInfos != null)
        {
            priceInfos.Clear();
            foreach (var item in _itemPrizeInfos.Values)
            {
                priceInfos.Add(item);
            }
        }
    }

    public void OnAfterDeserialize()
    {
    }

	public void Init()
    {
        // Clearing first lets Init run again without Add throwing on names already present, but a
        // name listed twice in the slot still makes Add throw.
        _itemPrizeInfos.Clear();
        GameSlot gameSlot = GameManager.Instance.currentGameSlot;
        runsToEndCycle = gameSlot.itemPriceInfo.runsToEndCycle;
        for (int i = 0; i < gameSlot.itemPriceInfo.itemPrizeInfos.Count; i++)
        {
            ItemPriceInfo itemPrize = gameSlot.itemPriceInfo.itemPrizeInfos[i];
            // A zero counter is taken as unset and refilled to match the popularity; a Popular
            // record keeps its zero because no branch covers it.
            if (itemPrize.cyclesToUpgradePopularity == 0)
            {
                if (itemPrize.popularity == ItemPriceInfo.Popularity.Low)
                {
                    itemPrize.cyclesToUpgradePopularity = Constants.GetInt("cyclesToResetPopularity");
                }
                else if (itemPrize.popularity == ItemPriceInfo.Popularity.Neutral)
                {
                    itemPrize.cyclesToUpgradePopularity = Constants.GetInt("cyclesToHighPopularityFromNormal");
                }
            }
            if (itemPrize.cyclesToReset == 0)
            {
                itemPrize.cyclesToReset = Constants.GetInt("cyclesToResetAcumulatedUnitSales");
            }
            _itemPrizeInfos.Add(itemPrize.name,itemPrize);
        }
    }

    /// <summary>
    /// Discovering an item that already has a record changes nothing, so a record loaded from the
    /// slot keeps its counts.
    /// </summary>
    private void CultureManager_OnItemDiscovered(ItemMaster obj)
    {
        if( _itemPrizeInfos.ContainsKey(obj.name))
        {
            return;
        }
        _itemPrizeInfos.Add(obj.name, new ItemPriceInfo(obj.name));
    }

    /// <summary>
    /// The slot's list is replaced wholesale with the current records, so records dropped from the
    /// dictionary also disappear from the save.
    /// </summary>
    private void GameManager_OnSaveToDungeon(GameSlot obj)
    {
        obj.itemPriceInfo.runsToEndCycle = runsToEndCycle;
        obj.itemPriceInfo.itemPrizeInfos.Clear();
        foreach (var price in _itemPrizeInfos)
        {
            obj.itemPriceInfo.itemPrizeInfos.Add(price.Value);
        }
    }

    /// <summary>
    /// The result says whether this price widens the stored limit for the opinion. Cheap ratings
    /// keep the highest price seen and expensive ratings keep the lowest. For example, with 50
    /// stored for TooCheap, a sale at 60 returns true and stores 60, while a sale at 40 returns
    /// false and keeps 50.
    /// </summary>
    public bool RegisterItemPricePerOpinion(ItemStack item, ItemPriceValoration opinion)
    {
        bool mustSave = false;
        ItemPriceInfo priceInfo;
        if (_itemPrizeInfos.TryGetValue(item.master.name, out priceInfo))
        {
            // The enum value is used as the array index, so lastPricePerOpinion needs one slot for
            // every valoration.
            int opinionIndex = (int)opinion;
            int lastUnitPrice = priceInfo.lastPricePerOpinion[opinionIndex];
            Debug.Log("Unit price: " + item.unitSellingPrice + ", Last: " + lastUnitPrice);
            switch (opinion)
            {
                case ItemPriceValoration.TooCheap:
                    mustSave = item.unitSellingPrice > lastUnitPrice;
                    Debug.Log("Must save new price: " + mustSave);
                    lastUnitPrice = Mathf.Max(lastUnitPrice, item.unitSellingPrice);
                    break;
                case ItemPriceValoration.Cheap:
                    mustSave = item.unitSellingPrice > lastUnitPrice;
                    lastUnitPrice = Mathf.Max(lastUnitPrice, item.unitSellingPrice);
                    break;
                case ItemPriceValoration.Expensive:
                    mustSave = item.unitSellingPrice < lastUnitPrice;
                    // Like TooExpensive, this keeps the lowest price rated Expensive, and a stored
                    // 0 means none has been seen yet.
                    lastUnitPrice = (lastUnitPrice > 0) ? Mathf.Min(lastUnitPrice, item.unitSellingPrice) : item.unitSellingPrice;
                    break;
                case ItemPriceValoration.TooExpensive:
                    // A stored 0 counts as no limit yet, so the first TooExpensive rating always
                    // reports a save.
                    mustSave = lastUnitPrice <= 0 || item.unitSellingPrice < lastUnitPrice;
                    lastUnitPrice = (lastUnitPrice > 0) ? Mathf.Min(lastUnitPrice, item.unitSellingPrice) : item.unitSellingPrice;
                    break;
            }
            priceInfo.lastPricePerOpinion[opinionIndex] = lastUnitPrice;

            // The first opinion on a record that has none moves it into the popularity cycle and
            // starts both of its counters.
            if (priceInfo.popularity == ItemPriceInfo.Popularity.None)
            {
                priceInfo.popularity = ItemPriceInfo.Popularity.Neutral;
                priceInfo.cyclesToReset = Constants.GetInt("cyclesToResetAcumulatedUnitSales");
                priceInfo.cyclesToUpgradePopularity = Constants.GetInt("cyclesToHighPopularityFromNormal");
            }
        }
        if (OnValorationMade != null)
        {
            OnValorationMade(item.master, item.unitSellingPrice, opinion);
        }
        return mustSave;
    }

    /// <summary>
    /// timesSold is a lifetime total. soldThisRun keeps adding up across runs until
    /// RegisterEndOfRun resets it. Items without a record are ignored.
    /// </summary>
    public void RegisterItemSell(ItemStack item)
    {
        ItemPriceInfo priceInfo;
        if (_itemPrizeInfos.TryGetValue(item.master.name, out priceInfo))
        {
            priceInfo.timesSold += item.Quantity;
            priceInfo.soldThisRun += item.Quantity;
        }
    }

    /// <summary>
    /// A recipe cost, when a recipe exists for the name and plus level, replaces the item's gold
    /// value.
    /// </summary>
    public int GetRawCorrectPrice(ItemMaster item, bool isInCoolShowcase = false)
    {
        if (item == null)
        {
            return 0;
        }
        int price = item.goldValue;
        Recipe recipe = RecipeManager.Instance.GetRecipe(item.name, item.plusLevel);
        if (recipe != null)
        {
            price = recipe.GetTotalCost();
        }

        return price;
    }

    /// <summary>
    /// Only Low popularity changes the base. For example, a base of 100 with a 0.2 decrement gives
    /// 80, and the int cast truncates any fraction.
    /// </summary>
    public int GetCorrectPriceWithPopularity(ItemMaster item, bool isInCoolShowcase = false)
    {
        if (item == null)
        {
            return 0;
        }
        int price = GetRawCorrectPrice(item, isInCoolShowcase);

        float priceFactor = 1;
        var popularity = GetPopularity(item, isInCoolShowcase);
        if (popularity == ItemPriceInfo.Popularity.Low)
        {
            priceFactor -= Constants.GetFloat("lowPopularityPerfectPriceDecrement");
        }

        return (int)(price * priceFactor);
    }

    /// <summary>
    /// The upper bound of a correct price is rounded up. For example, 80 with a factor of 1.2 gives
    /// 96, and Popular popularity or a high budget each add their own increment to the factor.
    /// </summary>
    public int GetMaxCorrectPrice(ItemMaster item, bool hasHighBudget = false, bool isShowcaseCool = false)
    {
        int price = GetCorrectPriceWithPopularity(item, isShowcaseCool);

        float expensiveFactor = Constants.GetFloat("expensivePriceLimit");
        if (GetPopularity(item, isShowcaseCool) == ItemPriceInfo.Popularity.Popular)
        {
            expensiveFactor += Constants.GetFloat("highPopularityPerfectPriceIncrement"); 
        }

        if (hasHighBudget)
        {
            expensiveFactor += Constants.GetFloat("highBudgetExpensivePriceIncrement");
        }
        return Mathf.CeilToInt(price * expensiveFactor);
    }

    public int GetMinOverpricedPrice(ItemMaster item, bool hasHighBudget = false, bool isShowcaseCool = false)
    {
        return GetMaxCorrectPrice(item, hasHighBudget, isShowcaseCool) + 1;
    }

    /// <summary>
    /// This uses the same increments on a larger factor, but the result is never less than the max
    /// correct price plus 2. For example, if the max correct price is 96, the result is at least
    /// 98, even when the factor alone gives less.
    /// </summary>
    public int GetMaxOverpricedPrice(ItemMaster item, bool hasHighBudget = false, bool isShowcaseCool = false)
    {
        int price = GetCorrectPriceWithPopularity(item, isShowcaseCool);

        float expensiveFactor = Constants.GetFloat("expensivePriceLimit") + Constants.GetFloat("overpricedExpensivePriceIncrement");
        if (GetPopularity(item, isShowcaseCool) == ItemPriceInfo.Popularity.Popular)
        {
            expensiveFactor += Constants.GetFloat("highPopularityPerfectPriceIncrement");
        }
        if (hasHighBudget)
        {
            expensiveFactor += Constants.GetFloat("highBudgetExpensivePriceIncrement");
        }
        // A zero base returns 0 here, even though GetMinOverpricedPrice would still return 1.
        if (price == 0)
            return 0;
        return Mathf.Max(GetMinOverpricedPrice(item, hasHighBudget, isShowcaseCool) + 1, Mathf.CeilToInt(price * expensiveFactor));
    }

    /// <summary>
    /// The lower bound of a correct price is rounded down, and it ignores budget and the popular
    /// increment.
    /// </summary>
    public int GetMinCorrectPrice(ItemMaster item, bool isShowcaseCool = false)
    {
        int price = GetCorrectPriceWithPopularity(item, isShowcaseCool);
        float cheapFactor = Constants.GetFloat("cheapPriceLimit");
        return Mathf.FloorToInt(price * cheapFactor);
    }

    public int GetTooExpensiveLimitPrice(ItemMaster item, bool hasHighBudget = false, bool isShowcaseCool = false)
    {
        int price = GetCorrectPriceWithPopularity(item, isShowcaseCool);
        float tooExpensiveFactor =  Constants.GetFloat("tooExpensivePriceLimit");
        if (price == 0)
            return 0;
        // This is kept at least one above the max overpriced price, so the bands never overlap,
        // even when tooExpensivePriceLimit is small.
        return Mathf.Max(GetMaxOverpricedPrice(item, hasHighBudget, isShowcaseCool)+1, Mathf.CeilToInt(price * tooExpensiveFactor));
    }

    public int GetSlightlyOverpricedPrice(ItemMaster item, bool hasHighBudget = false, bool isShowcaseCool = false)
    {
        int overpricedPrice = GetMaxOverpricedPrice(item, hasHighBudget, isShowcaseCool);
        int tooExpensivePrice = GetTooExpensiveLimitPrice(item, hasHighBudget, isShowcaseCool);
        if (overpricedPrice == 0 && tooExpensivePrice == 0)
        {
            return 0;
        }
        // The halving is integer division before CeilToInt, so the midpoint is rounded down. For
        // example, 120 and 151 give 120 + 15 = 135.
        return Mathf.CeilToInt(overpricedPrice + (tooExpensivePrice - overpricedPrice)/2);
    }

    /// <summary>
    /// A cool showcase lifts popularity one step, capped at Popular. The step relies on the enum
    /// order Low, Neutral, Popular, and a None record or an unknown item stays None.
    /// </summary>
    public ItemPriceInfo.Popularity GetPopularity(ItemMaster item, bool isShowcaseCool = false)
    {
        if (item == null)
        {
            return ItemPriceInfo.Popularity.None;
        }
        ItemPriceInfo itemPriceInfo;
        if (!_itemPrizeInfos.TryGetValue(item.name, out itemPriceInfo))
        {
            return ItemPriceInfo.Popularity.None;
        }
        if (isShowcaseCool && itemPriceInfo.popularity != ItemPriceInfo.Popularity.None)
        {
            return (ItemPriceInfo.Popularity)Mathf.Min((int)ItemPriceInfo.Popularity.Popular, ((int)itemPriceInfo.popularity + 1));
        }
        return itemPriceInfo.popularity;
    }

    /// <summary>
    /// Only the popularity changes; the cycle counters keep their values until the next
    /// end-of-cycle update.
    /// </summary>
    public void SetPopularity(ItemMaster item, ItemPriceInfo.Popularity pop)
    {
        if (item == null)
            return;
        ItemPriceInfo itemPriceInfo;
        if (!_itemPrizeInfos.TryGetValue(item.name, out itemPriceInfo))
        {
            return;
        }
        itemPriceInfo.popularity = pop;
    }

    /// <summary>
    /// Returns the stored limit for that opinion, where 0 means none has been recorded or the item
    /// is unknown.
    /// </summary>
    public int GetLastPrice(ItemMaster item, ItemPriceValoration opinion)
    {
        if (item == null)
            return 0;
        ItemPriceInfo itemPriceInfo;
        if (!_itemPrizeInfos.TryGetValue(item.name, out itemPriceInfo))
        {
            return 0;
        }
        return itemPriceInfo.lastPricePerOpinion[(int)opinion];
    }

    public void SetLastSettedPrice(ItemMaster item,int lastPriceSetted)
    {
        if (item == null)
            return;
        ItemPriceInfo itemPriceInfo;
        if (!_itemPrizeInfos.TryGetValue(item.name, out itemPriceInfo))
        {
            return;
        }
        itemPriceInfo.lastSetPrice = lastPriceSetted;
    }

    public int GetLastSettedPrice(ItemMaster item)
    {
        if(item == null)
            return 0;
        ItemPriceInfo itemPriceInfo;
        if (!_itemPrizeInfos.TryGetValue(item.name, out itemPriceInfo))
        {
            return 0;
        }
        return itemPriceInfo.lastSetPrice;
    }


    public int GetTimesSold(ItemMaster item)
    {
        ItemPriceInfo itemPriceInfo;
        int value = 0;
        if (_itemPrizeInfos.TryGetValue(item.name, out itemPriceInfo))
        {
            // The lookup is repeated with the indexer; it reads the same record that TryGetValue
            // already returned.
            value = _itemPrizeInfos[item.name].timesSold;
        }

        return value;
    }

    public void RegisterEndOfRun()
    {
        // The popularity update below runs only once this count reaches zero or less, and nothing
        // in this method sets it again.
        runsToEndCycle--;
        if (runsToEndCycle <= 0)
        {
            int cyclesToLowPopularity = Constants.GetInt("cyclesToResetPopularity");
            int cyclesNormalPopularity = Constants.GetInt("cyclesToHighPopularityFromNormal");
            int cyclesToResetUnitSold = Constants.GetInt("cyclesToResetAcumulatedUnitSales");
            int soldPerRunToNormalPopularity = Constants.GetInt("numberOfUnitSalesToNormalPopularityFromHigh");
            int soldPerRunToLowPopularity = Constants.GetInt("numberOfUnitSalesToLowPopularity");
            foreach (var item in _itemPrizeInfos)
            {
                ItemPriceInfo priceInfo = item.Value;
                // Records that have never received an opinion take no part in the popularity
                // cycle.
                if (priceInfo.popularity == ItemPriceInfo.Popularity.None)
                {
                    continue;
                }
                if (priceInfo.soldThisRun > 0)
                {
                    // The counter is kept at zero or above. When it reaches zero, the accumulated
                    // sales are cleared before the limit check, so that cycle's sales cannot lower
                    // popularity.
                    priceInfo.cyclesToReset = Mathf.Max(0, priceInfo.cyclesToReset - 1);
                    if (priceInfo.cyclesToReset <= 0)
                    {
                        priceInfo.soldThisRun = 0;
                        priceInfo.cyclesToReset = cyclesToResetUnitSold;
                    }

                    
                    // Low has no sales limit, so only Neutral and Popular items can drop.
                    int limitSales = int.MaxValue;
                    switch (priceInfo.popularity)
                    {
                        case ItemPriceInfo.Popularity.Neutral:
                            limitSales = soldPerRunToLowPopularity;
                            break;
                        case ItemPriceInfo.Popularity.Popular:
                            limitSales = soldPerRunToNormalPopularity;
                            break;
                    }
                    if (limitSales != int.MaxValue && priceInfo.soldThisRun >= limitSales)
                    {
                        // Popularity drops one step and stops at Low. For example, a Popular item
                        // with a limit of 10 and 12 sold becomes Neutral, and its upgrade counter
                        // is then set to the normal cycle count.
                        priceInfo.popularity = (ItemPriceInfo.Popularity)Mathf.Max((int)ItemPriceInfo.Popularity.Low, (int)priceInfo.popularity - 1);
                    }
                    switch (priceInfo.popularity)
                    {
                        case ItemPriceInfo.Popularity.Low:
                            priceInfo.cyclesToUpgradePopularity = cyclesToLowPopularity;
                            break;
                        case ItemPriceInfo.Popularity.Neutral:
                            priceInfo.cyclesToUpgradePopularity = cyclesNormalPopularity;
                            break;
                    }
                }
                else
                {
                    // A cycle with no sales counts down toward an upgrade; at zero the popularity
                    // rises one step, capped at Popular.
                    priceInfo.cyclesToUpgradePopularity = Mathf.Max(0, priceInfo.cyclesToUpgradePopularity - 1);
                    if (priceInfo.cyclesToUpgradePopularity <= 0)
                    {
                        bool wasPopular = priceInfo.popularity == ItemPriceInfo.Popularity.Popular;
                        priceInfo.popularity = (ItemPriceInfo.Popularity)Mathf.Min((int)ItemPriceInfo.Popularity.Popular, (int)priceInfo.popularity + 1);
                        // Moving from Low to Neutral refills the counter, but moving from Neutral
                        // to Popular leaves it at zero. A Popular item then re-enters this branch
                        // on every later cycle with no sales, and wasPopular stops it from being
                        // recorded again.
                        if (priceInfo.popularity == ItemPriceInfo.Popularity.Neutral)
                        {
                            priceInfo.cyclesToUpgradePopularity = cyclesNormalPopularity;
                            HeroStatistics.Instance.RegisterPopularityAscendedToNeutral(ItemDatabase.GetItemByName(priceInfo.name));
                        }
                        else if (!wasPopular)
                        {
                            HeroStatistics.Instance.RegisterPopularityAscendedToPopular(ItemDatabase.GetItemByName(priceInfo.name));
                        }
                    }
                }
            }
        }
    }
}
