/*
 * Serializable crafting recipe with ingredients, a labour cost and the item it makes, plus runtime
 * state for unlocking, seen status, affordability and total cost. Init resolves items for a
 * game-plus level and computes the total cost. It counts ingredients already discovered and
 * listens to CultureManager for later discoveries. A recipe unlocks once its discovery count
 * reaches the ingredientsDiscoveredToUnlock constant. A recipe with no ingredients instead takes
 * its unlocked and seen state from other recipes for the same item.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Recipe
{
    public List<RecipeIngredient> ingredients;
    public int labourCostGold;
    public bool unlockedAtStart = false;
    public string craftedItemName;
    public string craftedItemNameKey;
    public int sorting = 0;
    public string craftedItemNameDisplay { get { return EvsaLin.Languages.I2.Localization.Get(craftedItemNameKey); } }

    public int plusLevel;
    public bool LoadedFromDLC
    {
        get;
        set;
    }

    public bool hasFixedPrice;

    private ItemMaster    _craftedItem;

    private int           _unlocked;
    private bool          _seen;
    private bool          _hasIngredients;
    private List<RecipeIngredient> lackingIngredients;
    private bool          _hasGold;
    private int           _totalCost;
    private int           _depth;

    public bool hasEnoughIngredients()
    {
        return _hasIngredients;
    }

    public int Depth
    {
        get
        {
            return _depth;
        }
    }


    /// <summary>
    /// True when this recipe makes the same item as other, or when any ingredient recipe of other,
    /// followed recursively, makes this recipe's item. Ingredient recipes are looked up at this
    /// recipe's plusLevel, and ingredients with no recipe are skipped.
    /// </summary>
    public bool IsIngredientOf(Recipe other)
    {
        if (craftedItemName == other.craftedItemName)
            return true;

        foreach(RecipeIngredient ri in other.ingredients)
        {
            var r = RecipeManager.Instance.GetRecipe(ri.itemName, plusLevel);

            if (r == null)
            {
                continue;
            }

            if (r.GetCraftedItem() == _craftedItem)
                return true;

            if (IsIngredientOf(r))
                return true;
        }

        return false;
    }

    public List<RecipeIngredient> GetLackingIngredients()
    {
        return lackingIngredients;
    }

    /// <summary>
    /// priceMod scales the total cost, then the result is truncated to int. A cost of 150 with 0.9
    /// needs 135 gold.
    /// </summary>
    public bool hasEnoughGold(float priceMod = 1)
    {
        _hasGold = (HeroMerchant.Instance.heroMerchantStats.gold.Value >= (int)(GetTotalCost() * priceMod));
        return _hasGold;
    }

    public ItemMaster GetCraftedItem()
    {
        return _craftedItem;
    }

    /// <summary>
    /// Recipes unlocked at start get the full threshold count at once and are marked seen.
    /// </summary>
    public void Reset()
    {
        _unlocked = 0;
        _seen = false;

        if(unlockedAtStart)
        {
            _unlocked = Constants.GetInt("ingredientsDiscoveredToUnlock");
            _seen = true;
        }
    }

    public void RegisterIngredientUnlock()
    {
        _unlocked++;
    }

    public bool IsUnlocked()
    {
        // A recipe with no ingredients can never count discoveries, so it is unlocked when any
        // other recipe for the same item at this plusLevel is unlocked.
        if(ingredients.Count == 0 && !unlockedAtStart)
        {
            //Search for another recipe with same result
            var list = RecipeManager.Instance.GetRecipes(craftedItemName, plusLevel);
            list.Remove(this);

            return (list.Find(x => x.IsUnlocked()) != null);
        }

        return _unlocked >= Constants.GetInt("ingredientsDiscoveredToUnlock");
    }

    public void Init(int plusLevel)
    {
        this.plusLevel = plusLevel;

        for(int j = 0; j < ingredients.Count; j++)
        {
            ingredients[j].Init(plusLevel);
        }

        if (_craftedItem == null)
        {
            _craftedItem = ItemDatabase.GetItemByName(craftedItemName, plusLevel);
        }

        _unlocked = 0;
        _seen = false;

        if(unlockedAtStart)
        {
            _unlocked = Constants.GetInt("ingredientsDiscoveredToUnlock");
            _seen = true;
        }

        _hasIngredients = false;
        _hasGold = false;
        lackingIngredients = new List<RecipeIngredient>();

        // totalCost initialized at 0, and has to be initialized at labourCostGold + price of ingredients repices
        _totalCost = labourCostGold; 

        int ingredientsTotalCost = 0;
        for (int i = 0; i < ingredients.Count; i++)
        {
            RecipeIngredient ing = ingredients[i];
            ItemMaster master = ing.GetRequiredItem();

            // An ingredient with its own recipe adds that recipe's cached total once, whatever the
            // quantity, so that recipe must already be initialized for its cost to count. A raw
            // item adds goldValue × quantity. For example, labour 50, a raw item worth 10 × 3 and
            // a crafted ingredient totaling 120 give 200.
            var ingredientRecipe = RecipeManager.Instance.GetRecipe(master.name, plusLevel);
            if(ingredientRecipe != null)
            {
                ingredientsTotalCost += ingredientRecipe.GetTotalCost();
                // Depth becomes one more than the depth of the last ingredient in the list that
                // has its own recipe. With no such ingredient, it keeps its previous value.
                _depth = ingredientRecipe._depth + 1;
            }
            else
            {
                ingredientsTotalCost += master.goldValue * ing.quantity;
            }

            // Each ingredient already discovered counts toward unlocking. Recipes unlocked at
            // start already hold the threshold, so they do not count.
            if(!unlockedAtStart && CultureManager.Instance.IsItemDiscovered(ing.GetRequiredItem()))
            {
                _unlocked++;
            }
        }

        // Any earlier handler is removed first, so repeated Init calls count each discovery
        // once.
        CultureManager.Instance.OnItemDiscovered -= CultureManager_OnItemDiscovered;
        CultureManager.Instance.OnItemDiscovered += CultureManager_OnItemDiscovered;

        // With a fixed price, the total is the labour cost alone.
        if (!hasFixedPrice)
        {
            _totalCost += ingredientsTotalCost;
        }
            

    }

    /// <summary>
    /// A discovery adds at most one to the count, even if the item appears in several ingredient
    /// entries.
    /// </summary>
    private void CultureManager_OnItemDiscovered(ItemMaster obj)
    {
        for (int i = 0; i < ingredients.Count; i++)
        {
            RecipeIngredient ing = ingredients[i];
            if (ing.GetRequiredItem() == obj)
            {
                _unlocked++;
                break;
            }
        }
    }

    public int GetTotalCost()
    {
        return _totalCost;
    }

    public bool CanCraft(float priceMod = 1)
    {
        // Every ingredient is checked even after one falls short, so the lacking list is complete.
        // Gold is then compared with the scaled total cost, as in hasEnoughGold.
        _hasIngredients = true;
        lackingIngredients.Clear();

        for (int i = 0; i < ingredients.Count; i++)
        {
            bool canCraft = ingredients[i].GetIngredientCount() >= ingredients[i].quantity;
            if(!canCraft)
            {
                lackingIngredients.Add(ingredients[i]);
            }

            _hasIngredients &= canCraft;
        }

        _hasGold = (HeroMerchant.Instance.heroMerchantStats.gold.Value >= (int)(GetTotalCost() * priceMod));

        return _hasIngredients && _hasGold;
    }

    /// <summary>
    /// Same as CanCraft, but ingredients count only what the hero carries, not chest contents.
    /// </summary>
    public bool CanCraftInDungeon(float priceMod = 1)
    {
        _hasIngredients = true;
        lackingIngredients.Clear();

        for (int i = 0; i < ingredients.Count; i++)
        {
            bool canCraft = ingredients[i].GetIngredientCountInDungeon() >= ingredients[i].quantity;
            if (!canCraft)
            {
                lackingIngredients.Add(ingredients[i]);
            }

            _hasIngredients &= canCraft;
        }

        _hasGold = (HeroMerchant.Instance.heroMerchantStats.gold.Value >= (int)(GetTotalCost() * priceMod));

        return _hasIngredients && _hasGold;
    }

    public void MarkAsSeen()
    {
        _seen = true;
    }

    public bool IsSeen()
    {
        // Like IsUnlocked: a recipe with no ingredients counts as seen when any other recipe for
        // the same item is seen.
        if (ingredients.Count == 0 && !unlockedAtStart)
        {
            //Search for another recipe with same result
            var list = RecipeManager.Instance.GetRecipes(craftedItemName, plusLevel);
            list.Remove(this);

            return (list.Find(x => x.IsSeen()) != null);
        }

        return _seen;
    }
}
