/*
 * Runs a barter screen where the player offers a chosen quantity of one shop item in exchange for
 * a fixed stack of another item, against either a visiting customer or a wanderer haggler NPC.
 * Init must run first, because it builds the confirmation panel and the reaction table. A caller
 * then sets the context with Enable(HaggleVisitor) or Enable(WandererHaggler), passes the offer
 * through Enable(HaggleOffer), and calls the parameterless Enable to show and reset the UI. Each
 * confirmed offer asks the HaggleOffer for a reaction, and a dictionary routes it to a handler
 * that marks try slots and consumes tries. EndHaggle swaps the items on success and, after a
 * delay, sets _haggleCompleted, so the next A, B, Y or right-bumper press closes the panel.
 * Disable then hands control back to the hero or to the haggler panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Moonlighter.DLC.WandererDungeon.Town;
using Moonlighter.DLC.WandererDungeon.Shop;
using EvsaLin.Languages.I2;
using Sirenix.OdinInspector;
using static Moonlighter.DLC.WandererDungeon.HaggleOffer;

namespace Moonlighter.DLC.WandererDungeon
{
    public class HagglePanel : Panel
    {
        public delegate void OnHaggleEndDelegate();

        /// <summary>
        /// Raised by ClosePanel only, with no success flag, so it fires on every close made through
        /// that method. The per-instance OnHaggleEnded is raised from EndHaggle and carries the
        /// result.
        /// </summary>
        public static event OnHaggleEndDelegate OnHaggleEnd;

        /// <summary>
        /// Owner prefixes that are inserted into localization keys of the form
        /// "WANDERER_DLC/&lt;owner&gt;_...".
        /// </summary>
        private const string OWNER_RAT = "RATMAN";
        private const string OWNER_VISITOR = "HAGGLE_VISITOR";

        private delegate void HaggleReactionDelegate();

        /// <summary>
        /// One set of try-indicator UI. Two instances exist, one for two-try offers and one for
        /// three-try offers, and InitTriesPanel activates one and hides the other.
        /// </summary>
        [Serializable]
        public class InfoReferences
        {
            /// <summary>
            /// One slot per try. The single base shows the quantity from a one-try rejection or an
            /// acceptance; the optional double base shows an insult that consumed two tries.
            /// </summary>
            [Serializable]
            public class TryReferences
            {
                public Image imageTry;

                [Space]
                public GameObject singleTryBase;
                public Image imageSingleTry;
                public Text textSingleTry;

                [Space]
                public GameObject doubleTryBase;
                public Image imageDoubleTry;
                public Text textDoubleTry;
            }

            public GameObject container;
            /// <summary>
            /// Indexed by the current _tries value in every reaction handler.
            /// </summary>
            public TryReferences[] tryRefs;

            public Image imageAngry;
            public Image imageHappy;

            public Color colorTryNeutral;
            public Color colorTryGood;
            public Color colorTryBad;
        }

        [Serializable]
        public class HaggleReferences
        {
            public Image imageVisitor;

            public Image imageForWill;
            public Text textForWillQuantity;

            public Image imageForVisitor;
            public Text textForVisitorQuantity;
            public Text labelForVisitorOwned;
            public Text textForVisitorOwned;

            /// <summary>
            /// Init subscribes to each button's add and subtract events. Element 0 receives focus
            /// after the fade-in and whenever the confirmation panel closes.
            /// </summary>
            public ButtonPrizeHandler[] buttonsQuantity;

            public Text textOpinion;
        }

        [Serializable]
        public class DebugInfoReferences
        {
            public Canvas canvas;

            public Text textForWill;
            public Text textForVisitor;

            public Text textYouHave;
            public Text textForWillValue;
            public Text textForVisitorValue;

            public Text textMinOffer;
            public Text textInsultOffer;
            public Text textBalance;

            public Text textTries;
            public Text textMaxTries;
        }

        [Serializable]
        public class OnSuccessColorAnimationProperties
        {
            public AnimationCurve curve;
            public List<Image> elements = new List<Image>();
            [HideInInspector]public Color OriginalColor;
            public Color FinalColor;
            public float duration;
        }
        [Serializable]
        public class OnSuccessScaleAnimationProperties
        {
            public AnimationCurve curve;
            public List<RectTransform> elements = new List<RectTransform>();
            [HideInInspector] public Vector3 originalScale;
            public Vector3 finalScale;
            public float delay;
            public float duration;
        }
        [HeaderAttribute("Haggle Panel")]
        [HeaderAttribute(" -Refs")]
        public InfoReferences infoRefsThreePatience;
        public InfoReferences infoRefsTwoPatience;
        public HaggleReferences haggleRefs;
        public DebugInfoReferences debugRefs;

        [SpaceAttribute]
        public RectTransform buttons;

        [BoxGroup("SpriteAnimationDataCollection")]
        public SpriteAnimationDataCollection VisitorSpriteAnimationDataCollection;

        /// <summary>
        /// Instantiated once as a child in Init, then re-pinned to
        /// shoperConfirmationPanelInitialPos by Update on every frame.
        /// </summary>
        [BoxGroup("ConfirmationPanel")]
        public GameObject shoperConfirmationPanelPrefab;
        [BoxGroup("ConfirmationPanel")]
        public Vector2 shoperConfirmationPanelInitialPos;
        private ShoperConfirmationPanel _shoperConfirmationPanel;



        [BoxGroup("OnSuccessTransition")]
        public Image forWillImage;
        [BoxGroup("OnSuccessTransition")]
        public HagglerTintAplhaAccessor forWillTintScript;
        [BoxGroup("OnSuccessTransition")]
        public Image forWillBackground;
        [BoxGroup("OnSuccessTransition")]
        public Image forNPCImage;
        [BoxGroup("OnSuccessTransition")]
        public HagglerTintAplhaAccessor forNPCTintScript;
        [BoxGroup("OnSuccessTransition")]
        public Image forNPCBackground;
        [BoxGroup("OnSuccessTransition")]
        public WandererHagglerPanel hagglerPanel;
        [BoxGroup("OnSuccessTransition")]
        public Animation animation;
        /// <summary>
        /// Seconds between EndHaggle and the moment input is unblocked and _haggleCompleted becomes
        /// true.
        /// </summary>
        [BoxGroup("OnSuccessTransition")]
        public float transitionDuration;

        [BoxGroup("Testing variables")]
        public float mimimumMod = 0.3f;
        [BoxGroup("Testing variables")]
        public float insultMod = 0.5f;
        [BoxGroup("Testing variables")]
        public float twiceUnitsProb = 0.3f;
        [BoxGroup("Testing variables")]
        public float minUnitsForInitialOffer = 6;
        [BoxGroup("Testing variables")]
        public float maxUnitsForInitialOffer = 60;
        [BoxGroup("Testing variables")]
        public float probWillInventories = .85f;
        [BoxGroup("Testing variables")]
        public float probNormalItem = .15f;
        private const string _haggleTestTittle = "Testing variables";


        [BoxGroup("Image Switching")]
        public Image BackgroundTarget;
        [BoxGroup("Image Switching")]
        public Sprite NPCBackground;
        [BoxGroup("Image Switching")]
        public Sprite VisitorBackground;

        [PropertySpace]
        [BoxGroup("Image Switching")]
        public Image MiniTarget;
        [BoxGroup("Image Switching")]
        public Sprite NPCMini;
        [BoxGroup("Image Switching")]
        public Sprite VisitorMini;

        private HaggleVisitor _haggleVisitor;
        private HaggleOffer _haggleOffer;
        private bool _canMove;

        private int _maxTries;
        /// <summary>
        /// Tries used so far. A minimum rejection adds 1 and an insult adds 2; an acceptance leaves
        /// it unchanged.
        /// </summary>
        private int _tries;
        /// <summary>
        /// Quantity currently offered, kept in 0..999 by the add and subtract handlers.
        /// </summary>
        private int _quantity;
        private bool _isFirstTry;
        private bool _haggleEnded;
        private bool _haggleSucceeded;
        /// <summary>
        /// Once true, every input handler closes the panel instead of haggling.
        /// </summary>
        private bool _haggleCompleted;
        private WandererHaggler _haggler;
        private HaggleReaction _lastReaction;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Maps a HaggleReaction to its handler. Any reaction missing from this table goes to
        /// _defaultReactionDelegate.
        /// </summary>
        private Dictionary<HaggleReaction, HaggleReactionDelegate> _haggleReaction;
        private HaggleReactionDelegate _defaultReactionDelegate;
        private Color normalColor;
        /// <summary>
        /// Whichever InfoReferences set InitTriesPanel picked; the handlers, ResetInfo and
        /// UpdatePriceColor all read it.
        /// </summary>
        private InfoReferences _selectedReference;
        private string ownerKey;
        private void Update()
        {
            if(_shoperConfirmationPanel)
            {
                _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
            }
        }
        /// <summary>
        /// Calls Init more than once creates only one confirmation panel, because of the null
        /// check, but the dictionary is rebuilt and the button events are subscribed again on every
        /// call.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if(shoperConfirmationPanelPrefab && !_shoperConfirmationPanel)
            {
                _shoperConfirmationPanel = gameObject.AddChild(shoperConfirmationPanelPrefab).GetComponent<ShoperConfirmationPanel>();
                _shoperConfirmationPanel.GetRectTransform().anchoredPosition = shoperConfirmationPanelInitialPos;
                // Moved to last sibling so it draws above the rest of the panel, then hidden until
                // a button asks for it.
                _shoperConfirmationPanel.transform.SetAsLastSibling();
                _shoperConfirmationPanel.Hide();
            }

            _haggleReaction = new Dictionary<HaggleReaction, HaggleReactionDelegate>();
            _haggleReaction[HaggleReaction.Accept] = OnAcceptHaggleReaction;
            _haggleReaction[HaggleReaction.RejectMinimum] = OnRejectMinimumHaggleReaction;
            _haggleReaction[HaggleReaction.RejectInsult] = OnRejectInsultHaggleReaction;

            _defaultReactionDelegate = OnDefaultHaggleReaction;

            for(int i = 0; i < haggleRefs.buttonsQuantity.Length; i++)
            {
                haggleRefs.buttonsQuantity[i].OnAdd += ButtonPrizeHandler_OnAdd;
                haggleRefs.buttonsQuantity[i].OnSubtract += ButtonPrizeHandler_OnSubtract;
            }

            // Parsed into normalColor, the colour used for quantity texts while the player owns
            // enough items.
            ColorUtility.TryParseHtmlString("#323232FF", out normalColor);
        }
        /// <summary>
        /// Only stores the haggler; Disable later uses it to return to the haggler's own panel.
        /// </summary>
        public void Enable(WandererHaggler haggler)
        {
            _haggler = haggler;
        }
        /// <summary>
        /// Looks up the visitor's portrait by the name of its animator controller and takes the
        /// first sprite as VisitorMini. A missing entry or null sprite is logged. The method then
        /// chains into Enable(HaggleOffer) with the visitor mind's active haggle.
        /// </summary>
        public void Enable(HaggleVisitor visitor)
        {
            _haggleVisitor = visitor;

            SpriteAnimationData data = null;
            var animator = _haggleVisitor.GetComponent<Animator>();
            var runtimeName = animator.runtimeAnimatorController.name;
            
            if(!VisitorSpriteAnimationDataCollection.TryGetValue(runtimeName ,out data) || data.sprites[0] == null)
            {
                Debug.LogErrorFormat("Error getting an 'AnimationDataCollection' for visitor '{0}' ", _haggleVisitor.gameObject.name);
            }
            VisitorMini = data.sprites[0];


            Enable(visitor.GetComponent<HaggleVisitorMind>().ActiveHaggle);
        }
        /// <summary>
        /// Stores the offer and resets the counters but does not show anything; the parameterless
        /// Enable does that. _quantity starts at the offer's own requested quantity.
        /// </summary>
        public void Enable(HaggleOffer offer)
        {
            _haggleOffer = offer;
            if (_haggleVisitor)
                ownerKey = OWNER_RAT;
            else
                ownerKey = OWNER_RAT;

            int unitValue = ItemPriceManager.Instance.GetRawCorrectPrice(_haggleOffer.ItemForWill, false) * _haggleOffer.ItemForWillQuantity;

            _maxTries = offer.Tries;

            _tries = 0;
            _quantity = offer.ItemForVisitorQuantity;
            _haggleEnded = false;
            _haggleSucceeded = false;
        }
        /// <summary>
        /// Picks visitor or NPC artwork by whether a visitor was set; the visitor portrait is drawn
        /// at 1.6 times scale.
        /// </summary>
        public override void Enable()
        {
            base.Enable();
            forNPCImage.enabled = true;
            forWillImage.enabled = true;

            if (_haggleVisitor != null)
            {
                BackgroundTarget.overrideSprite = VisitorBackground;
                MiniTarget.overrideSprite = VisitorMini;
                MiniTarget.transform.localScale = new Vector3(1.6f, 1.6f, 1f);
            }
            else
            {
                BackgroundTarget.overrideSprite = NPCBackground;
                MiniTarget.overrideSprite = NPCMini;
                MiniTarget.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            // Both calls run InitTriesPanel. ResetInfo needs _selectedReference before it colours
            // anything, and _haggleOffer must already be set by Enable(HaggleOffer).
            ResetInfo();
            ResetHagglerUI();
            GameManager.Instance.UnpauseGame();
            HUDManager.Instance.HideAll();
            Array.ForEach(haggleRefs.buttonsQuantity, x => { x.Enable(); });

            GetComponent<Canvas>().enabled = true;
            GetComponent<CanvasGroup>().alpha = 0;

            // The game is unpaused while the canvas fades from 0 to 1 over 0.5 s and paused again
            // when the fade completes. A 0.2 s delayed call then enables movement and input and
            // focuses the first quantity button.
            GetComponent<CanvasGroup>().DOFade(1, 0.5f).OnStart(() => { GameManager.Instance.UnpauseGame(); }).OnComplete(() =>
            {
                DOVirtual.DelayedCall(0.2f, () => { _canMove = true;  receiveInput = true; haggleRefs.buttonsQuantity[0].GetComponent<Selectable>().Select(); });
                GameManager.Instance.PauseGame(0f);
            });
            _haggleCompleted = false;
        }
        /// <summary>
        /// Fades out over 0.5 s; base.Disable runs only when that fade completes. A visitor gets
        /// hero movement, the HUD and a QuestTransactionComplete message carrying _haggleSucceeded,
        /// while a haggler sends the UI back to the haggler panel. All three references are
        /// cleared, so the next use needs a fresh Enable(HaggleOffer).
        /// </summary>
        public override void Disable()
        {
            HideConfirmationPanel();

            HideWithEase(0f, 0.5f);

            receiveInput = false;
            if (_haggleVisitor)
            {
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
                HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
                HUDManager.Instance.ShowAll(false);
                _haggleVisitor.SendAgentMessage(new QuestTransactionComplete(_haggleSucceeded));
            }
            else if (_haggler)
            {
                GUIManager.Instance.GoToWandererHagglerPanel(_haggler);
            }

            _haggleOffer = null;
            _haggleVisitor = null;
            _haggler = null;
            GameManager.Instance.UnpauseGame();
        }

        public void ClosePanel()
        {
            GUIManager.Instance.DisableCurrentPanel();

            if (OnHaggleEnd != null)
                OnHaggleEnd();
        }

        /// <summary>
        /// Forces the canvas on and the alpha to 1 so the fade always starts from fully visible,
        /// whatever state the panel was in.
        /// </summary>
        private void HideWithEase(float delay, float duration = 0.5f)
        {
            GetComponent<Canvas>().enabled = true;
            GetComponent<CanvasGroup>().alpha = 1;
            GetComponent<CanvasGroup>().DOFade(0, duration).SetDelay(delay).OnComplete(base.Disable);
        }



        /// <summary>
        /// Repeated presses are ignored. While the confirmation panel is open the press is still
        /// reported as handled. An offer is only put up for confirmation when the player owns at
        /// least _quantity and _quantity is above zero. For example, owning 5 with 7 selected does
        /// nothing.
        /// </summary>
        public override bool OnAButtonPressed(bool repeated = false)
        {
            if (base.OnAButtonPressed(repeated) && !repeated)
            {
                if(_haggleCompleted)
                {
                    ClosePanel();
                    return true;
                }

                if (!_shoperConfirmationPanel.IsActive())
                {
                    if (HasEnoughItems())
                    {
                        if (_quantity > 0)
                        {
                            string tittle = "WANDERER_DLC/" + ownerKey + "_OFFER_CONFIRMATION";
                            _shoperConfirmationPanel.Show(tittle);
                            _shoperConfirmationPanel.text.text = Localization.Get(tittle);
                            _shoperConfirmationPanel.text.GetRectTransform().sizeDelta = new Vector2(146f, 55f);
                            _shoperConfirmationPanel.SetAcceptCallback(MakeOffer);
                            _shoperConfirmationPanel.SetCancelCallback(CancelOffer);
                        }
                    }
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// Opens a leave prompt. Accepting it after at least one offer ends the haggle as a failure
        /// through EndHaggle; with no offer made, it simply closes the panel.
        /// </summary>
        public override bool OnBButtonPressed()
        {
            if (base.OnBButtonPressed())
            {
                if(_haggleCompleted)
                {
                    ClosePanel();
                    return true;
                }

                if (!_shoperConfirmationPanel.IsActive())
                {
                    string key = string.Empty;
                    key = "WANDERER_DLC/" + ownerKey + "_LEAVE_NEGOCIATIONS";
                    _shoperConfirmationPanel.Show(key);
                    _shoperConfirmationPanel.text.text = Localization.Get(key);
                    _shoperConfirmationPanel.SetAcceptCallback(() =>
                    {
                        if (_tries > 0)
                        {
                            EndHaggle(false);
                        }
                        //quits without offering anything and without  paing consequences
                        else
                        {
                            ClosePanel();
                        }
                    });

                    _shoperConfirmationPanel.SetCancelCallback(() =>
                    {
                        haggleRefs.buttonsQuantity[0].GetComponent<Selectable>().Select();
                    });
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Resets the offered quantity to the offer's original quantity and recolours the texts;
        /// after completion it closes instead.
        /// </summary>
        public override bool OnRightBumperButtonPressed()
        {
            if (base.OnRightBumperButtonPressed())
            {
                if (_haggleCompleted)
                {
                    ClosePanel();
                    ResetHagglerUI();
                    return true;
                }
                int owned = ShopManager.Instance.GetItemCount(_haggleOffer.ItemForVisitor);
                bool hasEnough = owned >= _haggleOffer.ItemForVisitorQuantity;
                _quantity = _haggleOffer.ItemForVisitorQuantity;
                haggleRefs.textForVisitorQuantity.text = _haggleOffer.ItemForVisitorQuantity.ToString("000.");
                UpdatePriceColor();

                return true;
            }
            return false;
        }
        /// <summary>
        /// Closes the panel whether or not the haggle finished; after completion it also resets the
        /// transition visuals.
        /// </summary>
        public override bool OnYButtonPressed()
        {
            if (base.OnYButtonPressed())
            {
                if (_haggleCompleted)
                {
                    ClosePanel();
                    ResetHagglerUI();
                    return true;
                }

                ClosePanel();
                return true;
            }
            return false;
        }


        /// <summary>
        /// _isFirstTry, set by MakeOffer, selects the "NO_HAGGLE" lines for an offer accepted on
        /// the first try and "ACCEPT_HAGLE" lines otherwise. Random.Range with int arguments gives
        /// 1 to 6. The slot at the current _tries is painted good and _tries is not incremented.
        /// </summary>
        private void OnAcceptHaggleReaction()
        {
            string opinion = string.Empty;

            if (_isFirstTry)
            {
                opinion = "WANDERER_DLC/" + ownerKey + "_NO_HAGGLE_" + UnityEngine.Random.Range(1, 7);
                haggleRefs.textOpinion.text = opinion;
            }
            else
            {
                opinion = "WANDERER_DLC/" + ownerKey + "_ACCEPT_HAGLE_" + UnityEngine.Random.Range(1, 7);
                haggleRefs.textOpinion.text = opinion;

            }
            
            haggleRefs.textOpinion.text = Localization.Get(opinion);

            // In range because every rejection that brings _tries to _maxTries ends the haggle, so
            // no further offer reaches this index.
            InfoReferences.TryReferences tryRef = _selectedReference.tryRefs[_tries];
            tryRef.imageTry.color = _selectedReference.colorTryGood;
            tryRef.textSingleTry.text = _quantity.ToString("#.");
            tryRef.singleTryBase.gameObject.SetActive(true);
            _selectedReference.imageAngry.enabled = false;
            _selectedReference.imageHappy.enabled = true;

            EndHaggle(true);
        }
        /// <summary>
        /// Uses one try. With _maxTries 3, rejections at _tries 0, 1 and 2 fill three slots, and
        /// the third brings _tries to 3 and ends the haggle as a failure.
        /// </summary>
        private void OnRejectMinimumHaggleReaction()
        {
            string opinion = "WANDERER_DLC/" + ownerKey + "_BARGAIN_" + UnityEngine.Random.Range(1, 7);
            haggleRefs.textOpinion.text = Localization.Get(opinion);

            InfoReferences.TryReferences tryRef = _selectedReference.tryRefs[_tries];

            tryRef.imageTry.color = _selectedReference.colorTryBad;
            tryRef.textSingleTry.text = _quantity.ToString("#.");
            tryRef.singleTryBase.gameObject.SetActive(true);
            _selectedReference.imageAngry.enabled = true;
            _selectedReference.imageHappy.enabled = false;

            _tries++;

            if (_tries >= _maxTries)
            {
                EndHaggle(false);
            }
        }
        /// <summary>
        /// Uses two tries at once. When the slot has a double base, the next slot, if it exists, is
        /// also painted bad and the quantity appears in the double base. With _maxTries 3 and
        /// _tries 2, it sets _tries to 4 and ends the haggle; the bounds check stops the next-slot
        /// paint from going past the array.
        /// </summary>
        private void OnRejectInsultHaggleReaction()
        {
            string opinion = "WANDERER_DLC/" + ownerKey + "_BARGAIN_" + UnityEngine.Random.Range(1, 7);
            haggleRefs.textOpinion.text = Localization.Get(opinion);

            InfoReferences.TryReferences tryRef = _selectedReference.tryRefs[_tries];

            tryRef.imageTry.color = _selectedReference.colorTryBad;

            if (tryRef.doubleTryBase)
            {
                if (_tries + 1 < _selectedReference.tryRefs.Length)
                {
                    _selectedReference.tryRefs[_tries + 1].imageTry.color = _selectedReference.colorTryBad;
                }

                tryRef.textDoubleTry.text = _quantity.ToString("#.");
                tryRef.doubleTryBase.gameObject.SetActive(true);
            }
            else
            {

                tryRef.textSingleTry.text = _quantity.ToString("#.");
                tryRef.singleTryBase.gameObject.SetActive(true);
            }


            _selectedReference.imageAngry.enabled = true;
            _selectedReference.imageHappy.enabled = false;

            _tries += 2;

            if (_tries >= _maxTries)
            {
                EndHaggle(false);
            }
        }
        /// <summary>
        /// Reactions outside the table do nothing: tries stay the same and the panel waits for
        /// another offer.
        /// </summary>
        private void OnDefaultHaggleReaction()
        {

        }
        /// <summary>
        /// The step comes from the button. After clamping, the "000." format pads to three digits,
        /// so 7 is shown as "007".
        /// </summary>
        private void ButtonPrizeHandler_OnAdd(int obj)
        {
            _quantity += obj;
            _quantity = Mathf.Clamp(_quantity, 0, 999);
            haggleRefs.textForVisitorQuantity.text = _quantity.ToString("000.");
            UpdatePriceColor();
        }
        private void ButtonPrizeHandler_OnSubtract(int obj)
        {
            _quantity -= obj;
            _quantity = Mathf.Clamp(_quantity, 0, 999);
            haggleRefs.textForVisitorQuantity.text = _quantity.ToString("000.");
            UpdatePriceColor();
        }
        /// <summary>
        /// Compares shop stock against the currently selected _quantity, not the offer's original
        /// quantity.
        /// </summary>
        private bool HasEnoughItems()
        {
            int owned = ShopManager.Instance.GetItemCount(_haggleOffer.ItemForVisitor);
            return owned >= _quantity;
        }
        /// <summary>
        /// Raises OnHaggleEnded before any item changes. On success it builds the reward at the
        /// current game-plus level, removes _quantity offered items from the shop and tries the
        /// hero's inventory. If that fails, the stack is dropped at the panel position when its
        /// remaining Quantity is 0 and at the hero otherwise. In both outcomes input and the
        /// quantity buttons are locked until transitionDuration passes.
        /// </summary>
        private void EndHaggle(bool success)
        {
            if (OnHaggleEnded != null)
                OnHaggleEnded(success);
            _haggleEnded = true;
            _haggleSucceeded = success;

            if (success)
            {
                int gamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
                ItemStack reward = ItemStack.Create(ItemDatabase.GetItemByName(_haggleOffer.ItemForWill.name, gamePlusLevel), _haggleOffer.ItemForWillQuantity);
                ShopManager.Instance.RemoveItems(_haggleOffer.ItemForVisitor, _quantity);

                if (!HeroMerchant.Instance.heroMerchantInventory.TryAddItem(reward))
                {
                    if (reward.Quantity == 0)
                        reward.Drop(transform.position, 30f);
                    else
                        reward.Drop(HeroMerchant.Instance.transform.position, 30f);
                }
                // The "#." format turns a count of 0 into an empty string.
                haggleRefs.textForVisitorOwned.text = ShopManager.Instance.GetItemCount(_haggleOffer.ItemForVisitor).ToString("#.");
                GameManager.Instance.UnpauseGame();
                animation.Play();
            }

            blockInput = true;
            Array.ForEach(haggleRefs.buttonsQuantity, x => { x.Disable(); });

            DOVirtual.DelayedCall(transitionDuration, () =>
            {
                blockInput = false;
                // The item images stay visible after a failure and are hidden after a success.
                forNPCImage.enabled = !success;
                forWillImage.enabled = !success;

                _haggleCompleted = true;
            });
        }
        /// <summary>
        /// Called from Enable. The "owned" colour here tests the offer's quantity, and the
        /// UpdatePriceColor call that follows recolours by _quantity; the two agree because
        /// Enable(HaggleOffer) set _quantity to that same quantity.
        /// </summary>
        private void ResetInfo()
        {
            InitTriesPanel();

            Sprite spriteForWill = ItemDatabase.GetSprite(_haggleOffer.ItemForWill);
            Sprite spriteForVisitor = ItemDatabase.GetSprite(_haggleOffer.ItemForVisitor);

            int owned = ShopManager.Instance.GetItemCount(_haggleOffer.ItemForVisitor);
            bool notEnough = owned < _haggleOffer.ItemForVisitorQuantity;

            string opinion = "WANDERER_DLC/RATMAN_DEFAULT_OPINION";
            haggleRefs.textOpinion.text = Localization.Get(opinion);

            haggleRefs.imageForWill.gameObject.SetActive(true);
            haggleRefs.imageForWill.overrideSprite = spriteForWill;
            haggleRefs.textForWillQuantity.text = _haggleOffer.ItemForWillQuantity.ToString("000.");

            haggleRefs.imageForVisitor.gameObject.SetActive(true);
            haggleRefs.imageForVisitor.overrideSprite = spriteForVisitor;
            haggleRefs.textForVisitorQuantity.text = _haggleOffer.ItemForVisitorQuantity.ToString("000.");
            haggleRefs.textForVisitorQuantity.color = notEnough ? _selectedReference.colorTryBad : normalColor;

            haggleRefs.labelForVisitorOwned.color = notEnough ? _selectedReference.colorTryBad : normalColor;
            haggleRefs.textForVisitorOwned.text = ShopManager.Instance.GetItemCount(_haggleOffer.ItemForVisitor).ToString("#.");
            haggleRefs.textForVisitorOwned.color = notEnough ? _selectedReference.colorTryBad : normalColor;
            // Covers the zero case of the "#." format, which prints nothing.
            if (haggleRefs.textForVisitorOwned.text == string.Empty)
                haggleRefs.textForVisitorOwned.text = "0";
            UpdatePriceColor();



            // Returns every try slot to neutral with hidden bases and shows the offered item's
            // sprite, ready for a new round.
            for (int i = 0; i < _selectedReference.tryRefs.Length; i++)
            {
                InfoReferences.TryReferences tryRef = _selectedReference.tryRefs[i];

                tryRef.imageTry.color = _selectedReference.colorTryNeutral;

                tryRef.singleTryBase.gameObject.SetActive(false);
                tryRef.imageSingleTry.overrideSprite = spriteForVisitor;

                if (tryRef.doubleTryBase)
                {
                    tryRef.doubleTryBase.gameObject.SetActive(false);
                    tryRef.imageDoubleTry.overrideSprite = spriteForVisitor;
                }
            }
        }


        /// <summary>
        /// Raised by EndHaggle with true on acceptance and false on failure or on leaving after at
        /// least one offer.
        /// </summary>
        public event Action<bool> OnHaggleEnded;
        private void MakeOffer()
        {
            HideConfirmationPanel();

            // Read before the handler runs, because the rejection handlers change _tries.
            _isFirstTry = _tries == 0;
            HaggleReaction reaction = _haggleOffer.GetReaction(_quantity);
            HaggleReactionDelegate haggleReactionDelegate;
            if (_haggleReaction.TryGetValue(reaction, out haggleReactionDelegate))
                haggleReactionDelegate.Invoke();
            else
                _defaultReactionDelegate.Invoke();
        }
        private void CancelOffer()
        {
            HideConfirmationPanel();
        }
        /// <summary>
        /// Hides the panel and returns focus to the first quantity button, so both confirm and
        /// cancel end in the same UI state.
        /// </summary>
        private void HideConfirmationPanel()
        {
            _shoperConfirmationPanel.SetAcceptCallback(null);
            _shoperConfirmationPanel.SetAcceptCallback(null);

            _shoperConfirmationPanel.Hide();
            haggleRefs.buttonsQuantity[0].GetComponent<Selectable>().Select();
        }

        /// <summary>
        /// Exactly 2 tries selects the two-slot set; any other count, including 1 or 4, uses the
        /// three-slot set. _maxTries is reloaded from the offer each time.
        /// </summary>
        private void InitTriesPanel()
        {

            _maxTries = _haggleOffer.Tries;
            if (_maxTries == 2)
            {
                _selectedReference = infoRefsTwoPatience;
                _selectedReference.container.SetActive(true);
                infoRefsThreePatience.container.SetActive(false);
            }
            else
            {
                _selectedReference = infoRefsThreePatience;
                _selectedReference.container.SetActive(true);
                infoRefsTwoPatience.container.SetActive(false);
            }

            transform.GetChild(0).gameObject.SetActive(true);
        }
        /// <summary>
        /// The owned count, the quantity and its label share one colour: normal when stock covers
        /// _quantity, the "bad" try colour otherwise.
        /// </summary>
        private void UpdatePriceColor()
        {
            int quantity = _quantity;
            int owned = ShopManager.Instance.GetItemCount(_haggleOffer.ItemForVisitor);

            Color color = HasEnoughItems() ? normalColor : _selectedReference.colorTryBad;

           
            haggleRefs.textForVisitorOwned.color = color;
            haggleRefs.textForVisitorQuantity.color = color;
            haggleRefs.labelForVisitorOwned.color = color;
        }
        /// <summary>
        /// Undoes the success transition: stops the animation, restores both item images to white,
        /// visible and 30×30, resets their tint progress and makes both backgrounds transparent.
        /// </summary>
        private void ResetHagglerUI()
        {
            InitTriesPanel();
            animation.Stop();

            forNPCImage.color = Color.white;
            forWillImage.color = Color.white;
            forNPCImage.enabled = true;
            forWillImage.enabled = true;

            forNPCImage.gameObject.SetActive(true);
            forWillImage.gameObject.SetActive(true);
            forNPCTintScript._tintProgress = 0;
            forWillTintScript._tintProgress = 0;
            forNPCImage.GetComponent<RectTransform>().sizeDelta = new Vector2(30f, 30f);
            forWillImage.GetComponent<RectTransform>().sizeDelta = new Vector2(30f, 30f);
            // The RGB of forNPCBackground, with alpha 0, is applied to both backgrounds, so
            // forWillBackground takes on that colour as well.
            var color = forNPCBackground.color;
            color.a = 0;
            forNPCBackground.color = color;
            forWillBackground.color = color;
        }
    }
}
