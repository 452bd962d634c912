/*
 * Lets the player choose which discovered decoration to place in one shop decorative slot, paging
 * through the items whose place matches the slot's. Enable stores the slot, blocks its trigger,
 * builds the filtered list, writes the shop's current stat totals and shows page 0. Selecting a
 * grid cell previews how the totals change if that item goes here, which removes the slot's
 * current item and moves the item out of any other slot holding it. Deselecting restores the plain
 * totals, and clicking equips or unequips. Disable unblocks the trigger after a short delay and
 * hands movement back to the hero.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DG.Tweening;
using System.Text.RegularExpressions;

public class DecorativePanel : Panel
{
    [Header("Decorative Panel")]
    public List<InventorySlotGUI> decorativeSlots;
    [Space]
    public RectTransform sidePanel;
    public RectTransform buttonsPanel;
    public RectTransform buttons;
    [Space]
    public Image imageSelectedEffect;

    public I2.Loc.Localize localizeSelectedEffectName;
    public I2.Loc.Localize localizeSelectedEffectDescription;

    [Space]
    public DecorationEffectRefs fasterWalkersTotalEffect;
    public DecorationEffectRefs generousCustomersTotalEffect;
    public DecorationEffectRefs repelThievesTotalEffect;
    public DecorationEffectRefs luxuryTotalEffect;
    public DecorationEffectRefs longerDaysTotalEffect;
    public DecorationEffectRefs patientCustomersTotalEffect;
    public DecorationEffectRefs overcapacityTotalEffect;
    public DecorationEffectRefs delayTotalEffect;    
    /// <summary>
    /// Keeps values that were saved under the older field name when the scene or prefab loads.
    /// </summary>
    [FormerlySerializedAs("patientHagglersTotalEffect")]
    public DecorationEffectRefs hagglersReducedItemsTotalEffect;

    [Space]
    public Color colorNormal;
    public Color colorModified;

    /// <summary>
    /// Every discovered decorative item; _validItems holds the subset whose place matches the slot
    /// being edited.
    /// </summary>
    private List<DecorativeItemMaster> _decorativeItems = new List<DecorativeItemMaster>();
    private List<DecorativeItemMaster> _validItems = new List<DecorativeItemMaster>();

    /// <summary>
    /// The slot being edited. Enable sets it, and every preview and click reads it, so Enable must
    /// run before those events fire.
    /// </summary>
    private DecorativeSlot _decorativeSlot;

    /// <summary>
    /// Zero-based current page; _maxPage is the highest index the bumpers can reach.
    /// </summary>
    private int _page;
    private int _maxPage;

    /// <summary>
    /// The grid cell selected last. The select handler sets it and the click handler reads it.
    /// </summary>
    private InventorySlotGUI _decorationSlotGUI;

    [System.Serializable]
    public class DecorationEffectRefs
    {
        public GameObject parent;
        public DecorationGUIData data;
    }

    public void Enable(DecorativeSlot slot)
    {
        _decorativeSlot = slot;
        // Blocked while the panel is open; Disable unblocks it.
        _decorativeSlot.trigger.BlockInteraction();

        // Order matters: the item list must exist before SetPage reads _validItems, and the totals
        // must be written before the first selection previews over them.
        RefreshDecorativeItems();
        InitTotals();
        SetPage(0);
    }

    private void InitTotals()
    {
        // ShopStats is indexed by stat name, so these strings must match its keys.
        ShopStats stats = ShopManager.Instance.shopStats;
        SetStatText(fasterWalkersTotalEffect, stats["fasterWalkers"]);
        SetStatText(generousCustomersTotalEffect, stats["generousCustomers"]);
        SetStatText(repelThievesTotalEffect, stats["repelThieves"]);
        SetStatText(luxuryTotalEffect, stats["luxury"]);
        SetStatText(longerDaysTotalEffect, stats["longerDays"]);
        SetStatText(patientCustomersTotalEffect, stats["patientCustomers"]);
        SetStatText(overcapacityTotalEffect, stats["overcapacity"]);
        SetStatText(delayTotalEffect, stats["delay"]);
        SetStatText(hagglersReducedItemsTotalEffect, stats["hagglersReducedItems"]);
    }

    private void SetPage(int v)
    {
        _page = v;

        // With 8 cells, page 2 shows _validItems[16..23]; cells past the end of the list get null
        // and show empty.
        int startIndex = _page * decorativeSlots.Count;
        for (int i = 0; i < decorativeSlots.Count; i++)
        {
            int index = i + startIndex;
            DecorativeItemMaster decorativeItem = index >= _validItems.Count ? null : _validItems[index];
            decorativeSlots[i].SetItem(decorativeItem);
            DecorativeSlot equippedDecorativeSlot = GetDecorativeSlotWithItem(decorativeItem);
            // The Equipped marker is on when the item sits in any shop decorative slot, not only
            // this one. The null check matters because a null item would match a slot whose
            // decorativeMaster is null.
            decorativeSlots[i].transform.Find("Equipped").gameObject.SetActive(decorativeItem != null && equippedDecorativeSlot);
            
        }
        // Clearing the selection first makes the following Select raise a fresh select event on
        // cell 0, so the preview refreshes for the new page.
        EventSystem.current.SetSelectedGameObject(null);
        decorativeSlots[0].GetComponent<Selectable>().Select();
    }

    private void RefreshDecorativeItems()
    {
        GameSlot gs = GameManager.Instance.currentGameSlot;
        _decorativeItems.Clear();
        for (int i = 0; i < gs.decorativeItemsDiscovered.Count; i++)
        {
            string itemName = gs.decorativeItemsDiscovered[i];
            ItemMaster im = ItemDatabase.GetItemByName(itemName);
            // Names the database does not find are skipped.
            if (im != null)
            {
                _decorativeItems.Add(im as DecorativeItemMaster);
            }
        }
        _validItems = _decorativeItems.FindAll(x => x.place == _decorativeSlot.place);
        // Integer division sets the last reachable page: 17 items with 8 cells give _maxPage 2, so
        // pages run from 0 to 2.
        _maxPage = _validItems.Count / decorativeSlots.Count;
    }

    public override void Disable()
    {
        base.Disable();
        // Restores the HUD, slides the side and button panels back to zero offset over 0.2 s, and
        // gives movement and input back to the hero.
        HUDManager.Instance.ShowAll(false);
        sidePanel.DOAnchorPosX(0f, 0.2f);
        buttonsPanel.DOAnchorPosY(0f, 0.2f);
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        // Waits the same 0.2 s as the slide tweens before the slot's trigger reacts again.
        DOVirtual.DelayedCall(0.2f, () =>
        {
            _decorativeSlot.trigger.UnblockInteraction();
        });
    }

    public override bool OnLeftBumperButtonPressed()
    {        
        if (base.OnLeftBumperButtonPressed())
        {            
            // Clamped at page 0; SetPage assigns _page again.
            _page = Mathf.Max(_page - 1, 0);
            SetPage(_page);
            return true;
        }
        return false;
    }

    public override bool OnRightBumperButtonPressed()
    {      
        if (base.OnRightBumperButtonPressed())
        {       
            // Clamped at _maxPage.
            _page = Mathf.Min(_page + 1, _maxPage);
            SetPage(_page);
            return true;
        }
        return false;        
    }

    public override bool OnYButtonPressed()
    {
        if (base.OnYButtonPressed())
        {
            // Y and B both close the panel through GUIManager when the base handler accepts the
            // press.
            GUIManager.Instance.DisableCurrentPanel();
            return true;
        }
        return false;
    }

    public override bool OnBButtonPressed()
    {        
        if (base.OnBButtonPressed()) {            
            GUIManager.Instance.DisableCurrentPanel();
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Expands escape sequences in the translated effect description before it is shown.
    /// </summary>
    private void OnLocalizeCallback()
    {
        if (!string.IsNullOrEmpty(I2.Loc.Localize.MainTranslation))
        {
            string translation = I2.Loc.Localize.MainTranslation;

            translation = Regex.Unescape(translation);

            I2.Loc.Localize.MainTranslation = translation;
        }
    }

    protected void Awake()
    {
        // Only the description localizer gets this callback; the name's translation is used
        // unchanged.
        localizeSelectedEffectDescription.LocalizeCallBack.Target = this;
        localizeSelectedEffectDescription.LocalizeCallBack.MethodName = "OnLocalizeCallback";

        for (int i = 0; i < decorativeSlots.Count; i++)
        {
            InventorySlotGUI inventorySlotGUI = decorativeSlots[i];

            SelectableEvents events = inventorySlotGUI.GetOrAddComponent<SelectableEvents>();
            // Each closure captures the loop-local inventorySlotGUI, so each handler refers to its
            // own cell.
            events.OnSelectEvent += () =>
            {
                _decorationSlotGUI = inventorySlotGUI;
                ShowUpgradeValues();
            };
            // Leaving a cell rewrites the plain totals, so the preview does not stay on screen.
            events.OnDeselectEvent += () =>
            {
                InitTotals();
            };
            // The click acts on _decorationSlotGUI as set by the select handler, that is, the last
            // selected cell.
            events.OnClickEvent += Events_OnClickEvent;
        }
    }
    /// <summary>
    /// For an item, previews the totals and shows the icon, name and description of its main
    /// effect. For an empty cell it blanks the effect name, description and icon but leaves the
    /// totals as they are.
    /// </summary>
    private void ShowUpgradeValues()
    {
        if (_decorationSlotGUI.item != null)
        {
            DecorativeItemMaster item = _decorationSlotGUI.item as DecorativeItemMaster;
            PreviewTotalChanges(ShopManager.Instance.shopStats, item);

            // GetRefs returns null when no stat passes its test, and then the effect widgets are
            // not updated.
            DecorationEffectRefs data = GetRefs(item.shopStats);
            if (data != null)
            {
                imageSelectedEffect.overrideSprite = data.data.sprite;
                localizeSelectedEffectName.SetTerm(data.data.I2KeyName);
                localizeSelectedEffectDescription.SetTerm(data.data.I2KeyDescription);
            }
        }
        else
        {
            (localizeSelectedEffectName.mTarget as Text).text = string.Empty;
            (localizeSelectedEffectDescription.mTarget as Text).text = string.Empty;
            imageSelectedEffect.overrideSprite = null;
        }
    }

    /// <summary>
    /// Returns the row for the first stat, in this order, that passes its test. Every stat must be
    /// positive except repelThieves, which must be negative. For example, fasterWalkers 0 and
    /// repelThieves -0.2 return repelThievesTotalEffect.
    /// </summary>
    private DecorationEffectRefs GetRefs(DecorativeItemMaster.ShopStatMod shopStats)
    {
        if (shopStats.fasterWalkers > 0)
        {
            return fasterWalkersTotalEffect;
        }
        if (shopStats.generousCustomers > 0)
        {
            return generousCustomersTotalEffect;
        }
        if (shopStats.repelThieves < 0)
        {
            return repelThievesTotalEffect;
        }
        if (shopStats.luxury > 0)
        {
            return luxuryTotalEffect;
        }
        if (shopStats.longerDays > 0)
        {
            return longerDaysTotalEffect;
        }
        if (shopStats.patientCustomers > 0)
        {
            return patientCustomersTotalEffect;
        }
        if (shopStats.overcapacity > 0)
        {
            return overcapacityTotalEffect;
        }
        if (shopStats.delay > 0)
        {
            return delayTotalEffect;
        }
        if (shopStats.hagglersReducedItems > 0)
        {
            return hagglersReducedItemsTotalEffect;
        }
        return null;
    }

    private DecorativeSlot GetDecorativeSlotWithItem(DecorativeItemMaster decorativeMaster)
    {
        // Returns the first shop slot holding this exact item, or null. Passing null matches a
        // slot with no item.
        return ShopManager.Instance.references.shopDecorativeSlots.Find(x => x.decorativeMaster == decorativeMaster);
    }

    /// <summary>
    /// For each stat that the selected item, the slot's current item or the item's other placement
    /// touches, shows the total plus the net change of equipping here. The change is minus what the
    /// current item and the other slot give, plus what the selected item gives. For example,
    /// current luxury 0.1, selected luxury 0.3 and no other placement give a change of +0.2.
    /// </summary>
    private void PreviewTotalChanges(ShopStats shopStats, DecorativeItemMaster decorativeMaster)
    {
        float value;

        DecorativeItemMaster.ShopStatMod selectedDecorativeMaster = decorativeMaster.shopStats;
        // An empty slot uses a new ShopStatMod in place of an item's stats.
        DecorativeItemMaster.ShopStatMod currentDecorativeMaster = _decorativeSlot.decorativeMaster == null ? new DecorativeItemMaster.ShopStatMod() : _decorativeSlot.decorativeMaster.shopStats;
        DecorativeSlot otherDecorativeSlot = GetDecorativeSlotWithItem(decorativeMaster);
        // The item's stats count as removed only when it sits in a different slot. If it already
        // sits in this slot, it is also the current item, so value is -(x + 0) + x = 0.
        DecorativeItemMaster.ShopStatMod otherDecorativeMaster = otherDecorativeSlot != null && otherDecorativeSlot != _decorativeSlot ? decorativeMaster.shopStats : new DecorativeItemMaster.ShopStatMod();
        // Stats that none of the three touch keep the plain total from the last InitTotals call.
        if (selectedDecorativeMaster.fasterWalkers != 0 || currentDecorativeMaster.fasterWalkers != 0 || otherDecorativeMaster.fasterWalkers != 0)
        {
            value = -(currentDecorativeMaster.fasterWalkers + otherDecorativeMaster.fasterWalkers) + selectedDecorativeMaster.fasterWalkers;
            SetModifiedStatText(fasterWalkersTotalEffect, shopStats["fasterWalkers"], value);
        }
        if (selectedDecorativeMaster.generousCustomers != 0 || currentDecorativeMaster.generousCustomers != 0 || otherDecorativeMaster.generousCustomers != 0)
        {
            value = -(currentDecorativeMaster.generousCustomers + otherDecorativeMaster.generousCustomers) + selectedDecorativeMaster.generousCustomers;
            SetModifiedStatText(generousCustomersTotalEffect, shopStats["generousCustomers"], value);
        }
        if (selectedDecorativeMaster.repelThieves != 0 || currentDecorativeMaster.repelThieves != 0 || otherDecorativeMaster.repelThieves != 0)
        {
            value = -(currentDecorativeMaster.repelThieves + otherDecorativeMaster.repelThieves) + selectedDecorativeMaster.repelThieves;
            SetModifiedStatText(repelThievesTotalEffect, shopStats["repelThieves"], value);

        }
        if (selectedDecorativeMaster.luxury != 0 || currentDecorativeMaster.luxury != 0 || otherDecorativeMaster.luxury != 0)
        {
            value = -(currentDecorativeMaster.luxury + otherDecorativeMaster.luxury) + selectedDecorativeMaster.luxury;
            SetModifiedStatText(luxuryTotalEffect, shopStats["luxury"], value);
        }
        if (selectedDecorativeMaster.longerDays != 0 || currentDecorativeMaster.longerDays != 0 || otherDecorativeMaster.longerDays != 0)
        {
            value = -(currentDecorativeMaster.longerDays + otherDecorativeMaster.longerDays) + selectedDecorativeMaster.longerDays;
            SetModifiedStatText(longerDaysTotalEffect, shopStats["longerDays"], value);
        }
        if (selectedDecorativeMaster.patientCustomers != 0 || currentDecorativeMaster.patientCustomers != 0 || otherDecorativeMaster.patientCustomers != 0)
        {
            value = -(currentDecorativeMaster.patientCustomers + otherDecorativeMaster.patientCustomers) + selectedDecorativeMaster.patientCustomers;
            SetModifiedStatText(patientCustomersTotalEffect, shopStats["patientCustomers"], value);
        }
        if (selectedDecorativeMaster.overcapacity != 0 || currentDecorativeMaster.overcapacity != 0 || otherDecorativeMaster.overcapacity != 0)
        {
            value = -(currentDecorativeMaster.overcapacity + otherDecorativeMaster.overcapacity) + selectedDecorativeMaster.overcapacity;
            SetModifiedStatText(overcapacityTotalEffect, shopStats["overcapacity"], value);
        }
        if(selectedDecorativeMaster.delay != 0 || currentDecorativeMaster.delay != 0 || otherDecorativeMaster.delay != 0)
        {
            value = -(currentDecorativeMaster.delay + otherDecorativeMaster.delay) + selectedDecorativeMaster.delay;
            SetModifiedStatText(delayTotalEffect, shopStats["delay"], value);
        }
        if (selectedDecorativeMaster.hagglersReducedItems != 0 || currentDecorativeMaster.hagglersReducedItems != 0 || otherDecorativeMaster.hagglersReducedItems != 0)
        {
            value = -(currentDecorativeMaster.hagglersReducedItems + otherDecorativeMaster.hagglersReducedItems) + selectedDecorativeMaster.hagglersReducedItems;
            SetModifiedStatText(hagglersReducedItemsTotalEffect, shopStats["hagglersReducedItems"], value);
        }
    }

    /// <summary>
    /// Toggles the item. Clicking an item already in this slot leaves the slot empty. Any other
    /// item is moved here, clearing any other slot that held it, and then the markers and totals
    /// are refreshed.
    /// </summary>
    private void Events_OnClickEvent()
    {
        DecorativeItemMaster decorativeMaster = _decorationSlotGUI.item as DecorativeItemMaster;
        if (decorativeMaster == null)
            return;

        DecorativeSlot otherDecorativeSlot = GetDecorativeSlotWithItem(decorativeMaster);
        // Finds the cell showing this slot's current item so its marker can be cleared; that item
        // may be on another page and not found.
        InventorySlotGUI otherInventorySlotGUI = decorativeSlots.Find(x => x.item == _decorativeSlot.decorativeMaster);
        if (otherInventorySlotGUI)
            otherInventorySlotGUI.transform.Find("Equipped").gameObject.SetActive(false);

        // Emptying the slot first means the toggle-off case needs no branch of its own.
        _decorativeSlot.SetDecorativeItem(null);
        _decorationSlotGUI.transform.Find("Equipped").gameObject.SetActive(false);

        // Null means the item is placed nowhere. A different slot means it is taken out of that
        // slot first, so the item ends up in only one slot.
        if (otherDecorativeSlot == null || otherDecorativeSlot != _decorativeSlot)
        {
            if (otherDecorativeSlot)
            {
                otherDecorativeSlot.SetDecorativeItem(null);
            }

            _decorativeSlot.SetDecorativeItem(decorativeMaster);
            _decorationSlotGUI.transform.Find("Equipped").gameObject.SetActive(true);
        }
        // The totals are rewritten before the preview runs, so the preview uses the slot's new
        // contents.
        InitTotals();
        ShowUpgradeValues();
    }

    /// <summary>
    /// Writes a plain total in the normal colour and hides the modified text and its arrow.
    /// Percentage stats are scaled by 100, so 0.25 shows as "25".
    /// </summary>
    private void SetStatText(DecorationEffectRefs stat, float baseValue)
    {
        Image arrow = stat.parent.transform.Find("Image").GetComponent<Image>();
        arrow.color = colorNormal;

        Text text = stat.parent.transform.Find("Text").GetComponent<Text>();
        float val = baseValue;
        if (stat.data.isPercentage)
            val *= 100;
        text.text = val.ToString("0.");
        // GetComponentsInChildren includes the Text on this object itself, so the main text and
        // any child labels are all recoloured.
        Text[] childTexts = text.gameObject.GetComponentsInChildren<Text>();

        foreach (Text childText in childTexts)
        {
            childText.color = colorNormal;
        }

        // The modified value and its arrow are hidden in the plain view.
        text = stat.parent.transform.Find("Text - Modified").GetComponent<Text>();
        text.gameObject.SetActive(false);

        {
            Image imageArrow = text.transform.Find("Image - Arrow").GetComponent<Image>();
            imageArrow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Same row layout as SetStatText but in the modified colour. The change is shown as an
    /// unsigned whole number and its sign by the arrow: addValue -0.05 on a percentage stat shows
    /// "5" with the arrow turned 180 degrees, and zero hides both.
    /// </summary>
    private void SetModifiedStatText(DecorationEffectRefs stat, float baseValue, float addValue)
    {
        Image arrow = stat.parent.transform.Find("Image").GetComponent<Image>();
        arrow.color = colorModified;
        Text text = stat.parent.transform.Find("Text").GetComponent<Text>();
        float val = baseValue;
        if (stat.data.isPercentage)
            val *= 100;
        text.text = val.ToString("0.");
        Text[] texts = text.gameObject.GetComponentsInChildren<Text>();

        foreach (Text childText in texts)
        {
            childText.color = colorModified;
        }

        text = stat.parent.transform.Find("Text - Modified").GetComponent<Text>();
        // Hidden when the net change is zero.
        text.gameObject.SetActive(addValue != 0);
        val = Mathf.Abs(addValue);
        if (stat.data.isPercentage)
            val *= 100;
        text.text = val.ToString("0.");
        texts = text.gameObject.GetComponentsInChildren<Text>();

        foreach (Text childText in texts)
        {
            childText.color = colorModified;
        }

        {
            Image imageArrow = text.transform.Find("Image - Arrow").GetComponent<Image>();
            imageArrow.gameObject.SetActive(addValue != 0);
            // Zero rotation marks an increase; the -180 turn only shows while the arrow is active,
            // and it is active only for a nonzero addValue.
            if (addValue > 0)
                imageArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
            else
                imageArrow.transform.localRotation = Quaternion.Euler(0, 0, -180);
        }
    }
}
