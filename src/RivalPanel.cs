/*
 * Runs a purchase panel where the player spends gold on items grouped into six selector tabs: five
 * cultures plus a tab of lost weapons. Awake builds a hidden confirmation dialog and a hidden
 * broom spear stack. Enable then fills the tabs, leaving out a cached list of forbidden items.
 * Selecting a slot shows its price. Pressing A checks the player's gold and opens the dialog, and
 * accepting charges the gold, hands over or drops the item and plays a particle animation. The
 * _crafting flag blocks every button handler until that animation ends or is killed.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using UnityEngine.UI;

public class RivalPanel : InventoryPanel
{
    [Header("Rival Panel")]
    public GameObject shoperConfirmationPanelPrefab;
    public Vector2 shoperConfirmationPanelInitialPos;
    public InventorySlotGUI slotToBuy;
    public ItemSelector itemSelector;
    public BuyDetailsPanel buyDetailsPanel;

    [Header("I2 Keys")]
    public string I2KeySuccessful;
    public string I2KeyNotEnoughGold;
    public List<string> nameModifiers;

    /// <summary>
    /// Items of tab 5, in the same order as its slots, so itemSelector.SelectedItemIndex indexes
    /// this list directly in OnAcceptCraft.
    /// </summary>
    private List<ItemStack> _lostWeapons = new List<ItemStack>();

    private bool _slotToBuySelected = false;
    /// <summary>
    /// Remembers the focused UI object when a dialog opens; DisableDialog gives focus back to it.
    /// </summary>
    private GameObject _lastSelectableBeforeCrafting = null;
    /// <summary>
    /// Set by the selector's slot-change event; read by the A handler and OnAcceptCraft to find the
    /// item to price and buy.
    /// </summary>
    private InventorySlotGUI _selectedSlotToBuy = null;
    private ShoperConfirmationPanel _shoperConfirmationPanel = null;
    public CraftAnimationIngredient craftedItem;
    public Image craftParticlesImage;
    public List<Sprite> craftParticlesSprites;
    /// <summary>
    /// True while the purchase particle animation plays; each button handler returns false at once
    /// while it is set.
    /// </summary>
    bool _crafting = false;

    private List<ItemMaster> forbiddenItems = new List<ItemMaster>();
    /// <summary>
    /// -1 matches no real level, so the first Enable always builds the forbidden list.
    /// </summary>
    private int _previousPlusLevelForForbiddenItems = -1;

    /// <summary>
    /// Created once in Awake, kept hidden under RecuperableItems, and offered in the lost weapons
    /// tab while the shop holds no broom spear.
    /// </summary>
    private ItemStack broomSpearStack;
    private ItemMaster broomItemMaster;

    protected override void Awake()
    {
        base.Awake();
        // The dialog is created as a child and moved to last sibling so it draws over the panel;
        // it stays hidden until a purchase is attempted.
        _shoperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
        _shoperConfirmationPanel.transform.SetAsLastSibling();
        _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        _shoperConfirmationPanel.Hide();
        
        itemSelector.OnSelectedSlotChange += ItemSelector_OnSelectedSlotChange;

        int plusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
        
        // Needs a scene object named RecuperableItems; if Find returns null, reading .transform
        // throws a NullReferenceException.
        Transform tmpRecuperableObject = GameObject.Find("RecuperableItems").transform;

        broomItemMaster = ItemDatabase.GetItemByName("Broom Spear", plusLevel);
        broomSpearStack = ItemStack.Create(broomItemMaster);
        broomSpearStack.Hide();
        broomSpearStack.SetParent(tmpRecuperableObject);
    }

    #region ENABLE & DISABLE
    public override void Enable()
    {
        int plusLevel = GameManager.Instance.GetCurrentGamePlusLevel();

        // Item masters are looked up per plus level, so the list is rebuilt only when the level
        // differs from the one it was built for.
        if (plusLevel != _previousPlusLevelForForbiddenItems)
        {
            forbiddenItems.Clear();
            forbiddenItems.Add(ItemDatabase.GetItemByName("Empowering Crystal", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("Rich Jelly", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("Venom Jelly", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("Fire Jelly", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("Electric Jelly", plusLevel));
            // Beyond the named items, every EquipmentItemMaster and every generated item for this
            // level is excluded from sale.
            forbiddenItems.AddRange(ItemDatabase.GetItems(x => x is EquipmentItemMaster, plusLevel));
            forbiddenItems.AddRange(ItemDatabase.GetGeneratedItems(null, plusLevel));

            forbiddenItems.Add(ItemDatabase.GetItemByName("EggGolemTurret", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggGolemFlyingRepair", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggWindTree", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggBladeTree", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggMotherGolem", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggDancerPuppet", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggGraafGenerator", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggRecharger", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggWoodMimic", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggBabySlimeGolem", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggBabySlimeForest", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggBabySlimeDesert", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggBabySlimeTesla", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggSpikeChain", plusLevel));
            forbiddenItems.Add(ItemDatabase.GetItemByName("EggGassuit", plusLevel));

            _previousPlusLevelForForbiddenItems = plusLevel;
        }

        // Resets the preview and particle scales and shows the last particle frame, so the next
        // purchase animation starts from a known state; craftParticlesSprites must hold at least
        // one sprite.
        craftedItem.transform.localScale = Vector3.one;
        craftParticlesImage.transform.localScale = Vector3.one;
        craftParticlesImage.sprite = craftParticlesSprites[craftParticlesSprites.Count - 1];

        HUDManager.Instance.HideAllHUDSExceptMoney();

        MasterAudio.PlaySound("rival_open_gui");
        base.Enable();
        SelectNewAdjective();
        itemSelector.SetTabInfo(0, Localization.Get("GUI/CULTURE_MERCHANT_NAME"), FilterForbiddenItems(ItemMaster.Culture.Merchant));
        itemSelector.SetTabInfo(1, Localization.Get("GUI/CULTURE_GOLEM_NAME"), FilterForbiddenItems(ItemMaster.Culture.Golem));
        itemSelector.SetTabInfo(2, Localization.Get("GUI/CULTURE_FOREST_NAME"), FilterForbiddenItems(ItemMaster.Culture.Forest));
        itemSelector.SetTabInfo(3, Localization.Get("GUI/CULTURE_DESERT_NAME"), FilterForbiddenItems(ItemMaster.Culture.Desert));
        itemSelector.SetTabInfo(4, Localization.Get("GUI/CULTURE_TECH_NAME"), FilterForbiddenItems(ItemMaster.Culture.Tech));

        _lostWeapons.Clear();
        // The broom spear is offered only while the shop's count of it is zero.
        if (ShopManager.Instance.GetItemCount(broomItemMaster) == 0)
        {
            _lostWeapons.Add(broomSpearStack);
        }
        itemSelector.SetTabInfo(5, Localization.Get("GUI/RIVAL_LOST_WEAPONS_TAB_NAME"), _lostWeapons.ConvertAll(x => x.master));


        DisableDialog();
        craftedItem.Hide();

        // Selecting tab 0 starts each opening on the merchant tab.
        itemSelector.SelectTab(0);

        MoonlighterAnalytics.LeRetalierOpenPanelLogEvent();
    }

    private void ClearAllRecuperableItems()
    {
        for (int i = 0; i < _lostWeapons.Count; i++)
        {
            _lostWeapons[i].Quantity = 0;
            Destroy(_lostWeapons[i].gameObject);
        }

        _lostWeapons.Clear();
    }

    /// <summary>
    /// Takes the culture's discovered items and removes each forbidden master from that collection;
    /// removing a master that is not there has no effect.
    /// </summary>
    private ICollection<ItemMaster> FilterForbiddenItems(ItemMaster.Culture culture)
    {
        var items = CultureManager.Instance.GetCultureInfo(culture).GetDiscoveredItems();
        forbiddenItems.ForEach(x => items.Remove(x));
        return items;
    }

    /// <summary>
    /// Closing resets the tab, restores the HUD, hides the preview and dialog and clears the slot
    /// selection, so the next Enable starts clean.
    /// </summary>
    public override void Disable()
    {
        itemSelector.SelectTab(0);
        HUDManager.Instance.ShowAll(false);
        base.Disable();
        craftedItem.Hide();

        DisableDialog();
        itemSelector.DeselectSlot();

        MoonlighterAnalytics.LeRetalierClosePanelLogEvent();
    }
    #endregion

    #region I2_KEYS

    #region BUTTONS

    /// <summary>
    /// A only acts when the base handles the press and it is not a held repeat; while the dialog
    /// waits for input, A is left to the dialog but still reported as handled.
    /// </summary>
    public override bool OnAButtonPressed(bool repeated)
    {
        if (_crafting)
        {
            return false;
        }

        if (base.OnAButtonPressed(repeated) && !repeated)
        {
            if (!_shoperConfirmationPanel.IsWaitingForUserInput())
            {
                // Matches the displayed and charged price, including the fallback to 100 when
                // the base price is 0.
                int price = ItemPriceManager.Instance.GetCorrectPriceWithPopularity(_selectedSlotToBuy.item, false);
                price = price == 0 ? 100 : (int) (price * Constants.GetFloat("rivalGoldModifier"));

                // The check is strictly less-than, so gold exactly equal to the price is enough.
                if (HeroMerchant.Instance.heroMerchantStats.gold.Value < price)
                {
                    EnableUnsuccessfulCraftDialog();
                }
                else
                {
                    // The preview is shown at half opacity while the purchase is being confirmed;
                    // OnAcceptCraft fades it back to full.
                    craftedItem.Show(ItemDatabase.GetSprite(_selectedSlotToBuy.item));
                    craftedItem.item.DOFade(0.5f, 0.1f);
                    AskForConfirmation(_selectedSlotToBuy.item.displayName);
                }
            }

            return true;
        }

        return false;
    }

    public override bool OnBButtonPressed()
    {
        if (_crafting)
        {
            return false;
        }

        // While the dialog is open, B closes it and hides the preview instead of going on to the
        // base panel handling.
        if (_shoperConfirmationPanel.IsActive())
        {
            craftedItem.Hide();
            DisableDialog();
            return true;
        }

        return base.OnBButtonPressed();
    }

    public override bool OnYButtonPressed()
    {
        if (_crafting)
        {
            return false;
        }

        // Y behaves like B while the dialog is open.
        if (_shoperConfirmationPanel.IsActive())
        {
            DisableDialog();
            craftedItem.Hide();
            return true;
        }

        return base.OnYButtonPressed();
    }

    public override bool OnRightBumperButtonPressed()
    {
        if (_crafting)
        {
            return false;
        }

        if (_shoperConfirmationPanel.IsActive())
        {
            DisableDialog();
            craftedItem.Hide();
            return true;
        }

        // Tabs switch only when the base panel accepts the bumper press; while the dialog is open
        // the bumper just closes it.
        if (base.OnRightBumperButtonPressed())
        {
            itemSelector.SelectNextTab();
            return true;
        }

        return false;
    }

    public override bool OnLeftBumperButtonPressed()
    {
        if (_crafting)
        {
            return false;
        }

        if (_shoperConfirmationPanel.IsActive())
        {
            DisableDialog();
            craftedItem.Hide();
            return true;
        }

        if (base.OnLeftBumperButtonPressed())
        {
            itemSelector.SelectPreviousTab();
            return true;
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Keeps _selectedSlotToBuy and the details panel in sync with the selector; an empty slot
    /// clears the details with price 0.
    /// </summary>
    private void ItemSelector_OnSelectedSlotChange(int index, InventorySlotGUI slot)
    {
        _selectedSlotToBuy = slot;
        ItemMaster item = slot.item;
        if (item != null)
        {
            int price = ItemPriceManager.Instance.GetCorrectPriceWithPopularity(item, false);

            // Same rule as in OnAButtonPressed and OnAcceptCraft: base 0 becomes 100, otherwise
            // base times the modifier, truncated. With a modifier of 1.5, base 333 gives 499.5 and
            // is charged as 499.
            if (price == 0)
            {
                price = 100;
            }
            else
            {
                price = (int) (price * Constants.GetFloat("rivalGoldModifier"));
            }

            buyDetailsPanel.DetailItemOffer(item, price);
            //We need to do this due to a bug in TextMeshPro sometimes not showing a text until the text is changed
            string tmpText = buyDetailsPanel.textName.text;
            buyDetailsPanel.textName.text = tmpText;
        }
        else
        {
            buyDetailsPanel.DetailItemOffer(null, 0);
        }
    }

    void SelectNewAdjective()
    {

    }

    /// <summary>
    /// Hides the dialog, empties the preview slot and gives focus back to the object stored when
    /// the dialog opened; with nothing stored, the selection becomes null.
    /// </summary>
    void DisableDialog()
    {
        _shoperConfirmationPanel.Hide();
        slotToBuy.SetItem(null, 0);

        EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
    }

    void EnableAdviseDialog(int cost)
    {
    }

    /// <summary>
    /// Stores the current focus before showing the dialog, passes the item name as the ITEM_NAME
    /// value of the message, and sets both callbacks again each time.
    /// </summary>
    void AskForConfirmation(string name)
    {
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;

        _shoperConfirmationPanel.Show(I2KeySuccessful, true, new KeyValuePair<string, string>("ITEM_NAME", name));
        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
        _shoperConfirmationPanel.SetCancelCallback(OnCancelCraft);
    }

    /// <summary>
    /// Clears focus and the chosen slot before showing the not-enough-gold message.
    /// </summary>
    void EnableUnsuccessfulCraftDialog()
    {
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);
        _selectedSlotToBuy = null;
        _shoperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
    }

    private void OnAcceptCraft()
    {
        // The price is worked out again at accept time, using the same rule as the displayed
        // price.
        int price = ItemPriceManager.Instance.GetCorrectPriceWithPopularity(_selectedSlotToBuy.item, false);

        if (price == 0)
        {
            price = 100;
        }
        else
        {
            price = (int) (price * Constants.GetFloat("rivalGoldModifier"));
        }

        MasterAudio.PlaySound("rival_finish_sell");
        MasterAudio.PlaySound("shop_item_sold");

        //Buy the weapon
        HeroMerchant.Instance.addGold(-1 * price);
        ItemStack iS = null;
        // A lost weapon is the existing stack picked by its tab index; any other tab creates a new
        // stack with quantity 1.
        if (itemSelector.SelectedTab == 5)
        {
            iS = _lostWeapons[itemSelector.SelectedItemIndex];
        }
        else
        {
            iS = ItemStack.Create(_selectedSlotToBuy.item, 1);
        }

        // Logs the price per unit; for a new stack of quantity 1 that is the full price.
        MoonlighterAnalytics.LeRetalierCraftItemLogEvent(iS.master.name, price / iS.Quantity);

        //In case there's not enough space in the inventory, it's dropped
        if (HeroMerchant.Instance.heroMerchantInventory.TryAddItem(iS))
        {
            // The lost weapons tab is rebuilt from the current children of RecuperableItems;
            // RemoveAll drops entries for children that have no ItemStack.
            if (itemSelector.SelectedTab == 5)
            {
                _lostWeapons.Clear();
                foreach (Transform tm in GameObject.Find("RecuperableItems").transform)
                {
                    _lostWeapons.Add(tm.GetComponent<ItemStack>());
                }
                _lostWeapons.RemoveAll(x => x == null);
                itemSelector.SetTabInfo(5, Localization.Get("GUI/RIVAL_LOST_WEAPONS_TAB_NAME"),_lostWeapons.ConvertAll(x=>x.master));
            }

            // A stack left at quantity 0 after adding holds nothing, so its object is destroyed.
            if (iS.Quantity == 0)
            {
                Destroy(iS.gameObject);
            }
        }
        else
        {
            // With no room in the inventory, the item is dropped at the hero's position, heading
            // downward.
            iS.Drop(HeroMerchant.Instance.transform.position, Vector2.down);
        }
        
        craftedItem.item.DOFade(1f, 0.1f);
        // The flag is set before the tween starts; both OnComplete and OnKill clear it and hide
        // the preview, so input is unlocked whether the animation finishes or is killed.
        _crafting = true;
        craftParticlesImage.DOSprite(craftParticlesSprites, 20).SetSpeedBased().OnComplete(() =>
        {
            _crafting = false;
            craftedItem.Hide();
        }).OnKill(() =>
        {
            _crafting = false;
            craftedItem.Hide();
        });

        // The dialog closes at once, while the particle animation keeps running under the
        // _crafting lock.
        DisableDialog();

        //Prevent input after pushing A
        GUIManager.Instance.preventInputPropagation = true;

        // Adds one to the platform achievement stat for items bought here.
        Platform.Achievements.AddToStatValue("NUM_ITEMS_RETAILER_BOUGHT", 1f);
    }

    /// <summary>
    /// Cancelling only closes the preview and the dialog; no gold or item changes hands.
    /// </summary>
    private void OnCancelCraft()
    {
        craftedItem.Hide();
        DisableDialog();

        //Prevent input after pushing B
        GUIManager.Instance.preventInputPropagation = true;
    }

    #endregion
}
