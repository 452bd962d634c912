/*
 * Shows the witch's potion recipes in an item selector and crafts them: the player picks a recipe,
 * chooses a quantity, confirms, and gold and ingredients are exchanged for the crafted items.
 * Selector events set selectedRecipe and _canCraft, and the A button then opens either the
 * quantity dialog or a message naming what is lacking. Accepting the quantity opens the
 * confirmation dialog; accepting that plays a short tweened animation whose end callback performs
 * the craft. While _crafting is set, the input handlers ignore presses, Disable does nothing and
 * the owning WitchPanel's blockInput is raised. The X button toggles the selected recipe on the
 * wishlist.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using DG.Tweening;
using DarkTonic.MasterAudio;
using I2.Loc;

public class WitchPotionsPanel : MonoBehaviour {
    /// <summary>
    /// Read on every access; Enable uses it to pick the recipe collection.
    /// </summary>
    private int PlusLevel
    {
        get
        {
            return GameManager.Instance.GetCurrentGamePlusLevel();
        }
    }


    [Header("-Witch Potions")]
    public GameObject gameObjectCrafting;
    public Recipe selectedRecipe;
    public GameObject shoperConfirmationPanelPrefab;
    public GameObject shoperQuantityPanelPrefab;
    public Vector2 shoperConfirmationPanelInitialPos;
    public Vector2 shoperQuantityPanelInitialPos;
    public WitchSlotGUI craftingSlot;
    public ItemSelector itemSelector;
    public BuyDetailsPanel buyDetailsPanel;

    public CraftAnimationIngredient craftedItem;
    public List<CraftAnimationIngredient> animationIngredients;
    /// <summary>
    /// Radius, in local units, of the circle in which ingredient icons are placed at random before
    /// crafting.
    /// </summary>
    private float _ingredientRadius = 50f;
    /// <summary>
    /// True from PlayCraftAnim until OnCraftAnimEnd runs half a second later.
    /// </summary>
    private bool _crafting = false;
    public ParticleSystem craftParticles;
    public Image craftParticlesImage;
    public List<Sprite> craftParticlesSprites;
    public GameObject blackBackground;

    [Header("I2 Keys")]
    [I2.Loc.TermsPopup]
    public string I2KeySuccessful;
    [I2.Loc.TermsPopup]
    public string I2KeyNotEnoughGold;
    [I2.Loc.TermsPopup]
    public string I2KeyNotEnoughMaterials;
    [I2.Loc.TermsPopup]
    public string I2KeyNotEnoughMaterialsAndGold;
    [I2.Loc.TermsPopup]
    public string I2KeyAddToWishlist;
    [I2.Loc.TermsPopup]
    public string I2KeyRemoveFromWishlist;
    [Space]
    public I2.Loc.Localize localizeWishlistButtonText;
    public Image buttonWishlist;

    private bool _canCraft;
    private bool _isCraftSlotSelected;
    private Selectable _lastSelectable;
    private int _currentSlot;
    private int _minSlot;
    private int _currentPage;
    private int _maxPage;
    private int _recipeCollectionIndex;
    private RecipeCollection _currentRecipeCollection;
    private GameObject _lastSelectableBeforeCrafting;
    private InventorySlotGUI _currentSelectedSlot;

    /// <summary>
    /// Set by the quantity dialog; CraftItem uses it for cost, ingredients and output, and the
    /// crafting slot displays it afterwards.
    /// </summary>
    private int quantityToCraft = 1;

    private ShoperConfirmationPanel _shoperConfirmationPanel;
    private ShoperQuantityPanel _shoperQuantityPanel;
    private WitchPanel _witchPanel;

    private void Awake()
    {
        // Both dialogs are created once as children, moved to the last sibling so they draw above
        // the rest of the panel, and kept hidden until needed.
        _shoperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab, true).GetComponent<ShoperConfirmationPanel>();
        _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        _shoperConfirmationPanel.transform.SetAsLastSibling();
        _shoperConfirmationPanel.Hide();

        _shoperQuantityPanel = gameObject.AddChild(shoperQuantityPanelPrefab, true).GetComponent<ShoperQuantityPanel>();
        _shoperQuantityPanel.GetRectTransform().anchoredPosition = shoperQuantityPanelInitialPos;
        _shoperQuantityPanel.transform.SetAsLastSibling();
        _shoperQuantityPanel.SetPanelBlack(blackBackground);
        _shoperQuantityPanel.Hide();
    }

    public void Enable(WitchPanel witchPanel)
    {
        _witchPanel = witchPanel;

        // Fetched again on each Enable, so the current plus level decides which potions are
        // listed.
        _currentRecipeCollection = RecipeManager.Instance.GetWitchRecipeCollection("potions", PlusLevel);

        // Register necessary callbacks for changing the shown recipe
        itemSelector.OnSelectedSlotChange += ItemSelector_OnSelectedSlotChange;
        itemSelector.OnSelectedIndexChange += ItemSelector_OnSelectedIndexChange;

        // Init the potion particle animation to a completely cleared image
        craftParticlesImage.sprite = craftParticlesSprites[craftParticlesSprites.Count - 1];

        // Built before SelectIndex(0) so that index 0 refers to the first recipe of the collection
        // just fetched.
        RefreshRecipes();
        _shoperConfirmationPanel.Hide();
        _shoperQuantityPanel.Hide();

        // Force deactivation of the crafted item animation and ingredients
        HideRecipeAnimationItems();

        // Focus in the first ItemSlot
        itemSelector.SelectIndex(0);

        // Activate the recipe and addToWhishlist icons
        _witchPanel.SetActiveWishlistButtons(true);
    }

    public void Disable()
    {
        // While crafting, Disable leaves the selector and dialogs alone; the pending end callback
        // closes the dialog itself.
        if (_crafting)
        {
            return;
        }

        itemSelector.DeselectSlot();
        DisableDialog();
    }

    public void OnAButtonPressed()
    {
        // Ignore input while the potion crafting process is running
        if(_crafting)
        {
            return;
        }

        // Ignore while exactly one of the dialogs is open
        if((_shoperQuantityPanel.IsActive() ^ _shoperConfirmationPanel.IsActive()))
        {
            return;
        }

        if (_canCraft)
        {
            // The crafting slot shows the recipe's item while the quantity dialog is open.
            craftingSlot.Init(selectedRecipe);
            EnableSuccessfulCraftDialog(selectedRecipe.craftedItemNameDisplay);
        }
        else
        {
            EnableUnsuccessfulCraftDialog();
        }
    }

    public void OnXButtonPressed()
    {
        // Ignore input while the potion crafting process is running
        if (_crafting)
        {
            return;
        }

        // Close any open dialog first
        if (_shoperConfirmationPanel.IsActive())
        {
            DisableDialog();
            return;
        }
        else if(_shoperQuantityPanel.IsActive())
        {
            DisableQuantityDialog();
            return;
        }

        // Ignore if we are selecting a recipe that has no ingredients. E.g: Hero's Tonic
        if(selectedRecipe == null || selectedRecipe.ingredients.Count == 0)
        {
            return;
        }

        WishlistManager wishlist = HeroMerchant.Instance.wishlistManager;
        ItemMaster craftedItem = selectedRecipe.GetCraftedItem();
        // The button text is set to the action the next X press would perform.
        if(wishlist.ContainsRecipeFor(craftedItem))
        {
            wishlist.Remove(craftedItem);
            localizeWishlistButtonText.SetTerm(I2KeyAddToWishlist);
        }
        else
        {
            wishlist.AddRecipe(selectedRecipe);
            localizeWishlistButtonText.SetTerm(I2KeyRemoveFromWishlist);
        }

        // Refreshed so the selector's slots reflect the new wishlist state.
        itemSelector.Refresh();
    }

    /// <summary>
    /// Returns true only when B was used to cancel an open dialog; WitchPanel then skips the base
    /// handler. The confirmation is checked first, so when both dialogs are open B cancels the
    /// craft confirmation.
    /// </summary>
    public bool OnBButtonPressed()
    {
        // Ignore input while the potion crafting process is running
        if (_crafting)
        {
            return false;
        }
        else if (_shoperConfirmationPanel.IsActive())
        {
            OnCancelCraft();
            return true;
        }
        else if (_shoperQuantityPanel.IsActive())
        {
            OnCancelQuantity();
            return true;
        }
        return false;
    }

    private void PlayCraftAnim()
    {
        _witchPanel.blockInput = true;
        // One duration drives both the delayed end callback and the ingredient tweens, so the
        // craft happens as the icons reach the slot centre.
        float duration = 0.5f;

        _crafting = true;
        DOVirtual.DelayedCall(duration, OnCraftAnimEnd);
        MasterAudio.PlaySound("witch_crafting_enchantment");


        for(int i = 0; i < animationIngredients.Count; i++)
        {
            // Icons match ingredients by index; icons past the ingredient count, or whose
            // ingredient has no required item, were hidden when spawned and are not moved.
            // SetUpdate(true) lets the tween run regardless of the time scale.
            if(selectedRecipe.ingredients.Count > i && selectedRecipe.ingredients[i].GetRequiredItem() != null)
            {
                CraftAnimationIngredient ingredient = animationIngredients[i];
                ingredient.StopAnim();
                ingredient.transform.DOLocalMove(Vector3.zero, duration).SetUpdate(true).OnComplete(() => { ingredient.Hide(); });
            }
        }
    }

    private void OnCraftAnimEnd()
    {
        // The slot is cleared first; the crafted icon and count are shown again below once the
        // craft is done.
        craftingSlot.Init(null);
        CraftItem(selectedRecipe, quantityToCraft);
        // Refreshed after the inventory changes so the selector's unlock and seen flags are
        // current, keeping the same selected index.
        RefreshRecipes();
        DisableDialog();

        if(craftParticlesImage)
        {
            // Play particle explosion animation
            craftParticlesImage.DOSprite(craftParticlesSprites, 16).SetSpeedBased();
        }

        MasterAudio.PlaySound("witch_craft_potion");
        MasterAudio.PlaySound("shop_item_sold");

        // The crafted item and its count appear here, and the delayed call below hides them after
        // 1.5 seconds.
        if (selectedRecipe != null)
        {
            craftingSlot.SetQuantity(quantityToCraft);
            craftedItem.Show(ItemDatabase.GetSprite(selectedRecipe.GetCraftedItem()));
        }

        // Prevent any propagation to other panels, such as claiming a gold purchase
        GUIManager.Instance.preventInputPropagation = true;
        _crafting = false;

        // Input is released in the same callback that clears _crafting, so both lock together and
        // unlock together.
        _witchPanel.blockInput = false;

        DOVirtual.DelayedCall(1.5f, () =>
        {
            HideRecipeAnimationItems();
        });
    }

    /// <summary>
    /// Places each used icon at a random point within _ingredientRadius of the centre and shows its
    /// ingredient's sprite; unused icons are hidden.
    /// </summary>
    private void SpawnRecipeAnimationItems()
    {
        for (int i = 0; i < animationIngredients.Count; i++)
        {
            if (selectedRecipe.ingredients.Count > i && selectedRecipe.ingredients[i].GetRequiredItem() != null)
            {
                animationIngredients[i].transform.localPosition = Random.insideUnitCircle * _ingredientRadius;
                animationIngredients[i].Show(ItemDatabase.GetSprite(this.selectedRecipe.ingredients[i].GetRequiredItem()));
            }
            else
            {
                animationIngredients[i].Hide();
            }
        }
    }

    private void HideRecipeAnimationItems()
    {
        craftedItem.Hide();
        // A quantity of 0 shows no text, since SetQuantity leaves values of 1 or less blank.
        craftingSlot.SetQuantity(0);

        for (int i = 0; i < animationIngredients.Count; i++)
        {
            animationIngredients[i].Hide();
        }
    }

    // Disable gui elements related to crafting the recipe
    private void DisableDialog()
    {
        // The confirmation hides after a 0.1 s delay, while the animation items, slot and focus
        // are reset at once.
        DOVirtual.DelayedCall(0.1f, _shoperConfirmationPanel.Hide);
        HideRecipeAnimationItems();
        _isCraftSlotSelected = false;
        craftingSlot.Init(null);

        // Restores the focus remembered when a dialog opened, if any was recorded.
        if(_lastSelectableBeforeCrafting != null)
        {
            EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
        }
    }

    /// <summary>
    /// Same steps as DisableDialog, applied to the quantity dialog.
    /// </summary>
    private void DisableQuantityDialog()
    {
        DOVirtual.DelayedCall(0.1f, _shoperQuantityPanel.Hide);
        HideRecipeAnimationItems();
        _isCraftSlotSelected = false;
        craftingSlot.Init(null);

        if (_lastSelectableBeforeCrafting != null)
        {
            EventSystem.current.SetSelectedGameObject(_lastSelectableBeforeCrafting);
        }
    }

    private void EnableAdviseDialog(int cost)
    {
    }

    private void EnableConfirmationPanel(string name)
    {
        SpawnRecipeAnimationItems();

        _isCraftSlotSelected = true;
        // Focus is remembered before the confirmation takes it so DisableDialog can restore it.
        // The item name fills ITEM_NAME in the message, and accepting starts the craft animation.
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        _shoperConfirmationPanel.Show(I2KeySuccessful, true, new KeyValuePair<string, string>("ITEM_NAME", name));
        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
        _shoperConfirmationPanel.SetCancelCallback(OnCancelCraft);

        
    }

    private void EnableSuccessfulCraftDialog(string name)
    {
        // Accept stores the chosen quantity and moves on to the confirmation; cancel hides both
        // dialogs.
        _shoperQuantityPanel.Show(selectedRecipe);
        _shoperQuantityPanel.SetAcceptCallback(OnAcceptQuantity);
        _shoperQuantityPanel.SetCancelCallback(OnCancelQuantity);
    }

    private void EnableUnsuccessfulCraftDialog()
    {
        if (this.selectedRecipe == null)
        {
            return;
        }


        // Focus is remembered and cleared while the message shows, and DisableDialog restores it
        // when the message closes.
        _lastSelectableBeforeCrafting = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);


        // With enough gold, the message lists the lacking ingredients' display names joined by ",
        // ", such as "A, B"; with enough ingredients but too little gold, only gold is named;
        // otherwise both are.
        if (selectedRecipe.hasEnoughGold())
        {
            List<RecipeIngredient> missingIngredients = selectedRecipe.GetLackingIngredients();

            // The witch has enough gold but does not have enough ingredients
            _shoperConfirmationPanel.Show(
                I2KeyNotEnoughMaterials, 
                false,
                new KeyValuePair<string, string>("ITEMS_LACKING", string.Join(", ", missingIngredients.ConvertAll(x => x.GetRequiredItem().displayName).ToArray()))
            );
        }
        else if(selectedRecipe.hasEnoughIngredients())
        {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
        }
        else
        {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughMaterialsAndGold, false);
        }
    }

    private void RefreshRecipes()
    {
        // Three parallel lists are built in recipe order, so selector slot i always stands for
        // recipes[i].
        List<ItemMaster> shownItems = new List<ItemMaster>();
        List<bool> isUnlocked = new List<bool>();
        List<bool> isSeen = new List<bool>();
        for (int i = 0; i < _currentRecipeCollection.recipes.Count; i++)
        {
            Recipe recipe = _currentRecipeCollection.recipes[i];
            shownItems.Add(recipe.GetCraftedItem());
            isUnlocked.Add(recipe.IsUnlocked());
            isSeen.Add(recipe.IsSeen());
        }

        // The current index is saved before SetItems and selected again afterwards, so a refresh
        // keeps the player on the same recipe.
        int slotIndex = itemSelector.GetIndex();
        itemSelector.SetItems(shownItems, isUnlocked, isSeen);
        itemSelector.SelectIndex(slotIndex);
    }

    private void OnAcceptQuantity(int quantity)
    {
        this.quantityToCraft = quantity;
        EnableConfirmationPanel(selectedRecipe.craftedItemNameDisplay);
    }

    private void OnCancelQuantity()
    {
        _shoperQuantityPanel.Hide();
        _shoperConfirmationPanel.Hide();
    }

    private void OnAcceptCraft()
    {
        PlayCraftAnim();
    }

    private void OnCancelCraft()
    {
        HideRecipeAnimationItems();
        DisableDialog();
        // Stops the B press that cancelled from also reaching other panels.
        GUIManager.Instance.preventInputPropagation = true;
    }

    private void CraftItem(Recipe selectedRecipe, int quantity)
    {
        // Cost is total cost × gold factor × quantity, truncated to an int. For example, a cost of
        // 15 with a factor of 1.1 and quantity 3 gives 49.5, so 49 gold is taken; outside the
        // afternoon the factor is 1.
        float goldFactor = (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon ? Constants.GetFloat("witchAfternoonGoldModifier") : 1f);
        int  finalRecipeCost = (int)(selectedRecipe.GetTotalCost() * goldFactor * quantity);
        HeroMerchant.Instance.addGold(-finalRecipeCost);

        // Remove ingredients used
        for (int i = 0; i< selectedRecipe.ingredients.Count; i++)
        {
            RecipeIngredient ri = selectedRecipe.ingredients[i];
            // Each ingredient is removed in its per-recipe amount times the quantity, so 2 per
            // potion for 3 potions removes 6.
            ShopManager.Instance.RemoveItems(ri.GetRequiredItem(), ri.quantity * quantity);
        }


        ItemMaster craftedItem = selectedRecipe.GetCraftedItem();

        // Calculate how much stacks we need to get based on maxStack
        // The crafted quantity is split into full stacks plus a remainder. For example, a quantity
        // of 23 with maxStack 10 gives two stacks of 10 and a rest of 3. A maxStack of 0 would
        // throw here.
        int numStacks       = quantity / craftedItem.maxStack;
        int lastStackSize   = quantity % craftedItem.maxStack;

        // Add complete stacks of craftedItem to HeroMerchant inventory
        for (int i = 0; i < numStacks; i++)
        {
            ItemStack itemStack = ItemStack.Create(craftedItem, craftedItem.maxStack);
            // Stacks the inventory does not accept are dropped at the hero's position. A stack
            // whose quantity reaches 0 was fully merged and is destroyed.
            if (!HeroMerchant.Instance.heroMerchantInventory.TryAddItem(itemStack))
            {
                itemStack.Drop(HeroMerchant.Instance.transform.position, Vector3.down);
            }

            // Destroy the stack if it was fully merged into the inventory
            if (itemStack.Quantity == 0)
            {
                Destroy(itemStack.gameObject);
            }
        }

        // Add the rest of the stack
        ItemStack restStack = ItemStack.Create(craftedItem, lastStackSize);
        if (!HeroMerchant.Instance.heroMerchantInventory.TryAddItem(restStack))
        {
            restStack.Drop(HeroMerchant.Instance.transform.position, Vector3.down);
        }

        // Destroy the stack if it was fully merged into the inventory
        if (restStack.Quantity == 0)
        {
            Destroy(restStack.gameObject);
        }

        MoonlighterAnalytics.WitchCraftItemLogEvent(craftedItem.name, finalRecipeCost);
    }


    /// <summary>
    /// Remembers the selected slot and clears its exclamation marker.
    /// </summary>
    private void ItemSelector_OnSelectedSlotChange(int index, InventorySlotGUI slot)
    {
        _currentSelectedSlot = slot;
        slot.DisableExclamation();
    }

    private void ItemSelector_OnSelectedIndexChange(int recipeIndex)
    {
        // Recomputed on each selection, so afternoon pricing applies both to CanCraft and to the
        // details panel.
        float goldFactor = (TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon ? Constants.GetFloat("witchAfternoonGoldModifier") : 1f);

        // The selector may hold more slots than there are recipes; past the end no recipe is
        // selected, nothing can be crafted and the details panel receives null.
        if (recipeIndex < _currentRecipeCollection.recipes.Count)
        {
            // Update slot selected
            _recipeCollectionIndex = recipeIndex;
            selectedRecipe = _currentRecipeCollection.recipes[recipeIndex];

            // Only unlocked recipes are marked as seen, in the recipe and in the selector.
            if (selectedRecipe.IsUnlocked())
            {
                selectedRecipe.MarkAsSeen();
                itemSelector.MarkCurrentAsSeen();
            }

            // Update buttons
            _canCraft = selectedRecipe.CanCraft(goldFactor);
        }
        else
        {
            selectedRecipe = null;
            _canCraft = false;
        }

        // Detail recipe
        buyDetailsPanel.DetailRecipe(selectedRecipe, goldFactor);

        if (selectedRecipe != null)
        {
            // The wishlist button fades to 0.5 alpha over 0.3 s for locked recipes or those
            // without ingredients, matching the guard in OnXButtonPressed; its text names the
            // action X would perform.
            buttonWishlist.DOFade(selectedRecipe.IsUnlocked() && selectedRecipe.ingredients.Count != 0 ? 1f : 0.5f, 0.3f);
            (localizeWishlistButtonText.mTarget as Text).DOFade(selectedRecipe.IsUnlocked() && selectedRecipe.ingredients.Count != 0 ? 1f : 0.5f, 0.3f);
            localizeWishlistButtonText.SetTerm(!HeroMerchant.Instance.wishlistManager.ContainsRecipeFor(selectedRecipe.GetCraftedItem()) ? I2KeyAddToWishlist : I2KeyRemoveFromWishlist);
        }
    }
}
