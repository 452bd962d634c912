/*
 * Drives a paged notebook of discovered items, grouped into culture tabs. Each time a tab is
 * shown, the code rebuilds one shared sorted and filtered item list (_items). It then pages a
 * fixed set of slots over that list through minItemIndex. Bumper buttons, slot edge moves, the
 * right stick and the filter button all change tabIndex, minItemIndex or the sort order, and then
 * call InitSlots to refill the slots and place price hints. Selecting a slot fills the detail side
 * with description, stats, last prices and popularity. Enable computes the per-culture price hints
 * once and pauses the game, and Disable unpauses it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EvsaLin.Platforms;
using DG.Tweening;
using Moonlighter.DLC;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class NotebookPanel : SideInventoryPanelContainer
{
    /// <summary>
    /// Sort modes cycled by the filter button. Count is not a mode; it is the modulus used to wrap
    /// the cycle.
    /// </summary>
    private enum NotebookFilter
    {
        GoldValueMinMax,
        GoldValueMaxMin,

        Count
    }

    [Header("Notebook Panel")]
    public List<NotebookSlotGUI> notebookSlots = null;
    public List<NotebookTabHandler> notebookTabs = null;

    /// <summary>
    /// Index into notebookTabs of the tab now shown.
    /// </summary>
    private int tabIndex = 0;
    /// <summary>
    /// Index in _items of the item shown in slot 0. A slot's absolute item index is minItemIndex
    /// plus its slotIndex.
    /// </summary>
    private int minItemIndex = 0;
    /// <summary>
    /// Absolute index in _items of the last selected slot's item, used to work out the current
    /// page.
    /// </summary>
    private int itemIndex = 0;
    /// <summary>
    /// Ceiling of _items.Count divided by the slot count. For example, 25 items over 10 slots gives
    /// 3 pages.
    /// </summary>
    private int maxPages = 0;

    /// <summary>
    /// Culture of the shown tab. It is also cast to int to index the hint arrays.
    /// </summary>
    public ItemMaster.Culture culture;

    [Header("Hint")]
    public GameObject topHint;
    public GameObject botHint;
    public GameObject middleHint;
    public Text textTopHint;
    public Text textBotHint;
    public Text textMiddleHint;
    public RectTransform rectMiddleHintLine;
    public RectTransform rectMiddleHintCoin;
    public RectTransform rectTopHintLine;
    public RectTransform rectTopHintCoin;
    
    [Header("References")]
    public GameObject gameObjectCulture;
    public GameObject gameObjectEmptyCulture;
    public GameObject gameObjectFilter;
    public GameObject spaceBetweenTabs;
    public float spaceWithoutTabs;
    public float spaceWithTabs;
    public Image imageLBButton;
    public Text textLBButton;
    public Image imageRBButton;
    public Text textRBButton;
    public Image imageDescription;
    public Text labelDescription;
    public Text labelPage;
    public Text labelCultureName;
    public Image imageOrnament1Left;
    public Image imageOrnament2Left;
    public Image imageOrnament1Right;
    public Image imageOrnament2Right;
    public Image imageBaseColor;
    public GameObject statsGO;
    public Text textLastTooCheap;
    public Text textLastCheap;
    public Text textLastExpensive;
    public Text textLastTooExpensive;
    public Text textHealth;
    public Text textStrength;
    public Text textArmor;
    public Text textSpeed;
    public Text textInt;
    public Image imageCombatEffect;
    public GameObject lowPopularityGO;
    public GameObject neutralPopularityGO;
    public GameObject popularPopularityGO;

    public SpriteAnimation upStick;
    public SpriteAnimation downStick;

    public ScrollRect scrollRectDescription;

    public RichTextColorTable colorTable;

    /// <summary>
    /// Placeholders that CheckTermInDescription replaces in item descriptions with a heal value
    /// read from Constants.
    /// </summary>
    private string[] potionTerms = { "{[HPPotionI]}", "{[HPPotionII]}", "{[HPPotionIII]}", "{[HPPotionIV]}",
                                    "{[HPPotionV]}", "{[HPPotionVI]}", "{[HPPotionVII]}", "{[HPPotionVIII]}" };

    // Private Attributes
    private float _leftTriggerLapse;
    private float _rightTriggerLapse;

    /// <summary>
    /// Per-culture price hints, indexed by (int)culture and filled once by InitHints.
    /// </summary>
    private int[] minValueHints;
    private int[] maxValueHints;
    private int[] middleValueHints;

    /// <summary>
    /// Bounce tween for the filter button. It is null whenever no tween is alive, so the select
    /// handler knows whether to restart or create one.
    /// </summary>
    private Tween targetGraphicTweener = null;
    private NotebookFilter _currentFilter = NotebookFilter.GoldValueMinMax;

    /// <summary>
    /// Shared item list for the current tab, sorted by the active comparer with excluded items
    /// removed. The paging and hint code index into it directly.
    /// </summary>
    private List<CultureManager.CultureInfo.ItemDiscovery> _items;

    private Image _upArrow;
    private Image _downArrow;

    private Color _selectedColor;
    private Color _unselectedColor;

    /// <summary>
    /// Guards InitHints so the hint arrays are built only on the first Enable.
    /// </summary>
    private bool _initHints = false;

    /// <summary>
    /// Auto-scroll tween of the description. It is kept so it can be finished before a new item is
    /// detailed.
    /// </summary>
    private Tween _tweenScrollDescription;

    protected override void Awake()
    {
        // Children 1 and 2 of the filter object are the up and down arrows. Their colors at
        // startup define the selected and unselected palette, so the scene must give them those
        // colors.
        _upArrow						= gameObjectFilter.transform.GetChild(1).GetComponent<Image>();
        _downArrow					= gameObjectFilter.transform.GetChild(2).GetComponent<Image>();

        _selectedColor			= _upArrow.color;
        _unselectedColor		= _downArrow.color;

        // The up arrow lights only in GoldValueMaxMin mode, and the down arrow lights in every
        // other mode.
        _upArrow.color			= _currentFilter != NotebookFilter.GoldValueMaxMin ? _unselectedColor : _selectedColor;
        _downArrow.color		= _currentFilter != NotebookFilter.GoldValueMaxMin ? _selectedColor : _unselectedColor;

        base.Awake();

        // Hides DLC tabs that cannot be shown before the tabs receive the shared label and
        // ornament references.
        CheckTabsForDLCs();

        foreach (NotebookTabHandler tab in notebookTabs)
        {
            tab.labelCultureName			= labelCultureName;
            tab.imageOrnament1Left			= imageOrnament1Left;
            tab.imageOrnament2Left			= imageOrnament2Left;
            tab.imageOrnament1Right			= imageOrnament1Right;
            tab.imageOrnament2Right			= imageOrnament2Right;
            tab.imageBaseColor				= imageBaseColor;
        }

        SelectableEvents selectableWeapons;
        // The first slot scrolls the list up when moved upward, because no slot above it is there
        // to take the selection.
        selectableWeapons					= notebookSlots[0].GetComponent<SelectableEvents>();
        if (selectableWeapons == null) selectableWeapons = notebookSlots[0].gameObject.AddComponent<SelectableEvents>();
        selectableWeapons.OnMoveEvent		+= (moveVector) => { if (moveVector.y > 0) MoveIndexUp(); };


        // The last slot scrolls the list down when moved downward.
        selectableWeapons					= notebookSlots[notebookSlots.Count - 1].GetComponent<SelectableEvents>();
        if (selectableWeapons == null) selectableWeapons = notebookSlots[notebookSlots.Count - 1].gameObject.AddComponent<SelectableEvents>();
        selectableWeapons.OnMoveEvent		+= (moveVector) => { if (moveVector.y < 0) MoveIndexDown(); };

        SelectableEvents selectable			= gameObjectFilter.GetOrAddComponent<SelectableEvents>();
        // On select, the filter button plays a size punch. The tween animates From the punched
        // size back to its own size, and replays if it is still alive.
        selectable.OnSelectEvent			+= () =>
        {
            // Restart bounce
            if (targetGraphicTweener != null)
                targetGraphicTweener.Restart();
            else
            {
                RectTransform rectTransform	= (RectTransform)gameObjectFilter.transform;
                Vector2 initialSize			= rectTransform.sizeDelta;
                Vector2 punchedSize			= initialSize * Constants.GetFloat("inventorySlotSelectPunchValue");
                // OnKill restores the real size and clears the field, so the next select builds a
                // fresh tween.
                targetGraphicTweener		= rectTransform.DOSizeDelta(punchedSize, 0.3f).From().OnKill(()=>
                {
                    rectTransform.sizeDelta = initialSize;
                    targetGraphicTweener	= null;
                });
            }
        };

        // Each click advances the mode modulo Count, which flips between the two modes. It then
        // rebuilds the list and jumps back to the first item of the same tab.
        gameObjectFilter.GetComponent<Button>().onClick.AddListener(() =>
        {
            _currentFilter					= (NotebookFilter)(((int)_currentFilter + 1) % (int)NotebookFilter.Count);
            RefreshItems((ItemMaster.Culture)tabIndex);
            InternalShow((ItemMaster.Culture)tabIndex, 0);
            _upArrow.color					= _currentFilter != NotebookFilter.GoldValueMaxMin ? _unselectedColor : _selectedColor;
            _downArrow.color				= _currentFilter != NotebookFilter.GoldValueMaxMin ? _selectedColor : _unselectedColor;
        });
    }

    /// <summary>
    /// Walks the tabs from last to index 1, so tab 0 is never hidden. A DLC tab is hidden when its
    /// handle is missing or invalid, or when a matching controller reports nothing to show. The
    /// spacer width is set on every DLC tab visited, so the lowest-index DLC tab decides the final
    /// width.
    /// </summary>
    private void CheckTabsForDLCs()
    {
        for (int t = notebookTabs.Count - 1; t > 0 ; t--)
        {
            if (!string.IsNullOrEmpty(notebookTabs[t].tabInfo.DLC_ID))
            {
                DLCHandle dlcHandle = Platform.DLC.GetByName(notebookTabs[t].tabInfo.DLC_ID);
                // The controller is the first DLC controller that claims the handle, cast to
                // IDLCNotebookController. The cast yields null when it doesn't implement that
                // interface, and in that case the item check is skipped.
                IDLCNotebookController dlcNotebookController = GameManager.Instance.dlcControllers.Find(x => x.CanManageDLC(dlcHandle)) as IDLCNotebookController;
                if (dlcHandle == null || !dlcHandle.IsValid
										|| (dlcNotebookController != null 
											&& !dlcNotebookController.HasItemsToShow(notebookTabs[t].tabInfo.culture)))
                {
					notebookTabs[t].transform.parent.gameObject.SetActive(false);
					RectTransform bar								= spaceBetweenTabs.GetComponent<RectTransform>();
					bar.sizeDelta									= new Vector2(spaceWithoutTabs, bar.sizeDelta.y);	
				}
                else
                {
					notebookTabs[t].transform.parent.gameObject.SetActive(true);
					RectTransform bar								= spaceBetweenTabs.GetComponent<RectTransform>();
					bar.sizeDelta									= new Vector2(spaceWithTabs, bar.sizeDelta.y);	
				}
			}
		}
    }

    /// <summary>
    /// Builds three hints for each culture index 0 to 8: the lowest and highest raw price, and the
    /// price of the middle item. Cultures with no info keep zeros.
    /// </summary>
    private void InitHints()
    {
        if (_initHints) return;

        _initHints      = true;

        int num         = 9;
        minValueHints   = new int[num];
        middleValueHints= new int[num];
        maxValueHints   = new int[num];
        for (int i = 0; i < num; ++i)
        {
            CultureManager.CultureInfo ci = CultureManager.Instance.GetCultureInfo((ItemMaster.Culture)i);
            if (ci == null) continue;

            // Min starts at int.MaxValue so the first priced item replaces it. A culture with no
            // priced items keeps int.MaxValue.
            minValueHints[i] = int.MaxValue;
            // Sorts ascending with the grouping comparer, so the middle entry below is the median
            // by that order and not strictly by price.
            List<CultureManager.CultureInfo.ItemDiscovery> items = ci.Items((x, y) => 
                                                                                GoldValueMinMaxComparer(x, y));
            // The same exclusions as the display lists, plus items whose raw price is 0, so
            // zero-priced items don't pull the hints down.
            items.RemoveAll(x => x.master.name.Contains("Quest") 
                              || x.master.name.ToLower().Contains("egg")
                              || x.master is TrickWeaponMaster && !x.master.name.ToLower().Contains("final")
                              || ItemDatabase.IsGenerated(x.master)
                              || ItemPriceManager.Instance.GetRawCorrectPrice(x.master) == 0
                              || x.master is AutoConsumableItemMaster);

            for (int j = 0; j < items.Count; ++j)
            {
                ItemMaster item         = items[j].master;
                int price               = ItemPriceManager.Instance.GetRawCorrectPrice(item);

                // Items that have a price but a goldValue of 0 are kept in the list but don't
                // count toward min or max.
                if (price > 0 && item.goldValue > 0)
                {
                    minValueHints[i]    = Mathf.Min(minValueHints[i], price);
                    maxValueHints[i]    = Mathf.Max(maxValueHints[i], price);
                }
            }

            if (items.Count > 0)
            {
                // Count >> 1 is Count / 2. For example, 7 items give index 3, the fourth item.
                middleValueHints[i]     = ItemPriceManager.Instance.GetRawCorrectPrice(items[items.Count >> 1].master);
                // Rounds the max up to the next thousand. For example, 2340 becomes ceil(2.34) *
                // 1000, which is 3000.
                maxValueHints[i]        = (int)(Mathf.Ceil(maxValueHints[i] * 0.001f) * 1000f);
            }
        }
    }

    /// <summary>
    /// The order matters: the hints must exist before InternalShow runs InitSlots, because
    /// InitSlots reads them.
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        InitHints();

        // With no item, the panel opens on the Merchant culture at its first item.
        InternalShow(null);

        // Runs the DLC check again, since DLC availability may have changed since Awake.
        CheckTabsForDLCs();

        MoonlighterAnalytics.OpenBook();

        if (GameManager.Instance.IsWillInDungeon())
            HUDManager.Instance.DisableMinimap();

        GameManager.Instance.PauseGame();
    }

    public override void Disable()
    {
        base.Disable();

        for (int t = 0; t < notebookTabs.Count; ++t)
        {
            notebookTabs[t].Deselect();
        }

        // Unpauses only if the game is paused, to pair with the PauseGame in Enable.
        if (GameManager.Instance.isGamePaused) GameManager.Instance.UnpauseGame();
    }

    /// <summary>
    /// Opens the notebook on the given item's culture tab and on the page that contains the item.
    /// </summary>
    public void SearchItem(ItemMaster item)
	{
        notebookTabs[tabIndex].Deselect();
		tabIndex = 0;
		InternalShow(item);
	}
		

    public override bool OnAButtonPressed(bool repeated)
    {
        return false;
    }

    public override bool OnAButtonReleased()
    {
        return false;
    }

    /// <summary>
    /// Moves to the previous visible tab. It acts only when the base handler accepts and the
    /// current tab isn't the first one.
    /// </summary>
    public override bool OnLeftBumperButtonPressed()
    {
        if (base.OnLeftBumperButtonPressed() && tabIndex > 0)
        {
            notebookTabs[tabIndex].Deselect();
            
            // Steps backward with wrap-around, skipping tabs that are inactive in the hierarchy.
            // Because tab 0 is never hidden, the loop stops there at the latest.
            do
            {
                tabIndex = (tabIndex - 1 + notebookTabs.Count) % notebookTabs.Count;
            }
            while (!notebookTabs[tabIndex].gameObject.activeInHierarchy);
            
            UpdateMoveTabButtons();
            // The base color image is shown for every tab except the first. The right bumper turns
            // it back on.
            if (tabIndex == 0)
                imageBaseColor.enabled = false;
            notebookTabs[tabIndex].Select();
            animator.SetInteger("TabIndex", tabIndex);

            if (notebookTabs[tabIndex].isEmpty)
            {
                gameObjectEmptyCulture.SetActive(true);
                gameObjectCulture.SetActive(false);
            }
            else
            {
                gameObjectEmptyCulture.SetActive(false);
                gameObjectCulture.SetActive(true);
            }

            minItemIndex            = 0;
            culture                 = notebookTabs[tabIndex].tabInfo.culture;
            CultureManager.CultureInfo cultureInfo  = CultureManager.Instance.GetCultureInfo(culture);
            // Tab switching rebuilds _items inline rather than through RefreshItems, because it
            // also limits DLC tabs to the controller's list.
            Comparison<CultureManager.CultureInfo.ItemDiscovery> filter
                                    = GetFilter(_currentFilter);
            List<ItemMaster> validItems = new List<ItemMaster>();
            if (!string.IsNullOrEmpty(notebookTabs[tabIndex].tabInfo.DLC_ID))
            {
                DLCHandle dlcHandle = Platform.DLC.GetByName(notebookTabs[tabIndex].tabInfo.DLC_ID);
                if (dlcHandle != null)
                {
                    IDLCNotebookController notebookDLCController = GameManager.Instance.dlcControllers.Find(x => x.CanManageDLC(dlcHandle)) as IDLCNotebookController;
                    if (notebookDLCController != null)
                        validItems.AddRange(notebookDLCController.GetAvailableItemsToShow(notebookTabs[tabIndex].tabInfo.culture));
                }

            }
            _items = cultureInfo.Items(filter);
			_items.RemoveAll(item => item.master.name.Contains("Quest") 
							  || item.master.name.ToLower().Contains("egg")
							  || item.master is TrickWeaponMaster && !item.master.name.ToLower().Contains("final") 
							  || ItemDatabase.IsGenerated(item.master)
							  || item.master is AutoConsumableItemMaster);

            // An empty allowed list means no limit. A non-empty one keeps only items the DLC
            // controller returns.
            if (validItems.Count > 0)
            {
                _items.RemoveAll(item => !validItems.Contains(item.master));
            }

            if (cultureInfo != null)
            {
                // Ceiling division for the page count. For example, 20 items over 10 slots gives 2
                // pages, and 21 items give 3.
                maxPages            = ((_items.Count / notebookSlots.Count) + ((_items.Count % notebookSlots.Count == 0) ? 0 : 1));
                labelPage.text      = "1/" + maxPages;
            }
            else
            {
                labelPage.text      = "?/?";
            }

            InitSlots(minItemIndex);

            // Clearing the selection first forces a fresh select event on slot 0, even if slot 0
            // was already selected.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves to the next visible tab, if there is one after the current tab.
    /// </summary>
    public override bool OnRightBumperButtonPressed()
    {
        if (tabIndex + 1 >= notebookTabs.Count)
            return false;

        // Searches forward for an active tab with wrap-around. If none is active after the current
        // tab, the wrap lands on a lower index, and the tempIndex > tabIndex check then refuses
        // the move.
        int tempIndex = tabIndex + 1;
        while(!notebookTabs[tempIndex].gameObject.activeInHierarchy)
			tempIndex               = MathUtils.PositiveModulo(tempIndex + 1, notebookTabs.Count);

        if (base.OnRightBumperButtonPressed() && tabIndex < notebookTabs.Count - 1 && tempIndex > tabIndex)
        {
            imageBaseColor.enabled  = true;
            notebookTabs[tabIndex].Deselect();
            // Moves to tempIndex, the next visible tab.
            tabIndex = tempIndex;
            
            UpdateMoveTabButtons();
            notebookTabs[tabIndex].Select();
            animator.SetInteger("TabIndex", tabIndex);

            if (notebookTabs[tabIndex].isEmpty)
            {
                gameObjectEmptyCulture.SetActive(true);
                gameObjectCulture.SetActive(false);
            }
            else
            {
                gameObjectEmptyCulture.SetActive(false);
                gameObjectCulture.SetActive(true);
            }

            minItemIndex            = 0;
            culture = notebookTabs[tabIndex].tabInfo.culture;
            CultureManager.CultureInfo cultureInfo  = CultureManager.Instance.GetCultureInfo(culture);
            Comparison<CultureManager.CultureInfo.ItemDiscovery> filter
                                    = GetFilter(_currentFilter);
            List<ItemMaster> validItems = new List<ItemMaster>();
            if (!string.IsNullOrEmpty(notebookTabs[tabIndex].tabInfo.DLC_ID))
            {
                DLCHandle dlcHandle = Platform.DLC.GetByName(notebookTabs[tabIndex].tabInfo.DLC_ID);
                if (dlcHandle != null)
                {
                    IDLCNotebookController notebookDLCController = GameManager.Instance.dlcControllers.Find(x => x.CanManageDLC(dlcHandle)) as IDLCNotebookController;
                    if (notebookDLCController != null)
                        validItems.AddRange(notebookDLCController.GetAvailableItemsToShow(notebookTabs[tabIndex].tabInfo.culture));
                }
            }
            _items			= cultureInfo.Items(filter);
			_items.RemoveAll(item => item.master.name.Contains("Quest") 
							  || item.master.name.ToLower().Contains("egg")
							  || item.master is TrickWeaponMaster && !item.master.name.ToLower().Contains("final")
							  || ItemDatabase.IsGenerated(item.master)
							  || item.master is AutoConsumableItemMaster);

            if (validItems.Count > 0)
            {
                _items.RemoveAll(item => !validItems.Contains(item.master));
            }

			if (cultureInfo != null)
            {
                maxPages            = ((_items.Count / notebookSlots.Count) + ((_items.Count % notebookSlots.Count == 0) ? 0 : 1));
                labelPage.text      = "1/" + maxPages;
            }
            else
            {
                labelPage.text      = "?/?";
            }

            InitSlots(minItemIndex);

            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);

            return true;
        }

        return false;
    }

    public override bool OnDPadChange(Vector2 lastValue)
    {
        if (base.OnDPadChange(lastValue))
        {
            return true;
        }

        return false;
    }


    public override bool OnLeftStickMove(Vector2 lastValue)
    {
        if (base.OnLeftStickMove(lastValue))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// While the right stick is held past 0.5 down or up, it pages every 0.5 seconds. The first
    /// page turn is immediate. Reversing the direction cancels the opposite repeat, and letting go
    /// cancels both.
    /// </summary>
    public override bool OnRightStickMove(Vector2 lastValue)
    {
        if (base.OnRightStickMove(lastValue))
        {
            if (lastValue.y < -0.5f)
            {
                CancelInvoke("MovePageUp");
                if (!IsInvoking("MovePageDown"))
                    InvokeRepeating("MovePageDown", 0.0f, 0.5f);
            }
            else if (lastValue.y > 0.5f)
            {
                CancelInvoke("MovePageDown");
                if (!IsInvoking("MovePageUp"))
                    InvokeRepeating("MovePageUp", 0.0f, 0.5f);
            }
            else
            {
                CancelInvoke("MovePageUp");
                CancelInvoke("MovePageDown");
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// A null item maps to the Merchant culture. Otherwise the list is built for the item's culture
    /// and the item is found by reference. If it is not found, the index is -1, which later skips
    /// the slot selection.
    /// </summary>
    private void InternalShow(ItemMaster item)
	{
        ItemMaster.Culture _culture = item == null ? ItemMaster.Culture.Merchant : item.culture;
        RefreshItems(_culture);
        int index               = item != null ? _items.FindIndex(x => ReferenceEquals(x.master, item)) : 0;
        InternalShow(_culture, index);
	}

	/// <summary>
	/// Shows the tab for the culture, paged so that _items[index] is visible. It returns without
	/// doing anything if no tab has that culture. _items must already be built for this culture.
	/// </summary>
	private void InternalShow(ItemMaster.Culture culture, int index)
	{
		int foundTab			= notebookTabs.FindIndex(x => x.tabInfo.culture == culture);
		if (foundTab >= notebookTabs.Count || foundTab == -1) return;
		tabIndex				= foundTab;

		this.culture			= culture;

		// Index 0 starts at the top. Any other index rounds down to its page start, capped so the
		// window stays full. For example, with 10 slots, 25 items and index 23, this gives min(15,
		// 20) = 15, and the item lands in slot 8.
		minItemIndex            = index == 0 ? 0 : Mathf.Min(Mathf.Max(0, _items.Count - notebookSlots.Count),
														    (Mathf.Max(0, index) / notebookSlots.Count) * notebookSlots.Count);
		maxPages				= ((_items.Count / notebookSlots.Count) + ((_items.Count % notebookSlots.Count == 0) ? 0 : 1));
		// The page is clamped to 1..maxPages, because a capped window start can fall mid-page.
		int page				= Mathf.Clamp((minItemIndex / notebookSlots.Count) + 1, 1, maxPages);
      	labelPage.text          = page + "/" + maxPages;
        int slot                = index - minItemIndex;

        UpdateMoveTabButtons();
        notebookTabs[tabIndex].Select();

        if (notebookTabs[tabIndex].isEmpty)
        {
            gameObjectEmptyCulture.SetActive(true);
            gameObjectCulture.SetActive(false);
        }
        else
        {
            gameObjectEmptyCulture.SetActive(false);
            gameObjectCulture.SetActive(true);
        }

        InitSlots(minItemIndex);

		// Selects the item's slot only when the panel has a first selection target and the item
		// was found. A negative slot means the item was not found.
		if (firstSelectedGameObject && slot >= 0)
		{
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(notebookSlots[slot].gameObject);
		}
	}

    /// <summary>
    /// The bumper prompts follow the index bounds only. They don't check whether a visible tab lies
    /// beyond.
    /// </summary>
    private void UpdateMoveTabButtons()
    {
        imageLBButton.enabled	= tabIndex > 0;
        textLBButton.enabled	= tabIndex > 0;
        imageRBButton.enabled	= tabIndex < notebookTabs.Count - 1;
        textRBButton.enabled	= tabIndex < notebookTabs.Count - 1;
    }

    /// <summary>
    /// Rebuilds _items for a culture with the active sort and the standard exclusions: names
    /// containing Quest or egg, trick weapons without "final" in the name, generated items, and
    /// auto-consumables.
    /// </summary>
    private void RefreshItems(ItemMaster.Culture culture)
    {
        CultureManager.CultureInfo cultureInfo  = CultureManager.Instance.GetCultureInfo(culture);
        Comparison<CultureManager.CultureInfo.ItemDiscovery> filter
                                = GetFilter(_currentFilter);
        _items					= cultureInfo.Items(filter);
		_items.RemoveAll(x => x.master.name.Contains("Quest") 
					  || x.master.name.ToLower().Contains("egg")
					  || x.master is TrickWeaponMaster && !x.master.name.ToLower().Contains("final") 
					  || ItemDatabase.IsGenerated(x.master)
					  || x.master is AutoConsumableItemMaster);
    }

    /// <summary>
    /// Going by the code, GoldValueMaxMin returns the ascending comparer. GoldValueMinMax and any
    /// other value return the descending one. The hint switches in InitSlots are written against
    /// this mapping.
    /// </summary>
    private Comparison<CultureManager.CultureInfo.ItemDiscovery> GetFilter(NotebookFilter filter)
    {
        switch (filter)
        {
            case NotebookFilter.GoldValueMaxMin: return GoldValueMinMaxComparer;
            case NotebookFilter.GoldValueMinMax:
            default: return GoldValueMaxMinComparer;
        }
    }

    /// <summary>
    /// Orders amulets first, then trick weapons, then wanderer blueprints, then other items by
    /// ascending goldValue. Ties are broken by name. Each XOR decides only when exactly one side
    /// has the type, so items of the same type fall through to the later rules.
    /// </summary>
    private int GoldValueMinMaxComparer(CultureManager.CultureInfo.ItemDiscovery x, CultureManager.CultureInfo.ItemDiscovery y)
    {
		if ((x.master is AmuletEquipmentMaster) ^ (y.master is AmuletEquipmentMaster))
		{
			if (x.master is AmuletEquipmentMaster) return -1;
			return 1;
		}			
		
		if ((x.master is TrickWeaponMaster) ^ (y.master is TrickWeaponMaster))
		{
			if (x.master is TrickWeaponMaster) return -1;
			return 1;
		}			

		if ((x.master is Moonlighter.DLC.WandererDungeon.WandererBlueprintItemMaster) ^ (y.master is Moonlighter.DLC.WandererDungeon.WandererBlueprintItemMaster))
		{
			if (x.master is Moonlighter.DLC.WandererDungeon.WandererBlueprintItemMaster) return -1;
			return 1;
		}			

        if (x.master.goldValue == y.master.goldValue)
            return x.master.name.CompareTo(y.master.name);
		
        // The difference of the gold values gives the sign. For example, 120 against 300 returns
        // -180, so the 120 item comes first.
        return x.master.goldValue - y.master.goldValue;
    }

    /// <summary>
    /// Same grouping as the ascending comparer, but gold value descends. The groups themselves
    /// still come first in both orders.
    /// </summary>
    private int GoldValueMaxMinComparer(CultureManager.CultureInfo.ItemDiscovery x, CultureManager.CultureInfo.ItemDiscovery y)
    {
		if ((x.master is AmuletEquipmentMaster) ^ (y.master is AmuletEquipmentMaster))
		{
			if (x.master is AmuletEquipmentMaster) return -1;
			return 1;
		}			
		
		if ((x.master is TrickWeaponMaster) ^ (y.master is TrickWeaponMaster))
		{
			if (x.master is TrickWeaponMaster) return -1;
			return 1;
		}			

		if ((x.master is Moonlighter.DLC.WandererDungeon.WandererBlueprintItemMaster) ^ (y.master is Moonlighter.DLC.WandererDungeon.WandererBlueprintItemMaster))
		{
			if (x.master is Moonlighter.DLC.WandererDungeon.WandererBlueprintItemMaster) return -1;
			return 1;
		}			
		
        if (x.master.goldValue == y.master.goldValue)
            return x.master.name.CompareTo(y.master.name);
		
        return y.master.goldValue - x.master.goldValue;
    }

    /// <summary>
    /// Remembers the absolute item index so the page label follows the selection as it moves.
    /// </summary>
    protected override void OnInventorySlotSelected(InventorySlotGUI obj)
    {
        base.OnInventorySlotSelected(obj);

        NotebookSlotGUI notebookSlot = obj as NotebookSlotGUI;
        // Slots that aren't notebook slots get only the base handling.
        if (!notebookSlot) return;
        DetailItem(notebookSlot.item, notebookSlot.unlocked);
        itemIndex               = notebookSlot.slotIndex + minItemIndex;
        UpdatePage();
    }

    /// <summary>
    /// Does nothing for a null item. For a locked item, it shows a dimmed sprite, "???" and no
    /// stats, but still shows prices and popularity.
    /// </summary>
    public void DetailItem(ItemMaster item, bool unlocked)
    {
        if (item != null)
        {
            imageDescription.overrideSprite = ItemDatabase.GetSprite(item);
            imageDescription.enabled        = true;
            if (unlocked)
            {
                imageDescription.color      = Color.white;

                // The description is unescaped, its potion placeholders are replaced with numbers,
                // and it is colored through the table. The layout is then rebuilt so the scroll
                // height below is current.
                string unescaped			=  Regex.Unescape(item.displayDescription);
                labelDescription.text		= colorTable.CheckTable(CheckTermInDescription(unescaped));
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(labelDescription.rectTransform);
                EquipmentItemMaster equipmentItemMaster
                                            = item as EquipmentItemMaster;
                // Stats show only for equipment that is not a consumable, ability or amulet.
                bool stats = equipmentItemMaster != null 
							  && !(equipmentItemMaster is ConsumableItemMaster 
									|| equipmentItemMaster is AbilityItemMaster
									|| equipmentItemMaster is AmuletEquipmentMaster);
                statsGO.SetActive(stats);
                if (stats)
                {
                    textHealth.text         = equipmentItemMaster.stats.health.ToString("0.");
                    textStrength.text       = equipmentItemMaster.stats.strength.ToString("0.");
                    if (item is WeaponEquipmentMaster)
                    {
                        // A weapon's combat effect name is looked up as a prefab, and that
                        // prefab's MoonlighterEffect sprite becomes the icon. An empty name hides
                        // the icon.
                        string combatEffectName = (item as WeaponEquipmentMaster).combatEffect;
                        if (string.IsNullOrEmpty(combatEffectName))
                        {
                            imageCombatEffect.enabled   = false;
                        }
                        else
                        {
                            imageCombatEffect.enabled       = true;
                            imageCombatEffect.sprite        = PrefabRegister.Instance.GetPrefabByName(combatEffectName)
                                                                .GetComponent<MoonlighterEffect>().sprite;
                        }
                    }
                    else
                    {
                        imageCombatEffect.enabled   = false;
                    }
                    textArmor.text          = equipmentItemMaster.stats.armor.ToString("0.");
                    textSpeed.text          = equipmentItemMaster.stats.speed.ToString("0.");
                    textInt.text            = equipmentItemMaster.stats.intelligence.ToString("0.");

                    LayoutRebuilder.ForceRebuildLayoutImmediate(statsGO.GetRectTransform());
                }
            }
            else
            {
                imageDescription.color      = Color.black * 0.2f;
                labelDescription.text       = "???";
                statsGO.SetActive(false);
            }

            // A last price of zero or less means it hasn't been recorded, so a placeholder is
            // shown.
            int price                       = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.TooCheap);
            textLastTooCheap.text           = price <= 0 ? "????" : price.ToString();

            price                           = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.Cheap);
            textLastCheap.text              = price <= 0 ? "????" : price.ToString();

            price                           = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.Expensive);
            textLastExpensive.text          = price <= 0 ? "????" : price.ToString();

            price                           = ItemPriceManager.Instance.GetLastPrice(item, ItemPriceValoration.TooExpensive);
            textLastTooExpensive.text       = price <= 0 ? "????" : price.ToString();

            ItemPriceInfo.Popularity pop    = ItemPriceManager.Instance.GetPopularity(item);

            // All three popularity objects are reset, then turned on cumulatively. Low shows one,
            // Neutral shows two and Popular shows three. Each lower level's first child, its
            // marker, is shown only when that level is the current one.
            lowPopularityGO.SetActive(false);
            neutralPopularityGO.SetActive(false);
            popularPopularityGO.SetActive(false);

            switch (pop)
            {
                case ItemPriceInfo.Popularity.Low:
                    lowPopularityGO.SetActive(true);
                    lowPopularityGO.transform.GetChild(0).gameObject.SetActive(true);
                    break;
                case ItemPriceInfo.Popularity.Neutral:
                    lowPopularityGO.SetActive(true);
                    lowPopularityGO.transform.GetChild(0).gameObject.SetActive(false);
                    neutralPopularityGO.SetActive(true);
                    neutralPopularityGO.transform.GetChild(0).gameObject.SetActive(true);
                    break;
                case ItemPriceInfo.Popularity.Popular:
                    lowPopularityGO.SetActive(true);
                    lowPopularityGO.transform.GetChild(0).gameObject.SetActive(false);
                    neutralPopularityGO.SetActive(true);
                    neutralPopularityGO.transform.GetChild(0).gameObject.SetActive(false);
                    popularPopularityGO.SetActive(true);
                    break;
            }

            // Kill(true) completes the running scroll before discarding it, so a new item never
            // shares a half-finished scroll.
            if (_tweenScrollDescription != null && !_tweenScrollDescription.IsComplete())
                _tweenScrollDescription.Kill(true);
            
            _tweenScrollDescription         = null;
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRectDescription.content);
            // Restarts the description at its top offset before measuring how far it overflows.
            scrollRectDescription.content   .anchoredPosition
                                            = new Vector2(scrollRectDescription.content.anchoredPosition.x, -4.0f);
            // The overflow is the content height minus the viewport height, plus 8 for the top and
            // bottom padding. A result of zero or less means the text fits and nothing scrolls.
            int builtHeight                 = (int)(scrollRectDescription.content.rect.height - scrollRectDescription.viewport.rect.height) + 4 + 4; // We gotta set padding manually since Unity does not contemplate that the actual start is in the top
            if (builtHeight > 0)
            {
                // After a 4-second delay, scrolls the overflow at 10 units per second, relative to
                // the current position. SetUpdate(true) runs the tween on unscaled time, so it
                // keeps moving when the time scale is zero.
                _tweenScrollDescription         = scrollRectDescription.content .DOAnchorPosY(builtHeight, 10.0f)
                                                                                .SetSpeedBased(true)
                                                                                .SetUpdate(true)
                                                                                .SetRelative(true)
                                                                                .SetDelay(4.0f)
                                                                                .SetEase(Ease.Linear);
            }
        }
    }

    /// <summary>
    /// Works out the page from the selected absolute index, clamped to the valid pages. For
    /// example, index 23 with 10 slots shows page 3.
    /// </summary>
    private void UpdatePage()
    {
        int pageIndex = Mathf.Clamp(itemIndex / notebookSlots.Count, 0, maxPages - 1);
        labelPage.text = (pageIndex + 1) + "/" + maxPages;
    }

    protected override void OnInventorySlotDeselected(InventorySlotGUI obj)
    {
        base.OnInventorySlotDeselected(obj);
        imageDescription.enabled        = false;
        labelDescription.text           = string.Empty;
    }

    /// <summary>
    /// Fills every slot from _items starting at minIndex and places the hints. GetRange throws
    /// unless _items holds at least minIndex plus the slot count entries.
    /// </summary>
    private void InitSlots(int minIndex)
    {
        // The bottom hint appears only when the window is at its last possible start. It shows the
        // extreme price at the end of the current sort.
        if (minIndex == (_items.Count - notebookSlots.Count))
        {
            botHint.SetActive(true);

            switch (_currentFilter)
            {
                case NotebookFilter.GoldValueMinMax:
                    textBotHint.text = minValueHints[(int)culture].ToString("0.");
                    break;
                case NotebookFilter.GoldValueMaxMin:
                    textBotHint.text = maxValueHints[(int)culture].ToString("0.");
                    break;
            }
        }
        else
        {
            botHint.SetActive(false);
        }

        // Both hints are hidden first, then placed again by the loop on the slot that triggers
        // them.
        topHint.SetActive(false);
        middleHint.SetActive(false);

        List<CultureManager.CultureInfo.ItemDiscovery> items
                                        = _items.GetRange(minIndex, notebookSlots.Count);

        for (int k = 0; k < notebookSlots.Count; k++)
        {
            notebookSlots[k].slotIndex  = k;
            CultureManager.CultureInfo cultureInfo
                                        = CultureManager.Instance.GetCultureInfo(culture);
            if (cultureInfo != null)
            {
                ItemMaster item = items[k].master;
                notebookSlots[k].unlocked = items[k].discovered;
                // The number shown in the slot is 1-based. Slot 0 at minIndex 15 shows 16.
                notebookSlots[k].SetItem(item, minIndex + k + 1);

                if (items[k].discovered && !cultureInfo.IsSeen(item))
                    notebookSlots[k].EnableExclamation();
                else
                    notebookSlots[k].DisableExclamation();

                int rawPrice            = ItemPriceManager.Instance.GetRawCorrectPrice(item);
                // The top hint marks the first priced item, where the run of unpriced items ends.
                // That is either a slot after an unpriced slot, the very first item, or a page's
                // first slot when the item just before the window is unpriced.
                bool previousNull       = k > 0 ? ItemPriceManager.Instance.GetRawCorrectPrice(items[k -1].master) == 0 : false;
                bool isFirst            = k == 0 && minIndex == 0;
                bool isNextPage         = k == 0 && minIndex > 0 ? ItemPriceManager.Instance.GetRawCorrectPrice
                                                                    (_items[minIndex - 1].master) == 0 : false;
				if (rawPrice > 0 && (previousNull || isFirst || isNextPage))
                {
                    topHint.transform.position  = notebookSlots[k].transform.position;
                    RectTransform rectTopHint	= topHint.GetRectTransform();
                    // Lifts the hint by half a slot plus 4 units, so it sits on the slot's upper
                    // edge.
                    rectTopHint.anchoredPosition+= new Vector2(0, notebookSlots[k].RectTransform.sizeDelta.y * 0.5f + 4.0f);
                    topHint.SetActive(true);
                    switch (_currentFilter)
                    {
                        case NotebookFilter.GoldValueMinMax:
                            textTopHint.text            = maxValueHints[(int)culture].ToString("0.");
                            break;
                        case NotebookFilter.GoldValueMaxMin:
                            textTopHint.text            = minValueHints[(int)culture].ToString("0.");
                            break;
                    }
                    LayoutRebuilder.ForceRebuildLayoutImmediate(textTopHint.rectTransform);
                    // The line fills the hint's height minus the text width and the coin. It
                    // subtracts the text's preferred width, so the text is laid out along the
                    // hint's vertical axis.
                    rectTopHintLine.sizeDelta   = new Vector2(1.0f, topHint.GetRectTransform().sizeDelta.y - textTopHint.preferredWidth - rectTopHintCoin.sizeDelta.y);
                }
                else
                {
                    // The middle hint marks where prices cross the culture's middle value: the
                    // previous item is above it and this one is at or below it. The minIndex + k -
                    // 1 > 0 check means index 1 never compares against index 0.
                    bool prevMore               = minIndex + k - 1 > 0 ? ItemPriceManager.Instance.GetRawCorrectPrice
                                                                            (_items[minIndex + k - 1].master) > middleValueHints[(int)culture] : false;
                    bool thisLess               = ItemPriceManager.Instance.GetRawCorrectPrice(_items[minIndex + k].master) <= middleValueHints[(int)culture];
                    if (prevMore && thisLess)
                    {
                        middleHint.transform.position       = notebookSlots[k].transform.position;
                        RectTransform rectTopHint	        = middleHint.GetRectTransform();
                        rectTopHint.anchoredPosition        += new Vector2(0, notebookSlots[k].RectTransform.sizeDelta.y * 0.5f + 4.0f);
                        middleHint.SetActive(true);
                        // The label is the mean of the two gold values, truncated. For example,
                        // 300 and 201 give 250.
                        int rawNumber						= (int)((_items[minIndex + k - 1].master.goldValue + items[k].master.goldValue) / 2.0f);
                        textMiddleHint.text     			= rawNumber.ToString("0.");
	                    LayoutRebuilder.ForceRebuildLayoutImmediate(textMiddleHint.rectTransform);
                        rectMiddleHintLine.sizeDelta        = new Vector2(1.0f, rectTopHint.sizeDelta.y 
                                                                                - textMiddleHint.preferredWidth 
																				- rectMiddleHintCoin.sizeDelta.y);
                    }
                }

                // Rewires vertical navigation within the page. The top and bottom slots get null,
                // so the Awake move handlers scroll the list instead.
                Navigation navigation   = notebookSlots[k].GetComponent<Selectable>().navigation;
                if (k == 0) navigation.selectOnUp   = null;
                else navigation.selectOnUp          = notebookSlots[k-1].GetComponent<Selectable>();
                if ((k + 1 == notebookSlots.Count) || (minIndex + k == _items.Count))
                    navigation.selectOnDown         = null;
                else
                    navigation.selectOnDown         = notebookSlots[k+1].GetComponent<Selectable>();
                notebookSlots[k].GetComponent<Selectable>().navigation = navigation;
            }
            else
            {
                notebookSlots[k].SetItem(null, 0, false);
            }
        }
    }

    /// <summary>
    /// Scrolls the window down by one item, capped at the last full window, and keeps the selection
    /// on the bottom slot.
    /// </summary>
    private void MoveIndexDown()
    {
        int itemCount               = _items.Count;

        minItemIndex                = Mathf.Min(minItemIndex + 1, itemCount - notebookSlots.Count);
        InitSlots(minItemIndex);

        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(notebookSlots[notebookSlots.Count - 1].gameObject);
        UpdatePage();
    }

    /// <summary>
    /// At the top of the list, moving up selects the filter button. Otherwise it scrolls up by one
    /// and keeps the selection on the top slot.
    /// </summary>
    private void MoveIndexUp()
    {
        if (minItemIndex == 0)
        {
            Selectable selec        = gameObjectFilter.GetComponent<Selectable>();
    
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(gameObjectFilter);
        }
        else
        {
            minItemIndex            = Mathf.Max(minItemIndex - 1, 0);
            InitSlots(minItemIndex);
    
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);
        }

        UpdatePage();
    }

    /// <summary>
    /// Moves to the page before the selected item's page, or stays on page 0. The window starts at
    /// that page's first item.
    /// </summary>
    private void MovePageUp()
    {
        int pageIndex               = (itemIndex / notebookSlots.Count);

        if (pageIndex - 1 > -1)
            pageIndex--;

        minItemIndex                = pageIndex * notebookSlots.Count;
        InitSlots(minItemIndex);

        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);
        UpdatePage();
    }

    /// <summary>
    /// Moves to the page after the selected item's page, if there is one. The last page is shifted
    /// back so the window stays full.
    /// </summary>
    private void MovePageDown()
    {
        int itemCount               = notebookSlots.Count;
        int pageIndex               = itemIndex / notebookSlots.Count;

        if (pageIndex + 1 < maxPages)
            pageIndex++;

        if (pageIndex != maxPages - 1)
            minItemIndex            = pageIndex * notebookSlots.Count;
        else
            minItemIndex            = pageIndex * notebookSlots.Count - ((maxPages * notebookSlots.Count) - _items.Count);

        InitSlots(minItemIndex);

        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(notebookSlots[0].gameObject);
        UpdatePage();
    }

	/// <summary>
	/// Replaces the first potion placeholder found in the text with its heal value, scaled in New
	/// Game Plus. Only one placeholder is replaced per call because of the break.
	/// </summary>
	private string CheckTermInDescription( string term )
	{
		float modifier = 0;
        GameSlot slot = GameManager.Instance.currentGameSlot;
		bool ngp = slot.gameType == GameSlot.GameType.NewGamePlus && !slot.wasDlcCompleted;
		bool ngpPost = slot.gameType == GameSlot.GameType.NewGamePlus && slot.wasDlcCompleted;

		// The modifier stays 0 outside New Game Plus. It is used only when isNGP is true, and then
		// one of the two branches has set it.
		if (ngp)
		{ 
            modifier = Constants.GetFloat("ngpPotionsHealFactor");
		}

		if(ngpPost)
		{
			modifier = Constants.GetFloat("ngpPostDLCPotionsHealFactor");
		}

		bool isNGP = GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus;

		for(int i = 0; i < potionTerms.Length; ++i)
		{
			if(term.Contains(potionTerms[i]))
			{
				// Strips every character except letters, digits, spaces and hyphens, turning
				// "{[HPPotionI]}" into "HPPotionI" as the Constants key.
				Regex rgx = new Regex("[^a-zA-Z0-9 -]");
				string filtered = rgx.Replace(potionTerms[i], string.Empty);
				float preValue = Constants.GetFloat(filtered);
				preValue = isNGP ? preValue * modifier : preValue;
                // The cast to int truncates. For example, 37.8 is shown as 37.
                term = term.Replace(potionTerms[i], ((int)preValue).ToString());

				break;
			}
		}

		return term;
	}
}
