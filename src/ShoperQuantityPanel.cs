/*
 * Lets the player pick how many of an item to craft or take, up to a maximum, and reports the
 * choice through callbacks. Show fills the panel either from a recipe or from an item with a cap
 * given by the caller. For a recipe, the ingredient slots, gold cost and cap all come from
 * MaxItemsCanCraft. Both paths reset the quantity through ChangeQuantityToCraft, and every later
 * change goes through it too, updating the label, arrow colors, costs and the static
 * OnQuantityChanged event. Input comes from the SelectableEvents component on the item image:
 * moves change the quantity and a click accepts. SetPanelBlack must be called before Show.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShoperQuantityPanel : MonoBehaviour
{
    /// <summary>
    /// Groups the inspector references for up to three ingredient slots and the gold label; slot
    /// order follows the order of the recipe's first three ingredients.
    /// </summary>
    [Serializable]
    public class RecipeContainer
    {
        public Image firstItemImage;
        public Text firstItemQuantity;
        public Image secondItemImage;
        public Text secondItemQuantity;
        public Image thirdItemImage;
        public Text thirdItemQuantity;
        public Text goldCost;
    }

    #region Public fields

    /// <summary>
    /// Static, so it is shared by every panel instance and raised on every quantity change,
    /// including the reset during Show; the panel is passed so subscribers can tell instances
    /// apart.
    /// </summary>
    public static Action<ShoperQuantityPanel, int> OnQuantityChanged;
    [Header("Shoper Quantity")]
    public Text confirmationTiteText;

    public Text itemToCraftQuantityText;
    public Image itemToCraftImage;
    public Sprite emptySprite;

    [Space(10f)]
    public Color enabledColor;

    public Color disabledColor;
    public Color slotDisabledColor;

    public Image arrowUpImage;
    public Image arrowDownImage;
    public Image arrowRightImage;
    public Image arrowLeftImage;

    public Text plusFiveQuantityText;
    public Text minusFiveQuantityText;

    public AnimationCurve animationCurve;
    #endregion

    #region Private fields

    /// <summary>
    /// Upper bound for the quantity: computed by MaxItemsCanCraft for recipes, taken from the
    /// caller otherwise.
    /// </summary>
    private int maxItemsToCraft;
    private int unitaryCost;
    /// <summary>
    /// Quantity on display; OnMove keeps it within 1..maxItemsToCraft, and it starts at 0 when the
    /// cap is 0 or less.
    /// </summary>
    private int currentQuantity;
    public RecipeContainer recipeContainer;
    private Recipe recipeToCraft;
    private RecipeIngredient itemRequired1;
    private RecipeIngredient itemRequired2;
    private RecipeIngredient itemRequired3;
    /// <summary>
    /// Holds the non-null ingredients in slot order; RefreshRecipeIngredientsCosts reads per-craft
    /// amounts from it by index.
    /// </summary>
    private List<RecipeIngredient> _currentRecipeIngredients = new List<RecipeIngredient>();

    private Action<int> _acceptCallback;
    private Action _cancelCallback;
    private Localize _localization;
    private LocalizationParamsManager _localizationParams;
    private ItemMaster _itemToCraft;
    private SelectableEvents itemSelectable;

    /// <summary>
    /// Selection saved by Show and given back by Hide.
    /// </summary>
    private GameObject lastSelectedGO;

    private GameObject blackBackground;
    /// <summary>
    /// Last arrow bump tween, kept so the next bump can finish it before starting.
    /// </summary>
    private Tween arrowTween;

    /// <summary>
    /// When false, Hide does nothing, yet OnAccept and OnCancel still run their callbacks, so the
    /// panel stays open.
    /// </summary>
    public bool canHide = true;
    /// <summary>
    /// When false, OnMove ignores all input.
    /// </summary>
    public bool canMove = true;
    Color slotEnabledColor = Color.white;

    public void SetPanelBlack(GameObject blackPanel)
    {
        blackBackground = blackPanel;
    }

    #endregion

    #region Unity Functions

    #region Public Functions

    private void Awake()
    {
        // The title's parameter manager receives the item name as ITEM_NAME on each Show.
        _localization = confirmationTiteText.GetComponent<Localize>();
        _localizationParams = confirmationTiteText.GetComponent<LocalizationParamsManager>();

        // The item image is what gets selected while the panel is open, so its move and click
        // events drive quantity changes and acceptance.
        itemSelectable = itemToCraftImage.gameObject.GetOrAddComponent<SelectableEvents>();
        itemSelectable.OnMoveEvent += OnMove;
        itemSelectable.OnClickEvent += OnClick;

        _currentRecipeIngredients.Clear();
    }

    public void Show(Recipe recipe)
    {
        recipeToCraft = recipe;
        // Only the first three ingredients are used; a missing one is null, which hides its slot
        // in SetComponents and removes its limit in MaxItemsCanCraft.
        itemRequired1 = recipeToCraft.ingredients.Count <= 0 ? null : recipeToCraft.ingredients[0];
        itemRequired2 = recipeToCraft.ingredients.Count <= 1 ? null : recipeToCraft.ingredients[1];
        itemRequired3 = recipeToCraft.ingredients.Count <= 2 ? null : recipeToCraft.ingredients[2];
        
        unitaryCost = recipeToCraft.GetTotalCost();
        _localizationParams._Params.Clear();
        _localizationParams.SetParameterValue("ITEM_NAME", recipeToCraft.GetCraftedItem().displayName);
        // Must follow the ingredient assignments, which MaxItemsCanCraft reads, and precede
        // SetItemMasterToCraft, which picks the starting quantity from the cap.
        maxItemsToCraft = MaxItemsCanCraft();
        SetItemMasterToCraft(recipeToCraft.GetCraftedItem());


        // Canvas and backdrop turn on after 0.1 seconds, so IsActive stays false and clicks are
        // ignored in that interval; blackBackground is used here without a null check, so
        // SetPanelBlack must have run first.
        DOVirtual.DelayedCall(0.1f, () =>{
            Canvas canvas = gameObject.GetOrAddComponent<Canvas>();
            canvas.enabled = true;
            blackBackground.SetActive(true);
        });
        // Saved before moving selection to the item image so Hide can give focus back.
        lastSelectedGO = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(itemToCraftImage.gameObject);

        // Rebuilds layout at once so the new texts and sprites are sized before the panel appears.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.GetRectTransform());
    }

    /// <summary>
    /// This overload clears the recipe and ingredient fields from any earlier recipe Show, so no
    /// recipe costs are shown.
    /// </summary>
    public void Show(ItemMaster master, int maxQuantity)
    {
        recipeToCraft = null;
        itemRequired1 = null;
        itemRequired2 = null;
        itemRequired3 = null;
        _localizationParams._Params.Clear();
        _localizationParams.SetParameterValue("ITEM_NAME", master.displayName);
        // The cap comes straight from the caller here; with no recipe, every cost label shows 0.
        maxItemsToCraft = maxQuantity;
        SetItemMasterToCraft(master);

        DOVirtual.DelayedCall(0.1f, () =>{
            Canvas canvas = gameObject.GetOrAddComponent<Canvas>();
            canvas.enabled = true;
            blackBackground.SetActive(true);
        });
        lastSelectedGO = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(itemToCraftImage.gameObject);

        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.GetRectTransform());
    }

    public void Hide()
    {
        if (!canHide)
        {
            return;
        }

        // Hides by disabling the Canvas rather than the GameObject; IsActive reads this same flag.
        gameObject.GetOrAddComponent<Canvas>().enabled = false;
        EventSystem.current.SetSelectedGameObject(lastSelectedGO);

        if (blackBackground != null)
        {
            blackBackground.SetActive(false);
        }
    }

    #endregion

    #region Private Functions
    /// <summary>
    /// Starting quantity is 1, or 0 when the cap is 0 or less; at 0, OnAccept does nothing and all
    /// four arrows show disabled.
    /// </summary>
    private void SetItemMasterToCraft(ItemMaster itemToCraft)
    {
        itemToCraftImage.sprite = ItemDatabase.GetSprite(itemToCraft);
        _itemToCraft = itemToCraft;
        SetComponents(itemRequired1, itemRequired2, itemRequired3);

        ChangeQuantityToCraft(maxItemsToCraft <= 0 ? 0 : 1);
    }

    /// <summary>
    /// Each slot is faded instantly (duration 0) to full alpha with the ingredient's sprite when
    /// present, or to zero alpha when absent.
    /// </summary>
    private void SetComponents(RecipeIngredient c1, RecipeIngredient c2, RecipeIngredient c3)
    {
        _currentRecipeIngredients.Clear();

        if (c1 != null)
        {
            _currentRecipeIngredients.Add(c1);
            var componentSprite =
                ItemDatabase.GetSpriteByItemName(c1.GetRequiredItem().worldSpriteName);
            recipeContainer.firstItemImage.sprite = componentSprite;
            recipeContainer.firstItemImage.DOFade(1, 0);
        }
        else
        {
            recipeContainer.firstItemImage.DOFade(0, 0);
        }

        if (c2 != null)
        {
            _currentRecipeIngredients.Add(c2);
            var componentSprite =
                ItemDatabase.GetSpriteByItemName(c2.GetRequiredItem().worldSpriteName);
            recipeContainer.secondItemImage.sprite = componentSprite;
            recipeContainer.secondItemImage.DOFade(1, 0);
        }
        else
        {
            recipeContainer.secondItemImage.DOFade(0, 0);
        }

        if (c3 != null)
        {
            _currentRecipeIngredients.Add(c3);
            var componentSprite =
                ItemDatabase.GetSpriteByItemName(c3.GetRequiredItem().worldSpriteName);
            recipeContainer.thirdItemImage.sprite = componentSprite;
            recipeContainer.thirdItemImage.DOFade(1, 0);
        }
        else
        {
            recipeContainer.thirdItemImage.DOFade(0, 0);
        }

        OrganizeComponentSlots();
        RefreshRecipeIngredientsCosts();
    }

    private void RefreshRecipeIngredientsCosts()
    {
        // An item-only panel has no recipe, so every label shows 0.
        if (recipeToCraft == null)
        {
            recipeContainer.firstItemQuantity.text = "0";
            recipeContainer.secondItemQuantity.text = "0";
            recipeContainer.thirdItemQuantity.text = "0";
            recipeContainer.goldCost.text = "0";
            return;
        }

        string c1CostText = "0";
        string c2CostText = "0";
        string c3CostText = "0";
        // In the afternoon the gold cost is scaled by a configured modifier; at other times the
        // factor is 1.
        var goldModifier = TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon ? Constants.GetFloat("witchAfternoonGoldModifier") : 1;
        // The cast truncates: total cost 7, modifier 1.5 and quantity 3 give 31.5, shown as 31.
        var goldCostTotal = (int)(recipeToCraft.GetTotalCost() * goldModifier * currentQuantity);
        
        if (_currentRecipeIngredients.Count > 0)
        {
            // Per-craft amount times quantity: 2 needed per item at quantity 4 shows 8.
            var c1Cost = _currentRecipeIngredients[0].quantity * currentQuantity;
            c1CostText = c1Cost.ToString();
        }

        if (_currentRecipeIngredients.Count > 1)
        {
            var c2Cost = _currentRecipeIngredients[1].quantity * currentQuantity;
            c2CostText = c2Cost.ToString();
        }

        if (_currentRecipeIngredients.Count > 2)
        {
            var c3Cost = _currentRecipeIngredients[2].quantity * currentQuantity;
            c3CostText = c3Cost.ToString();
        }

        recipeContainer.firstItemQuantity.text = c1CostText;
        recipeContainer.secondItemQuantity.text = c2CostText;
        recipeContainer.thirdItemQuantity.text = c3CostText;
        recipeContainer.goldCost.text = goldCostTotal.ToString();
    }

    private void OrganizeComponentSlots()
    {
        var itemComponent1 = itemRequired1 != null;
        var itemComponent2 = itemRequired2 != null;
        var itemComponent3 = itemRequired3 != null;
    }

    private void SetComponentQuantities(int quantity)
    {
    }


    /// <summary>
    /// Single path for every quantity change, keeping the label, arrow colors, costs and the static
    /// event in step with currentQuantity.
    /// </summary>
    private void ChangeQuantityToCraft(int newQuantity)
    {
        currentQuantity = newQuantity;
        itemToCraftQuantityText.text = newQuantity.ToString();
        SetComponentQuantities(newQuantity);
        SetArrowsImages();
        RefreshRecipeIngredientsCosts();

        if (OnQuantityChanged != null)
            OnQuantityChanged(this, newQuantity);
    }

    private void SetArrowsImages()
    {
        // Down and left dim at 1 or below, up and right at the cap or above; with quantity 1 and
        // cap 1 all four are dimmed.
        arrowDownImage.color = currentQuantity <= 1 ? disabledColor : enabledColor;
        arrowLeftImage.color = currentQuantity <= 1 ? disabledColor : enabledColor;
        arrowUpImage.color = currentQuantity >= maxItemsToCraft ? disabledColor : enabledColor;
        arrowRightImage.color = currentQuantity >= maxItemsToCraft ? disabledColor : enabledColor;

        // The +5 and -5 labels copy the horizontal arrows' colors.
        minusFiveQuantityText.color = arrowLeftImage.color;
        plusFiveQuantityText.color = arrowRightImage.color;
    }

    public void SetAcceptCallback(Action<int> callback)
    {
        _acceptCallback = callback;
    }

    public void SetCancelCallback(Action callback)
    {
        _cancelCallback = callback;
    }

    #endregion

    #region Event Functions

    public void OnAccept()
    {
        // A quantity of 0, the start value when nothing can be made, blocks acceptance.
        if (currentQuantity > 0)
        {
            // Hide runs first, so the earlier selection is restored before the callback receives
            // the quantity.
            Hide();

            if (_acceptCallback != null)
                _acceptCallback(currentQuantity);
        }
    }

    public void OnCancel()
    {
        Hide();

        if (_cancelCallback != null)
            _cancelCallback();
    }

    public bool IsActive()
    {
        // GetOrAddComponent adds a Canvas if none exists; the panel counts as active while that
        // Canvas is enabled.
        return gameObject.GetOrAddComponent<Canvas>().enabled;
    }
    #endregion

    #region OnButton Events

    private void OnMove(Vector2 dir)
    {
        if (!canMove)
        {
            return;
        }

        // Vertical input is checked first, so a diagonal move counts as a step of one; horizontal
        // moves step by five.
        if (dir.y > 0)
        {
            if (currentQuantity < maxItemsToCraft)
            {
                ChangeQuantityToCraft(currentQuantity + 1);
                PlayArrowAnimation(arrowUpImage.GetRectTransform(), false, true);
            }
        }
        else if (dir.y < 0)
        {
            if (currentQuantity > 1)
            {
                ChangeQuantityToCraft(currentQuantity - 1);
                PlayArrowAnimation(arrowDownImage.GetRectTransform(), false, false);
            }
        }
        else if (dir.x > 0)
        {
            if (currentQuantity < maxItemsToCraft)
            {
                // Clamped to the cap: at 97 with cap 99, moving right gives 99.
                ChangeQuantityToCraft(Mathf.Min(currentQuantity + 5, maxItemsToCraft));
                PlayArrowAnimation(arrowRightImage.GetRectTransform(), true, true);
            }
        }
        else if (dir.x < 0)
        {
            if (currentQuantity > 1)
            {
                // Clamped to 1: at 3, moving left gives 1 instead of -2.
                ChangeQuantityToCraft(Mathf.Max(1, currentQuantity - 5));
                PlayArrowAnimation(arrowLeftImage.GetRectTransform(), true, false);
            }
        }

        SetArrowsImages();
    }
    #endregion

    #endregion

    /// <summary>
    /// Returns the smallest of 99, what each present ingredient allows and what the hero's gold
    /// allows. Each ingredient limit is owned count divided by per-craft amount with integer
    /// division: owning 7 with 2 needed allows 3. recipeToCraft must be set, because its total cost
    /// is read.
    /// </summary>
    public int MaxItemsCanCraft()
    {
        int itemsToCraft = 0;
        const int defaultQuantity = 99;
        int maxItemsFromItem1 = defaultQuantity;
        int maxItemsFromItem2 = defaultQuantity;
        int maxItemsFromItem3 = defaultQuantity;
        int[] possibleQuantities = new int[5];

        if (itemRequired1 != null)
        {
            maxItemsFromItem1 = itemRequired1.GetIngredientCount() / itemRequired1.quantity;
        }

        if (itemRequired2 != null)
        {
            maxItemsFromItem2 = itemRequired2.GetIngredientCount() / itemRequired2.quantity;
        }

        if (itemRequired3 != null)
        {
            maxItemsFromItem3 = itemRequired3.GetIngredientCount() / itemRequired3.quantity;
        }

        // The gold is cast to int before integer division by the total cost: 59.9 gold and cost 20
        // give 59 / 20 = 2.
        int maxItemsPlayerGold = (int)(float)HeroMerchant.Instance.heroMerchantStats.gold.Value / recipeToCraft.GetTotalCost();

        possibleQuantities[0] = defaultQuantity;
        possibleQuantities[1] = maxItemsFromItem1;
        possibleQuantities[2] = maxItemsFromItem2;
        possibleQuantities[3] = maxItemsFromItem3;
        possibleQuantities[4] = maxItemsPlayerGold;

        // With the example limits 99, 3, 99, 99 and 2, the result is 2.
        itemsToCraft = Mathf.Min(possibleQuantities);

        return Mathf.Min(itemsToCraft, defaultQuantity);
    }

    #region Private functions

    private void PlayArrowAnimation(RectTransform arrow, bool horizontal, bool positive)
    {
        // Kill(true) completes the running tween first, so its relative offset is fully applied
        // before the next bump starts from there.
        arrowTween.Kill(true);

        if (horizontal)
        {
            if (positive)
            {
                // SetUpdate(true) runs on unscaled time, so the bump plays even at Time.timeScale
                // 0; SetRelative moves 1.5 units from the current anchored position, shaped by
                // animationCurve.
                arrowTween = arrow.DOAnchorPosX(1.5f, .2f)
                    .SetUpdate(true).SetRelative(true).SetEase(animationCurve);
            }
            else
            {
                arrowTween = arrow.DOAnchorPosX(-1.5f, .2f)
                    .SetUpdate(true).SetRelative(true).SetEase(animationCurve);
            }
        }
        else
        {
            if (positive)
            {
                arrowTween = arrow.DOAnchorPosY(1.5f, .2f)
                    .SetUpdate(true).SetRelative(true).SetEase(animationCurve);
            }
            else
            {
                arrowTween = arrow.DOAnchorPosY(-1.5f, .2f)
                    .SetUpdate(true).SetRelative(true).SetEase(animationCurve);
            }
        }
    }

    #endregion

    private void OnClick()
    {
        // Clicks are ignored until the delayed Canvas enable in Show has run.
        if (IsActive())
        {
            OnAccept();
        }
    }
}
