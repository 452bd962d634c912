/*
 * Lists the player's equipment that can still be enchanted at the current game-plus level, pairs
 * each item with one candidate enchantment recipe per selector row, and runs the confirm, pay and
 * animate flow for one enchantment. Enable resets state and rebuilds the tab lists; the item
 * selector's events keep _tabIndex, _itemEnchanting and _enchantment pointing at the highlighted
 * row. The A button checks the level cap and CanCraft, then opens a confirmation dialog whose
 * accept callback enchants, charges gold, consumes ingredients, rebuilds the tabs and plays the
 * animation. _enchanting stays true from the start of that animation until it ends, and almost
 * every input handler returns early while it is set.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using DG.Tweening;
using System;
using System.Linq;

public class WitchEnchantmentsPanel : MonoBehaviour
{
    [Header("-Witch Enchantments")]
    public GameObject shoperConfirmationPanelPrefab;
    /// <summary>
    /// Applied in Awake as the anchored position of the spawned confirmation panel.
    /// </summary>
    public Vector2 shoperConfirmationPanelInitialPos;

    [Header("-Enchantment Refs")]
    public Image imageItemEnchanting;
    public GameObject enchantSlot;
    public Image imageEnchantGlow;
    public ItemSelector itemSelector;
    public UpgradeDetailsPanel itemDetailsPanel;
    public CraftAnimationIngredient craftedItem;
    /// <summary>
    /// Slot i shows ingredient i of the current recipe; slots past the recipe's ingredient count,
    /// or whose ingredient has no required item, are hidden.
    /// </summary>
    public List<CraftAnimationIngredient> animationIngredients;
    public ParticleSystem craftParticles;
    public Image craftParticlesImage;
    /// <summary>
    /// The last sprite is the resting frame set in Enable; after a craft the whole list plays as a
    /// speed-based sprite animation.
    /// </summary>
    public List<Sprite> craftParticlesSprites;

    [Header("I2 Keys")]
    [TermsPopup]
    public string I2KeySuccessful;
    [TermsPopup]
    public string I2KeyNotEnoughGold;
    [TermsPopup]
    public string I2KeyNotEnoughMaterials;
    [TermsPopup]
    public string I2KeyNotEnoughMaterialsAndGold;
    [TermsPopup]
    public string I2KeyMaxLevel;
    [TermsPopup]
    public string I2KeyAddToWishlist;
    [TermsPopup]
    public string I2KeyRemoveFromWishlist;
    [TermsPopup]
    public string I2KeyCantEnchantSameEnchantment;


    [Space]
    public Localize localizeWishlistButtonText;
    public GameObject buttonWishlist;

    /// <summary>
    /// Radius, in local units, of the random scatter used to place ingredient icons around the
    /// centre.
    /// </summary>
    private float _ingredientRadius = 50;
    /// <summary>
    /// Set once a valid enchantment is confirmed for display and cleared by StopEnchanting; the
    /// bumper handlers use it to cancel before switching tabs.
    /// </summary>
    private bool _hasSelectedAnItem;
    private bool _enchanting;
    private ItemStack _itemEnchanting;
    private InventorySlotGUI _currentSelectedSlot;
    private EnchantmentRecipe _enchantment;
    /// <summary>
    /// Created once in Start and never auto-killed, so the same fade can be played forward, played
    /// backwards and rewound many times.
    /// </summary>
    private Tween _tweenGlow;
    /// <summary>
    /// Captured when a dialog opens so focus can return to the same slot when the dialog closes or
    /// the animation ends.
    /// </summary>
    private GameObject _lastSlotSelected;
    /// <summary>
    /// Parallel to _enchantmentsPerTab: for each of the six tabs, entry k of both lists describes
    /// selector slot k, so an item appears once per recipe it can take.
    /// </summary>
    private List<List<ItemStack>> _itemsPerTab;
    private List <List<EnchantmentRecipe>> _enchantmentsPerTab;
    private int _tabIndex;
    private ShoperConfirmationPanel _shoperConfirmationPanel;
    private WitchPanel _witchPanel;

    /// <summary>
    /// Read fresh on every access, so the filters and recipe lookups in RefreshTabs use the current
    /// game-plus level.
    /// </summary>
    private int PlusLevel { get { return GameManager.Instance.GetCurrentGamePlusLevel(); } }

    private void Awake()
    {
        // Spawned as a child and moved to the last sibling so it draws above the panel's other
        // children; it stays hidden until a dialog is shown.
        _shoperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab, true).GetComponent<ShoperConfirmationPanel>();
        _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
        _shoperConfirmationPanel.transform.SetAsLastSibling();
        _shoperConfirmationPanel.Hide();

        _itemsPerTab = new List<List<ItemStack>>();
        _enchantmentsPerTab = new List<List<EnchantmentRecipe>>();
    }

    private void Start()
    {
        itemSelector.OnSelectedSlotChange += ItemSelector_OnSelectedSlotChange;
        itemSelector.OnSelectedIndexChange += ItemSelector_OnSelectedIndexChange;
        itemSelector.OnSelectedTabChange += ItemSelector_OnSelectedTabChange;
        itemSelector.OnItemChangedInSlot += ItemSelector_OnItemChangedInSlot;

        // The glow starts fully transparent, and the tween fades its alpha to 1 over 2 seconds
        // with an in-out ease.
        imageEnchantGlow.color = new Color32(255, 255, 255, 0);
        _tweenGlow = imageEnchantGlow.DOFade(1, 2).SetEase(Ease.InOutQuad);
        // Paused so the fade only runs when PlaySelectEnchantmentAnim or PlayEnchantAnim drives
        // it.
        _tweenGlow.SetAutoKill(false).SetRecyclable(true).Pause();
    }

    public void Enable(WitchPanel witchPanel)
    {
        _witchPanel = witchPanel;
        _enchantmentsPerTab.Clear();
        RefreshTabs();
        itemDetailsPanel.DetailItem((ItemMaster)null, null);
        // Shows the final particle frame as the idle image until a craft animation runs.
        craftParticlesImage.sprite = craftParticlesSprites[craftParticlesSprites.Count - 1];
        DisableDialog();
        itemSelector.SelectTab(0);
        HideRecipeAnimationItems();

        _hasSelectedAnItem = false;
        _enchanting = false;
        _witchPanel.SetActiveWishlistButtons(false);
    }

    private void RefreshTabs()
    {
        _itemsPerTab.Clear();
        _enchantmentsPerTab.Clear();
        // Six tabs: index 0 holds armour, and the others are filled by weapon type, matching the
        // six SetTabInfo calls below.
        for (int i = 0; i < 6; i++)
        {
            _itemsPerTab.Add(new List<ItemStack>());
            _enchantmentsPerTab.Add(new List<EnchantmentRecipe>());
        }

        int maxEchantmentLevel = Constants.GetInt("maxEnchantmentLevel");
        int maxWeaponEnchantmentLevel = Constants.GetInt("maxWeaponEnchantmentLevel");

        //Armor equipment.
        List<ItemStack> items = ShopManager.Instance.GetAllItemsOfType(HeroMerchantInventory.EquipmentSlot.Head, HeroMerchantInventory.EquipmentSlot.Body, HeroMerchantInventory.EquipmentSlot.Boots);
        // Armour is kept only if it has an Equipment component, is below the armour cap and
        // matches the current plus level; weapons are filtered by plus level here and by the
        // weapon cap inside the loop.
        items.RemoveAll(x => !(x.Equipment && x.Equipment.enchantmentLevel < maxEchantmentLevel && x.master.plusLevel == PlusLevel));
        //Weapon equipment.
        List<ItemStack> weaponItems = ShopManager.Instance.GetAllItemsOfType(HeroMerchantInventory.EquipmentSlot.Weapon1, HeroMerchantInventory.EquipmentSlot.Weapon2);
        weaponItems.RemoveAll(x => x.master.plusLevel != PlusLevel);

        List<EnchantmentRecipe> recipeList;
        for (int i = 0; i < items.Count; i++)
        {
            recipeList = RecipeManager.Instance.GetAllEnchantmentRecipesToItem(items[i].master.name, PlusLevel);
            // An item's current elemental enchantment is dropped from its candidates, so the same
            // element cannot be offered again; a current non-elemental recipe stays in the list.
            if (items[i].Equipment.CurrentEnchantmentRecipe != null && items[i].Equipment.CurrentEnchantmentRecipe.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental)
            {
                recipeList.Remove(items[i].Equipment.CurrentEnchantmentRecipe);
            }
            if (recipeList != null && recipeList.Count > 0 && items[i].Equipment.enchantmentLevel < maxEchantmentLevel)
            {
                // Both branches add one row per recipe: a helmet with three candidate recipes
                // gives three rows in tab 0, each paired with a different recipe.
                if (recipeList.Count > 1)
                {
                    for (int j = 0; j < recipeList.Count; j++)
                    {
                        _itemsPerTab[0].Add(items[i]);
                        _enchantmentsPerTab[0].Add(recipeList[j]);
                    }
                }
                else
                {
                    _itemsPerTab[0].Add(items[i]);
                    _enchantmentsPerTab[0].Add(recipeList[0]);
                }
            }
        }

        for (int i = 0; i < weaponItems.Count; i++)
        {
            recipeList = RecipeManager.Instance.GetAllEnchantmentRecipesToItem(weaponItems[i].master.name, PlusLevel);
            if (weaponItems[i].Equipment.CurrentEnchantmentRecipe != null && weaponItems[i].Equipment.CurrentEnchantmentRecipe.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental)
            {
                recipeList.Remove(weaponItems[i].Equipment.CurrentEnchantmentRecipe);
            }
            if (recipeList != null && recipeList.Count > 0 && weaponItems[i].Equipment.enchantmentLevel < maxWeaponEnchantmentLevel)
            {
                if (recipeList.Count > 1)
                {
                    for (int j = 0; j < recipeList.Count; j++)
                    {
                        // The tab is chosen by casting the weapon master's weaponType to int, so
                        // that value indexes the per-tab lists directly.
                        _itemsPerTab[(int)(weaponItems[i].master as WeaponEquipmentMaster).weaponType].Add(weaponItems[i]);
                        _enchantmentsPerTab[(int)(weaponItems[i].master as WeaponEquipmentMaster).weaponType].Add(recipeList[j]);
                    }
                }
                else
                {
                    _itemsPerTab[(int)(weaponItems[i].master as WeaponEquipmentMaster).weaponType].Add(weaponItems[i]);
                    _enchantmentsPerTab[(int)(weaponItems[i].master as WeaponEquipmentMaster).weaponType].Add(recipeList[0]);
                }
            }
        }
        // Each tab gets the item masters for its rows plus a parallel list of IsSeen flags taken
        // from the paired recipes, keeping the selector's slots index-aligned with both lists.
        itemSelector.SetTabInfo(0, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_ARMOR"), _itemsPerTab[0].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[0].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(1, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_SHORT_SWORD"), _itemsPerTab[1].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[1].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(2, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_BIG_SWORD"), _itemsPerTab[2].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[2].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(3, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_SPEAR"), _itemsPerTab[3].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[3].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(4, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_GLOVES"), _itemsPerTab[4].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[4].ConvertAll(recipe => recipe.IsSeen()));
        itemSelector.SetTabInfo(5, EvsaLin.Languages.I2.Localization.Get("GUI/SELECTOR_BOW"), _itemsPerTab[5].ConvertAll(stack => stack.master), null, _enchantmentsPerTab[5].ConvertAll(recipe => recipe.IsSeen()));
    }

    public void OnXButtonPressed()
    {
        
    }

    public bool Disable()
    {
        // Returns false while the animation runs so the caller keeps the panel open; otherwise it
        // clears the selection, dialog and current item and returns true.
        if (_enchanting) { return false; }
        itemSelector.DeselectSlot();
        StopEnchanting();
        _enchanting = false;
        DisableDialog();
        _itemEnchanting = null;
        return true;
    }

    public void OnAButtonPressed()
    {
        if(_enchanting) { return; }

        // With a dialog open, A closes it only when IsWaitingForUserInput reports false; otherwise
        // the dialog's accept and cancel callbacks handle the choice.
        if (_shoperConfirmationPanel.IsActive())
        {
            if(!_shoperConfirmationPanel.IsWaitingForUserInput()) { DisableDialog();  }
        }
        else
        {
            if (_itemEnchanting != null && _enchantment != null)
            {
                Equipment equipment = _itemEnchanting.GetComponent<Equipment>();
                bool isWeapon = equipment.equipmentMaster is WeaponEquipmentMaster;
                int maxWeaponEnchantmentLevel = Constants.GetInt("maxWeaponEnchantmentLevel");
                int maxEnchantmentLevel = Constants.GetInt("maxEnchantmentLevel");
                // Weapons and armour have separate caps: a weapon already at
                // maxWeaponEnchantmentLevel gives reachedMaxLevel true and leads to the
                // explanatory dialog instead.
                int currentMaxEnchantmentLevel = isWeapon ? maxWeaponEnchantmentLevel : maxEnchantmentLevel;
                bool hasUpgrradeToCraft = _enchantment.CanCraft();
                bool reachedMaxLevel = equipment.enchantmentLevel >= currentMaxEnchantmentLevel;
                if (!reachedMaxLevel && hasUpgrradeToCraft)
                {
                    imageItemEnchanting.overrideSprite = ItemDatabase.GetSprite(_itemEnchanting.master);
                    EnableSuccessfulCraftDialog(_itemEnchanting.master.displayName);
                    _hasSelectedAnItem = true;
                    // The glow fades in while the confirmation waits; PlayEnchantAnim later plays
                    // it backwards, and StopEnchanting rewinds it.
                    PlaySelectEnchantmentAnim();
                }
                else
                {
                    EnableUnsuccessfulCraftDialog();
                }

            }
        }

    }

    void PlaySelectEnchantmentAnim()
    {
        _tweenGlow.PlayForward();
    }

    /// <summary>
    /// Ends the craft sequence: clears the icons and override sprite, returns focus to the
    /// remembered slot, and lifts both input blocks so handlers respond again.
    /// </summary>
    void OnEnchantAnimationEnd()
    {
        HideRecipeAnimationItems();
        _lastSlotSelected.GetComponent<Selectable>().Select();
        imageItemEnchanting.overrideSprite = null;
        _witchPanel.blockInput = false;
        _enchanting = false;
    }

    void AcceptEnchantment()
    {
        // The animation is played whether or not TryToEnchant succeeds.
        TryToEnchant(_itemEnchanting, _enchantment);
        PlayEnchantAnim();
    }

    /// <summary>
    /// Returning true tells the caller that B was used to close the dialog rather than to leave the
    /// panel.
    /// </summary>
    public bool OnBButtonPressed()
    {
        if (_enchanting) { return false; }
        if (_shoperConfirmationPanel.IsActive())
        {
            StopEnchanting();
            return true;
        }
        return false;
    }

    public void OnRightStickChanged(Vector2 dir)
    {
        if (_enchanting) { return; }
    }

    public void OnRightBumperPressed()
    {
        if (_enchanting) { return; }
        if (_hasSelectedAnItem) { StopEnchanting(); }
        itemSelector.SelectNextTab();
    }

    public void OnLeftBumperPressed()
    {
        if (_enchanting) { return; }
        if (_hasSelectedAnItem) { StopEnchanting(); }
        itemSelector.SelectPreviousTab();
    }

    void PlayEnchantAnim()
    {
        _witchPanel.blockInput = true;
        // Waits as long as the glow has been fading in, which is how long the backward fade takes:
        // if the player confirmed after 0.8 s the end fires after 0.8 s, and after a full fade-in
        // it fires after 2 s.
        DOVirtual.DelayedCall(_tweenGlow.Elapsed(true), OnEnchantAnimationEnd);
        _tweenGlow.PlayBackwards();
        float craftDelay = .5f;
        MasterAudio.PlaySound("witch_crafting_enchantment");
        // Uses the same condition as SpawnRecipeAnimationItems, so only the icons that were shown
        // fly to the centre over craftDelay and hide on arrival.
        for (int i = 0; i < animationIngredients.Count; i++)
        {
            if (_enchantment.ingredients.Count > i && _enchantment.ingredients[i].GetRequiredItem() != null)
            {
                CraftAnimationIngredient ingredient = animationIngredients[i];
                ingredient.StopAnim();
                ingredient.transform.DOLocalMove(Vector3.zero, craftDelay).OnComplete(() => { ingredient.Hide(); });
            }
        }
        DOVirtual.DelayedCall(craftDelay, () => {
            // Unity's overloaded bool check skips the sprite animation if the image was destroyed
            // before the delayed call fired.
            if (craftParticlesImage)
            {
                craftParticlesImage.DOSprite(craftParticlesSprites, 16).SetSpeedBased(true);
            }
        });
        // Set after scheduling so every handler guarded by _enchanting ignores input until
        // OnEnchantAnimationEnd clears it.
        _enchanting = true;
    }

    void SpawnRecipeAnimationItems()
    {
        craftedItem.Show(ItemDatabase.GetSprite(_itemEnchanting.master));
        for (int i = 0; i < animationIngredients.Count; i++)
        {
            if (_enchantment.ingredients.Count > i && _enchantment.ingredients[i].GetRequiredItem() != null)
            {
                // insideUnitCircle times 50 places each icon at a random point up to 50 units from
                // the centre.
                animationIngredients[i].transform.localPosition = UnityEngine.Random.insideUnitCircle * _ingredientRadius;
                animationIngredients[i].Show(ItemDatabase.GetSprite(_enchantment.ingredients[i].GetRequiredItem()));
            }
            else { animationIngredients[i].Hide(); }
        }
    }

    void HideRecipeAnimationItems()
    {
        for (int i = 0; i < animationIngredients.Count; i++)
        {
            animationIngredients[i].Hide();
        }
        craftedItem.Hide();
    }

    void StopEnchanting()
    {
        _hasSelectedAnItem = false;
        imageItemEnchanting.overrideSprite = null;
        DisableDialog();
        // Rewind(true) returns the glow to its transparent start and leaves it paused, ready for
        // the next selection.
        _tweenGlow.Rewind(true);
    }

    bool TryToEnchant(ItemStack item, EnchantmentRecipe recipe)
    {
        Equipment equipment = item.Equipment;

        // The && short-circuits, so EnchantWith runs only when gold covers labourCost; if it
        // returns false, no gold or ingredients are taken.
        if (HeroMerchant.Instance.heroMerchantStats.gold.Value >= recipe.labourCost && equipment.EnchantWith(recipe))
        {
            HeroMerchant.Instance.addGold(-recipe.labourCost);
            MoonlighterAnalytics.WitchEnchantLogEvent(item.master.name, recipe.labourCost);
            foreach (RecipeIngredient ingredient in recipe.ingredients)
            {
                // Each ingredient's quantity is removed from the shop stock, then RefreshTabs
                // rebuilds the rows so the item shows its new state or drops out once it hits its
                // cap.
                ShopManager.Instance.RemoveItems(ingredient.GetRequiredItem(), ingredient.quantity);
            }
            RefreshTabs();
            return true;
        }
        return false;
    }

    void DisableDialog()
    {
        HideRecipeAnimationItems();
        _shoperConfirmationPanel.Hide();
        // Unity's bool check skips restoring focus when no slot was captured or the remembered
        // object was destroyed.
        if (_lastSlotSelected)
        {
            EventSystem.current.SetSelectedGameObject(_lastSlotSelected);
        }
    }

    void EnableAdviseDialog(int cost)
    {
    }

    void EnableSuccessfulCraftDialog(string name)
    {
        SpawnRecipeAnimationItems();
        // Remembered before the dialog takes focus so DisableDialog can restore it.
        _lastSlotSelected = EventSystem.current.currentSelectedGameObject;
        // ITEM_NAME in the localized term is replaced with the item's display name; this dialog
        // passes true, the information dialogs pass false.
        _shoperConfirmationPanel.Show(I2KeySuccessful, true, new KeyValuePair<string, string>("ITEM_NAME", name));
        _shoperConfirmationPanel.SetAcceptCallback(OnAcceptCraft);
        _shoperConfirmationPanel.SetCancelCallback(OnCancelCraft);
    }

    void OnAcceptCraft()
    {
        if(_enchanting){ return; }
        AcceptEnchantment();
        MasterAudio.PlaySound("witch_finish_enchantment");
        MasterAudio.PlaySound("shop_item_sold");
        _shoperConfirmationPanel.Hide();
        GUIManager.Instance.preventInputPropagation = true;
        // Input stays blocked from acceptance until OnEnchantAnimationEnd clears the flag.
        _witchPanel.blockInput = true;
    }

    void OnCancelCraft()
    {
        if(_enchanting){ return; }
        HideRecipeAnimationItems();
        DisableDialog();
        GUIManager.Instance.preventInputPropagation = true;
        StopEnchanting();

    }

    void EnableUnsuccessfulCraftDialog()
    {
        // Focus is removed while the message shows and is returned to the remembered slot by
        // DisableDialog.
        _lastSlotSelected = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);
        // The cap is picked by whether the item has a Weapon component.
        int maxEnchantment = _itemEnchanting.GetComponent<Weapon>() ? Constants.GetInt("maxWeaponEnchantmentLevel") : Constants.GetInt("maxEnchantmentLevel");
        // Checks run in order: a repeated element first, then the level cap; after that, enough
        // gold means ingredients are short, enough ingredients means gold is short, otherwise both
        // are. For example, with enough gold but one missing ingredient, that ingredient's display
        // name fills ITEMS_LACKING.
        if(_enchantment.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental && _itemEnchanting.Equipment.CurrentEnchantmentRecipe == _enchantment)
        {
            _shoperConfirmationPanel.Show(I2KeyCantEnchantSameEnchantment, false);
        }
        else if (_itemEnchanting.GetComponent<Equipment>().enchantmentLevel >= maxEnchantment)
        {
            _shoperConfirmationPanel.Show(I2KeyMaxLevel, false, new KeyValuePair<string, string>("ITEM_NAME", _itemEnchanting.master.name));
        }
        else if (_enchantment.hasEnoughGold())
        {
            List<RecipeIngredient> itemsLacking = _enchantment.GetLackingIngredients();
            _shoperConfirmationPanel.Show(I2KeyNotEnoughMaterials, false, new KeyValuePair<string, string>("ITEMS_LACKING", string.Join(", ", itemsLacking.ConvertAll(x => x.GetRequiredItem().displayName).ToArray())));
        }
        else if (_enchantment.hasEnoughIngredients())
        {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughGold, false);
        }
        else
        {
            _shoperConfirmationPanel.Show(I2KeyNotEnoughMaterialsAndGold, false);
        }
    }

    void ItemSelector_OnSelectedTabChange(int tabIndex)
    {
        _tabIndex = tabIndex;
    }

    void ItemSelector_OnSelectedSlotChange(int index, InventorySlotGUI slot)
    {
        _currentSelectedSlot = slot;
        _currentSelectedSlot.DisableExclamation();
    }

    void ItemSelector_OnItemChangedInSlot(int index, InventorySlotGUI slot)
    {
        MoonlighterEffect effect = null;
        // Slot indexes past the tab's recipe rows get no effect icon.
        if (index < _enchantmentsPerTab[_tabIndex].Count)
        {
            EnchantmentRecipe recipe = _enchantmentsPerTab[_tabIndex][index];
            if (recipe.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental)
            {
                // For elemental recipes, the effect prefab is looked up by
                // enchantmentElementalName and its sprite marks the slot; every other case clears
                // the override sprite.
                GameObject effectPrefab = PrefabRegister.Instance.GetPrefabByName(recipe.enchantmentElementalName);
                if (effectPrefab)
                {
                    effect = effectPrefab.GetComponent<MoonlighterEffect>();
                }
            }
        }

        if (effect)
        {
            slot.imageWeaponEffect.overrideSprite = effect.sprite;
        }
        else
        {
            slot.imageWeaponEffect.overrideSprite = null;
        }
    }

    void ItemSelector_OnSelectedIndexChange(int index)
    {
        // An index past the tab's rows clears the current item and empties the details panel.
        if (index < _itemsPerTab[_tabIndex].Count)
        {
            _itemEnchanting = _itemsPerTab[_tabIndex][index];
            Equipment equipment = _itemEnchanting.GetComponent<Equipment>();
            if (_itemEnchanting)
            {
                _enchantment = _enchantmentsPerTab[_tabIndex][index];
                // Marks both the recipe and the selector slot as seen so the unseen marker goes
                // away for that row.
                _enchantment.MarkAsSeen();
                itemSelector.MarkCurrentAsSeen();
                itemDetailsPanel.DetailItem(equipment, _enchantment);
            }
            // The wishlist label switches between add and remove depending on whether the wishlist
            // already holds a recipe for this item.
            localizeWishlistButtonText.SetTerm(HeroMerchant.Instance.wishlistManager.ContainsRecipeFor(_itemEnchanting.master) ? I2KeyRemoveFromWishlist : I2KeyAddToWishlist);

            (localizeWishlistButtonText.mTarget as Text).DOFade(_enchantment != null ? 1f : 0.3f, .2f);
            // The wishlist button and its label fade over 0.2 s to full opacity when a recipe is
            // paired, or to 0.3 otherwise.
            foreach (Graphic graphic in buttonWishlist.GetComponentsInChildren<Graphic>())
            {
                graphic.DOFade(_enchantment != null ? 1f : 0.3f, .2f);
            }
        }
        else
        {
            _itemEnchanting = null;
            itemDetailsPanel.DetailItem((ItemMaster)null, null);
        }
    }
}
