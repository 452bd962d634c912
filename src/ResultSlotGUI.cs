/*
 * Gives an inventory slot view an overlay image, drawn above its other children as a horizontally
 * filled sprite that starts empty, and lets callers hide or destroy the held stack's effect object
 * before the slot redraws.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultSlotGUI : InventorySlotGUI
{
    public Image imageLost;
    public bool isBag = true;

    [ContextMenu("GetReferences")]
    public override void GetReferences()
    {
        // All children are removed before the base rebuilds its references, so repeated runs from
        // the context menu do not pile up duplicate children.
        while (transform.childCount > 0)
        {
            DestroyImmediate(transform.GetChild(0).gameObject);
        }

        base.GetReferences();

        if (!imageLost)
        {
            var tmp = transform.Find("Lost_Image");
            if (tmp)
            {
                imageLost = tmp.GetComponent<Image>();
            }
            else
            {
                imageLost = gameObject.AddChild("Lost_Image").AddComponent<Image>();
            }
        }
        imageLost.sprite = isBag ? data.spriteLostBagItem : data.spriteLostItem;

        imageLost.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        imageLost.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        imageLost.rectTransform.anchoredPosition = Vector2.zero;

        imageLost.SetNativeSize();
        imageLost.type = Image.Type.Filled;
        imageLost.fillMethod = Image.FillMethod.Horizontal;
        // With a left origin and fillAmount 0 the overlay starts invisible; raising fillAmount
        // toward 1 reveals it from left to right.
        imageLost.fillOrigin = (int)Image.OriginHorizontal.Left;
        imageLost.fillAmount = 0.0f;

        imageLost.rectTransform.SetAsLastSibling();
    }

    /// <summary>
    /// Only deactivates the effect object, where DestroyEffect removes it; both end with
    /// UpdateItem.
    /// </summary>
    public void UndoEffect()
    {
        if (itemStack != null)
        {
            if (itemStack.effect)
            {
                itemStack.effect.SetActive(false);
            }
        }

        UpdateItem();
    }

    public void DestroyEffect()
    {
        if (itemStack != null)
        {
            if (itemStack.effect)
            {
                itemStack.DestroyEffect();
            }
        }

        UpdateItem();
    }
}
