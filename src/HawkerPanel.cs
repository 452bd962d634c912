/*
 * Runs the hawker shop screen, where the player buys decorative items grouped into one tab per
 * culture. RefreshTabs fills each tab from the item database and marks items not yet in the slot's
 * decorativeItemsDiscovered as empty, and selecting a slot shows its price in the details panel.
 * The A button checks ownership and gold, then opens a confirmation dialog whose accept callback
 * charges the gold, adds the item to the inventory, rebuilds the tabs and plays a sprite
 * animation. While that animation runs, _crafting makes every button handler return false; while a
 * dialog is open, the bumpers are swallowed.
 */
using System.Collections.Generic;
using EvsaLin;
using EvsaLin.Languages;
using EvsaLin.Platforms;
using EvsaLin.Languages.I2;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;

public class HawkerPanel : InventoryPanel
{
	[Header("-Hawker Panel")]
    public GameObject shoperConfirmationPanelPrefab;
	public Vector2 shoperConfirmationPanelInitialPos;
	public InventorySlotGUI slotToBuy;
    public ItemSelector itemSelector;
	public DecorationBuyPanel buyDetailsPanel;

	[Header("I2 Keys")]
	public string I2KeySuccessful;
	public string I2KeyNotEnoughGold;
	public string I2KeyAlreadyHasThatItem;
	
	private GameObject _lastSelected;
	private bool _slotToBuySelected;

    private string _selectedAdjective;
    /// <summary>
    /// Selection saved when a dialog opens and restored by DisableDialog and OnCancelCraft, so
    /// focus goes back to the grid.
    /// </summary>
    private GameObject _lastSelectableBeforeCrafting;
    /// <summary>
    /// Last slot reported by the item selector; the two refusal dialogs clear it, so a later A
    /// press does nothing until the selector reports a slot again.
    /// </summary>
    private InventorySlotGUI _selectedSlotToBuy;

    private ShoperConfirmationPanel _shoperConfirmationPanel;

    public CraftAnimationIngredient craftedItem;
    public Image craftParticlesImage;
    public List<Sprite> craftParticlesSprites;

    /// <summary>
    /// True from a purchase until the particle tween completes or is killed.
    /// </summary>
    private bool _crafting;

    protected override void Awake()
    {
		base.Awake();
        // Created once as a child and moved last among its siblings so it draws over the item
        // grid.
        _shoperConfirmationPanel = this.gameObject.AddChild(shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
        _shoperConfirmationPanel.transform.SetAsLastSibling();
        _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        _shoperConfirmationPanel.Hide();

        itemSelector.OnSelectedSlotChange += ItemSelector_OnSelectedSlotChange;
	}

	public override void Enable()
	{
		craftedItem.transform.localScale = Vector3.one;
        craftParticlesImage.transform.localScale = Vector3.one;

        HUDManager.Instance.HideAllHUDSExceptMoney();

        MasterAudio.PlaySound("hawker_open_gui");

		base.Enable();

        RefreshTabs();
		DisableDialog();
		// Opening always starts on the first tab with the dialog and the preview hidden.
		itemSelector.SelectTab(0);
		_shoperConfirmationPanel.Hide();

		craftedItem.Hide();
	}

    private void RefreshTabs()
    {
		List<string> discoveredDecorative = GameManager.Instance.currentGameSlot.decorativeItemsDiscovered;

		ResfrestTabCulture(0, Localization.Get("GUI/CULTURE_GOLEM_NAME"), ItemMaster.Culture.Golem, discoveredDecorative);
		ResfrestTabCulture(1, Localization.Get("GUI/CULTURE_FOREST_NAME"), ItemMaster.Culture.Forest, discoveredDecorative);
		ResfrestTabCulture(2, Localization.Get("GUI/CULTURE_DESERT_NAME"), ItemMaster.Culture.Desert, discoveredDecorative);
		ResfrestTabCulture(3, Localization.Get("GUI/CULTURE_TECH_NAME"), ItemMaster.Culture.Tech, discoveredDecorative);

		// The fifth tab is shown and filled only while this DLC handle exists and is valid;
		// otherwise it is hidden and left unfilled.
		DLCHandle wanderer = Platform.DLC.GetByName("WANDERER_DLC");
		if (wanderer != null && wanderer.IsValid)
		{
			itemSelector.ShowTab(4);
			ResfrestTabCulture(4, Localization.Get("WANDERER_DLC/CULTURE_WANDERER_NAME"), ItemMaster.Culture.Wanderer, discoveredDecorative);
		}
		else
		{
			itemSelector.HideTab(4);
		}
	}

	private void ResfrestTabCulture(int index, string name, ItemMaster.Culture culture, List<string> discoveredDecorative)
	{
		List<ItemMaster> items = new List<ItemMaster>();
		List<bool> empty = new List<bool>();

		// Tests the bit for this culture's enum value; with culturesDefeated at 1, only the
		// culture whose value is 0 counts as defeated.
		bool defeated = (GameManager.Instance.currentGameSlot.culturesDefeated & (1 << (int)culture)) > 0;

		// Until the culture has at least one discovered item, the tab receives empty lists and
		// lists nothing.
		if (CultureManager.Instance.GetCultureInfo(culture).GetDiscoveredItems().Count > 0)
		{
			items = ItemDatabase.GetItems(i => i.culture == culture && i is DecorativeItemMaster);

            if (!defeated)
            {
                // Boss decorations stay out of the tab until that culture's bit is set.
                items.RemoveAll(i => (i as DecorativeItemMaster).isFromBoss);
            }

			for (int i = 0; i < items.Count; i++)
			{
				// Parallel to items: true marks an item whose name is not yet in the discovered
				// list, that is, one not yet owned.
				empty.Add(!discoveredDecorative.Contains(items[i].name));
			}
		}

		itemSelector.SetTabInfo(index, name, items, empty, null);
	}

	/// <summary>
	/// Orders by ascending gold value, returning a negative result when x is cheaper.
	/// </summary>
	private int GoldValueMaxMinComparer(CultureManager.CultureInfo.ItemDiscovery x, CultureManager.CultureInfo.ItemDiscovery y)
	{
		return x.master.goldValue - y.master.goldValue;
	}

	public override void Disable()
	{
        craftedItem.Hide();
		HUDManager.Instance.ShowAll(false);
		base.Disable();
		_lastSelected = null;
		DisableDialog();
		itemSelector.DeselectSlot();
	}

	public override bool OnAButtonPressed(bool repeated)
	{
        if (_crafting)
        {
            return false;
        }

		if (base.OnAButtonPressed(repeated) && !repeated)
		{
			// While the panel waits for an accept or cancel choice, A is consumed and nothing else
			// happens; a message-only dialog is closed by A instead.
			if (!_shoperConfirmationPanel.IsWaitingForUserInput())
            {
                if (_shoperConfirmationPanel.IsActive())
                {
                    DisableDialog();
                }
                else if (_selectedSlotToBuy != null && _selectedSlotToBuy.item != null)
                {

					// The price is computed the same way here, in the selection handler and in
					// OnAcceptCraft. Outside New Game Plus the factor stays 0 and the multiply is
					// skipped; inside it, one of two constants is chosen by wasDlcCompleted and
					// the product is truncated, e.g. 150 at a factor of 1.25 gives 187.
					int cost = ItemPriceManager.Instance.GetCorrectPriceWithPopularity(_selectedSlotToBuy.item);

					float factor = 0;

					GameSlot slot = GameManager.Instance.currentGameSlot;

					bool wasNewGame = slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted;
					bool wasCompleted = slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted;

					if (wasNewGame)
					{
						factor = Constants.GetFloat("ngpItemsValueFactor");
					}

					if (wasCompleted)
					{
						factor = Constants.GetFloat("ngpPostDLCItemsValueFactor");
					}

					if(GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus)
					{
						cost = (int) (cost * factor);
					}

					// Ownership is checked before gold, so an owned item shows that message even
					// when the player could not afford it.
					if (GameManager.Instance.currentGameSlot.decorativeItemsDiscovered.Contains(_selectedSlotToBuy.item.name))
                    {
                        EnableAlreadyOwnedDialog();
                    }
                    else if (HeroMerchant.Instance.heroMerchantStats.gold.Value < cost)
                    {
                        EnableNotEnoughGoldDialog();
                    }
                    else
                    {
                        // The item is previewed at half opacity while the choice is pending;
                        // OnAcceptCraft fades it to full.
                        craftedItem.Show(ItemDatabase.GetSprite(_selectedSlotToBuy.item));
                        craftedItem.item.DOFade(0.5f, 0.1f);

                        AskForConfirmation(_selectedSlotToBuy.item.displayName);

                        slotToBuy.SetItem(_selectedSlotToBuy.item, 0);
                        slotToBuy.imageItem.SetNativeSize();
                    }
                }
            }
			// Returns true whenever the base accepted a non-repeated press, even if nothing else
			// happened.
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

        // B and Y both close an open dialog and hide the preview instead of reaching the base
        // panel.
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

        // Swallowed while a dialog is open, so the tab cannot change underneath it.
        if (_shoperConfirmationPanel.IsActive())
        {
            return true;
        }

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
            return true;
        }

		if (base.OnLeftBumperButtonPressed())
		{
			itemSelector.SelectPreviousTab();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Keeps the details panel in step with the grid, using the same New Game Plus pricing; an
	/// empty slot clears it with a null item and cost 0.
	/// </summary>
	private void ItemSelector_OnSelectedSlotChange(int index, InventorySlotGUI slot)
	{
		_selectedSlotToBuy = slot;

		ItemMaster item = slot.item;

		if (item != null)
		{
			int cost = ItemPriceManager.Instance.GetCorrectPriceWithPopularity(item);

			float factor = 0;

			GameSlot gameSlot = GameManager.Instance.currentGameSlot;

			bool wasNewGame = gameSlot.gameType == GameSlot.GameType.NewGamePlus && !gameSlot.wasDlcCompleted;
			bool wasCompleted = gameSlot.gameType == GameSlot.GameType.NewGamePlus && gameSlot.wasDlcCompleted;

			if (wasNewGame)
			{
				factor = Constants.GetFloat("ngpItemsValueFactor");
			}

			if (wasCompleted)
			{
				factor = Constants.GetFloat("ngpPostDLCItemsValueFactor");
			}

			if (GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus)
			{
				cost = (int)(cost * factor);
			}

			buyDetailsPanel.Detail(item as DecorativeItemMaster, cost);
		}
		else
		{
			buyDetailsPanel.Detail(null, 0);
		}
	}

    private void DisableDialog()
    {
        slotToBuy.SetItem(null, 0);
        _shoperConfirmationPanel.Hide();
        // Restores the focus saved when a dialog opened; before any dialog has opened this is
        // null.
        EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
    }
    private void EnableAdviseDialog(int cost)
    {
        
    }

    private void AskForConfirmation(string name)
    {
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);
		// Only this dialog passes true, while the two message dialogs pass false; the item name is
		// passed under the key ITEM_NAME.
		_shoperConfirmationPanel.Show(I2KeySuccessful, true, new KeyValuePair<string, string>("ITEM_NAME", name));
        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
        _shoperConfirmationPanel.SetCancelCallback(OnCancelCraft);
    }

    private void EnableNotEnoughGoldDialog()
    {
		_lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
		EventSystem.current.SetSelectedGameObject(null);
        _selectedSlotToBuy = null;
		_shoperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
	}

    private void EnableAlreadyOwnedDialog()
	{
		_lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
		EventSystem.current.SetSelectedGameObject(null);
        _selectedSlotToBuy = null;
		_shoperConfirmationPanel.Show(I2KeyAlreadyHasThatItem, false);
	}

    private void OnAcceptCraft()
    {
		// The price is recomputed at accept time with the same rules rather than reused from the A
		// press.
		int cost = ItemPriceManager.Instance.GetCorrectPriceWithPopularity(_selectedSlotToBuy.item);

		float factor = 0;

		GameSlot gameSlot = GameManager.Instance.currentGameSlot;

		bool wasNewGame = gameSlot.gameType == GameSlot.GameType.NewGamePlus && !gameSlot.wasDlcCompleted;
		bool wasCompleted = gameSlot.gameType == GameSlot.GameType.NewGamePlus && gameSlot.wasDlcCompleted;

		if (wasNewGame)
		{
			factor = Constants.GetFloat("ngpItemsValueFactor");
		}

		if (wasCompleted)
		{
			factor = Constants.GetFloat("ngpPostDLCItemsValueFactor");
		}

		if (GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus)
		{
			cost = (int)(cost * factor);
		}

		MasterAudio.PlaySound("shop_item_sold");

        // Gold is deducted without a new check; the gold check happened on the A press.
        HeroMerchant.Instance.addGold(-cost);

		ItemStack newStack = ItemStack.Create(_selectedSlotToBuy.item, 1);

		// The stack object is destroyed only when the inventory accepted it and its quantity
		// dropped to 0; otherwise it is left as it is.
		if (HeroMerchant.Instance.heroMerchantInventory.TryAddItem(newStack, 0) && newStack.Quantity == 0)
		{
			Destroy(newStack.gameObject);
		}

        craftedItem.item.DOFade(1, 0.1f);

		// Tabs are rebuilt so the grid reflects the purchase.
		RefreshTabs();
		DisableDialog();
		GUIManager.Instance.preventInputPropagation = true;

		List<ItemMaster> items = ItemDatabase.GetItems(x => x is DecorativeItemMaster);

		// The achievement unlocks when the discovered count equals the number of decorative items
		// in the database; that count includes the two names every slot starts with.
		if (GameManager.Instance.currentGameSlot.decorativeItemsDiscovered.Count == items.Count)
		{
			Platform.Achievements.UnlockAchievement("ALL_DECORATIVE_ITEMS");
		}

        _crafting = true;

        // SetSpeedBased makes 20 a rate rather than a duration. OnComplete and OnKill both clear
        // _crafting and hide the preview, so input is not left blocked if the tween is killed
        // early.
        craftParticlesImage.DOSprite(craftParticlesSprites, 20f).SetSpeedBased().OnComplete(() =>
        {
            _crafting = false;
            craftedItem.Hide();
        })
        .OnKill(() =>
        {
            _crafting = false;
            craftedItem.Hide();
        });
	}

    private void OnCancelCraft()
    {
        craftedItem.Hide();
        EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
    }
}
