/*
 * Runs the blacksmith crafting screen. It groups recipe collections into tabs and pages for the
 * tree selector, and shows the chosen recipe in the details panel. Pad button presses walk a
 * confirmation flow: a craftable recipe opens an accept dialog, and accepting starts a timed
 * animation. When that animation ends, gold and ingredients are spent, the new item is handed out
 * and the tab is rebuilt. Selector events keep the tab, page and index fields in step with
 * recipesByTab. While _crafting is set, every input handler and Disable return early so the
 * sequence cannot be interrupted.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BlacksmithPanel : InventoryPanel
{
    [Header("-Blacksmith Panel")]
    public GameObject shoperConfirmationPanelPrefab;
    public Vector2 shoperConfirmationPanelInitialPos;
    public GameObject gameObjectCrafting;
    public Recipe selectedRecipe;
    public BlacksmithSlotGUI craftingSlot;
    public TreeItemSelector itemSelector;
    public UpgradeDetailsPanel upgradeDetailsPanel;
    public CraftAnimationIngredient craftedItem;
    public List<CraftAnimationIngredient> animationIngredients;
    /// <summary>
    /// Set for the half second between accepting a craft and OnCraftAnimationEnd; every button
    /// handler and Disable check it first.
    /// </summary>
    private bool _crafting;

    public Image craftParticlesImage;
    public List<Sprite> craftParticlesSprites;
    public ParticleSystem craftParticles;

    [Header("I2 Keys")]
    [I2.Loc.TermsPopup()]
    public string I2KeySuccessful;
    [I2.Loc.TermsPopup()]
    public string I2KeyNotEnoughGold;
    [I2.Loc.TermsPopup()]
    public string I2KeyNotEnoughMaterials;
    [I2.Loc.TermsPopup()]
    public string I2KeyNotEnoughMaterialsAndGold;
    [I2.Loc.TermsPopup()]
    public string I2KeyAddToWishlist;
    [I2.Loc.TermsPopup()]
    public string I2KeyRemoveFromWishlist;
    [Space]
    public I2.Loc.Localize localizeWishlistButtonText;

    public GameObject buttonWishlist;

    /// <summary>
    /// Largest distance, in local units, that an ingredient icon is placed from the centre before
    /// it flies inward.
    /// </summary>
    private float _ingredientRadius = 50f;

    /// <summary>
    /// Cached from Recipe.CanCraft whenever the selected index changes, so the A button uses the
    /// value from the last selection rather than checking again.
    /// </summary>
    private bool _canCraft;
    private bool _isCraftSlotSelected;

    /// <summary>
    /// These advise flags are only reset here and read by the A and B handlers; _onRequiredSlots
    /// sends B back to _lastSelectableBeforeAdvising.
    /// </summary>
    private bool _isAdvising;
    private bool _onRequiredSlots;
    private bool _adviseDone;
    private Selectable _lastSelectableBeforeAdvising;

    private RequiredIngredientSlotGUI _currentRequiredSlot;
    private InventorySlotGUI _currentBlacksmithSlot;
    /// <summary>
    /// Selection saved when a craft dialog opens; DisableDialog restores it.
    /// </summary>
    private GameObject _lastSelectableBeforeCrafting;

    private int _selectedTab;
    private int _selectedPage;
    private int _selectedIndex;
    /// <summary>
    /// Indexed as [tab][page][slot]; tab order 0 to 5 must match UpdateTabTitles and
    /// RefreshRecipesByTab, and pages must match what was sent to the selector, because the index
    /// handler reads it directly.
    /// </summary>
    private List<List<List<Recipe>>> recipesByTab;

    private ShoperConfirmationPanel _shoperConfirmationPanel;

    private List<ItemMaster> bigSwords;
    private List<ItemMaster> shortSwords;
    private List<ItemMaster> bows;
    private List<ItemMaster> spears;
    private List<ItemMaster> gloves;

    /// <summary>
    /// Read each time a collection is fetched, so recipe lists follow the current game-plus level.
    /// </summary>
    private int PlusLevel => GameManager.Instance.GetCurrentGamePlusLevel();

    protected override void Awake()
    {
        base.Awake();
        // The confirmation panel is created once per panel instance and reused for every dialog.
        _shoperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
        // In Unity UI the last sibling draws on top, so the dialog covers the rest of the panel.
        _shoperConfirmationPanel.transform.SetAsLastSibling();
        _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        _shoperConfirmationPanel.Hide();
        // These three handlers only store tab, page and index, and the index handler depends on
        // the first two being up to date.
        itemSelector.OnSelectedTabChange += ItemSelector_OnSelectedTabChange;
        itemSelector.OnSelectedPageChange += ItemSelector_OnSelectedPageChange;
        itemSelector.OnSelectedIndexChange += ItemSelector_OnSelectedIndexChange;
        // One empty page list per tab: armor, short sword, big sword, spear, gloves, bow.
        recipesByTab = new List<List<List<Recipe>>>();
        recipesByTab.Add(new List<List<Recipe>>());
        recipesByTab.Add(new List<List<Recipe>>());
        recipesByTab.Add(new List<List<Recipe>>());
        recipesByTab.Add(new List<List<Recipe>>());
        recipesByTab.Add(new List<List<Recipe>>());
        recipesByTab.Add(new List<List<Recipe>>());

        // Tab titles are reapplied whenever the language changes.
        I2.Loc.LocalizationManager.OnLocalizeEvent += UpdateTabTitles;
        UpdateTabTitles();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removing the handler keeps the localization manager from calling into a destroyed panel.
        I2.Loc.LocalizationManager.OnLocalizeEvent -= UpdateTabTitles;
    }

    /// <summary>
    /// Resets the advise flags and returns to tab 0 before the recipes are rebuilt, so the first
    /// selection change reads fresh lists.
    /// </summary>
    public override void Enable()
    {
        HUDManager.Instance.HideAllHUDSExceptMoney();
        MasterAudio.PlaySound("blacksmith_open_gui");
        DisableDialog();
        base.Enable();
        _onRequiredSlots = false;
        _isAdvising = false;
        _adviseDone = false;

        itemSelector.SelectTab(0);
        RefreshRecipesByTab();

        HideRecipeAnimationItems();

        // Shows the last frame of the sprite list that OnCraftAnimationEnd animates through.
        craftParticlesImage.sprite = craftParticlesSprites[craftParticlesSprites.Count - 1];

        MoonlighterAnalytics.BlacksmithOpenPanelLogEvent();

        // Weapon lists are rebuilt from the item database on every open.
        bigSwords = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster && (x as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.BigSword);
        shortSwords = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster && (x as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.ShortSword);
        // Drops only short swords with that exact name; gloves below leave out the one with their
        // own excluded name.
        shortSwords.RemoveAll(x => x is WeaponEquipmentMaster && (x as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.ShortSword && (x as WeaponEquipmentMaster).name == "GOD Sword");
        bows = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster && (x as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.Bow);
        spears = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster && (x as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.Spear);
        gloves = ItemDatabase.GetItems(x => x is WeaponEquipmentMaster && (x as WeaponEquipmentMaster).weaponType == WeaponEquipmentMaster.WeaponType.Gloves
                                            && (x as WeaponEquipmentMaster).name != "Bare Hands");

        UpdateTabTitles();
    }

    private void UpdateTabTitles()
    {
        itemSelector.SetTabInfo(0, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_ARMOR"));
        itemSelector.SetTabInfo(1, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_SHORT_SWORD"));
        itemSelector.SetTabInfo(2, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_BIG_SWORD"));
        itemSelector.SetTabInfo(3, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_SPEAR"));
        itemSelector.SetTabInfo(4, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_GLOVES"));
        itemSelector.SetTabInfo(5, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_BOW"));
    }

    public override void Disable()
    {
        // Closing is ignored mid-craft, so the panel stays up until the animation's delayed
        // cleanup runs.
        if (_crafting)
            return;

        HUDManager.Instance.ShowAll();
        DisableDialog();

        base.Disable();
        itemSelector.DeselectSlot();

        MoonlighterAnalytics.BlacksmithClosePanelLogEvent();
    }

    /// <summary>
    /// The checks run in a fixed order: advise flow, a dialog already open on the craft slot,
    /// craftable, dialog open, then failure. Reordering them changes which dialog a press opens or
    /// closes.
    /// </summary>
    public override bool OnAButtonPressed(bool repeated)
    {
        if (_crafting)
            return false;

        // Held-button repeats still return true from the base handler but are skipped here, so one
        // press opens at most one dialog.
        if (base.OnAButtonPressed(repeated) && !repeated)
        {
            if (_isAdvising)
            {
                // A second press after the advice was shown closes it and returns focus to the
                // slot saved before advising.
                if (_adviseDone)
                {
                    _isAdvising = false;
                    _adviseDone = false;
                    EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeAdvising.gameObject);
                    DisableDialog();
                    _onRequiredSlots = false;
                }
                else
                {
                    // The first press charges a quarter of the required item's gold value,
                    // truncated: a value of 150 gives (int)37.5 = 37 gold taken.
                    _adviseDone = true;

                    var ingredient = _currentRequiredSlot.ingredient;
                    var requiredItem = ingredient.GetRequiredItem();

                    int cost = (int)(requiredItem.goldValue * 0.25f);

                    HeroMerchant.Instance.addGold(-cost);
                }
            }
            else if (_shoperConfirmationPanel.IsActive() && _isCraftSlotSelected)
            {
                // The dialog is open on the craft slot, so the press is consumed without changing
                // state.
                return true;
            }
            else if (_canCraft)
            {
                // The craft slot shows the recipe before the dialog opens; DisableDialog clears it
                // again.
                craftingSlot.Init(selectedRecipe);
                EnableSuccessfulCraftDialog(selectedRecipe.GetCraftedItem().displayName);
            }
            else if (_shoperConfirmationPanel.IsActive())
            {
                DisableDialog();
            }
            else
            {
                // With no recipe under the cursor only the craft slot is cleared and no dialog
                // opens.
                if (selectedRecipe != null)
                    EnableUnsuccessfulCraftDialog();
                craftingSlot.Init(null);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// While crafting B does nothing. Otherwise it closes an open dialog before the base handler
    /// can back out of the panel.
    /// </summary>
    public override bool OnBButtonPressed()
    {
        if (_crafting)
            return false;

        // If we are on the required slots selector, go back to the blacksmith slot
        if (_onRequiredSlots)
        {
            EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeAdvising.gameObject);
            DisableDialog();
            _onRequiredSlots = false;
        }
        else if (_shoperConfirmationPanel.IsActive())
        {
            DisableDialog();
        }
        else
        {
            return base.OnBButtonPressed();
        }

        return true;
    }

    /// <summary>
    /// X toggles the selected recipe's crafted item on the wishlist, or first closes an open
    /// dialog.
    /// </summary>
    public override bool OnXButtonPressed()
    {
        if (_crafting)
            return false;

        if (base.OnXButtonPressed())
        {
            if (_shoperConfirmationPanel.IsActive())
            {
                DisableDialog();
                return true;
            }

            // Both a focused slot and a selected recipe are needed; otherwise the press is still
            // reported as handled.
            if (_currentBlacksmithSlot != null && selectedRecipe != null)
            {
                _lastSelectableBeforeAdvising = _currentBlacksmithSlot.GetComponent<Selectable>();

                var wishlistManager = HeroMerchant.Instance.wishlistManager;
                var craftedMaster = selectedRecipe.GetCraftedItem();
                // Removal works even for a locked recipe, but adding needs the recipe to be
                // unlocked. A locked item not on the list is left unchanged while the slot still
                // refreshes.
                if (wishlistManager.ContainsRecipeFor(craftedMaster))
                {
                    wishlistManager.Remove(craftedMaster);
                    localizeWishlistButtonText.SetTerm(I2KeyAddToWishlist);
                }
                else if (selectedRecipe.IsUnlocked())
                {
                    wishlistManager.AddRecipe(selectedRecipe);
                    localizeWishlistButtonText.SetTerm(I2KeyRemoveFromWishlist);
                }

                _currentBlacksmithSlot.UpdateItem();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// A bumper normally switches tabs; with a dialog open it only hides the dialog and returns
    /// without switching.
    /// </summary>
    public override bool OnLeftBumperButtonPressed()
    {
        if (_crafting)
            return false;

        bool result = false;
        if (base.OnLeftBumperButtonPressed())
        {
            if (_shoperConfirmationPanel.IsActive())
            {
                // Only hides the panel, so the craft slot and saved selection are not reset the
                // way DisableDialog resets them.
                _shoperConfirmationPanel.Hide();
                return true;
            }

            itemSelector.SelectPreviousTab();
            result = true;
        }

        return result;
    }

    public override bool OnRightBumperButtonPressed()
    {
        if (_crafting)
            return false;

        bool result = false;
        if (base.OnRightBumperButtonPressed())
        {
            if (_shoperConfirmationPanel.IsActive())
            {
                _shoperConfirmationPanel.Hide();
                return true;
            }

            itemSelector.SelectNextTab();
            result = true;
        }

        return result;
    }

    /// <summary>
    /// The stick's horizontal axis pages through the details panel, repeating while held; an open
    /// dialog is closed instead.
    /// </summary>
    public override bool OnRightStickMove(Vector2 lastValue)
    {
        if (_crafting)
            return false;

        if (base.OnRightStickMove(lastValue))
        {
            if (_shoperConfirmationPanel.IsActive())
            {
                DisableDialog();
                return true;
            }

            // Past 0.5 either way, a repeat starts at once and then fires every half second, and
            // the opposite direction is cancelled first.
            if (lastValue.x < -0.5f)
            {
                CancelInvoke("DetailNextItem");
                // Checking IsInvoking keeps each stick update from restarting the timer, so
                // holding scrolls at a steady rate.
                if (!IsInvoking("DetailPreviousItem"))
                    InvokeRepeating("DetailPreviousItem", 0f, 0.5f);
            }
            else if (lastValue.x > 0.5f)
            {
                CancelInvoke("DetailPreviousItem");
                if (!IsInvoking("DetailNextItem"))
                    InvokeRepeating("DetailNextItem", 0f, 0.5f);
            }
            else
            {
                // Inside the ±0.5 dead zone both repeats stop.
                CancelInvoke("DetailNextItem");
                CancelInvoke("DetailPreviousItem");
            }

            return true;
        }

        return false;
    }

    public override bool OnYButtonPressed()
    {
        if (_crafting)
            return false;

        if (_shoperConfirmationPanel.IsActive())
        {
            DisableDialog();
            return true;
        }

        return base.OnYButtonPressed();
    }

    private void DetailNextItem()
    {
        upgradeDetailsPanel.DetailNextItem();
    }

    private void DetailPreviousItem()
    {
        upgradeDetailsPanel.DetailPreviousItem();
    }

    /// <summary>
    /// Shared close path: clears the animation icons, hides the panel, empties the craft slot and
    /// restores focus. Several handlers and the post-craft delay rely on it resetting all four.
    /// </summary>
    private void DisableDialog()
    {
        HideRecipeAnimationItems();
        _shoperConfirmationPanel.Hide();
        _isCraftSlotSelected = false;
        craftingSlot.Init(null);
        EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
    }

    private void EnableAdviseDialog(int cost)
    {
    }

    /// <summary>
    /// Scatters the ingredient icons, marks the craft slot as the active dialog target and wires
    /// accept and cancel to the craft flow.
    /// </summary>
    private void EnableSuccessfulCraftDialog(string name)
    {
        SpawnRecipeAnimationItems();

        _isCraftSlotSelected = true;

        // Saved before Show so DisableDialog can return focus to the slot the player was on.
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        _shoperConfirmationPanel.Show(
            I2KeySuccessful,
            true,
            new KeyValuePair<string, string>("ITEM_NAME", name)
        );

        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
        _shoperConfirmationPanel.SetCancelCallback(OnCancelCraft);
    }

    /// <summary>
    /// Focus is cleared so stick and button navigation do not move through the grid while the
    /// notice is up.
    /// </summary>
    private void EnableUnsuccessfulCraftDialog()
    {
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);

        // Checks run in order: enough gold means materials are lacking, enough materials means
        // gold is lacking, and otherwise both are.
        if (selectedRecipe.hasEnoughGold())
        {
            // Lacking ingredient names are joined with ", " into the ITEMS_LACKING value, so two
            // missing items appear as "A, B".
            var lackingIngredients = selectedRecipe.GetLackingIngredients();

            _shoperConfirmationPanel.Show(
                I2KeyNotEnoughMaterials,
                false,
                new KeyValuePair<string, string>(
                    "ITEMS_LACKING",
                    string.Join(", ", lackingIngredients.ConvertAll(x => x.GetRequiredItem().displayName).ToArray())
                )
            );
        }
        else if (selectedRecipe.hasEnoughIngredients())
        {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
        }
        else
        {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughMaterialsAndGold, false);
        }
    }

    private void OnAcceptCraft()
    {
        PlayCraftAnim();
    }

    /// <summary>
    /// Cancelling clears the dialog and sets preventInputPropagation, so the same press is not
    /// acted on again by the GUI manager.
    /// </summary>
    private void OnCancelCraft()
    {
        HideRecipeAnimationItems();
        DisableDialog();
        GUIManager.Instance.preventInputPropagation = true;
    }

    /// <summary>
    /// Spends the recipe's gold and ingredients, then gives the crafted item to the hero. It goes
    /// into the equipment slot of a consumed equipped item when there is one, otherwise into the
    /// inventory, otherwise onto the ground.
    /// </summary>
    private void CraftItem(Recipe selectedRecipe)
    {
        int weaponEquipmentSlotReceivingCraft = -1;

        // The whole total cost is taken before any ingredient is removed.
        HeroMerchant.Instance.addGold(-selectedRecipe.GetTotalCost());

        for (int i = 0; i < selectedRecipe.ingredients.Count; i++)
        {
            var ingredient = selectedRecipe.ingredients[i];
            var requiredItem = ingredient.GetRequiredItem();
            if (requiredItem is EquipmentItemMaster)
            {
                // An equipped equipment ingredient is not removed from storage; its slot index is
                // kept so the result can replace it. With several equipment ingredients, the last
                // one decides.
                weaponEquipmentSlotReceivingCraft = HeroMerchant.Instance.heroMerchantInventory.GetFirstEquippedIndexEqualTo(requiredItem);

                // Remove Hero Merchant's unequipped occurrences
                if (weaponEquipmentSlotReceivingCraft <= -1)
                {
                    ShopManager.Instance.RemoveItems(requiredItem, ingredient.quantity);
                }
            }
            else
            {
                // Remove the item
                ShopManager.Instance.RemoveItems(requiredItem, ingredient.quantity);
            }
        }

        // Add the crafted item
        var stack = ItemStack.Create(selectedRecipe.GetCraftedItem(), 1);
        bool emptySlot = false;

        // Any index above -1 means an equipped ingredient was used, so the crafted item overwrites
        // that slot directly.
        if (weaponEquipmentSlotReceivingCraft > -1)
        {
            HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(stack, (HeroMerchantInventory.EquipmentSlot)weaponEquipmentSlotReceivingCraft);
            emptySlot = true;

            // Two toggles in a row run the weapon-set switch and then switch back.
            HeroMerchant.Instance.heroMerchantInventory.ToggleWeaponSet();
            HeroMerchant.Instance.heroMerchantInventory.ToggleWeaponSet();
        }

        // If the inventory has no room, the item is dropped below the hero rather than lost.
        if (!emptySlot && !HeroMerchant.Instance.heroMerchantInventory.TryAddItem(stack, 0))
        {
            stack.Drop(HeroMerchant.Instance.transform.position, Vector2.down);
        }

        MoonlighterAnalytics.BlacksmithCraftItemLogEvent(stack.master.name, selectedRecipe.GetTotalCost());
    }

    /// <summary>
    /// Keeps the focused slot for the X handler and advise flow, and clears its exclamation once it
    /// has been visited.
    /// </summary>
    protected override void OnInventorySlotSelected(InventorySlotGUI obj)
    {
        base.OnInventorySlotSelected(obj);
        _currentBlacksmithSlot = obj;

        _currentBlacksmithSlot.DisableExclamation();
        // Only the craft slot counts, so the A handler's in-dialog branch applies just there.
        _isCraftSlotSelected = (obj == craftingSlot);
    }

    /// <summary>
    /// Maps the selector's index to a recipe on the current tab and page, then updates the wishlist
    /// button, seen state, details panel and _canCraft.
    /// </summary>
    private void ItemSelector_OnSelectedIndexChange(int obj)
    {
        _selectedIndex = obj;

        // The bound is checked before the special-page remap, so negative indexes also pass.
        int recipesCount = recipesByTab[_selectedTab][_selectedPage].Count;

        if (_selectedIndex < recipesCount)
        {
            // On special pages the index is shifted: -1 becomes 0, 5 or more moves up by one (5
            // becomes 6) and -2 becomes 5.
            if (itemSelector.IsSpecialPage())
            {
                if (_selectedIndex == -1)
                    _selectedIndex = 0;
                if (_selectedIndex >= 5)
                    ++_selectedIndex;
                if (_selectedIndex == -2)
                    _selectedIndex = 5;
            }

            selectedRecipe = recipesByTab[_selectedTab][_selectedPage][_selectedIndex];

            List<ItemStack> items = new List<ItemStack>();
            // Fills items with every held stack of the recipe's first equipment ingredient for the
            // details panel.
            ItemMaster equipMaster = GetEquipmentIngredients(selectedRecipe, items);

            // Opening an unseen unlocked recipe marks it seen both in data and in the selector.
            if (selectedRecipe.IsUnlocked()) {
                if (!selectedRecipe.IsSeen()) {
                    selectedRecipe.MarkAsSeen();
                    itemSelector.MarkCurrentAsSeen();
                }
                if (HeroMerchant.Instance.wishlistManager.ContainsRecipeFor(selectedRecipe.GetCraftedItem())) {
                    localizeWishlistButtonText.SetTerm(I2KeyRemoveFromWishlist);
                } else {
                    localizeWishlistButtonText.SetTerm(I2KeyAddToWishlist);
                }

                (localizeWishlistButtonText.mTarget as Text).DOFade(1, 0.2f);
            } else {
                localizeWishlistButtonText.SetTerm(I2KeyAddToWishlist);
                (localizeWishlistButtonText.mTarget as Text).DOFade(0.3f, 0.2f);
            }

            // The wishlist button graphics dim to 0.3 alpha for locked recipes, matching the label
            // fade above.
            foreach (var graphic in buttonWishlist.GetComponentsInChildren<Graphic>()) {
                graphic.DOFade(selectedRecipe != null && selectedRecipe.IsUnlocked() ? 1.0f : 0.3f, 0.2f);
            }

            upgradeDetailsPanel.DetailItem(equipMaster, items, selectedRecipe);
            // Cached for the next A press.
            _canCraft = selectedRecipe.CanCraft();

        }
        else
        {
            // Past the last recipe on the page the details panel is cleared and crafting is
            // refused.
            selectedRecipe = null;
            upgradeDetailsPanel.DetailItem(null, (Recipe)null, 1f);
            _canCraft = false;
        }
    }

    private void ItemSelector_OnSelectedTabChange(int obj)
    {
        _selectedTab = obj;
    }

    private void ItemSelector_OnSelectedPageChange(int obj)
    {
        _selectedPage = obj;
    }

    /// <summary>
    /// Starts the craft: input is turned off, then the ingredient icons fly to the centre over half
    /// a second, when the crafted item appears and OnCraftAnimationEnd runs.
    /// </summary>
    private void PlayCraftAnim()
    {
        // Disable input
        GUIManager.Instance.input.Enabled = false;

        float waitForSeconds = .5f;

        // Set before the delayed calls, so handlers reject input for the whole animation.
        _crafting = true;
        // Uses the same half second as the tweens below, so the craft is applied just as the icons
        // arrive.
        DOVirtual.DelayedCall(waitForSeconds, OnCraftAnimationEnd);
        MasterAudio.PlaySound("blacksmith_craft_weapon", pitch: 1.25f);

        for (int i = 0; i < animationIngredients.Count; ++i)
        {
            if (selectedRecipe.ingredients.Count > i && selectedRecipe.ingredients[i].GetRequiredItem() != null)
            {
                var animationIngredient = animationIngredients[i];
                animationIngredient.StopAnim();
                // SetUpdate(true) runs the tween regardless of time scale; each icon hides once it
                // reaches the centre.
                animationIngredient.transform.DOLocalMove(Vector3.zero, waitForSeconds).SetUpdate(true).OnComplete(() => animationIngredient.Hide());
            }
        }

        // The recipe is read when the delay fires, so selectedRecipe must not change in between.
        DOVirtual.DelayedCall(waitForSeconds, () => craftedItem.Show(ItemDatabase.GetSprite(selectedRecipe.GetCraftedItem())));
    }

    /// <summary>
    /// Applies the craft after the animation, rebuilds only the current tab, and waits another 1.5
    /// seconds before closing the dialog and turning input back on.
    /// </summary>
    private void OnCraftAnimationEnd()
    {
        MasterAudio.PlaySound("blacksmith_craft_weapon");
        MasterAudio.PlaySound("shop_item_sold");

        if (craftParticlesImage)
        {
            // Plays through the particle sprites at a speed-based rate of 16.
            craftParticlesImage.DOSprite(craftParticlesSprites, 16f).SetSpeedBased();
        }

        craftingSlot.Init(null);

        CraftItem(selectedRecipe);

        // Only the current tab is rebuilt, because a craft changes unlocks and seen state there.
        RefreshRecipesByTab(_selectedTab);

        // _crafting is cleared here, but input stays off until the delayed call below runs.
        GUIManager.Instance.preventInputPropagation = true;
        _crafting = false;

        DOVirtual.DelayedCall(1.5f, () =>
        {
            DisableDialog();
            HideRecipeAnimationItems();
            GUIManager.Instance.input.Enabled = true;
        });
    }

    /// <summary>
    /// Places each icon at a random point within _ingredientRadius and shows its ingredient sprite;
    /// icons beyond the recipe's ingredient count, or with no required item, are hidden.
    /// </summary>
    private void SpawnRecipeAnimationItems()
    {
        for (int i = 0; i < animationIngredients.Count; ++i)
        {
            if (selectedRecipe.ingredients.Count > i && selectedRecipe.ingredients[i].GetRequiredItem() != null)
            {
                animationIngredients[i].transform.localPosition = UnityEngine.Random.insideUnitCircle * _ingredientRadius;
                animationIngredients[i].Show(ItemDatabase.GetSprite(selectedRecipe.ingredients[i].GetRequiredItem()));
            }
            else
            {
                animationIngredients[i].Hide();
            }
        }
    }

    /// <summary>
    /// Hides the crafted-item icon and every ingredient icon.
    /// </summary>
    private void HideRecipeAnimationItems()
    {
        craftedItem.Hide();

        for (int i = 0; i < animationIngredients.Count; ++i)
        {
            animationIngredients[i].Hide();
        }
    }

    /// <summary>
    /// Finds the recipe's first equipment ingredient and collects its stacks, first from the hero's
    /// inventory and then from chests, into result. Returns that master, or null when no ingredient
    /// is equipment.
    /// </summary>
    private ItemMaster GetEquipmentIngredients(Recipe recipe, List<ItemStack> result) {
        ItemMaster eqMaster = null;

        // The loop stops at the first match through the eqMaster == null condition.
        for (int i = 0; i < recipe.ingredients.Count && eqMaster == null; ++i) {
            if (recipe.ingredients[i].GetRequiredItem() is EquipmentItemMaster) {
                eqMaster = recipe.ingredients[i].GetRequiredItem();
            }
        }

        var HMInventory = HeroMerchant.Instance.heroMerchantInventory;

        // Get HM equipped
        result.Clear();
        // The caller's list is cleared first so repeated selections do not pile up stacks.
        HMInventory.GetAllItemsNonAlloc(eqMaster, result);

        // Get HM backpack,base inventory and chests
        ShopManager.Instance.GetChestItemsNonAlloc(eqMaster, result);

        return eqMaster;
    }

    /// <summary>
    /// Rebuilds recipesByTab and the selector pages for one tab, or all six when tab is -1. The
    /// scratch lists are shared between tabs and cleared before each one.
    /// </summary>
    private void RefreshRecipesByTab(int tab = -1)
    {
        var items = new List<List<ItemMaster>>();
        var unlocked = new List<List<bool>>();
        var seen = new List<List<bool>>();

        // Refresh armor
        if (tab == 0 || tab == -1)
        {
            // The tab's page list is cleared before refilling, because GetItemsOfCollection
            // appends pages.
            items.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[0].Clear();

            var headArmors = RecipeManager.Instance.GetBlacksmithCollection("headArmors", PlusLevel);
            var bodyArmors = RecipeManager.Instance.GetBlacksmithCollection("bodyArmors", PlusLevel);
            var feetArmors = RecipeManager.Instance.GetBlacksmithCollection("feetArmors", PlusLevel);

            // Head, body and feet collections are merged into one so all armor shares a single tab
            // and sort.
            var armors = headArmors.Merge(bodyArmors, "armors").Merge(feetArmors, "armors");
            Debug.LogFormat("Oredered armors: [{0}]", string.Join(", ", armors.recipes.ConvertAll(x => x.craftedItemName).ToArray()));

            GetItemsOfCollection(armors, items, unlocked, seen, recipesByTab[0], CompareArmors);

            // Each page is sent with its items, unlocked and seen flags; the last argument is true
            // only for pages of exactly 9 items.
            for (int i = 0; i < items.Count; ++i)
                itemSelector.SetTabPageInfo(0, i, items[i], unlocked[i], seen[i], items[i].Count == 9);
        }

        // Refresh shortsword
        if (tab == 1 || tab == -1)
        {
            items.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[1].Clear();

            GetItemsOfCollection(RecipeManager.Instance.GetBlacksmithCollection("shortSwords", PlusLevel), items, unlocked, seen, recipesByTab[1], CompareWeapons);

            for (int i = 0; i < items.Count; ++i)
                itemSelector.SetTabPageInfo(1, i, items[i], unlocked[i], seen[i], items[i].Count == 9);
        }

        // Refresh bigsword
        if (tab == 2 || tab == -1)
        {
            items.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[2].Clear();

            GetItemsOfCollection(RecipeManager.Instance.GetBlacksmithCollection("bigSwords", PlusLevel), items, unlocked, seen, recipesByTab[2], CompareWeapons);

            for (int i = 0; i < items.Count; ++i)
                itemSelector.SetTabPageInfo(2, i, items[i], unlocked[i], seen[i], items[i].Count == 9);
        }

        // Refresh spear
        if (tab == 3 || tab == -1)
        {
            items.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[3].Clear();

            GetItemsOfCollection(RecipeManager.Instance.GetBlacksmithCollection("spears", PlusLevel), items, unlocked, seen, recipesByTab[3], CompareWeapons);

            for (int i = 0; i < items.Count; ++i)
                itemSelector.SetTabPageInfo(3, i, items[i], unlocked[i], seen[i], items[i].Count == 9);
        }

        // Refresh gloves
        if (tab == 4 || tab == -1)
        {
            items.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[4].Clear();

            GetItemsOfCollection(RecipeManager.Instance.GetBlacksmithCollection("gloves", PlusLevel), items, unlocked, seen, recipesByTab[4], CompareWeapons);

            for (int i = 0; i < items.Count; ++i)
                itemSelector.SetTabPageInfo(4, i, items[i], unlocked[i], seen[i], items[i].Count == 9);
        }

        // Refresh bows
        if (tab == 5 || tab == -1)
        {
            items.Clear();
            unlocked.Clear();
            seen.Clear();
            recipesByTab[5].Clear();

            GetItemsOfCollection(RecipeManager.Instance.GetBlacksmithCollection("bows", PlusLevel), items, unlocked, seen, recipesByTab[5], CompareWeapons);

            for (int i = 0; i < items.Count; ++i)
                itemSelector.SetTabPageInfo(5, i, items[i], unlocked[i], seen[i], items[i].Count == 9);
        }
    }

    /// <summary>
    /// Orders armor recipes: non-DLC before DLC, then by equipment slot, then by the first
    /// character of the name with 'H' treated as 'S', then by recipe depth.
    /// </summary>
    private int CompareArmors(Recipe x, Recipe y) {
        int result = 0;

        var xItem = x.GetCraftedItem() as EquipmentItemMaster;
        var yItem = y.GetCraftedItem() as EquipmentItemMaster;

        // Subtracting 0/1 flags puts false before true.
        var xLoadedFromDLC = x.LoadedFromDLC ? 1 : 0;
        var yLoadedFromDLC = y.LoadedFromDLC ? 1 : 0;
        result = xLoadedFromDLC - yLoadedFromDLC;

        if (result == 0) {
            result = xItem.equipmentSlot - yItem.equipmentSlot;
            if (result == 0) {
                var xNameSplited = x.craftedItemName.Split();
                var yNameSplited = y.craftedItemName.Split();
                char xNameFirstChar = xNameSplited[0][0];
                char yNameFirstChar = yNameSplited[0][0];
                // After this swap 'H' names sort together with 'S' names, and depth decides
                // between them.
                if (xNameFirstChar == 'H') xNameFirstChar = 'S';
                if (yNameFirstChar == 'H') yNameFirstChar = 'S';
                result = xNameFirstChar.CompareTo(yNameFirstChar);
                if (result == 0) result = x.Depth - y.Depth;
            }
        }
        return result;
    }

    /// <summary>
    /// Orders weapon recipes by sorting value, then non-DLC first, then those without a combat
    /// effect first, then by depth.
    /// </summary>
    private int CompareWeapons(Recipe x, Recipe y) {
        int result = 0;

        result = x.sorting.CompareTo(y.sorting);
        if (result == 0) {
            var xLoadedFromDLC = x.LoadedFromDLC ? 1 : 0;
            var yLoadedFromDLC = y.LoadedFromDLC ? 1 : 0;
            result = xLoadedFromDLC - yLoadedFromDLC;
            if (result == 0) {
                var xItem = x.GetCraftedItem() as WeaponEquipmentMaster;
                var yItem = y.GetCraftedItem() as WeaponEquipmentMaster;
                if (xItem != null && yItem != null) {
                    // This test runs only when both crafted items are weapons; otherwise it falls
                    // straight to depth.
                    var xCombatEffect = xItem.combatEffect == null ? 0 : 1;
                    var yCombatEffect = yItem.combatEffect == null ? 0 : 1;
                    result = xCombatEffect - yCombatEffect;
                }
                if (result == 0) result = x.Depth - y.Depth;
            }
        }
        return result;
    }

    /// <summary>
    /// Sorts the collection and splits it into pages, adding them to recipes and filling items,
    /// unlocked and seen with one list per page.
    /// </summary>
    private int GetItemsOfCollection(RecipeCollection collection, List<List<ItemMaster>> items, List<List<bool>> unlocked, List<List<bool>> seen, List<List<Recipe>> recipes, Comparison<Recipe> comparison)
    {
        int pagesCount = 0;

        List<Recipe> list = new List<Recipe>();

        // Sorting sorts the collection's own list, so its order stays changed after the call.
        collection.recipes.Sort(comparison);
        for (var i = 0; i < collection.recipes.Count; ++i) {
            var recipe = collection.recipes[i];
            // A depth-0 recipe after the first starts a new page, so each page is one upgrade
            // chain: depths 0,1,2,0,1 give pages of 3 and 2.
            if (recipe.Depth == 0 && i > 0) {
                recipes.Add(new List<Recipe>(list));
                list.Clear();
            }
            list.Add(recipe);
        }
        // The last chain is flushed after the loop.
        if (list.Count > 0) {
            recipes.Add(new List<Recipe>(list));
            list.Clear();
        }

        // Merge pages of four crafts in pairs
        Predicate<List<Recipe>> isFourRecipePage = x => x.Count == 4;
        // Four-recipe pages are merged pairwise in the order found, and an odd one stays alone.
        // Sizes [4,3,4,4] give indexes [0,2,3], one pair, and page 0 becomes 8 long.
        var quartetsIndexes = recipes.FindAllIndexes(isFourRecipePage);
        int pairs = quartetsIndexes.Count / 2;
        if (pairs > 0)
        {
            for (int i = 0; i < pairs; ++i)
            {
                // This one is a four page
                int current = quartetsIndexes[i * 2];
                // This one is a 4 page too
                int next = quartetsIndexes[i * 2 + 1];

                recipes[current].AddRange(recipes[next]);
            }

            // Removal runs from the last pair back, so earlier indexes stay valid; above, index 2
            // is removed, leaving [8,3,4].
            for (int i = pairs - 1; i > -1; --i)
            {
                int next = quartetsIndexes[i * 2 + 1];

                recipes.RemoveAt(next);
            }
        }

        // Merge pages of five crafts in pairs
        Predicate<List<Recipe>> isFiveRecipePage = x => x.Count == 5;
        // Indexes are found again after the four-page merge, so five-recipe pages pair up the same
        // way into pages of 10.
        var pentasIndexes = recipes.FindAllIndexes(isFiveRecipePage);
        int pentaPairs = pentasIndexes.Count / 2;
        if (pentaPairs > 0) {
            for (int i = 0; i < pentaPairs; ++i) {
                // This one is a five page
                int current = pentasIndexes[i * 2];
                // This one is a 5 page too
                int next = pentasIndexes[i * 2 + 1];

                recipes[current].AddRange(recipes[next]);
            }

            for (int i = pentaPairs - 1; i > -1; --i) {
                int next = pentasIndexes[i * 2 + 1];

                recipes.RemoveAt(next);
            }
        }

        // Runs after the merges, so the selector receives pages with their final sizes.
        for (int i = 0; i < recipes.Count; ++i)
        {
            items.Add(recipes[i].ConvertAll(x => x.GetCraftedItem()));
            unlocked.Add(recipes[i].ConvertAll(x => x.IsUnlocked()));
            seen.Add(recipes[i].ConvertAll(x => x.IsSeen()));
        }

        return pagesCount;
    }
}
