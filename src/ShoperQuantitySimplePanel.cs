/*
 * Lets the player choose a quantity for an item, from 1 up to a cap given by the caller, with no
 * recipe or cost display, and returns it through the accept callback. Show sets the cap and
 * starting quantity, shows the item sprite, and enables the Canvas after a short delay. Move
 * events from the SelectableEvents on the item image change the quantity through
 * ChangeQuantityToCraft, which updates the label, arrow colors and the static OnQuantityChanged
 * event. A click accepts; Hide disables the Canvas and restores the earlier selection.
 * SetPanelBlack must be called before Show.
 */
using System;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShoperQuantitySimplePanel : MonoBehaviour
{
    #region Public fields

    /// <summary>
    /// Shared by all instances and raised on each quantity change, including the one made in Show.
    /// </summary>
    public static Action<ShoperQuantitySimplePanel, int> OnQuantityChanged;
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
    /// Cap set by Show; MaxItemsCanCraft returns it unchanged.
    /// </summary>
    private int maxItemsToCraft;
    private int unitaryCost;
    private int currentQuantity;

    private Action<int> _acceptCallback;
    private Action _cancelCallback;
    private Localize _localization;
    private LocalizationParamsManager _localizationParams;
    private ItemMaster _itemToCraft;
    private SelectableEvents itemSelectable;

    private GameObject lastSelectedGO;

    private GameObject blackBackground;
    private Tween arrowTween;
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
        _localization = confirmationTiteText.GetComponent<Localize>();
        _localizationParams = confirmationTiteText.GetComponent<LocalizationParamsManager>();

        // The item image holds the selection while the panel is open, so its move and click events
        // drive the panel.
        itemSelectable = itemToCraftImage.gameObject.GetOrAddComponent<SelectableEvents>();
        itemSelectable.OnMoveEvent += OnMove;
        itemSelectable.OnClickEvent += OnClick;
    }
    
    public void Show(ItemMaster master, int maxQuantity)
    {
        _localizationParams._Params.Clear();
        _localizationParams.SetParameterValue("ITEM_NAME", master.displayName);
        maxItemsToCraft = maxQuantity;
        // Min(1, cap) gives 1 for any positive cap and the cap itself otherwise, so a cap of 0
        // starts at 0 and OnAccept refuses. This runs before SetItemMasterToCraft, so
        // OnQuantityChanged listeners still see the previous sprite and _itemToCraft.
        ChangeQuantityToCraft(Mathf.Min(1, maxQuantity));
        SetItemMasterToCraft(master);

        // Canvas and backdrop turn on after 0.1 seconds, and IsActive is false until then;
        // blackBackground is used here without a null check.
        DOVirtual.DelayedCall(0.1f, () =>{
            Canvas canvas = gameObject.GetOrAddComponent<Canvas>();
            canvas.enabled = true;
            blackBackground.SetActive(true);
        });
        // Saved so Hide can restore focus.
        lastSelectedGO = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(itemToCraftImage.gameObject);

        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.GetRectTransform());
    }

    public void Hide()
    {
        // Unlike ShoperQuantityPanel there is no canHide guard here, so Hide always closes the
        // panel.
        gameObject.GetOrAddComponent<Canvas>().enabled = false;
        EventSystem.current.SetSelectedGameObject(lastSelectedGO);

        if (blackBackground != null)
        {
            blackBackground.SetActive(false);
        }
    }

    #endregion

    #region Private Functions
    private void SetItemMasterToCraft(ItemMaster itemToCraft)
    {
        itemToCraftImage.sprite = ItemDatabase.GetSprite(itemToCraft);
        _itemToCraft = itemToCraft;
    }

    private void ChangeQuantityToCraft(int newQuantity)
    {
        currentQuantity = newQuantity;
        itemToCraftQuantityText.text = newQuantity.ToString();

        // Down and left dim at 1 or below, up and right at the cap or above.
        SetArrowsImages();

        if (OnQuantityChanged != null)
            OnQuantityChanged(this, newQuantity);
    }

    private void SetArrowsImages()
    {
        arrowDownImage.color = currentQuantity <= 1 ? disabledColor : enabledColor;
        arrowLeftImage.color = currentQuantity <= 1 ? disabledColor : enabledColor;
        arrowUpImage.color = currentQuantity >= maxItemsToCraft ? disabledColor : enabledColor;
        arrowRightImage.color = currentQuantity >= maxItemsToCraft ? disabledColor : enabledColor;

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
        // A quantity of 0 or below blocks acceptance.
        if (currentQuantity > 0)
        {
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
        return gameObject.GetOrAddComponent<Canvas>().enabled;
    }
    #endregion

    #region OnButton Events

    /// <summary>
    /// There is no canMove check, so input is always handled. Vertical is checked first and steps
    /// by one; horizontal steps by five, so at 4 with cap 6, right gives 6 and left gives 1.
    /// </summary>
    private void OnMove(Vector2 dir)
    {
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
                ChangeQuantityToCraft(Mathf.Min(currentQuantity + 5, maxItemsToCraft));
                PlayArrowAnimation(arrowRightImage.GetRectTransform(), true, true);
            }
        }
        else if (dir.x < 0)
        {
            if (currentQuantity > 1)
            {
                ChangeQuantityToCraft(Mathf.Max(1, currentQuantity - 5));
                PlayArrowAnimation(arrowLeftImage.GetRectTransform(), true, false);
            }
        }

        SetArrowsImages();
    }
    #endregion

    #endregion

   public int MaxItemsCanCraft()
   {
       return maxItemsToCraft;
   }

    #region Private functions

    private void PlayArrowAnimation(RectTransform arrow, bool horizontal, bool positive)
    {
        // Completes the previous bump before starting the next; the tweens use unscaled time and
        // move 1.5 units from the current position.
        arrowTween.Kill(true);

        if (horizontal)
        {
            if (positive)
            {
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
        // Ignores clicks until the delayed Canvas enable has run.
        if (IsActive())
        {
            OnAccept();
        }
    }
}
