/*
 * Fills a shop details panel for either a craftable recipe or an item offer: name, image, owned
 * count, description and price. Both entry points call ResetDetails first, which blanks the fields
 * and hides every ingredient slot, so anything not set afterwards keeps those defaults.
 * GetIngredientCount adds up what the player holds across inventory and chests. Descriptions are
 * unescaped, have one potion placeholder swapped for a heal value, and then pass through the color
 * table.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class BuyDetailsPanel : MonoBehaviour
{
    [Header("References")]
    public Text textName;
    public Text textOwned;
    public Text textDescription;
    public Text textCost;
    public Sprite spriteIngredientNotOwned, spriteIngredientOwned;
    public Image itemImage;
    public List<RequiredIngredientSlotGUI> ingredientSlots;
    public RichTextColorTable colorTable;
    /// <summary>
    /// Placeholders replaced in descriptions. Stripping every character except letters, digits,
    /// spaces and hyphens gives the constant's key: "{[HPPotionII]}" becomes "HPPotionII".
    /// </summary>
    private string[] potionTerms = new [] { "{[HPPotionI]}", "{[HPPotionII]}", "{[HPPotionIII]}", "{[HPPotionIV]}", "{[HPPotionV]}", "{[HPPotionVI]}", "{[HPPotionVII]}", "{[HPPotionVIII]}" };

    /// <summary>
    /// The total cost is scaled by priceMod and truncated to an int: a cost of 150 with priceMod
    /// 0.95 gives 142.5, shown as 142. A null recipe or crafted item leaves the reset panel.
    /// </summary>
    public void DetailRecipe(Recipe recipe, float priceMod = 1f)
    {
        ResetDetails();
        if (recipe != null)
        {
            ItemMaster item = recipe.GetCraftedItem();

            if (item != null)
            {
                textName.text = item.displayName;
                itemImage.overrideSprite = ItemDatabase.GetSprite(item);
                textOwned.text = GetIngredientCount(item).ToString("0.");
                string uneccaped = Regex.Unescape(item.displayDescription);
                textDescription.text = colorTable.CheckTable(CheckTermInDescription(uneccaped));

                textCost.text = ((int) (recipe.GetTotalCost() * priceMod)).ToString("0.");

                List<RecipeIngredient> ingredients = recipe.ingredients;
                // Slots with no matching ingredient stay hidden from the reset. Ingredients beyond
                // the number of slots are not shown.
                for (int i = 0; i < ingredientSlots.Count; i++)
                {
                    RequiredIngredientSlotGUI slot = ingredientSlots[i];
                    if (i < ingredients.Count)
                    {
                        slot.gameObject.SetActive(true);

                        bool wasDiscovered = CultureManager.Instance.IsItemDiscovered(ingredients[i].GetRequiredItem());
                        slot.ingredient = ingredients[i];
                        slot.discovered = wasDiscovered;

                        // Undiscovered ingredients are drawn as black silhouettes at 20% alpha,
                        // and discovered ones in full white.
                        var color = !wasDiscovered ? Color.black : Color.white;
                        color.a = !wasDiscovered ? 0.2f : 1;
                        slot.RequiredItemImage.color = color;
                        var img = ItemDatabase.GetSpriteByItemName(ingredients[i].GetRequiredItem().worldSpriteName);

                        slot.RequiredItemImage.sprite = img;
                        slot.RequiredQuantity.text = ingredients[i].quantity.ToString("0.");
                        int ownedQuantity = ingredients[i].GetIngredientCount();
                        slot.OwnQuantity.text = ownedQuantity.ToString("D");
                        // The check mark is always shown; only its sprite shows whether the owned
                        // amount covers the required quantity.
                        if (ownedQuantity >= ingredients[i].quantity)
                        {
                            slot.CheckRequired.sprite = spriteIngredientOwned;
                            slot.CheckRequired.enabled = true;
                        }
                        else
                        {
                            slot.CheckRequired.sprite = spriteIngredientNotOwned;
                            slot.CheckRequired.enabled = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The cost text is written even when item is null, so it can show a price with otherwise empty
    /// details.
    /// </summary>
    public void DetailItemOffer(ItemMaster item, int gold)
    {
        ResetDetails();
        if (item != null)
        {
            textName.text = item.displayName;
            Sprite sprite = ItemDatabase.GetSpriteByItemName(item.worldSpriteName);
            itemImage.overrideSprite = sprite;
            string uneccaped = Regex.Unescape(item.displayDescription);
            textDescription.text = colorTable.CheckTable(CheckTermInDescription(uneccaped));
            textOwned.text = GetIngredientCount(item).ToString("0.");
        }

        textCost.text = gold.ToString("0.");
    }

    private void ResetDetails()
    {
        textName.text = string.Empty;
        itemImage.overrideSprite = null;
        textCost.text = "-";
        textOwned.text = "0";
        textDescription.text = string.Empty;

        for (int i = 0; i < ingredientSlots.Count; i++)
        {
            RequiredIngredientSlotGUI slot = ingredientSlots[i];
            slot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A decorative item counts as 1 if its name is in the slot's discovered list and 0 otherwise.
    /// Other items add bag and equipment counts, then chest contents. Chests come from the live
    /// ShopManager when one exists, or else from the saved shop chests, the bed chest and the mimic
    /// familiar chest.
    /// </summary>
    public int GetIngredientCount(ItemMaster item)
    {
        var decorItem = item as DecorativeItemMaster;
        if (decorItem != null)
        {
            var wasDiscovered = GameManager.Instance.currentGameSlot.decorativeItemsDiscovered.Contains(decorItem.name);
            return wasDiscovered ? 1 : 0;
        }
        else
        {
            int count = 0;
            
            count += HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(item);
            count += HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(item);

            if (ShopManager.Instance)
            {
                count += ShopManager.Instance.GetChestItemCount(item);
            }
            else
            {
                GameSlot gameSlot = GameManager.Instance.currentGameSlot;
                for (int i = 0; i < gameSlot.shopSaveInfo.shopChests.Count; i++)
                {
                    count += ShopManager.GetItemCountFromChestSave(item, gameSlot.shopSaveInfo.shopChests[i]);
                }

                count += ShopManager.GetItemCountFromChestSave(item, gameSlot.shopSaveInfo.bedChest);
                count += ShopManager.GetItemCountFromChestSave(item, gameSlot.mimicFamiliarChest);
            }

            return count;
        }
    }

    /// <summary>
    /// Only the first placeholder found in potionTerms order is replaced, though Replace changes
    /// every occurrence of it. In New Game Plus the constant is multiplied by the NG+ or post-DLC
    /// factor and then truncated: 50 with a factor of 1.5 gives 75. Outside New Game Plus the
    /// constant is used as is.
    /// </summary>
    private string CheckTermInDescription(string term)
    {
        float multiplier = 0;
        var currentGameSlot = GameManager.Instance.currentGameSlot;
        var isNGP = currentGameSlot.gameType == GameSlot.GameType.NewGamePlus && !currentGameSlot.wasDlcCompleted;
        var isNGP_POST_DLC = currentGameSlot.gameType == GameSlot.GameType.NewGamePlus && currentGameSlot.wasDlcCompleted;
        if (isNGP)
            multiplier = Constants.GetFloat("ngpPotionsHealFactor");
        if (isNGP_POST_DLC)
            multiplier = Constants.GetFloat("ngpPostDLCPotionsHealFactor");

        var isNGPPlus = currentGameSlot.gameType == GameSlot.GameType.NewGamePlus;

        for (int i = 0; i < potionTerms.Length; i++)
        {
            if (term.Contains(potionTerms[i]))
            {
                float factor;
                Regex rgx = new Regex("[^a-zA-Z0-9 -]");
                var cleanedTerm = rgx.Replace(potionTerms[i], string.Empty);
                factor = Constants.GetFloat(cleanedTerm);

                factor = isNGPPlus ? factor * multiplier : factor;
                term = term.Replace(potionTerms[i], ((int)factor).ToString());
                break;
            }
        }
        return term;
    }
}
