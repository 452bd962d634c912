/*
 * Adds a background image to an inventory slot. The GetReferences context-menu action creates it
 * if missing and centres it at 30 by 30, behind the slot's other children.
 */
using UnityEngine;
using UnityEngine.UI;
public class HawkerSlotGUI : InventorySlotGUI
{
    public Image imageBackground;
    [ContextMenu("GetReferences")]
    public override void GetReferences()
    {
        base.GetReferences();
        if (imageBackground == null)
        {
            GameObject bg = new GameObject("Background");
            bg.transform.parent = transform;
            bg.transform.Reset();
            imageBackground = bg.AddComponent<Image>();
        }
        RectTransform rt = imageBackground.transform as RectTransform;
        rt.anchorMin = Vector2.one * 0.5f;
        rt.anchorMax = Vector2.one * 0.5f;
        rt.pivot = Vector2.one * 0.5f;
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = Vector2.one * 30f;
        // The first sibling draws first, so the background sits under the slot's other images.
        rt.SetAsFirstSibling();
        imageBackground.sprite = data.spriteNotebookSlot;
    }
}
