/*
 * Routes controller input each frame to whichever UI panel is open and keeps track of that panel,
 * plus an optional pop-up layered above it, as a scene-wide singleton. Each frame Update reads
 * every button once and hands the presses to the pop-up if there is one, otherwise to the current
 * panel. The GoTo methods find their panel among this object's children on first use and cache it,
 * check canOpenPanels and usually that no panel is open, then make it current and raise
 * OnPanelChange. If one of them runs while input is being dispatched, it sets
 * panelChangedDuringInput. A full-screen fade image, tweened with DOTween, drives the screen fades
 * and colour flashes, whose callbacks and events run in a fixed order.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using InControl;
using DarkTonic.MasterAudio;
using UnityEngine.EventSystems;
using Moonlighter.DLC.WandererDungeon;
using Moonlighter.DLC.WandererDungeon.Shop;
using Moonlighter.DLC.WandererDungeon.Town;

public class GUIManager : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Set by the first instance to wake. Any later copy destroys its own GameObject in Awake.
    /// </summary>
    public static GUIManager Instance;
    [Header("GUIManager")]
    public Panel currentInventory;
    /// <summary>
    /// Layered above currentInventory. It gets input first and is returned first by
    /// CurrentInventory and CurrentPanel, and HidePopUp clears it.
    /// </summary>
    public Panel currentPopUp;

    [Header("References")]
    public CreditsPanel creditsPanel;
    public Image fade;
    public HUDManager HUDSPanel;
    public DungeonLoadingPanel dungeonLoadingPanel;
    public DayAfternoonPanel dayAfternoonPanel;

    [SerializeField]
    [Header(" Panels")]
    private MinimapPanel minimapPanel;
    [SerializeField]
    private DungeonWelcomeScroll dungeonWelcomeScroll;
    /// <summary>
    /// These panels are not serialized; each is looked up with GetComponentInChildren the first
    /// time its GoTo method runs and then cached. If no child of that type exists, the field stays
    /// null and the search repeats on every call.
    /// </summary>
    private ShowcaseInventoryPanel showcaseInventoryPanel;
    private DecorativePanel decorativePanel;
    private FamiliarsPanel familiarsPanel;
    private HeroInventoryPanel heroInventoryPanel;
    private ChestInventoryPanel chestPanel;
    private SalesBoxInventoryPanel salesBoxPanel;
    private BlacksmithPanel blacksmithPanel;
    private WitchPanel witchPanel;
    private RivalPanel rivalPanel;
    private HawkerPanel hawkerPanel;
    private BankerPanel bankerPanel;
    private DungeonResultsPanel resultsPanel;
    private TownBoardPanel townboardPanel;
    private QuestPanel questPanel;
    private MinimapDetailPanel minimapDetailPanel;

    //Wanderer Dungeon
    private WandererDungeonLiftUnlockPanel liftUnlockPanel;
    private HagglePanel hagglePanel;
    private HagglerVisitorPanel hagglerVisitorPanel;
    private WandererHagglerPanel wandererHagglerPanel;
    private WandererShopperPanel wandererShopperPanel;
    private WandererWitchPanel wandererWitchPanel;
    private WandererDungeonLiftAccessPanel wandererDungeonLiftAccessPanel;

    [SerializeField]
    public PausePanel pausePanel;
    [SerializeField]
    private ShopResultsPanel shopResultsPanel;
    private DiagramPanel diagramPanel;
    [HideInInspector]
    public ButtonPlatformIconManager buttonPlatformManager;

    [HideInInspector]
    public OptionsPanel optionsPanel;
    [HideInInspector]
    public ImageConfirmationPanel imageConfirmationPanel;
    /// <summary>
    /// Set by a panel-switching method when inInput is true. The dispatch loop checks it after each
    /// handler and clears it together with inInput, so any further switch in the same frame no
    /// longer raises it.
    /// </summary>
    public bool panelChangedDuringInput;
    public bool inInput;
    /// <summary>
    /// While true, no handler runs. It is reset to false at the end of every Update pass, even when
    /// no panel is open, so it only suppresses input for the pass that sees it set.
    /// </summary>
    public bool preventInputPropagation;
    /// <summary>
    /// Lets the pause panel open even while canOpenPanels is false.
    /// </summary>
    public bool canOpenPause = true;
    public bool canOpenChests = true;
    /// <summary>
    /// Starts false, so no gated panel can open until AllowPanelChange has been called.
    /// </summary>
    public bool canOpenPanels;

    [Space()]
    public RectTransform content;
    public RectTransform dynamicBackground;
    public RectTransform dynamicForeground;

    [Space()]
    public GUIActions input;
    public ParticleSystem itemEffectTooltipParticles;
    
    /// <summary>
    /// The fade colour saved by the first Flash, which EndFlash restores.
    /// </summary>
    private Color lastColor;
    /// <summary>
    /// True from a Flash until its EndFlash. While set, a repeated Flash does not overwrite
    /// lastColor.
    /// </summary>
    private bool flashPending;

    #endregion Fields

    #region Properties

    public bool Fading
    {
        // Only an alpha strictly between 0 and 1 counts as fading. A fully black or fully clear
        // screen does not, so the panels gated on Fading can still open behind a fully opaque
        // fade.
        get { return fade.color.a > 0f && fade.color.a < 1f; }
    }

    public InventoryPanel CurrentInventory
    {
        // The pop-up wins whenever it is set. If it is not an InventoryPanel, the `as` cast yields
        // null and the getter does not fall back to currentInventory.
        get
        {
            // Unity's bool conversion treats a destroyed panel as absent, so it is skipped as if
            // it were null.
            if (this.currentPopUp) return currentPopUp as InventoryPanel;
            if (this.currentInventory) return currentInventory as InventoryPanel;

            return null;
        }
    }

    public Panel CurrentPanel
    {
        get
        {
            if (this.currentPopUp) return currentPopUp;
            if (this.currentInventory) return currentInventory;

            return null;
        }
    }

    #endregion Properties

    #region Event Handlers

    /// <summary>
    /// Raised after a FadeIn completes, before that call's own callback.
    /// </summary>
    public event System.Action OnFadeIn;
    /// <summary>
    /// Raised at the end of FadeBoth, and only when activeHUDOnFadeIn is true.
    /// </summary>
    public event System.Action OnFadeBoth;
    /// <summary>
    /// Raised when a FadeOut reaches full opacity, before that call's own callback.
    /// </summary>
    public event System.Action OnFadeOut;
    /// <summary>
    /// Static, so listeners need no instance. EnablePanel passes the current panel and DisablePanel
    /// passes null.
    /// </summary>
    public static event System.Action<Panel> OnPanelChange;

    #endregion Event Handlers

    #region Unity Callbacks
    /// <summary>
    /// Besides claiming the singleton, builds the GUI action set and wires the InControl UI module
    /// to it. Submit becomes submit, Action2 becomes cancel, and the global left stick drives UI
    /// navigation. InputActionsManager.Instance must already exist whenever the module is found.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (this != Instance)
        {
            Destroy(this.gameObject);
        }

        buttonPlatformManager = gameObject.GetComponent<ButtonPlatformIconManager>();

        input = new GUIActions();
        InControlInputModule module = FindObjectOfType<InControlInputModule>();
        if (module)
        {
            module.SubmitAction = input.Submit;
            module.CancelAction = input.Action2;
            module.MoveAction = InputActionsManager.Instance.actions.LeftStick;
        }
    }
    
    /// <summary>
    /// Calls Init on every Panel returned by FindObjectsOfType. By default that call returns only
    /// active objects, so panels that are inactive at this point are not initialised here.
    /// </summary>
    private void Start()
    {
        foreach (Panel panel in FindObjectsOfType<Panel>())
        {
            panel.Init();
        }
    }

    private void Update()
    {
        OnInControlInputProccessed();
    }
    #endregion Unity Callbacks

    #region UI Methods

    /// <summary>
    /// First handles the Select button as a toggle for the minimap detail view while in a dungeon
    /// whose culture is known. It then snapshots all GUI buttons and calls the matching handlers on
    /// the pop-up, or on the current panel if there is no pop-up.
    /// </summary>
    private void OnInControlInputProccessed()
    {
        if (this.minimapPanel != null)
        {
            // Applies only while the HUD minimap is showing or the detail panel is already the
            // current panel.
            if (minimapPanel.IsActive() || this.currentInventory == this.minimapDetailPanel)
            {
                if (DungeonManager.Instance && DungeonManager.Instance.culture != ItemMaster.Culture.Unknown)
                {
                    bool selectPressed = InputActionsManager.Instance.actions.ButtonSelect.WasPressed;
                    if (selectPressed)
                    {
                        if (canOpenPanels)
                        {
                            // Trace when the detail panel is not open: it opens only if
                            // canOpenPanels is true and no other panel is current, and the method
                            // returns either way. With canOpenPanels false, control falls to
                            // DisableMinimapDetailPanel, which returns early on the same flag, so
                            // the press does nothing. All other input is skipped that frame.
                            if (this.minimapDetailPanel == null || this.currentInventory != this.minimapDetailPanel)
                            {
                                if (currentInventory == null) GoToMinimapDetailPanel();
                                return;
                            }
                        }

                        DisableMinimapDetailPanel();
                        return;
                    }
                }
            }
        }

        // The pop-up takes priority over the main panel.
        Panel panel = this.currentPopUp ? this.currentPopUp : this.currentInventory;

        // Catches a panel that became inactive without this class knowing, unless an Enable call
        // is scheduled through Invoke. Only currentInventory is cleared, even when the inactive
        // panel is the pop-up, and the handlers below still run on `panel` this frame.
        if (panel != null && !panel.IsActive() && !panel.IsInvoking("Enable"))
        {
            this.currentInventory = null;
        }

        if (panel != null)
        {
            this.inInput = true;
            // Every button is read before any handler runs, so a handler that opens another panel
            // cannot change which presses count this frame.
            bool b = input.Action2.WasPressed;
            bool x = input.Action3.WasPressed;
            bool aRepeated = input.Action1.WasRepeated;
            // An auto-repeat of A counts as a press, and aRepeated is passed on so the panel can
            // tell the two apart.
            bool a = input.Action1.WasPressed || aRepeated;
            bool aReleased = input.Action1.WasReleased;
            bool y = input.Action4.WasPressed;
            bool r = input.RightBumper.WasPressed;
            bool l = input.LeftBumper.WasPressed;
            bool left = input.LeftStick.HasChanged;
            bool ls = input.ButtonLeftStick.WasPressed;
            bool right = input.RightStick.HasChanged;
            bool rightHeld = input.RightStick.IsPressed;
            bool tl = input.LeftTrigger.HasChanged;
            bool tr = input.RightTrigger.HasChanged;
            bool pad = input.DPad.HasChanged;
            bool start = input.ButtonStart.WasPressed;
            bool startReleased = input.ButtonStart.WasReleased;

            // any
            var any = b || x || a || y || r || l || left || right || tl || tr || pad;

            // The catch-all handler runs before the specific ones. Start, the left-stick click, a
            // held right stick and an A release are not part of `any`.
            if (any && !this.preventInputPropagation)
            {
                panel.OnAnyKeyPressed();
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }

            if (start && !this.preventInputPropagation)
            {
                panel.OnStartButtonPressed();
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }

            if (startReleased && !this.preventInputPropagation)
            {
                panel.OnStartButtonReleased();
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }

            if (b && !this.preventInputPropagation)
            {
                panel.OnBButtonPressed();
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (x && !this.preventInputPropagation)
            {
                panel.OnXButtonPressed();
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            // The A press and release handlers have no panelChangedDuringInput check, so inInput
            // stays as it was after them.
            if (a && !this.preventInputPropagation)
            {
                panel.OnAButtonPressed(aRepeated);
            }
            if (aReleased && !this.preventInputPropagation)
            {
                panel.OnAButtonReleased();
            }
            if (y && !this.preventInputPropagation)
            {
                panel.OnYButtonPressed();
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (r && !this.preventInputPropagation)
            {
                panel.OnRightBumperButtonPressed();
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (l && !this.preventInputPropagation)
            {
                panel.OnLeftBumperButtonPressed();
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (left && !this.preventInputPropagation)
            {
                panel.OnLeftStickMove(input.LeftStick.Value);
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (right && !this.preventInputPropagation)
            {
                panel.OnRightStickMove(input.RightStick.Value);
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (rightHeld && !this.preventInputPropagation)
            {
                // Fires on every frame the right stick is held, not just when it changes, and
                // passes the stick's previous value.
                panel.OnRightStickPressed(input.RightStick.LastValue);
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (ls && !this.preventInputPropagation)
            {
                panel.OnLeftStickPressed();
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (tl && !this.preventInputPropagation)
            {
                panel.OnLeftTriggerChange(input.LeftTrigger.LastValue);
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (tr && !this.preventInputPropagation)
            {
                panel.OnRightTriggerChange(input.RightTrigger.LastValue);
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }
            if (pad && !this.preventInputPropagation)
            {
                panel.OnDPadChange(input.DPad.Value);
                if (this.panelChangedDuringInput)
                {
                    this.panelChangedDuringInput = false;
                    this.inInput = false;
                }
            }

            // Cleared after dispatch, so GoTo methods called from outside the loop do not set
            // panelChangedDuringInput.
            this.inInput = false;
        }
        // Runs even when no panel exists, so a flag set while nothing is open is still used up on
        // this pass.
        this.preventInputPropagation = false;
        
    }

    #endregion UI Methods

    #region GUIManager Methods

    /// <summary>
    /// The main panel loses focus and stays current underneath. The options panel is found on first
    /// use, becomes the pop-up and is enabled; HidePopUp reverses this.
    /// </summary>
    public void ShowOptionsPopUp()
    {
        if (this.currentInventory)
        {
            this.currentInventory.LostFocus();
        }

        if (!this.optionsPanel)
        {
            this.optionsPanel = GetComponentInChildren<OptionsPanel>();
        }
        
        if (this.optionsPanel)
        {
            this.currentPopUp = this.optionsPanel;
            this.optionsPanel.Enable();
        }
    }

    /// <summary>
    /// Uses a 5-second duration and a 0.785 fade value for the image.
    /// </summary>
    public void ShowImageConfirmationPopUp(Sprite sprite, string text = "")
    {
        if (this.currentInventory)
        {
            this.currentInventory.LostFocus();
        }

        if (!this.imageConfirmationPanel)
        {
            this.imageConfirmationPanel = GetComponentInChildren<ImageConfirmationPanel>();
        }

        if (this.imageConfirmationPanel)
        {
            this.currentPopUp = this.imageConfirmationPanel;
            this.imageConfirmationPanel.Enable();
            this.imageConfirmationPanel.ShowImage(sprite, 5f, text, 0.785f);
        }
    }

    /// <summary>
    /// Lets the caller choose the duration and fade value instead of the defaults.
    /// </summary>
    public void ShowImageConfirmationPopUp(Sprite sprite, float duration, string text = "", float fade = 0.785f)
    {
        if (this.currentInventory)
        {
            this.currentInventory.LostFocus();
        }

        if (!this.imageConfirmationPanel)
        {
            this.imageConfirmationPanel = GetComponentInChildren<ImageConfirmationPanel>();
        }

        if (this.imageConfirmationPanel)
        {
            this.currentPopUp = this.imageConfirmationPanel;
            this.imageConfirmationPanel.Enable();
            this.imageConfirmationPanel.ShowImage(sprite, duration, text, fade);
        }
    }

    /// <summary>
    /// Shows an instantiated prefab rather than a sprite, with the same focus handling as the
    /// sprite overloads.
    /// </summary>
    public void ShowImageConfirmationPopUp(GameObject prefab, float duration, float fade = 0.785f)
    {
        if (this.currentInventory)
        {
            this.currentInventory.LostFocus();
        }

        if (!this.imageConfirmationPanel)
        {
            this.imageConfirmationPanel = GetComponentInChildren<ImageConfirmationPanel>();
        }

        if (this.imageConfirmationPanel)
        {
            this.currentPopUp = this.imageConfirmationPanel;
            this.imageConfirmationPanel.Enable();
            this.imageConfirmationPanel.ShowPrefab(prefab, duration, fade);
        }
    }

    /// <summary>
    /// Uses the serialized credits reference directly, with no child lookup.
    /// </summary>
    public void ShowCreditsPopUp()
    {
        if (this.currentInventory)
        {
            this.currentInventory.LostFocus();
        }

        this.currentPopUp = this.creditsPanel;
        this.creditsPanel.Enable();
    }

    /// <summary>
    /// Disables and clears the pop-up, then gives focus back to the main panel if one is open. It
    /// does not raise OnPanelChange.
    /// </summary>
    public void HidePopUp()
    {
        if (this.currentPopUp)
        {
            this.currentPopUp.Disable();
        }
        this.currentPopUp = null;

        if (this.currentInventory)
        {
            this.currentInventory.RegainFocus();
        }
    }

    /// <summary>
    /// True when no panel is open, or when the only open one is the minimap detail view.
    /// </summary>
    public bool CheckAbility()
    {
        return (this.currentInventory == null || this.currentInventory == this.minimapDetailPanel);
    }

    /// <summary>
    /// Tweens the fade image to opaque over `duration` seconds, hiding the HUD first. If the image
    /// is already fully opaque, only the callback runs, at once, and OnFadeOut is not raised.
    /// </summary>
    public void FadeOut(Action callback = null, float duration = 0.5f)
    {
        Color color = fade.color;

        if (color.a >= 1f)
        {
            if (callback != null) callback();
            return;
        }

        // Starts from fully transparent, so a fade that is already partway through restarts from
        // clear. A running fade is completed first, so its callbacks run before this one starts.
        fade.DOKill(true);
        color.a = 0f;
        fade.color = color;
        HUDSPanel.HideAll();

        fade.enabled = true;
        
        // When the tween completes, OnFadeOut runs first and the caller's callback second.
        fade.DOFade(1f, duration).OnComplete(delegate
        {
            if (this.OnFadeOut != null) this.OnFadeOut();
            if (callback != null) callback();
        });
    }

    /// <summary>
    /// Tweens the fade image to clear. If it is already clear, the callback runs at once and
    /// neither the HUD change nor OnFadeIn happens.
    /// </summary>
    public void FadeIn(Action callback = null, float duration = 0.5f, bool activeHUD = true)
    {
        if (fade.color.a <= 0f)
        {
            if (callback != null) callback();
            return;
        }

        fade.DOFade(0f, duration).OnComplete(delegate
        {
            // The HUD returns only when activeHUD is true.
            if (activeHUD)
                HUDSPanel.ShowAll(false);

            // The image is disabled once clear, so it stops drawing until the next fade or flash
            // enables it.
            fade.enabled = false;

            if (this.OnFadeIn != null) this.OnFadeIn();
            if (callback != null) callback();
        });
    }

    /// <summary>
    /// Fades out, runs inCallback at full black, then fades back in and finally runs outCallback.
    /// Both halves use `duration`, so the default 0.5 takes about 1 second in total. If the screen
    /// is already black, the fade-out half completes at once and only the fade-in plays.
    /// </summary>
    public void FadeBoth(Action inCallback = null, Action outCallback = null, float duration = 0.5f, bool activeHUDOnFadeIn = true)
    {
        FadeOut(delegate
        {
            if (inCallback != null) inCallback();
            FadeIn(delegate
            {
                // OnFadeBoth is skipped when activeHUDOnFadeIn is false, though outCallback still
                // runs.
                if (this.OnFadeBoth != null) if (activeHUDOnFadeIn) this.OnFadeBoth();
                if (outCallback != null) outCallback();
            }, duration, activeHUDOnFadeIn);

        }, duration);
    }

    /// <summary>
    /// Ignored during a fade. Otherwise it shows a solid colour for the duration and then restores
    /// the previous colour. A second Flash before EndFlash keeps the colour saved by the first
    /// one.
    /// </summary>
    public void Flash(Color color, float duration = 0.5f)
    {
        // A flash colour whose alpha lies between 0 and 1 itself makes Fading true, so a second
        // Flash during it is ignored.
        if (!this.Fading)
        {
            this.fade.enabled = true;
            if (!this.flashPending) this.lastColor = this.fade.color;
            this.flashPending = true;
            this.fade.color = color;
            // Each Flash schedules its own EndFlash. For example, flashes at 0 s and 0.3 s with
            // 0.5 s each restore the colour at 0.5 s, and the second EndFlash at 0.8 s restores it
            // again.
            DOVirtual.DelayedCall(duration, this.EndFlash);
        }
    }

    /// <summary>
    /// Leaves the image disabled regardless of whether it was enabled before the flash.
    /// </summary>
    private void EndFlash()
    {
        this.flashPending = false;
        this.fade.color = this.lastColor;
        this.fade.enabled = false;
    }


    /// <summary>
    /// Enables every GoTo method that checks canOpenPanels.
    /// </summary>
    public void AllowPanelChange()
    {
        this.canOpenPanels = true;
    }

    /// <summary>
    /// Blocks the GoTo methods that check canOpenPanels; pause can still open if canOpenPause is
    /// true.
    /// </summary>
    public void PreventPanelChange()
    {
        this.canOpenPanels = false;
    }

    /// <summary>
    /// The cache lookup runs before the permission check, so the panel is found even when opening
    /// is blocked. The showcase is assigned before the panel is enabled, so Enable can already use
    /// it.
    /// </summary>
    public void GoToShowcasePanel(Showcase showcase)
    {
        if (!this.showcaseInventoryPanel)
            this.showcaseInventoryPanel = GetComponentInChildren<ShowcaseInventoryPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null && this.showcaseInventoryPanel != null)
        {
            this.currentInventory = this.showcaseInventoryPanel;
            this.showcaseInventoryPanel.SetShowcase(showcase);
            this.EnablePanel(this.currentInventory);

            if (this.inInput)
                this.panelChangedDuringInput = true;

            this.PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// The panel first gets Enable(slot), then the parameterless Enable through EnablePanel. No
    /// open sound is played.
    /// </summary>
    public void GoToDecorativePanel(DecorativeSlot slot)
    {
        if (!this.decorativePanel)
            this.decorativePanel = GetComponentInChildren<DecorativePanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null && this.decorativePanel != null)
        {
            this.currentInventory = this.decorativePanel;
            this.decorativePanel.Enable(slot);
            this.EnablePanel(this.currentInventory);

            if (this.inInput)
                this.panelChangedDuringInput = true;
        }
    }

    /// <summary>
    /// Assigns the familiars yard before enabling the panel, following the same pattern as the
    /// showcase.
    /// </summary>
    public void GoToFamiliarsPanel(FamiliarsYard familiarsYard)
    {
        if (!this.familiarsPanel)
            this.familiarsPanel = GetComponentInChildren<FamiliarsPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null && this.familiarsPanel != null)
        {
            this.currentInventory = this.familiarsPanel;
            this.familiarsPanel.SetFamiliarsInteractivePoint(familiarsYard);
            this.EnablePanel(this.currentInventory);

            if (this.inInput)
                this.panelChangedDuringInput = true;
        }
    }

    /// <summary>
    /// Refused while a fade is in progress. The open sound plays even when no HeroInventoryPanel
    /// child exists, because MakeCurrent simply skips a null panel.
    /// </summary>
    public void GoToHeroInventoryPanel()
    {
        if (!this.heroInventoryPanel)
            this.heroInventoryPanel = GetComponentInChildren<HeroInventoryPanel>();

        if (!this.canOpenPanels) return;

        if (!this.Fading && this.currentInventory == null)
        {
            this.MakeCurrent(this.heroInventoryPanel);
            this.PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// The board panel is enabled first and then switched to its shop view. The staff variant below
    /// shares the same panel and differs only in the view chosen.
    /// </summary>
    public void GoToTownboardShopPanel()
    {
        if (!this.townboardPanel)
            this.townboardPanel = GetComponentInChildren<TownBoardPanel>();

        if (!this.canOpenPanels) return;

        if (!this.Fading && this.currentInventory == null)
        {
            this.MakeCurrent(this.townboardPanel);
            this.townboardPanel.EnableShop();
            this.PlayOpenInventorySound();
        }
    }

    public void GoToTownboardStaffPanel()
    {
        if (!this.townboardPanel)
            this.townboardPanel = GetComponentInChildren<TownBoardPanel>();

        if (!this.canOpenPanels) return;

        if (!this.Fading && this.currentInventory == null)
        {
            this.MakeCurrent(this.townboardPanel);
            this.townboardPanel.EnableStaff();
            this.PlayOpenInventorySound();
        }
    }

    public void GoToBlacksmithPanel()
    {
        if (!this.blacksmithPanel)
            this.blacksmithPanel = GetComponentInChildren<BlacksmithPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.MakeCurrent(this.blacksmithPanel);
            this.PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// Like the enchantment variant, this opens the shared witch panel and then picks its view
    /// after the panel is enabled.
    /// </summary>
    public void GoToWitchPotionsPanel()
    {
        if (!this.witchPanel)
            this.witchPanel = GetComponentInChildren<WitchPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.MakeCurrent(this.witchPanel);
            this.witchPanel.EnablePotions();
            this.PlayOpenInventorySound();
        }
    }

    public void GoToWitchEnchantmentPanel()
    {
        if (!this.witchPanel)
            this.witchPanel = GetComponentInChildren<WitchPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.MakeCurrent(this.witchPanel);
            this.witchPanel.EnableEnchantments();
            this.PlayOpenInventorySound();
        }
    }

    public void GoToDiagramPanel()
    {
        if (!this.diagramPanel)
            this.diagramPanel = GetComponentInChildren<DiagramPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.MakeCurrent(this.diagramPanel);
            this.PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// Does not require the slot to be empty: any open panel is disabled and replaced. The helper
    /// flag is set before the panel is enabled, so Enable can read it.
    /// </summary>
    public void GoToShopResultsPanel(bool isTalkingWithHelper = false)
    {
        if (!this.shopResultsPanel)
            this.shopResultsPanel = GetComponentInChildren<ShopResultsPanel>();

        if (!this.canOpenPanels) return;

        this.DisableCurrentPanel();
        this.shopResultsPanel.talkingWithHelper = isTalkingWithHelper;
        MakeCurrent(shopResultsPanel);
        PlayOpenInventorySound();
    }

    public void GoToRivalPanel()
    {
        if (!this.rivalPanel)
            this.rivalPanel = GetComponentInChildren<RivalPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.MakeCurrent(this.rivalPanel);
            this.PlayOpenInventorySound();
        }
    }

    public void GoToHawkerPanel()
    {
        if (!this.hawkerPanel)
            this.hawkerPanel = GetComponentInChildren<HawkerPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.MakeCurrent(this.hawkerPanel);
            this.PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// Init(investment) runs after the panel is enabled. The open sound plays even when no
    /// BankerPanel child was found.
    /// </summary>
    public void GoToBankerPanel(bool investment)
    {
        if (!this.bankerPanel)
            this.bankerPanel = GetComponentInChildren<BankerPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.DisableCurrentPanel();
            if (this.bankerPanel != null)
            {
                this.currentInventory = this.bankerPanel;
                this.EnablePanel(this.currentInventory);
                this.bankerPanel.Init(investment);

                if (this.inInput)
                    this.panelChangedDuringInput = true;
            }
            this.PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// The early return needs both flags to be false, so either canOpenPanels or canOpenPause is
    /// enough to open pause. No Fading check and no sound.
    /// </summary>
    public void GoToPausePanel()
    {
        if (!this.pausePanel)
            this.pausePanel = GetComponentInChildren<PausePanel>();

        if (!this.canOpenPanels && !this.canOpenPause) return;

        if (this.currentInventory == null && this.pausePanel != null)
        {
            this.currentInventory = this.pausePanel;
            this.EnablePanel(this.currentInventory);
        }
    }

    /// <summary>
    /// Gated only by Fading and an empty slot; canOpenPanels is not checked here.
    /// </summary>
    public void GoToChestPanel(Chest chest)
    {
        if (!this.chestPanel)
            this.chestPanel = GetComponentInChildren<ChestInventoryPanel>();

        if(!this.Fading)
        if (this.currentInventory == null && this.chestPanel != null)
        {
            this.currentInventory = this.chestPanel;
            this.chestPanel.SetChest(chest);
            this.EnablePanel(this.currentInventory);

            if (this.inInput)
                this.panelChangedDuringInput = true;

            this.PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// Unlike the chest panel, this also requires canOpenPanels. The chest is passed through the
    /// panel's own Enable(chest).
    /// </summary>
    public void GoToSalesBox(Chest chest)
    {
        if (!this.salesBoxPanel)
            this.salesBoxPanel = GetComponentInChildren<SalesBoxInventoryPanel>();

        if (!this.canOpenPanels) return;

        if (!this.Fading)
        if (this.currentInventory == null && this.salesBoxPanel != null)
        {
            this.currentInventory = this.salesBoxPanel;
            this.salesBoxPanel.Enable(chest);
            this.EnablePanel(this.currentInventory);

            if (this.inInput)
                this.panelChangedDuringInput = true;

            this.PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// None of the loading overloads checks canOpenPanels or Fading. They use the serialized
    /// loading panel and open only when no other panel is current.
    /// </summary>
    public void GoToDungeonLoadingPanel()
    {
        if (this.currentInventory == null && dungeonLoadingPanel != null)
        {
            currentInventory = dungeonLoadingPanel;
            dungeonLoadingPanel.DummyEnable();
            EnablePanel(currentInventory);

            if (inInput)
                panelChangedDuringInput = true;
        }
    }

    public void GoToDungeonLoadingPanel(bool toDungeon, GameObject prefab)
    {
        if (this.currentInventory == null && dungeonLoadingPanel != null)
        {
            currentInventory = dungeonLoadingPanel;
            dungeonLoadingPanel.Enable(toDungeon, prefab);
            EnablePanel(currentInventory);

            if (inInput)
                panelChangedDuringInput = true;
        }
    }

    public void GoToDungeonLoadingPanel(bool toDungeon, DungeonSaveInfo info, bool isTest=false)
    {
        if (this.currentInventory == null && dungeonLoadingPanel != null)
        {
            currentInventory = dungeonLoadingPanel;
            dungeonLoadingPanel.Enable(toDungeon, info, isTest);
            EnablePanel(currentInventory);

            if (inInput)
                panelChangedDuringInput = true;
        }
    }

    /// <summary>
    /// Defaults to the Golem culture at level 0.
    /// </summary>
    public void GoToDungeonLoadingPanel(bool toDungeon, ItemMaster.Culture culture = ItemMaster.Culture.Golem, int level = 0, bool isTest = false)
    {
        if (this.currentInventory == null && dungeonLoadingPanel != null)
        {
            currentInventory = dungeonLoadingPanel;
            dungeonLoadingPanel.Enable(toDungeon, culture, level, isTest);
            EnablePanel(currentInventory);

            if (inInput)
                panelChangedDuringInput = true;
        }
    }

    /// <summary>
    /// Hides the HUD minimap and makes the detail panel current through EnableFromGUI rather than
    /// EnablePanel. OnPanelChange is therefore not raised and panelChangedDuringInput is not set.
    /// </summary>
    public void GoToMinimapDetailPanel(bool revealMap = false)
    {
        if (!this.minimapDetailPanel)
            this.minimapDetailPanel = GetComponentInChildren<MinimapDetailPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            HUDManager.Instance.DisableMinimap();
            this.currentInventory = this.minimapDetailPanel;
            this.minimapDetailPanel.EnableFromGUI();

            if (revealMap)
                this.minimapDetailPanel.RevealMap();
        }
    }

    /// <summary>
    /// Restores the HUD minimap and disables the detail panel. currentInventory keeps pointing at
    /// it until the input loop notices it is inactive.
    /// </summary>
    public void DisableMinimapDetailPanel()
    {
        if (!this.minimapDetailPanel)
            this.minimapDetailPanel = GetComponentInChildren<MinimapDetailPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == this.minimapDetailPanel)
        {
            HUDManager.Instance.EnableMinimap();
            DisableCurrentPanel();
        }
    }
    #region Welcome Scroll
    /// <summary>
    /// The welcome-scroll methods forward straight to the serialized scroll and do not touch
    /// currentInventory.
    /// </summary>
    public void HideDungeonWelcomeScrollOnBossDeath(float time)
    {
        dungeonWelcomeScroll.HideDungeonWelcomeScrollOnBossDeath(time);
    }

    public void HideDungeonWelcomeScrollOnBossDeath()
    {
        dungeonWelcomeScroll.HideDungeonWelcomeScrollOnBossDeath();
    }

    public void ShowDungeonWelcomeScroll(ItemMaster.Culture culture, int level, bool isBoss = false, bool isMiniBoss = false, bool isCorrupted = false)
    {
        dungeonWelcomeScroll.Enable(culture, level, isBoss, isMiniBoss, isCorrupted);
    }

    public void ShowDungeonWelcomeScroll(ItemMaster.Culture culture, string I2LocName)
    {
        dungeonWelcomeScroll.Enable(culture, I2LocName);
    }
    #endregion Welcome Scroll
    #region Results Panel
    /// <summary>
    /// With overridePanel, the results panel becomes current even when another panel is open. That
    /// panel is not disabled here.
    /// </summary>
    public void GoToResultsPanel(bool fromEmblem, bool overridePanel = false)
    {
        if (!this.resultsPanel)
            this.resultsPanel = GetComponentInChildren<DungeonResultsPanel>();

        if (this.currentInventory == null || overridePanel)
        {
            this.currentInventory = this.resultsPanel;
            this.resultsPanel.Enable(fromEmblem);
            this.EnablePanel(this.currentInventory);

            if (this.inInput)
                this.panelChangedDuringInput = true;
        }
    }
    #endregion Results Panel
    #endregion GUIManager Methods

    #region Wanderer Methods

    /// <summary>
    /// Passes the offering visitor to the quest panel before the generic enable.
    /// </summary>
    public void GoToQuestPanel(QuestVisitor offeringVisitor)
    {
        if (!this.questPanel)
            this.questPanel = GetComponentInChildren<QuestPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.currentInventory = this.questPanel;
            this.questPanel.Enable(offeringVisitor);
            this.EnablePanel(this.currentInventory);

            if (this.inInput)
                this.panelChangedDuringInput = true;
        }
    }

    /// <summary>
    /// Checks canOpenPanels but not whether another panel is open, so it replaces the current one
    /// directly.
    /// </summary>
    public void GoToHagglePanel(HaggleVisitor haggleVisitor)
    {
        if (!this.hagglePanel)
            this.hagglePanel = GetComponentInChildren<HagglePanel>();

        if (!this.canOpenPanels) return;

        this.currentInventory = this.hagglePanel;
        this.hagglePanel.Enable(haggleVisitor);
        this.EnablePanel(this.currentInventory);

        if (this.inInput)
            this.panelChangedDuringInput = true;
    }

    /// <summary>
    /// Unlike the haggle panel, this waits for an empty slot.
    /// </summary>
    public void GoToHagglerVisitorPanel(HaggleVisitor haggleVisitor)
    {
        if (!this.hagglerVisitorPanel)
            this.hagglerVisitorPanel = GetComponentInChildren<HagglerVisitorPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.currentInventory = this.hagglerVisitorPanel;
            this.hagglerVisitorPanel.Enable(haggleVisitor);
            this.EnablePanel(this.currentInventory);

            if (this.inInput)
                this.panelChangedDuringInput = true;
        }
    }

    /// <summary>
    /// Has no permission or empty-slot check and always replaces the current panel.
    /// </summary>
    public void GoToWandererHagglerPanel(WandererHaggler hagglerRat)
    {
        if (!this.wandererHagglerPanel)
            this.wandererHagglerPanel = GetComponentInChildren<WandererHagglerPanel>();

        this.currentInventory = this.wandererHagglerPanel;
        this.wandererHagglerPanel.Enable(hagglerRat);
        this.EnablePanel(this.currentInventory);

        if (this.inInput) this.panelChangedDuringInput = true;
    }

    /// <summary>
    /// The panel receives the haggler, then the offer, then the generic Enable, in that order.
    /// There is no permission or empty-slot check.
    /// </summary>
    public void GoToHagglePanel(HaggleOffer activeHaggle, WandererHaggler rat)
    {
        if (!this.hagglePanel)
            this.hagglePanel = GetComponentInChildren<HagglePanel>();

        this.currentInventory = this.hagglePanel;
        this.hagglePanel.Enable(rat);
        this.hagglePanel.Enable(activeHaggle);
        this.EnablePanel(this.currentInventory);

        if (this.inInput) this.panelChangedDuringInput = true;
    }

    /// <summary>
    /// Opens with no extra setup beyond the generic enable; the witch variant below is the same.
    /// </summary>
    public void GoToWandererShopperPanel()
    {
        if (!this.wandererShopperPanel)
            this.wandererShopperPanel = GetComponentInChildren<WandererShopperPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.currentInventory = this.wandererShopperPanel;
            this.EnablePanel(this.currentInventory);

            if (this.inInput) this.panelChangedDuringInput = true;
        }
    }

    public void GoToWandererWitchPanel()
    {
        if (!this.wandererWitchPanel)
            this.wandererWitchPanel = GetComponentInChildren<WandererWitchPanel>();

        if (!this.canOpenPanels) return;

        if (this.currentInventory == null)
        {
            this.currentInventory = this.wandererWitchPanel;
            this.EnablePanel(this.currentInventory);

            if (this.inInput) this.panelChangedDuringInput = true;
        }
    }

    /// <summary>
    /// Like the haggler panels, this ignores canOpenPanels and any open panel.
    /// </summary>
    public void GoToWandererDungeonLiftUnlockPanel(WandererDungeonLiftUnlock npc)
    {
        if (!this.liftUnlockPanel)
            this.liftUnlockPanel = GetComponentInChildren<WandererDungeonLiftUnlockPanel>();

        this.currentInventory = this.liftUnlockPanel;
        this.liftUnlockPanel.Enable(npc);
        this.EnablePanel(this.currentInventory);

        if (this.inInput) this.panelChangedDuringInput = true;
    }

    /// <summary>
    /// EnablePanel runs while currentInventory is still null, so listeners first get
    /// OnPanelChange(null). MakeCurrent then enables the panel again and reports it, so Enable runs
    /// twice.
    /// </summary>
    public void GoToDungeonLiftAccessPanel(WandererDungeonLiftAccess accessReference)
    {
        if (!this.wandererDungeonLiftAccessPanel) wandererDungeonLiftAccessPanel = GetComponentInChildren<WandererDungeonLiftAccessPanel>();

        if (!this.canOpenPanels) return;

        if (currentInventory == null)
        {
            wandererDungeonLiftAccessPanel.Enable(accessReference);
            EnablePanel(wandererDungeonLiftAccessPanel);
            MakeCurrent(wandererDungeonLiftAccessPanel);
        }
    }
    #endregion Wanderer Methods

    #region Status Methods

    /// <summary>
    /// The delayed call acts on whichever panel is current when the timer fires, not the one
    /// current at the call.
    /// </summary>
    public void DisableCurrentPanelAfterTime(float delay)
    {
        DOVirtual.DelayedCall(delay, this.DisableCurrentPanel);
    }

    /// <summary>
    /// Acts only on an active panel and does not null currentInventory. Until the input loop clears
    /// it, GoTo methods that need an empty slot still see the old panel as current.
    /// </summary>
    public void DisableCurrentPanel()
    {
        if (this.currentInventory != null)
        {
            if (this.currentInventory.IsActive())
            {
                Debug.Log("DisableCurrentPanel - currentInventory: " + currentInventory);
                DisablePanel(this.currentInventory);
            }
        }
    }

    /// <summary>
    /// When the window regains focus, reselects the panel's first selectable object so navigation
    /// has a target again.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus && this.currentInventory)
        {
            InventoryPanel panel = this.currentInventory as InventoryPanel;
            if (panel && panel.firstSelectedGameObject)
            {
                EventSystem.current.SetSelectedGameObject(panel.firstSelectedGameObject);
            }
        }
    }

    /// <summary>
    /// Does the same reselection when the application resumes from pause.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (!pause && this.currentInventory)
        {
            InventoryPanel panel = this.currentInventory as InventoryPanel;
            if (panel && panel.firstSelectedGameObject)
            {
                EventSystem.current.SetSelectedGameObject(panel.firstSelectedGameObject);
            }
        }
    }

    /// <summary>
    /// Disables whatever is current, then enables the new panel and flags a change made during
    /// input. A null panel leaves the slot as it was.
    /// </summary>
    private void MakeCurrent(Panel panel)
    {
        DisableCurrentPanel();
        if (panel != null)
        {
            this.currentInventory = panel;
            this.EnablePanel(this.currentInventory);
            if (this.inInput)
                this.panelChangedDuringInput = true;
        }
    }

    /// <summary>
    /// Reports currentInventory, not the argument, so callers assign currentInventory before
    /// calling this.
    /// </summary>
    private void EnablePanel(Panel panel)
    {
        panel.Enable();

        if (OnPanelChange != null)
            OnPanelChange(currentInventory);
    }

    /// <summary>
    /// Listeners always get null, whichever panel was disabled.
    /// </summary>
    private void DisablePanel(Panel panel)
    {
        panel.Disable();

        if (OnPanelChange != null)
            OnPanelChange(null);
    }
    #endregion Status Methods

    #region Vibration

    /// <summary>
    /// Intensity and duration come from named constants. A delayed call sets vibration back to
    /// zero.
    /// </summary>
    public void ButtonPressedVibration()
    {
        InputManager.ActiveDevice.Vibrate(Constants.GetFloat("buttonPressedVibrationIntensity"));
        DOVirtual.DelayedCall(Constants.GetFloat("buttonPressedVibrationDuration"), StopButtonPressedVibration);
    }

    public void StopButtonPressedVibration()
    {
        InputManager.ActiveDevice.Vibrate(0f);
    }

    #endregion Vibration

    #region Sounds

    /// <summary>
    /// The sound is played without keeping a handle, so it cannot be stopped from here.
    /// </summary>
    public void PlayOpenInventorySound()
    {
        MasterAudio.PlaySoundAndForget("gui_inventory_open");
    }

    #endregion Sounds

    public void LoadCanvas()
    {
    }
}
