/*
 * An ingredient entry naming an item and a quantity. Init resolves the item for a game-plus level,
 * and the count methods total how many of that item the player has.
 */
using UnityEngine;

[System.Serializable]
public class RecipeIngredient
{
    public string itemName;
    public int    quantity;

    private ItemMaster _requiredItem;

    public RecipeIngredient()
    {
        itemName = string.Empty;
        quantity = 0;
    }

    public RecipeIngredient(string name, int q)
    {
        itemName = name;
        quantity = q;
    }

    public ItemMaster GetRequiredItem()
    {
        return _requiredItem;
    }

    /// <summary>
    /// Must run before counting, since both count methods look up the resolved _requiredItem.
    /// </summary>
    public void Init(int plusLevel)
    {
        _requiredItem = ItemDatabase.GetItemByName(itemName, plusLevel);
    }

    /// <summary>
    /// Adds bag and equipment counts, then chest contents. These come from the live ShopManager
    /// when one exists; otherwise they are read from the current slot's saved shop chests, bed
    /// chest and mimic familiar chest.
    /// </summary>
    public int GetIngredientCount()
    {
        int c = 0;

        // 1) Mochila
        c += HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(_requiredItem);

        // 2) Equip
        c += HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(_requiredItem);

        // 3) Baules
        if (ShopManager.Instance)
        {
            c += ShopManager.Instance.GetChestItemCount(_requiredItem);
        }
        else
        {
            GameSlot gameSlot = GameManager.Instance.currentGameSlot;
            for (int i = 0; i < gameSlot.shopSaveInfo.shopChests.Count; i++)
            {
                c += ShopManager.GetItemCountFromChestSave(_requiredItem, gameSlot.shopSaveInfo.shopChests[i]);
            }

            c += ShopManager.GetItemCountFromChestSave(_requiredItem, gameSlot.shopSaveInfo.bedChest);
            c += ShopManager.GetItemCountFromChestSave(_requiredItem, gameSlot.mimicFamiliarChest);
        }

        return c;
    }

    /// <summary>
    /// Counts only what the hero carries in the bag and equipment; chests are left out.
    /// </summary>
    public int GetIngredientCountInDungeon()
    {
        int c = 0;

        // 1) Mochila
        c += HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(_requiredItem);

        // 2) Equip
        c += HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(_requiredItem);

        return c;
    }
}
