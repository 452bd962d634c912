/*
 * Fills a comparison panel that shows an item's current stats beside the stats it would have after
 * crafting or enchanting, plus the cost and the ingredient slots with owned and required counts.
 * Awake must run first: it locates the stat rows both sides depend on and builds two paused
 * DOTween sequences once. Callers use one of the three DetailItem overloads, and each one clears
 * the panel through ResetDetails before filling it. The list overload stores the items, the recipe
 * and an index. DetailNextItem and DetailPreviousItem then move that index and play a sequence
 * whose midpoint callback redraws the stats for the new index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using System;
using Sirenix.OdinInspector;

#region Utilities
public class UpgradeDetailsPanel : MonoBehaviour {

    #region Types

    /// <summary>
    /// Holds the widgets of one stat row, found among the row's children by exact name: "Text",
    /// "Arrow_Up", "Arrow_Down" and "Image". When a child is missing, its field stays null, and any
    /// later code that touches that field throws.
    /// </summary>
    private class StatReferences {
        public Transform parent;

        public Text label;
        public Image arrowUp;
        public Image arrowDown;
        public Image combatEffect;

        public StatReferences(Transform parent) {
            this.parent = parent;

            // Find searches direct children only, so these widgets must sit one level under the
            // row transform.
            Transform reference = parent.Find("Text");

            if (reference) {
                label = reference.GetComponent<Text>();
            }

            reference = parent.Find("Arrow_Up");

            if (reference) {
                arrowUp = reference.GetComponent<Image>();
            }

            reference = parent.Find("Arrow_Down");

            if (reference) {
                arrowDown = reference.GetComponent<Image>();
            }

            reference = parent.Find("Image");

            if (reference) {
                combatEffect = reference.GetComponent<Image>();
            }
        }
    }

    #endregion // Types

    #region Inspector

    [Header("References")]

    public Text textName;

    /// <summary>
    /// Visuals for the current item's side: a selection counter and three stacked base images
    /// (current, next, next-next). The Awake sequences shuffle these bases when cycling through
    /// several owned items.
    /// </summary>
    public GameObject oldItemsSelection;
    public GameObject oldNextNextItemBaseGameObject;
    public Image oldNextNextItemImageBase;
    public GameObject oldNextItemBaseGameObject;
    public Image oldNextItemImageBase;
    public GameObject oldItemBaseGameObject;
    public Image oldItemImageBase;
    public GameObject oldItemGameObject;
    public Image oldItemImage;
    public Image newItemImage;

    /// <summary>
    /// Parents of the stat rows. Awake picks out the children named Health, Strength, Armor, Speed
    /// and Int.
    /// </summary>
    public Transform oldStatGrid;
    public Transform newStatGrid;

    public Text textCost;

    /// <summary>
    /// Slots are filled in order from a recipe's ingredient list. Slots beyond the ingredient count
    /// stay hidden, and ingredients beyond the slot count are not shown.
    /// </summary>
    public List<RequiredIngredientSlotGUI> ingredientSlots;

    /// <summary>
    /// Label colors used by the two-value SetStatLabelValue: upgrade when the value rises,
    /// downgrade when it falls, and the circle-background color for neutral or single values.
    /// </summary>
    public Color colorStatUpgrade;
    public Color colorStatDowngrade;
    public Color colorCircleBackground;

    /// <summary>
    /// Sprites for a slot's check image, chosen by comparing the owned count with the required
    /// quantity.
    /// </summary>
    public Sprite spriteIngredientNotOwned;
    public Sprite spriteIngredientOwned;

    #endregion // Inspector

    /// <summary>
    /// Custom numeric format used for stat labels, costs and the selection counter.
    /// </summary>
    private const string STAT_LABEL_FORMAT = "0.";
    
    /// <summary>
    /// Shared by the list overload of DetailItem, the Next/Previous methods and RefreshStats.
    /// _items holds the stacks to cycle through, _recipe is the recipe shown for each of them, and
    /// _index is the stack currently displayed.
    /// </summary>
    private List<ItemStack> _items = new List<ItemStack>();
    private Recipe _recipe;
    private int _index;

    /// <summary>
    /// Built once in Awake with auto-kill off, then restarted on each Next/Previous instead of
    /// being recreated.
    /// </summary>
    private Sequence _sequenceNext;
    private Sequence _sequencePrevious;

    /// <summary>
    /// Stat rows of the current-item grid, filled in Awake by row name. ResetDetails dereferences
    /// every one of these and the five below, so each grid needs all five named rows.
    /// </summary>
    private StatReferences _OldHealth;
    private StatReferences _OldStrength;
    private StatReferences _OldArmor;
    private StatReferences _OldSpeed;
    private StatReferences _OldInt;
    
    /// <summary>
    /// Stat rows of the result grid. These receive old/new comparisons through the two-value
    /// SetStatLabelValue.
    /// </summary>
    private StatReferences _NewHealth;
    private StatReferences _NewStrength;
    private StatReferences _NewArmor;
    private StatReferences _NewSpeed;
    private StatReferences _NewInt;


    #region Monobehaviour Methods

    /// <summary>
    /// Resolves the stat rows of both grids, then builds the two cycling animations: relative moves
    /// and a tint on the item bases, a callback at 0.5 s that swaps canvas sorting orders and
    /// redraws stats, and completion handlers that restore the order and rewind.
    /// </summary>
    public void Awake() {

        #region Setup References

        // Matches rows by exact GameObject name. Rows with any other name are skipped. A repeated
        // name overwrites the earlier match, so the last row with that name wins.
        foreach (Transform statRow in oldStatGrid) {
            if (statRow.name == "Health") {
                _OldHealth = new StatReferences(statRow);
                continue;
            }

            if (statRow.name == "Strength") {
                _OldStrength = new StatReferences(statRow);
                continue;
            }

            if (statRow.name == "Armor") {
                _OldArmor = new StatReferences(statRow);
                continue;
            }

            if (statRow.name == "Speed") {
                _OldSpeed = new StatReferences(statRow);
                continue;
            }

            if (statRow.name == "Int") {
                _OldInt = new StatReferences(statRow);
                continue;
            }

            continue;
        }

        // Same matching as the loop above, for the result grid.
        foreach (Transform statRow in newStatGrid) {
            if (statRow.name == "Health") {
                _NewHealth = new StatReferences(statRow);
                continue;
            }

            if (statRow.name == "Strength") {
                _NewStrength = new StatReferences(statRow);
                continue;
            }

            if (statRow.name == "Armor") {
                _NewArmor = new StatReferences(statRow);
                continue;
            }

            if (statRow.name == "Speed") {
                _NewSpeed = new StatReferences(statRow);
                continue;
            }

            if (statRow.name == "Int") {
                _NewInt = new StatReferences(statRow);
                continue;
            }

            continue;
        }

        #endregion // Setup References

        #region Setup Animation

        // Tweens are inserted at absolute times, so everything at delay 0 runs in parallel over
        // one second and the callback lands halfway.
        _sequenceNext = DOTween.Sequence();
        _sequencePrevious = DOTween.Sequence();

        var delay = 0f;

        // Every position tween uses SetRelative, so it offsets from wherever the base sits when
        // the sequence starts. This is why the completion handlers rewind: Rewind returns each
        // base to its starting position.
        if (oldItemBaseGameObject) {
            _sequenceNext.Insert(delay, oldItemBaseGameObject.GetRectTransform().DOAnchorPosX(6f, 1f).SetRelative());
            _sequenceNext.Insert(delay, oldItemBaseGameObject.GetRectTransform().DOAnchorPosY(-3f, 1f).SetRelative());
            _sequenceNext.Insert(delay, oldItemBaseGameObject.GetComponent<Image>().DOColor(new Color32(200, 200, 200, 255), 1f));
        }

        if (oldNextItemBaseGameObject) {
            _sequenceNext.Insert(delay, oldNextItemBaseGameObject.GetRectTransform().DOAnchorPosX(6f, 1f).SetRelative());
            _sequenceNext.Insert(delay, oldNextItemBaseGameObject.GetRectTransform().DOAnchorPosY(3f, 1f).SetRelative());
            _sequenceNext.Insert(delay, oldNextItemBaseGameObject.GetComponent<Image>().DOColor(new Color32(255, 255, 255, 255), 1f));

            _sequenceNext.Insert(delay, oldNextNextItemBaseGameObject.GetRectTransform().DOAnchorPosX(-12f, 1f).SetRelative());
        }

        // The callback runs at 0.5 s, midway through the one-second tweens. Here the sorting
        // orders swap so the other base draws on top, and RefreshStats redraws for the _index that
        // Next/Previous already changed.
        delay += 0.5f;

        // Sets the current base's canvas to order 1 and the next base's canvas to order 2. Each of
        // these objects must carry a Canvas component.
        _sequenceNext.InsertCallback(delay, () => {
            if(oldItemBaseGameObject) {
                oldItemBaseGameObject.GetComponent<Canvas>().sortingOrder = 1;
            }
            if(oldNextItemBaseGameObject) {
                oldNextItemBaseGameObject.GetComponent<Canvas>().sortingOrder = 2;
            }
            RefreshStats();
        });

        // Delay resets to 0 so the previous-direction tweens also start together, mirroring the
        // next sequence with opposite horizontal offsets.
        delay = 0f;
        if(oldItemBaseGameObject)
        {
            _sequencePrevious.Insert(delay, oldItemBaseGameObject.GetRectTransform().DOAnchorPosX(-6f, 1f).SetRelative());
            _sequencePrevious.Insert(delay, oldItemBaseGameObject.GetRectTransform().DOAnchorPosY(-3f, 1f).SetRelative());
            _sequencePrevious.Insert(delay, oldItemBaseGameObject.GetComponent<Image>().DOColor(new Color32(200, 200, 200, 255), 1f));
        }

        if(oldNextItemBaseGameObject)
        {
            _sequencePrevious.Insert(delay, oldNextNextItemBaseGameObject.GetRectTransform().DOAnchorPosX(-6f, 1f).SetRelative());
            _sequencePrevious.Insert(delay, oldNextNextItemBaseGameObject.GetRectTransform().DOAnchorPosY(3f, 1f).SetRelative());
            _sequencePrevious.Insert(delay, oldNextNextItemBaseGameObject.GetComponent<Image>().DOColor(new Color32(255, 255, 255, 255), 1f));

            _sequencePrevious.Insert(delay, oldNextItemBaseGameObject.GetRectTransform().DOAnchorPosX(12f, 1f).SetRelative());
        }

        delay += 0.5f;

        _sequencePrevious.InsertCallback(delay, () => {
            if (oldItemBaseGameObject) {
                oldItemBaseGameObject.GetComponent<Canvas>().sortingOrder = 1;
            }
            if (oldNextItemBaseGameObject) {
                oldNextItemBaseGameObject.GetComponent<Canvas>().sortingOrder = 2;
            }

            RefreshStats();
        });

         // The InOutCubic ease applies to the whole sequence timeline, not to each inserted tween
         // separately.
         _sequenceNext.SetEase(Ease.InOutCubic);
        _sequencePrevious.SetEase(Ease.InOutCubic);

        // Auto-kill is off and the sequence is paused, so it survives completion and can be
        // replayed with Restart. On completion the sorting orders return to 2/1 and Rewind(true)
        // snaps the bases back, leaving the layout as it was before the animation.
        _sequenceNext.SetAutoKill(false).SetRecyclable(true).Pause().OnComplete(() => {
            if (oldItemBaseGameObject) {
                oldItemBaseGameObject.GetComponent<Canvas>().sortingOrder = 2;
            }
            if (oldNextItemBaseGameObject) {
                oldNextItemBaseGameObject.GetComponent<Canvas>().sortingOrder = 1;
            }
            _sequenceNext.Rewind(true);
        });

        // Same completion handling as the next sequence: restore the 2/1 sorting order and rewind
        // to the original layout.
        _sequencePrevious.SetAutoKill(false).SetRecyclable(true).Pause().OnComplete(() => {
            if (oldItemBaseGameObject)
            {
                oldItemBaseGameObject.GetComponent<Canvas>().sortingOrder = 2;
            }
            if (oldNextItemBaseGameObject)
            {
                oldNextItemBaseGameObject.GetComponent<Canvas>().sortingOrder = 1;
            }
            _sequencePrevious.Rewind(true);
        });

        #endregion // Setup Animation
    }
    
    #endregion

    /// <summary>
    /// Redraws the entry at _index with the stored recipe through the two-argument overload. It
    /// needs a non-empty _items, which holds whenever Next/Previous played a sequence, since both
    /// return early on an empty list.
    /// </summary>
    private void RefreshStats() {
        DetailItem(_items[_index].master, _recipe);
    }

    /// <summary>
    /// Shows equipment that is being enchanted. The current side adds the enchantment's per-level
    /// stats multiplied by the current level. The result side compares the current base with one
    /// more level, provided the level is below the configured maximum.
    /// </summary>
    public void DetailItem(Equipment equipment, EnchantmentRecipe enchantment)
    {
        ItemStack stack = equipment.GetComponent<ItemStack>();

        ItemMaster eMaster = equipment.equipmentMaster;
        EquipmentItemMaster oldEMaster = null;

        // The enchantment level drives both the "+" suffix on the name and the stat multiplier.
        // Example: level 2 gives the displayed name followed by " ++".
        int count = equipment.enchantmentLevel;

        EnchantmentRecipe recipe = equipment.CurrentEnchantmentRecipe;

        StatsModificator oldValue = null;

        // The panel is cleared before the null check, so a null enchantment leaves it blank, with
        // "-" labels and hidden slots.
        ResetDetails();

        if (enchantment == null) {
            return;
        }

        if (eMaster != null) {
            string name = eMaster.displayName;
            name += " ";
            for (int i = 0; i < count; i++)
                name += "+";

            textName.text = name;

            oldItemGameObject.SetActive(true);
            oldItemImage.overrideSprite = ItemDatabase.GetSprite(eMaster);

            if (eMaster is EquipmentItemMaster) {
                oldEMaster = eMaster as EquipmentItemMaster;
                oldValue = oldEMaster.stats;

                StatsModificator newValue = enchantment.stats;

                // Current value = base + per-level bonus × level. Example: base armor 10, bonus 2,
                // level 3 gives 10 + 6 = 16.
                SetStatLabelValue(_OldArmor, oldValue.armor + newValue.armor * count);
                SetStatLabelValue(_OldHealth, oldValue.health + newValue.health * count);
                SetStatLabelValue(_OldSpeed, oldValue.speed + newValue.speed * count);
                SetStatLabelValue(_OldStrength, oldValue.strength + newValue.strength * count);

                // Only weapons show a combat-effect icon. Its sprite comes from the effect
                // component on the prefab registered under the weapon's current effect name.
                if (eMaster is WeaponEquipmentMaster) {
                    if (stack.Weapon.CombatEffect == null) {
                        _OldStrength.combatEffect.gameObject.SetActive(false);
                    } else {
                        var combatEffectName = stack.Weapon.CombatEffect.name;

                        _OldStrength.combatEffect.gameObject.SetActive(true);
                        _OldStrength.combatEffect.sprite = PrefabRegister.Instance.GetPrefabByName(combatEffectName).GetComponent<MoonlighterEffect>().sprite;
                    }
                } else {
                    _OldStrength.combatEffect.gameObject.SetActive(false);
                }


                // New Equipment
                bool isWeapon = eMaster is WeaponEquipmentMaster;

                // Weapons and other equipment use separate maximum levels read from Constants. At
                // the maximum, the result side keeps the reset state: "-" stats, "-" cost and
                // hidden slots.
                int maxWeaponLevel = Constants.GetInt("maxWeaponEnchantmentLevel");
                int maxEquipmentLevel = Constants.GetInt("maxEnchantmentLevel");
                if ((isWeapon && count < maxWeaponLevel) || (!isWeapon && count < maxEquipmentLevel)) {
                    newItemImage.overrideSprite = ItemDatabase.GetSprite(eMaster);
                    textCost.text = enchantment.labourCost.ToString(STAT_LABEL_FORMAT);

                    // Result value = base + bonus × (level + 1), compared against the plain base.
                    // Example: base 10, bonus 2, level 3 gives 18 against 10.
                    int newValueExtra = oldValue.armor + newValue.armor * (count + 1);
                    int oldValueExtra = oldValue.armor;
                    // When the equipment's current recipe is Elemental, its own stat amount is
                    // subtracted from the new value and added to the old one. Example: with 2
                    // armor, 18 against 10 becomes 16 against 12, which is still shown as an
                    // upgrade.
                    if (recipe != null && recipe.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental) {
                        newValueExtra -= recipe.stats.armor;
                        oldValueExtra += recipe.stats.armor;
                    }
                    SetStatLabelValue(_NewArmor, oldValueExtra, newValueExtra);

                    newValueExtra = oldValue.health + newValue.health * (count + 1);
                    oldValueExtra = oldValue.health;
                    if (recipe != null && recipe.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental) {
                        newValueExtra -= recipe.stats.health;
                        oldValueExtra += recipe.stats.health;
                    }
                    SetStatLabelValue(_NewHealth, oldValueExtra, newValueExtra);

                    newValueExtra = oldValue.speed + newValue.speed * (count + 1);
                    oldValueExtra = oldValue.speed;
                    if (recipe != null && recipe.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental) {
                        newValueExtra -= recipe.stats.speed;
                        oldValueExtra += recipe.stats.speed;
                    }
                    SetStatLabelValue(_NewSpeed, oldValueExtra, newValueExtra);

                    newValueExtra = oldValue.strength + newValue.strength * (count + 1);
                    oldValueExtra = oldValue.strength;
                    if (recipe != null && recipe.enchantmentType == EnchantmentRecipe.EnchantmentType.Elemental)
                    {
                        newValueExtra -= recipe.stats.strength;
                        oldValueExtra += recipe.stats.strength;
                    }
                    SetStatLabelValue(_NewStrength, oldValueExtra, newValueExtra);

                    // The result side's effect icon comes from the enchantment's elemental name.
                    // An empty name hides the icon.
                    if (isWeapon) {
                        var combatEffectName = enchantment.enchantmentElementalName;

                        if (string.IsNullOrEmpty(combatEffectName)) {
                            _NewStrength.combatEffect.gameObject.SetActive(false);
                        } else {
                            _NewStrength.combatEffect.gameObject.SetActive(true);
                            _NewStrength.combatEffect.sprite = PrefabRegister.Instance.GetPrefabByName(combatEffectName).GetComponent<MoonlighterEffect>().sprite;
                        }
                    } else {
                        _NewStrength.combatEffect.gameObject.SetActive(false);
                    }

                    // Ingredients

                    List<RecipeIngredient> ingredients = enchantment.ingredients;

                    // ResetDetails already hid every slot, so only the first ingredients.Count
                    // slots are turned back on here.
                    for (int i = 0; i < ingredientSlots.Count; i++) {
                        RequiredIngredientSlotGUI slot = ingredientSlots[i];

                        if (i < ingredients.Count) {
                            slot.gameObject.SetActive(true);

                            // Whether an ingredient is discovered controls how its icon is tinted.
                            // An undiscovered one is drawn black at 0.2 alpha, a discovered one
                            // white and opaque.
                            var discovered = CultureManager.Instance.IsItemDiscovered(ingredients[i].GetRequiredItem());

                            slot.ingredient = ingredients[i];
                            slot.discovered = discovered;

                            var color = !discovered ? Color.black : Color.white;
                            color.a = !discovered ? 0.2f : 1f;
                            slot.RequiredItemImage.color = color;
                            slot.RequiredItemImage.sprite = ItemDatabase.GetSprite(ingredients[i].GetRequiredItem());
                            slot.RequiredQuantity.text = ingredients[i].quantity.ToString();
                            var ownedQuantity = ingredients[i].GetIngredientCount();
                            slot.OwnQuantity.text = ownedQuantity.ToString("D");

                            // The check image is enabled in both branches. Only the sprite
                            // changes: owned when the held count is at least the required quantity
                            // (example: 5 held against 3 needed), not-owned otherwise.
                            if (ownedQuantity >= ingredients[i].quantity) {
                                slot.CheckRequired.sprite = this.spriteIngredientOwned;
                                slot.CheckRequired.enabled = true;
                            } else {
                                slot.CheckRequired.sprite = this.spriteIngredientNotOwned;
                                slot.CheckRequired.enabled = true;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows an owned item, which may be null, beside the item a recipe crafts. Each side is filled
    /// only when its input is non-null, and the other side keeps the state left by ResetDetails.
    /// </summary>
    public void DetailItem(ItemMaster item, Recipe recipe, float priceMod = 1)
    {
        EquipmentItemMaster oldEMaster = null;

        StatsModificator oldValue = null;
        float oldStatValue = 0;

        ResetDetails();

        if (item != null)
        {
            oldItemGameObject.SetActive(true);
            oldItemImage.overrideSprite = ItemDatabase.GetSprite(item);

            // The selection counter and the stacked next bases appear only when the list overload
            // stored more than one item. The counter shows a 1-based position, so _index 0 of 3
            // reads as 1/3. The stacked bases reuse the current item's sprite.
            if (_items.Count > 1)
            {
                oldNextItemBaseGameObject.SetActive(true);
                oldNextNextItemBaseGameObject.SetActive(true);
                oldNextItemImageBase.overrideSprite = ItemDatabase.GetSprite(item);
                oldNextNextItemImageBase.overrideSprite = ItemDatabase.GetSprite(item);
                oldItemsSelection.transform.Find("Text").GetComponent<Text>().text = (_index + 1).ToString(STAT_LABEL_FORMAT) + "/" + _items.Count.ToString(STAT_LABEL_FORMAT);
                oldItemsSelection.gameObject.SetActive(true);
            }
            else
            {
                oldNextItemBaseGameObject.SetActive(false);
                oldNextNextItemBaseGameObject.SetActive(false);
                oldItemsSelection.gameObject.SetActive(false);
            }

            // Stats are shown only for equipment. Other items keep "-" labels, and oldValue stays
            // null, which the recipe section below treats as zeros.
            if (item is EquipmentItemMaster)
            {
                oldEMaster = item as EquipmentItemMaster;
                oldValue = oldEMaster.stats;

                oldStatValue = oldValue.armor;
                SetStatLabelValue(_OldArmor, oldStatValue);
                oldStatValue = oldValue.health;
                SetStatLabelValue(_OldHealth, oldStatValue);
                oldStatValue = oldValue.speed;
                SetStatLabelValue(_OldSpeed, oldStatValue);
                oldStatValue = oldValue.strength;
                SetStatLabelValue(_OldStrength, oldStatValue);
                // The effect icon comes from the weapon master's static combatEffect name, not
                // from a stack, unlike the enchantment overload.
                if (item is WeaponEquipmentMaster)
                {
                    string combatEffectName = (item as WeaponEquipmentMaster).combatEffect;

                    if (string.IsNullOrEmpty(combatEffectName))
                    {
                        _OldStrength.combatEffect.gameObject.SetActive(false);
                    }
                    else
                    {
                        _OldStrength.combatEffect.gameObject.SetActive(true);
                        _OldStrength.combatEffect.sprite = PrefabRegister.Instance.GetPrefabByName(combatEffectName).GetComponent<MoonlighterEffect>().sprite;
                    }
                }
                else {
                    _OldStrength.combatEffect.gameObject.SetActive(false);
                }

                // Intelligence is set after the effect handling, so the current side shows five
                // stats here.
                oldStatValue = oldValue.intelligence;
                SetStatLabelValue(_OldInt, oldStatValue);
            }
        }
        else
        {
            oldItemGameObject.SetActive(false);
        }

        // New Equipment
        if (recipe != null)
        {
            // The crafted item's name, sprite and cost fill the result side whether or not an
            // owned item was given.
            var craftedItem = recipe.GetCraftedItem();

            textName.text = craftedItem.displayName;
            newItemImage.overrideSprite = ItemDatabase.GetSprite(craftedItem);
            // A recipe that is not yet unlocked shows the crafted item as a black silhouette at
            // 0.2 alpha.
            newItemImage.color = !recipe.IsUnlocked() ? new Color(0,0,0,0.2f) : Color.white;
            textCost.text = recipe.GetTotalCost().ToString(STAT_LABEL_FORMAT);

            // The crafted item's stats are read through a cast to EquipmentItemMaster.
            var newValue = ((craftedItem) as EquipmentItemMaster).stats;
            // With no owned equipment, the old value is 0. The two-value label then shows the new
            // value but leaves color and arrows as ResetDetails set them, because those change
            // only when oldValue > 0.
            oldStatValue = oldValue == null ? 0 : oldValue.armor;
            SetStatLabelValue(_NewArmor, oldStatValue, newValue.armor);
            oldStatValue = oldValue == null ? 0 : oldValue.health;
            SetStatLabelValue(_NewHealth, oldStatValue, newValue.health);
            oldStatValue = oldValue == null ? 0 : oldValue.speed;
            SetStatLabelValue(_NewSpeed, oldStatValue, newValue.speed);
            oldStatValue = oldValue == null ? 0 : oldValue.strength;
            SetStatLabelValue(_NewStrength, oldStatValue, newValue.strength);

            if (craftedItem is WeaponEquipmentMaster)
            {
                string combatEffectName = (craftedItem as WeaponEquipmentMaster).combatEffect;

                if (string.IsNullOrEmpty(combatEffectName))
                {
                    _NewStrength.combatEffect.gameObject.SetActive(false);
                }
                else
                {
                    _NewStrength.combatEffect.gameObject.SetActive(true);
                    _NewStrength.combatEffect.sprite = PrefabRegister.Instance.GetPrefabByName(combatEffectName).GetComponent<MoonlighterEffect>().sprite;
                }
            }
            else
            {
                _NewStrength.combatEffect.gameObject.SetActive(false);
            }

            oldStatValue = oldValue == null ? 0 : oldValue.intelligence;
            SetStatLabelValue(_NewInt, oldStatValue, newValue.intelligence);

            // Ingredients

            List<RecipeIngredient> ingredients = recipe.ingredients;

            // Fills slots in the same way as the enchantment overload: slots past the ingredient
            // count stay hidden from ResetDetails.
            for (int i = 0; i < ingredientSlots.Count; i++)
            {
                RequiredIngredientSlotGUI slot = ingredientSlots[i];

                if (i < ingredients.Count)
                {
                    slot.gameObject.SetActive(true);

                    var discovered = CultureManager.Instance.IsItemDiscovered(recipe.ingredients[i].GetRequiredItem());

                    slot.ingredient = ingredients[i];
                    slot.discovered = discovered;

                    Color color = !discovered ? Color.black : Color.white;
                    color.a = !discovered ? 0.2f : 1f;
                    slot.RequiredItemImage.color = color;
                    slot.RequiredItemImage.sprite = ItemDatabase.GetSprite(ingredients[i].GetRequiredItem());
                    slot.RequiredQuantity.text = ingredients[i].quantity.ToString();
                    var ownedQuantity = ingredients[i].GetIngredientCount();
                    slot.OwnQuantity.text = ownedQuantity.ToString("D");

                    if (ownedQuantity >= ingredients[i].quantity)
                    {
                        slot.CheckRequired.sprite = this.spriteIngredientOwned;
                        slot.CheckRequired.enabled = true;
                    }
                    else
                    {
                        slot.CheckRequired.sprite = this.spriteIngredientNotOwned;
                        slot.CheckRequired.enabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Entry point for a list of owned stacks. A non-empty list is stored with the recipe and shown
    /// from index 0. Otherwise the list is cleared and the single item is shown, which also
    /// disables Next/Previous.
    /// </summary>
    public void DetailItem(ItemMaster item, List<ItemStack> otherItems, Recipe recipe)
    {
        _items.Clear();

        // _recipe and _index are written only in this branch. With an empty list they keep older
        // values, but _items is empty, so nothing reads them.
        if (otherItems != null && otherItems.Count > 0)
        {
            _items.AddRange(otherItems);
            _recipe = recipe;
            _index = 0;
            DetailItem(otherItems[_index].master, _recipe);
        }
        else
        {
            DetailItem(item, recipe);
        }
    }

    /// <summary>
    /// Also available from the component context menu. Advances _index with wraparound and plays
    /// the next animation, and the stats are redrawn at the animation's midpoint. Example: 3 items
    /// at index 2 go to 3, then wrap to 0.
    /// </summary>
    [ContextMenu("Detail Next")]
	public void DetailNextItem()
    {

        if (_items.Count == 0)
        {
            return;
        }

        _index++;
        if (_index >= _items.Count)
        {
            _index -= _items.Count;
        }

        PlayNextAnimation();
    }
	
	[ContextMenu("Detail Previous")]
	public void DetailPreviousItem()
    {

        if (_items.Count == 0)
        {
            return;
        }

        // Steps back with wraparound. Example: index 0 of 3 goes to -1, then to 2.
        _index--;
        if (_index < 0)
        {
            _index += _items.Count;
        }

        PlayPreviousAnimation();
    }

    /// <summary>
    /// If the opposite sequence is still playing, it is completed with its callbacks first, so its
    /// midpoint redraw and rewind both run. The requested sequence then restarts from its start.
    /// </summary>
    [ContextMenu("Play Next Animation")]
    private void PlayNextAnimation()
    {
        if(_sequencePrevious.IsPlaying()) { _sequencePrevious.Complete(true); }

        _sequenceNext.Restart(true);
    }

    /// <summary>
    /// Mirror of PlayNextAnimation: finish the next sequence first, then restart the previous one.
    /// </summary>
    [ContextMenu("Play Previous Animation")]
    private void PlayPreviousAnimation()
    {
        if(_sequenceNext.IsPlaying()) { _sequenceNext.Complete(true); }

        _sequencePrevious.Restart(true);
    }

    #region util
    /// <summary>
    /// Returns both sides to an empty state: blank name, no sprite overrides, "-" cost and labels,
    /// hidden effect icons and hidden ingredient slots. Every DetailItem overload calls this first.
    /// </summary>
    void ResetDetails()
    {
        textName.text = string.Empty;
        oldItemImage.overrideSprite = null;
        newItemImage.overrideSprite = null;

        textCost.text = "-";
        _OldArmor.label.text = "-";
        _OldHealth.label.text = "-";
        _OldSpeed.label.text = "-";
        _OldStrength.label.text = "-";
        _OldStrength.combatEffect.gameObject.SetActive(false);
        _OldInt.label.text = "-";
        // Passing 0 through SetStatLabelValue on the result rows also resets their label color and
        // hides their arrows. The current-side rows get plain "-" text only.
        SetStatLabelValue(_NewArmor, 0);
        SetStatLabelValue(_NewHealth, 0);
        SetStatLabelValue(_NewSpeed, 0);
        SetStatLabelValue(_NewStrength, 0);
        _NewStrength.combatEffect.gameObject.SetActive(false);
        SetStatLabelValue(_NewInt, 0);

        for (int i = 0; i < ingredientSlots.Count; i++)
        {
            RequiredIngredientSlotGUI slot = ingredientSlots[i];
            slot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Single-value label. A non-zero value gets the neutral color, with a "+" prefix when
    /// positive. Zero shows "-" and hides both arrows. Arrows are left untouched for non-zero
    /// values.
    /// </summary>
    private void SetStatLabelValue(StatReferences stat, float statValue) {
        Text label = stat.label;

        if (statValue != 0) {
            label.color = colorCircleBackground;
            label.text = (statValue > 0 ? "+" : string.Empty) + statValue.ToString(STAT_LABEL_FORMAT);
        } else {
            label.color = colorCircleBackground;
            label.text = "-";
            stat.arrowUp.gameObject.SetActive(false);
            stat.arrowDown.gameObject.SetActive(false);
        }

        // Rebuilds the row layout immediately so it resizes to the new label text in the same
        // frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(stat.parent as RectTransform);
    }

    /// <summary>
    /// Comparison label showing newValue. Example: old 10, new 15 gives +15 in the upgrade color
    /// with the up arrow. Equal values show the old value in the neutral color with no arrows, or
    /// "-" when both are 0.
    /// </summary>
    private void SetStatLabelValue(StatReferences stat, float oldValue, float newValue)
    {
        Text label = stat.label;

        float delta = newValue - oldValue;
        if (delta != 0) {
            
            label.text = (newValue > 0 ? "+" : string.Empty) + newValue.ToString(STAT_LABEL_FORMAT);

            // Color and arrows are updated only when the old value is positive. When the old value
            // is zero or negative, they keep whatever state they already had.
            if (oldValue > 0) {
                label.color = delta > 0 ? colorStatUpgrade : (delta < 0 ? colorStatDowngrade : colorCircleBackground);
                stat.arrowUp.gameObject.SetActive(delta > 0);
                stat.arrowDown.gameObject.SetActive(delta < 0);
            }
        } else {
            label.color = colorCircleBackground;
            label.text = (oldValue > 0 ? "+" : string.Empty) + (oldValue == 0 ? "-" : oldValue.ToString(STAT_LABEL_FORMAT));

            stat.arrowUp.gameObject.SetActive(false);
            stat.arrowDown.gameObject.SetActive(false);
        }

        // Rebuilds immediately so the row fits the text and the arrows that may have just been
        // toggled.
        LayoutRebuilder.ForceRebuildLayoutImmediate(stat.parent as RectTransform);
    }
    #endregion
}
#endregion
