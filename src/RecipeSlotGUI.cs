/*
 * Notebook recipe slot that reuses the outline image as a wishlist marker and adds a background
 * image behind the slot.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class RecipeSlotGUI : InventorySlotGUI
{
    #region Atributtes

    [Header("Recipe Slot")]
    public Image imageBackground;

    #endregion

    #region Methods

    #region Overriden Methods

    [ContextMenu("GetReferences - RecipeSlotGUI")]
    public override void GetReferences()
    {
        base.GetReferences();

        imageOutline.sprite = data.spriteOutlineWishlisted;
        imageOutline.SetNativeSize();
        imageOutline.rectTransform.anchoredPosition = new Vector2(0, 3);
        imageOutline.enabled = false;

        imageBackground = GetOrAddChild("Background").GetOrAddComponent<Image>();
        InventorySlotGUI.SetRect(imageBackground.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(30, 30));
        imageBackground.sprite = data.spriteNotebookSlot;
        // The first sibling renders first, so the background sits behind the other slot images.
        imageBackground.rectTransform.SetAsFirstSibling();
    }

    public override bool SetItem(ItemMaster master, int howMany = 0, bool forInitialize = false)
    {
        if (base.SetItem(master, howMany, forInitialize))
        {
            // The plain wishlist marker is turned off; the outline shows wishlist state instead.
            imageWishlisted.enabled = false;

            // Without a HeroMerchant instance, the outline keeps its previous visibility.
            if (HeroMerchant.Instance)
            {
                var wishlistManager = HeroMerchant.Instance.wishlistManager;
                imageOutline.enabled = wishlistManager.ContainsRecipeFor(master);
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    #endregion

    #endregion
}
