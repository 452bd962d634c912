/*
 * Shows a recipe's crafted item in an inventory slot, as the potions panel does with its crafting
 * slot. Init sets the recipe and its image, drawing locked recipes as a faint black silhouette.
 * SetQuantity writes the count, leaving it blank for 0 or 1. Selection and deselection are
 * rebroadcast through static events that carry the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WitchSlotGUI : InventorySlotGUI
{
    /// <summary>
    /// Static, so one subscription hears selection changes from every WitchSlotGUI.
    /// </summary>
    public static event System.Action<WitchSlotGUI> OnWitchSlotSelected;
    public static event System.Action<WitchSlotGUI> OnWitchSlotDeselected;

	public Recipe recipe;
    public Image imageBackground;
	
    [ContextMenu("GetReferences")]
    public override void GetReferences()
    {
        base.GetReferences();

        if (imageBackground == null)
        {
            GameObject backgroundGO = new GameObject("Background");
            backgroundGO.transform.parent = this.transform;
            backgroundGO.transform.Reset();
            imageBackground = backgroundGO.AddComponent<Image>();
        }

        RectTransform rt = imageBackground.transform as RectTransform;
        rt.anchorMin = Vector2.one * 0.5f;
        rt.anchorMax = Vector2.one * 0.5f;
        rt.pivot = Vector2.one * 0.5f;
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = Vector2.one * 30f;
        rt.SetAsFirstSibling();

        imageBackground.sprite = this.data.spriteNotebookSlot;
        this.imageOutline.enabled = false;
    }
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Ignores its arguments and returns false, so no item is placed in the slot.
    /// </summary>
    public bool SetItem(GameObject g, bool forInitialize = false)
    {
        return false;
    }

    protected override void _OnSlotSelected()
    {
        base._OnSlotSelected();
        if(OnWitchSlotSelected != null)
        {
            OnWitchSlotSelected(this);
        }
    }

    protected override void _OnSlotDeselected()
    {
        base._OnSlotDeselected();
        if (OnWitchSlotDeselected != null)
        {
            OnWitchSlotDeselected(this);
        }
    }

    public void Init(Recipe r)
    {
        // The count is cleared only when the recipe is removed.
        if (r == null)
        {
            SetQuantity(0);
        }

        // Show item image based on recipe
        recipe = r;
        imageItem.enabled = !(r == null);
        if (r != null) {
            imageItem.sprite = ItemDatabase.GetSprite(r.GetCraftedItem());
            // Locked recipes draw black at 0.2 alpha, and unlocked ones draw white and fully
            // opaque.
            Color craftedItemColor = r.IsUnlocked() ? Color.white : Color.black;
            craftedItemColor.a = r.IsUnlocked() ? 1f : 0.2f;
            imageItem.color = craftedItemColor;
        }
    }

    public void SetQuantity(int quant)
    {
        // Both 0 and 1 give an empty label; 5 gives "5".
        this.textQuantity.text = quant <= 1 ? string.Empty : quant.ToString();
    }
}
