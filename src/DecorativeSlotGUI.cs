/*
 * Builds and wires the visuals of one decoration grid cell. GetReferences, run from the inspector
 * context menu, finds or creates the children Base, Image, Selector, Equipped and Quantity. It
 * centres them or lays them along the bottom edge, assigns sprites and fonts from data, and stores
 * the item image, selector and quantity text in inherited fields. At runtime, Awake subscribes to
 * select and deselect events to swap the selector sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class DecorativeSlotGUI : InventorySlotGUI
{
    /// <summary>
    /// Reuses an existing child with that name, so running GetReferences again does not duplicate
    /// children.
    /// </summary>
    private RectTransform AddRect(string name)
    {
        RectTransform ret = transform.Find(name) as RectTransform;
        if (ret)
            return ret;

        ret = gameObject.AddChild(name, true, typeof(RectTransform)).GetComponent<RectTransform>();

        return ret;
    }

    [ContextMenu("Get References")]
    public override void GetReferences()
    {
        RectTransform rect;
        Image image;
        Text text;
        Selectable selectable;

        // Centre anchors; with anchoredPosition at zero, these children sit in the middle of the
        // cell.
        Vector2 anchor = Vector2.one * 0.5f;

        rect = AddRect("Base");
        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
        rect.anchoredPosition = Vector2.zero;
        image = rect.gameObject.GetOrAddComponent<Image>();
        image.sprite = data.spriteDecorativeBase;
        image.SetNativeSize();

        rect = AddRect("Image");
        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
        rect.anchoredPosition = Vector2.zero;
        // Copies the Base size first; SetNativeSize below then replaces it with the sprite's own
        // size.
        rect.sizeDelta = image.rectTransform.sizeDelta;
        image = rect.gameObject.GetOrAddComponent<Image>();
        image.sprite = data.spriteEmpty;
        image.SetNativeSize();
        imageItem = image;

        rect = AddRect("Selector");
        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = image.rectTransform.sizeDelta;
        image = rect.gameObject.GetOrAddComponent<Image>();
        image.sprite = data.spriteEmpty;
        image.type = Image.Type.Sliced;
        image.SetNativeSize();
        // The selector starts with the empty sprite; selection swaps it through overrideSprite.
        imageSelector = image;

        // DecorativePanel looks this child up by the name "Equipped" to show or hide the marker.
        rect = AddRect("Equipped");
        // Stretched along the bottom edge, 16 units tall, with text aligned to the lower right.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.right;
        rect.pivot = new Vector2(1f, 0f);
        rect.sizeDelta = Vector2.up * 16f;
        text = rect.gameObject.GetOrAddComponent<Text>();
        text.font = data.fontBig;
        text.fontSize = 16;
        text.alignment = TextAnchor.LowerRight;
        text.text = "E";
        text.color = data.colorTextDecorativeEquipped;

        rect = AddRect("Quantity");
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.right;
        rect.pivot = new Vector2(1f, 0f);
        rect.sizeDelta = Vector2.up * 16f;
        text = rect.gameObject.GetOrAddComponent<Text>();
        text.font = data.fontBig;
        text.fontSize = 16;
        text.alignment = TextAnchor.LowerRight;
        text.text = string.Empty;
        textQuantity = text;

        selectable = gameObject.GetOrAddComponent<Selectable>();
        selectable.transition = Selectable.Transition.None;
        // Navigation None turns off Unity's automatic navigation between cells.
        selectable.navigation = new Navigation() { mode = Navigation.Mode.None };
        gameObject.GetOrAddComponent<SelectableEvents>();
    }

    override protected void Awake()
    {
        base.Awake();

        SelectableEvents events = gameObject.GetOrAddComponent<SelectableEvents>();
        events.OnSelectEvent += Events_OnSelectEvent;
        events.OnDeselectEvent += Events_OnDeselectEvent;
    }

    private void Events_OnDeselectEvent()
    {
        // Clearing the override shows the selector's base sprite again.
        imageSelector.overrideSprite = null;
    }

    private void Events_OnSelectEvent()
    {
        imageSelector.overrideSprite = data.spriteSelected;
    }
}
