/*
 * Shows the end-of-shop results as a paused overlay with a shop tab and a popularity tab. Enable
 * pauses the game, builds both tabs, shows the shop tab and fades the panel in, and input is
 * accepted only once that fade ends. Accept or back first scrolls the current tab to its bottom,
 * and a press made at the bottom closes the panel. The bumpers cross-fade to the other tab, and
 * Disable hands back to the shop, unpauses and destroys the built rows after fading out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using I2.Loc;

public class ShopResultsPanel : Panel 
{
    [Space(10), Header("Internal UI")]
    public ShopResultsShopTab shopTab;
    public ShopResultsPopularityTab popularityTab;
    [Space(10), Header("Buttons id")]
    public Localize localizeButtonAccept;
    [TermsPopup] public string I2ButtonSkip;
    [TermsPopup] public string I2ButtonClose;


    [Space(10), Header("Settings")]
    public bool talkingWithHelper = false;
    [Space(10), Header("Scroll")]
    public float scrollSpeed = 5;

    private Tween _canvasTween;
    private CanvasGroup _canvasGroup;
    /// <summary>
    /// Receives scroll input and label checks; SwitchTab changes it only after its animation ends.
    /// </summary>
    private ShopResultsTab _currentTab;

    #region Base panel controls
    public override void Init()
    {
        base.Init();

        // The fade group sits on Content, so the whole panel starts invisible.
        _canvasGroup = Content.GetOrAddComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;
    }
    public override void Enable()
    {
        base.Enable();

        // Pausing the game before the rest of the calculations
        GameManager.Instance.PauseGame();

        // Perform the initializations
        shopTab.Init();
        // The popularity tab calls ResetShopThisRunStatistics at the end of its Init, so the shop
        // tab reads the run statistics before that reset.
        popularityTab.Init();

        // Show the default tab
        shopTab.Enable();
        popularityTab.Disable();
        _currentTab = shopTab;
        _currentTab.canvasGroup.DOFade(1, 0.2f).SetUpdate(true);

        // Hide all possible HUDS
        HUDManager.Instance.HideAllHUDSExceptMoney();

        // SetUpdate(true) runs the fade on unscaled time; receiveInput stays false until it ends,
        // so presses during the fade-in are ignored.
        _canvasTween = _canvasGroup.DOFade(1, 0.2f).SetUpdate(true)
            .OnComplete(delegate
            {
                receiveInput = true;
            });

        // The text changes when we have scrolled to the bottom
        ForceRebuildOnLocalize(localizeButtonAccept.GetRectTransform());
    }
    public override void Disable()
    {
        base.Disable();

        if(!talkingWithHelper)
        {
            // Proceed with the shop close
            ShopManager.Instance.OnClosedResultPanel();
        }
        
        // Tweens
        receiveInput = false;
        // Global GUI input stays off until the fade-out ends and the rows are destroyed.
        GUIManager.Instance.input.Enabled = false;

        _canvasTween = _canvasGroup.DOFade(0, 0.2f).SetUpdate(true)
            .OnComplete(delegate
            {
                // Remove the created objects automatically
                shopTab.DestroyCreatedItems();
                popularityTab.DestroyCreatedItems();

                GUIManager.Instance.input.Enabled = true;
            });
        
        // Target 1 returns the content to the top, so the tab opens scrolled up next time.
        _currentTab.Scroll(1, scrollSpeed * 10);
        _currentTab.canvasGroup.DOFade(1, 0.2f);

        // Unpause the game
        GameManager.Instance.UnpauseGame();

        // Show the huds again
        HUDManager.Instance.ShowAll(false);

        // Delete shop statistics
        HeroStatistics.Instance.ResetShopThisRunStatistics();
    }
    #endregion

    #region Input
    public override bool OnAButtonPressed(bool repeated = false)
    {
        // Held (repeated) presses are ignored, so holding A cannot skip and then close at once.
        if(!repeated && base.OnAButtonPressed(repeated))
        {
            ScrollOrDisable();
            return true;
        }

        return false;
    }
    public override bool OnBButtonPressed()
    {
        if(base.OnBButtonPressed())
        {
            ScrollOrDisable();
            return true;
        }

        return false;
    }
    public override bool OnLeftStickMove(Vector2 direction)
    {
        if(base.OnLeftStickMove(direction))
        {
            // Releasing the stick stops the scroll tween where it is, then refreshes the label.
            if(direction.y == 0)
            {
                // Stop the scroll tweening to manual mode
                _currentTab.StopScroll();

                CheckIfAtBottom();
            }
            else if(!_currentTab.IsScrolling)
            {
                // Mathf.Sign gives 1 or -1, so up maps to 2 and down to 0; Scroll's Lerp clamps 2
                // to 1, giving top for up and bottom for down.
                float normalizedPos = Mathf.Sign(direction.y) + 1;
                _currentTab.Scroll(normalizedPos, scrollSpeed).OnUpdate(CheckIfAtBottom);
            }
            


            return true;
        }

        return false;
    }
    public override bool OnRightBumperButtonPressed()
    {
        if(base.OnRightBumperButtonPressed())
        {
            SwitchTab(1);

            return true;
        }

        return false;
    }
    public override bool OnLeftBumperButtonPressed()
    {
        if(base.OnLeftBumperButtonPressed())
        {
            SwitchTab(-1);

            return true;
        }

        return false;
    }
    #endregion

    #region Tab functions
    private void CheckIfAtBottom()
    {
        CheckIfAtBottom(_currentTab);
    }
    /// <summary>
    /// Uses the close term once the tab counts as at the bottom, the skip term otherwise, and
    /// rebuilds the button layout for the new text.
    /// </summary>
    private void CheckIfAtBottom(ShopResultsTab tab)
    {
        string term = I2ButtonSkip;

        if(tab.IsAtBottom()) term = I2ButtonClose;

        localizeButtonAccept.SetTerm(term);
        ForceRebuildOnLocalize(localizeButtonAccept.GetRectTransform());
    }

    /// <summary>
    /// Scrolls to the bottom at ten times stick speed and relabels on arrival; if already at the
    /// bottom, stops scrolling and closes the panel.
    /// </summary>
    private void ScrollOrDisable()
    {
        if(!_currentTab.IsAtBottom())
        {
            localizeButtonAccept.SetTerm(I2ButtonSkip);
            _currentTab.Scroll(0, scrollSpeed * 10).OnComplete(CheckIfAtBottom);
        }
        else
        {
            _currentTab.StopScroll();

            GUIManager.Instance.DisableCurrentPanel();
        }
    }
    #endregion

    /// <summary>
    /// With only two tabs the next one is always the other; dir only picks the slide direction.
    /// </summary>
    private void SwitchTab(int dir)
    {
        ShopResultsTab nextTab = popularityTab;

        if(_currentTab == popularityTab)
            nextTab = shopTab;

        // Initialize the tab
        nextTab.scroll.content.anchoredPosition = new Vector2(0, 0);
        nextTab.Enable();
        CheckIfAtBottom(nextTab);

        RectTransform currentTabRect = _currentTab.GetRectTransform();
        RectTransform nextTabRect = nextTab.GetRectTransform();

        // Set the next tab as the top one
        nextTabRect.SetAsLastSibling();

        // Performing the lateral fade with a delay
        blockInput = true;
        
        // Destroy the scroll previous tween if it exists
        _currentTab.scroll.content.DOKill(false);

        // Tween creating with its own callback
        DOVirtual.DelayedCall(0.1f, () =>
        {
            // With From(), dir 1 starts the current tab 15 units left and the next 15 units right,
            // each easing back to its own X over 0.4 s.
            currentTabRect.DOAnchorPosX(15 * -Mathf.Sign(dir), 0.4f, false).SetUpdate(true).From();
            nextTabRect.DOAnchorPosX(15 * Mathf.Sign(dir), 0.4f, false).SetUpdate(true).From();

            _currentTab.canvasGroup.DOFade(0, 0.15f).SetEase(Ease.OutCubic).SetDelay(0.1f).SetUpdate(true).OnComplete(() =>
            {
                _currentTab.scroll.normalizedPosition = Vector2.up;
            });
            
            nextTab.canvasGroup.DOFade(1, 0.15f).SetUpdate(true).SetEase(Ease.OutCubic);

            // Execute after the animations have finished
            DOVirtual.DelayedCall(0.40f, () =>
            {
                // Runs 0.5 s after the switch began (0.1 s + 0.4 s); input stays blocked until
                // here.
                blockInput = false;

                // Set the next tab
                _currentTab.Disable();
                _currentTab = nextTab;
            }, true);

        }, true).OnKill(() =>
        {
            // OnKill also fires when the delayed call completes, while _currentTab still refers to
            // the outgoing tab, so that tab is reset to its top.
            _currentTab.scroll.normalizedPosition = Vector2.up;
        });
    }

    public void ForceRebuildOnLocalize(RectTransform rectTrans)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTrans);
    }

    /// <summary>
    /// Context-menu helper that opens this panel from any state; if it is already open, it closes
    /// it and reopens it after 0.2 s, the fade-out length.
    /// </summary>
    [ContextMenu("TEST")]
    public void Test()
    {
        var heroStats = HeroStatistics.Instance;
        heroStats.ResetShopThisRunStatistics();
        List<ItemMaster> items = ItemDatabase.GetItems();

        CameraManager.Instance.nightFilter.SetFade(Random.value);

        if(!GUIManager.Instance.currentInventory)
        {
            GUIManager.Instance.GoToShopResultsPanel();
        }
        else if(GUIManager.Instance.currentInventory != this)
        {
            GUIManager.Instance.DisableCurrentPanel();
            GUIManager.Instance.GoToShopResultsPanel();
        }
        else
        {
            // Disable ourselves, we are enabled when we shouldnt be
            GUIManager.Instance.DisableCurrentPanel();
            DOVirtual.DelayedCall(0.2f, () =>
            {
                GUIManager.Instance.GoToShopResultsPanel();
            });
        }

        heroStats.ResetShopThisRunStatistics();
    }
}
