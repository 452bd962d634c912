/*
 * Serializable description of an enchantment: ingredients, a gold labour cost, stat changes and,
 * for elemental enchantments, the name of an effect prefab. Init resolves the item and ingredient
 * references for a game-plus level. CanCraft then recomputes cached results that
 * hasEnoughIngredients, GetLackingIngredients and hasEnoughGold return, so those getters reflect
 * the most recent CanCraft call.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EnchantmentRecipe
{
    public enum EnchantmentType
    {
        Standard = 1,
        Elemental = 2
    }

    public string itemName;
    public List<RecipeIngredient> ingredients;
    public int labourCost;
    public StatsModificator stats;

    public EnchantmentType enchantmentType;
    public string enchantmentElementalName;

    public int plusLevel;

    private GameObject _craftedItemGO;
    private ItemMaster _craftedItem;
    private MoonlighterEffect _enchantmentEffect;

    public bool LoadedFromDLC
    {
        get;
        set;
    }

    private bool _seen;
    private bool _hasIngredients;
    private List<RecipeIngredient> lackingIngredients = new List<RecipeIngredient>();
    private bool _hasGold;

    public bool hasEnoughIngredients()
    {
        return _hasIngredients;
    }

    public List<RecipeIngredient> GetLackingIngredients()
    {
        return lackingIngredients;
    }

    public bool hasEnoughGold()
    {
        return _hasGold;
    }

    public GameObject GetCraftedItemGameObject()
    {
        return _craftedItemGO;
    }

    public ItemMaster GetCraftedItem()
    {
        return _craftedItem;
    }

    public MoonlighterEffect GetEnchantmentEffect()
    {
        return _enchantmentEffect;
    }

    public void Init(int plusLevel)
    {
        this.plusLevel = plusLevel;

        for (int j = 0; j < ingredients.Count; j++)
        {
            ingredients[j].Init(plusLevel);
        }

        if (_craftedItem == null)
        {
            // The item is looked up only on the first Init; a later Init with another plusLevel
            // keeps the first item.
            _craftedItem = ItemDatabase.GetItemByName(itemName, plusLevel);
        }

        // A serialized 0 matches no defined member, so it is treated as Standard.
        if (enchantmentType == 0)
        {
            enchantmentType = EnchantmentType.Standard;
        }

        // The effect is loaded only for elemental enchantments that have a prefab name; otherwise
        // it stays null.
        if(enchantmentType == EnchantmentType.Elemental && !string.IsNullOrEmpty(enchantmentElementalName))
        {
            _enchantmentEffect = PrefabRegister.Instance.GetPrefabByName(enchantmentElementalName).GetComponent<MoonlighterEffect>();
        }
    }

    public bool CanCraft()
    {
        _hasIngredients = true;
        lackingIngredients.Clear();

        // Every ingredient is checked even after one falls short, so the lacking list names all of
        // them.
        for (int i = 0; i < ingredients.Count; i++)
        {
            bool canCraft = ingredients[i].GetIngredientCount() >= ingredients[i].quantity;
            if (!canCraft)
            {
                lackingIngredients.Add(ingredients[i]);
            }

            _hasIngredients &= canCraft;
        }

        // Gold is compared with labourCost alone; ingredient values are not added.
        _hasGold = HeroMerchant.Instance.heroMerchantStats.gold.Value >= labourCost;

        return _hasIngredients && _hasGold;
    }

    public void MarkAsSeen()
    {
        _seen = true;
    }

    public bool IsSeen()
    {
        return _seen;
    }
}
