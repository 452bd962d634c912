/*
 * Adds a centered 30 by 30 background image to an inventory slot view, creating it when missing.
 * It is placed as first sibling so it draws behind the slot's other children, and takes its sprite
 * from the slot's data.
 */
using UnityEngine;
using UnityEngine.UI;

public class RivalSlotGUI : InventorySlotGUI
{
    public Image imageBackground;

    [ContextMenu("GetReferences")]
    public override void GetReferences()
    {
        base.GetReferences();

        if (imageBackground == null)
        {
            GameObject backgroundGO = new GameObject("Background");
            // The new object is parented and then reset so it starts from a default transform
            // under the slot before its layout is set.
            backgroundGO.transform.parent = transform;
            backgroundGO.transform.Reset();
            imageBackground = backgroundGO.AddComponent<Image>();
        }

        RectTransform backgroundRT = imageBackground.transform as RectTransform;
        backgroundRT.anchorMin = Vector2.one * 0.5f;
        backgroundRT.anchorMax = Vector2.one * 0.5f;
        backgroundRT.pivot = Vector2.one * 0.5f;
        backgroundRT.anchoredPosition = Vector2.zero;
        backgroundRT.sizeDelta = Vector2.one * 30;
        backgroundRT.SetAsFirstSibling();

        imageBackground.sprite = data.spriteNotebookSlot;
    }
}
