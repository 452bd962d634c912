/*
 * Inventory book pages linked as a left/right chain that the player pages through with the
 * triggers, with a carousel indicator and half-book images that appear when a neighbour exists and
 * preview the selected item. Opening a page directly rebuilds the back links, records that page as
 * the shared initial page and numbers every page from the leftmost. Paging gives the target a
 * nonzero Animator integer From, so that rebuild is skipped, and a panel-change listener resets
 * From to 0 once another panel takes over.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class SideInventoryPanelContainer : InventoryPanel
{
    #region Attributes

    [Header("Side Inventory Panel Conatiner")]
    public SideInventoryPanelContainer left;
    public Animator animatorLeftHalfBook;
    public Image imageLeftHalfBookItem;

    [Space]
    public SideInventoryPanelContainer right;
    public Animator animatorRightHalfBook;
    public Image imageRightHalfBookItem;

    [Space]
    public Sprite spriteCarouselOn;
    public Sprite spriteCarouselOff;

    [TermsPopup("")]
    public string panelName;

    /// <summary>
    /// This is static, so one initial page is shared by all containers: the page last opened
    /// directly.
    /// </summary>
    private static SideInventoryPanelContainer _initial;
    public static SideInventoryPanelContainer Initial
    {
        get { return _initial; }
        set { _initial = value; }
    }

    protected GameObject _selectedGameObject;
    /// <summary>
    /// Position in the chain counted from the leftmost page; it is set on every page during a
    /// direct open.
    /// </summary>
    protected int _carouselIndex;
    /// <summary>
    /// From is 0 after Awake or a reset, and 1 or -1 when the page is paged in from a neighbour.
    /// </summary>
    protected bool IsOpeningFromSide { get { return animator.GetInteger("From") != 0; } }

    #endregion

    #region Methods

    protected override void Awake()
    {
        animator.SetInteger("From", 0);
    }

    public virtual void Show()
    {
        this.Enable();

        // Restores the selection this page had when it was paged away from, then forgets it.
        if (_selectedGameObject)
        {
            EventSystem.current.SetSelectedGameObject(_selectedGameObject);
            _selectedGameObject = null;
        }
    }

    public virtual void Hide()
    {
        this.Disable();
    }

    public override void Enable()
    {
        base.Enable();

        var showCarousel = false;
        if (!IsOpeningFromSide)
        {
            // Makes the neighbour links two-way so the walks below can run in both directions.
            if (this.left)
            {
                this.left.right = this;
            }
            if (this.right)
            {
                this.right.left = this;
            }

            var carouselOnSprites = new List<Sprite>();
            var carouselOffSprites = new List<Sprite>();
            var panelNames = new List<string>();

            _initial = this;
            SideInventoryPanelContainer leftMost = this;
            // Stops at the first page with no left link, so the left links must not form a loop.
            while (leftMost.left)
            {
                leftMost = leftMost.left;
            }

            var carouselIndexer = 0;
            // Example: pages A, B, C opened at B get indices 0, 1, 2, and B becomes the initial
            // page. Only pages with both sprites add carousel entries, and only when this page has
            // both sprites too.
            for (var sideInventoryPanel = leftMost; sideInventoryPanel != null; sideInventoryPanel = sideInventoryPanel.right)
            {
                if (sideInventoryPanel.spriteCarouselOn && sideInventoryPanel.spriteCarouselOff &&
                    spriteCarouselOn && spriteCarouselOff)
                {
                    carouselOnSprites.Add(sideInventoryPanel.spriteCarouselOn);
                    carouselOffSprites.Add(sideInventoryPanel.spriteCarouselOff);
                    panelNames.Add(sideInventoryPanel.panelName);
                }
                sideInventoryPanel._carouselIndex = carouselIndexer;
                ++carouselIndexer;
            }

            // The two lists are filled together, so their counts match; the carousel is built only
            // if there is at least one entry, and is otherwise cleared with nulls.
            if (carouselOnSprites.Count == carouselOffSprites.Count && carouselOnSprites.Count > 0)
            {
                SidePanelCarousel.Init(carouselOnSprites.ToArray(),
                    carouselOffSprites.ToArray(),
                    panelNames.ToArray());
                showCarousel = true;
            }
            else
            {
                SidePanelCarousel.Init(null, null, null);
            }
        }

        // On a side opening no rebuild runs, the stored index is reused and false is passed.
        SidePanelCarousel.Show(_carouselIndex, showCarousel);

        if (animatorLeftHalfBook)
        {
            // The neighbour reference converts to bool, so each half book shows only when that
            // neighbour exists.
            animatorLeftHalfBook.SetBool("Show", left);
        }
        if (animatorRightHalfBook)
        {
            animatorRightHalfBook.SetBool("Show", right);
        }
               
        GUIManager.Instance.currentInventory = this;
        GUIManager.OnPanelChange += this.GUIManager_OnPanelChange;
    }

    public void ScrollFromLeft()
    {
        animator.SetInteger("From", 1);
    }

    public void ScrollFromRight()
    {
        animator.SetInteger("From", -1);
    }

    public override void Disable()
    {
        base.Disable();

        if (animatorLeftHalfBook)
        {
            animatorLeftHalfBook.SetBool("Show", false);
        }
        if (animatorRightHalfBook)
        {
            animatorRightHalfBook.SetBool("Show", false);
        }
    }

    private void GUIManager_OnPanelChange(Panel obj)
    {
        // A null panel hides the carousel, and it still counts as another panel below.
        if (obj == null)
            SidePanelCarousel.Hide();

        if (obj != this)
        {
            // After 0.1 s of unscaled time, From returns to 0, so the next opening of this page
            // counts as direct.
            DG.Tweening.DOVirtual.DelayedCall(0.1f, () => animator.SetInteger("From", 0), true);
            GUIManager.OnPanelChange -= this.GUIManager_OnPanelChange;
        }        
    }

    public override bool OnLeftTriggerChange(float lastValue)
    {
        // Pages only when the trigger value is exactly 0, no utility slot is busy and a left page
        // exists; otherwise returns false.
        if (base.OnLeftTriggerChange(lastValue) && lastValue == 0)
        {
            if (utilitySlots.TrueForAll(x => !x.IsBusy))
            {
                if (this.left)
                {
                    SwipeToLeftPanel();
                    return true;
                }
            }
        }
        return false;
    }

    private void SwipeToLeftPanel()
    {
        // Saved on the page being left, so Show restores it when the player returns here.
        _selectedGameObject = EventSystem.current.currentSelectedGameObject;
        
        PlayNotebookPageSound();
        // Order matters: both animators get a nonzero From before the target's Show runs Enable,
        // which then skips the chain rebuild.
        ScrollFromLeft();
        this.Hide();
        this.left.ScrollFromRight();

        this.left.Show();

        if (InventorySlotGUI.swapItem)
        {
            InventorySlotGUI.CancelSwap();
        }
    }

    public override bool OnRightTriggerChange(float lastValue)
    {
        if (base.OnLeftTriggerChange(lastValue) && lastValue == 0)
        {
            if (utilitySlots.TrueForAll(x => !x.IsBusy))
            {
                if (this.right)
                {
                    SwipeToRightPanel();
                    return true;
                }
            }
        }
        return false;
    }

    private void SwipeToRightPanel()
    {
        _selectedGameObject = EventSystem.current.currentSelectedGameObject;

        PlayNotebookPageSound();       
        ScrollFromRight();
        this.Hide();
        this.right.ScrollFromLeft();

        this.right.Show();

        if (InventorySlotGUI.swapItem)
        {
            InventorySlotGUI.CancelSwap();
        }
    }

    public override bool OnBButtonPressed()
    {
        // Only the initial page uses the default B behaviour; other pages use B to step back
        // toward it.
        if (this == _initial)
        {
            return base.OnBButtonPressed();
        }
        else if (_isActive && receiveInput && !blockInput)
        {
            if (this.left)
            {
                // Example: with the initial index at 1 and this page at 3, B pages left to 2, and
                // a second press reaches 1.
                if (_initial._carouselIndex < _carouselIndex)
                {
                    SwipeToLeftPanel();
                    return true;
                }
            }
            if (this.right)
            {
                if (_initial._carouselIndex > _carouselIndex)
                {
                    SwipeToRightPanel();
                    return true;
                }
            }
        }
        return false;
    }

    protected override void OnInventorySlotSelected(InventorySlotGUI itemStack)
    {
        base.OnInventorySlotSelected(itemStack);

        // The preview is shown when the slot holds a stack whose effect is absent or has an action
        // other than UknownAction.
        var sprite = itemStack.itemStack != null &&
            (!itemStack.itemStack.effect || (itemStack.itemStack.effect && !(itemStack.itemStack.effect.GetAction() is UknownAction)));
        if (sprite && GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus)
        {
            // In New Game Plus, the item's master also needs a plusLevel of at least 1.
            sprite &= itemStack.itemStack.master.plusLevel >= 1;
        }
        if (sprite)
        {
            ShowSpriteOnHalfBooks(ItemDatabase.GetSprite(itemStack.item));
        }
        else
        {
            HideSpriteOnHalfBooks();
        }
    }

    protected void ShowSpriteOnHalfBooks(Sprite sprite)
    {
        if (imageLeftHalfBookItem)
        {
            imageLeftHalfBookItem.overrideSprite = sprite;
        }
        if (imageRightHalfBookItem)
        {
            imageRightHalfBookItem.overrideSprite = sprite;
        }
        if (animatorLeftHalfBook && imageLeftHalfBookItem)
        {
            animatorLeftHalfBook.SetBool("HasItem", true);
        }
        if (animatorRightHalfBook && imageRightHalfBookItem)
        {
            animatorRightHalfBook.SetBool("HasItem", true);
        }
    }

    /// <summary>
    /// Only clears the HasItem flags; the override sprites stay set.
    /// </summary>
    protected void HideSpriteOnHalfBooks()
    {
        if (animatorLeftHalfBook && imageLeftHalfBookItem)
        {
            animatorLeftHalfBook.SetBool("HasItem", false);
        }
        if (animatorRightHalfBook && imageRightHalfBookItem)
        {
            animatorRightHalfBook.SetBool("HasItem", false);
        }
    }

    public override void OnInventorySlotPicked(InventorySlotGUI slot)
    {
        base.OnInventorySlotPicked(slot);

        if (animatorLeftHalfBook && imageLeftHalfBookItem)
        {
            animatorLeftHalfBook.SetBool("HasItem", false);
        }
        if (animatorRightHalfBook && imageRightHalfBookItem)
        {
            animatorRightHalfBook.SetBool("HasItem", false);
        }
    }

    public override void OnInventorySlotSwap(InventorySlotGUI origin, InventorySlotGUI destination)
    {
        base.OnInventorySlotSwap(origin, destination);
        var destinationItem = destination.itemStack != null;
        var effect = destinationItem && destination.itemStack.effect;
        var informedEffect = destinationItem && effect && !(destination.itemStack.effect.GetAction() is UknownAction);
        var plusMode = GameManager.Instance.currentGameSlot.gameType == GameSlot.GameType.NewGamePlus;
        // Unlike selection, outside New Game Plus the item here also needs plusLevel 0; in New
        // Game Plus it needs at least 1.
        var enablePlusMode = destinationItem && ((!plusMode && destination.itemStack.master.plusLevel == 0) || (plusMode && destination.itemStack.master.plusLevel >= 1));
        if (destinationItem && ((!effect || (effect && informedEffect)) && enablePlusMode))
        {
            ShowSpriteOnHalfBooks(ItemDatabase.GetSprite(destination.item));
        }
        else
        {
            HideSpriteOnHalfBooks();
        }
    }

    public void PlayNotebookPageSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("gui_inventory_notebook_section");
    }

    #endregion
}
