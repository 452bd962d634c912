/*
 * Drives the NPC who offers to unlock the haggler for a gold price. On Start it registers with
 * DLCTownNPCUnlocker and then deactivates itself until that component turns it back on. Talking to
 * it runs a coroutine chain: intro lines, a confirmation panel, and a result line that depends on
 * the payment outcome. EndDialogFlow then either walks the NPC away and unlocks the haggler, or
 * just gives back control. The global talk, pause, panel and movement locks are taken at the start
 * of the flow and released only at its end.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using EvsaLin.Languages.I2;
using Sirenix.OdinInspector;

namespace Moonlighter.DLC.WandererDungeon.Town
{
    public class HagglerUnlocker : MonoBehaviour, IActionable
    {
        /// <summary>
        /// Outcome of the confirmation prompt; None is the state before any answer.
        /// </summary>
        enum PaymentResult
        {
            Succeed,
            Failed,
            Refused,
            None,
        }

        #region Price of Unlock
        
        [BoxGroup("Haggler Unlock price")]
        public int coinsPrice = 1000;

        #endregion
        
        [BoxGroup("Shopper Confirmation")]
        public ShoperConfirmationPanel shopperConfirmationPrefab;
        [BoxGroup("Shopper Confirmation")]
        public Vector2 shopperConfirmationPanelInitialPos;
        [BoxGroup("Shopper Confirmation")]
        public Vector3 shopperConfirmationPanelInitialScale;
        
        [BoxGroup("Bubble")]
        public GameObject exclamationBubble;

        [BoxGroup("On trade success")]
        [PropertyTooltip("Where the agent moves after finishing the trade successfully")]
        public Vector3 WalkToPosition = Vector3.zero;

        private ActionTrigger _trigger;
        private DummyAgent _agent;
        private DummyMind _mind;
        private DummyBody _body;
        
        private GameObject _bubble;
        
        private CitizenDialog _citizenDialog;
        private ShoperConfirmationPanel _shopperConfirmationPanel;
        
        private WandererHagglerSpawner _haggler;
        
        private bool _unlocked;
        private bool _showingConfirmPanel;
        private PaymentResult _paymentResult = PaymentResult.None;
        
        private IEnumerator Start()
        {
            var unlocker = FindObjectOfType<DLCTownNPCUnlocker>();
            
            // Cached so that EndDialogFlow walks away only after a purchase in this session or
            // when already unlocked in the save.
            _unlocked = WandererDLCController.Instance.saveInfo.hagglerUnlocked;

            _haggler = FindObjectOfType<WandererHagglerSpawner>();

            _trigger = GetComponent<ActionTrigger>();
            _agent = GetComponent<DummyAgent>();
            _mind = GetComponent<DummyMind>();
            _body = GetComponent<DummyBody>();
            
            _agent.Init(FindObjectOfType<AgentSystem>(), null, null);

            _bubble = this.AddChild(exclamationBubble, true).gameObject;
            _bubble.transform.SetAsLastSibling();
            _bubble.transform.localPosition = new Vector3(18, 30, 0);
            
            // Both lookups retry each frame because the spawner and unlocker may not exist yet
            // when this Start runs.
            while (!_haggler)
            {
                _haggler = FindObjectOfType<WandererHagglerSpawner>();
                yield return null;
            }
            
            while (!unlocker)
            {
                unlocker = FindObjectOfType<DLCTownNPCUnlocker>();
                yield return null;
            }
            unlocker.hagglerUnlocker = this;
            // Hidden until DLCTownNPCUnlocker.ActivateHagglerUnlocker turns it back on.
            gameObject.SetActive(false);
        }

        public bool IsInstantActionBlocked()
        {
            return _trigger.IsBlocked;
        }

        public string GetInstantActionText()
        {
            return Localization.Get("GUI/ACTION_TRIGGER_TALK");
        }

        public bool IsLongPressedActionBlocked()
        {
            return true;
        }

        public string GetLongPressedActionText()
        {
            return string.Empty;
        }
        
        public void OnWillInteract()
        {
            // Citizen.canTalk is a shared flag, so clearing it keeps other NPC conversations from
            // starting until EndDialogFlow restores it.
            if (Citizen.canTalk)
            {
                Citizen.canTalk = false;
                StartCoroutine(StartDialogFlow());
            }
        }

        #region Panels

        private CitizenDialog citizenDialog
        {
            get
            {
                // Created the first time it is needed from a Resources prefab under the GUI
                // canvas, and hidden until a line is shown.
                if (_citizenDialog == null)
                {
                    GameObject canvasGui = GameObject.Find ("Canvas - GUI");
                    var citizenDialogPrefab = Resources.Load("Citizen/CitizenDialog") as GameObject;
                    
                    GameObject go = Instantiate(citizenDialogPrefab);
                    _citizenDialog = go.GetComponent<CitizenDialog>();
                    
                    _citizenDialog.transform.SetParent(canvasGui.transform);
                    _citizenDialog.HideDialog();
                }

                return _citizenDialog;
            }
        }
        
        private ShoperConfirmationPanel shopperConfirmationPanel
        {
            get
            {
                // Returns null when no prefab is assigned; otherwise the panel is built once and
                // reused.
                if (shopperConfirmationPrefab && !_shopperConfirmationPanel)
                {
                    Transform canvasGuiTransform = GameObject.Find("Canvas - GUI").transform;
                    GameObject go = Instantiate(shopperConfirmationPrefab.gameObject, canvasGuiTransform);
                    _shopperConfirmationPanel = go.GetComponent<ShoperConfirmationPanel>();
                    //we need to set that before hide because _isShowing is set to false = playing animation backwards from current position
                    _shopperConfirmationPanel.GetRectTransform().anchoredPosition = shopperConfirmationPanelInitialPos;
                    _shopperConfirmationPanel.GetRectTransform().localScale = shopperConfirmationPanelInitialScale;
                    //end needed to set that before hide
                    _shopperConfirmationPanel.GetRectTransform().anchorMin = Vector2.zero;
                    _shopperConfirmationPanel.GetRectTransform().anchorMax = Vector2.zero;
                    _shopperConfirmationPanel.GetRectTransform().pivot = Vector2.zero;
                    
                    _shopperConfirmationPanel.transform.SetAsLastSibling();
                    _shopperConfirmationPanel.Hide();
                }

                return _shopperConfirmationPanel;
            }
        }
        
        #endregion
        
        #region Dialog Flow

        IEnumerator StartDialogFlow()
        {
            _trigger.BlockInteraction();
            GUIManager.Instance.PreventPanelChange();
            HeroMerchant.Instance.heroMerchantController.StopMovement();
            
            Destroy(_bubble);

            bool firstTime = WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithHagglerUnlockerNPC;

            // The full offer text is shown on the first conversation and a shorter one afterwards.
            string i2Key = !firstTime 
                            ? "WANDERER_DLC/HAGGLER_UNLOCKER_OFFER_SECOND_TIME" 
                            : "WANDERER_DLC/HAGGLER_UNLOCKER_OFFER";
            
            var translated = Localization.Get(i2Key);
            // Each "(n)" marker in the localized text starts a new bubble.
            var pendingDialogs = new List<string>(translated.Split(new[] { "(n)" }, System.StringSplitOptions.None));

            GUIManager.Instance.canOpenPause = false;
            
            yield return StartCoroutine(ShowDialogTexts(pendingDialogs));
            
            //prompt
            yield return StartCoroutine(PromptTransactionDialog());

            //dialog after result
            yield return StartCoroutine(ShowTransactionResult());

            EndDialogFlow();
            
            GUIManager.Instance.canOpenPause = true;
            // Cleared only after the whole flow finishes, so a conversation that is interrupted
            // still counts as the first one.
            WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithHagglerUnlockerNPC = false;
        }

        IEnumerator ShowDialogTexts(List<string> pendingDialogs)
        {
            // An Action2 press seen before a line is shown drops all remaining lines.
            while (pendingDialogs.Count > 0)
            {
                if (GUIManager.Instance.input.Action2.WasPressed)
                {
                    break;
                }
                
                ClearInputState();
                yield return StartCoroutine(ShowDialogElement(pendingDialogs[0]));
                pendingDialogs.RemoveAt(0);
            }
            
            citizenDialog.HideDialog();
            Citizen.canTalk = false;
            yield return 0;
        }

        IEnumerator ShowDialogElement(string dialogText)
        {
            citizenDialog.transform.position = transform.position;
            citizenDialog.ShowDialog(dialogText, null);

            yield return null;
            
            // The first press finishes the typing animation; a press after the text is complete
            // closes the line.
            while (citizenDialog.Active)
            {
                if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
                {
                    if (citizenDialog.IsAnimatingText())
                    {
                        citizenDialog.CompleteTextAnimation();
                    }
                    else
                    {
                        break;
                    }
                }
                yield return null;
            }
        }

        IEnumerator PromptTransactionDialog()
        {
            // The price shown uses the plus-level multiplier; OnPromptAccepted computes it again
            // when charging.
            int finalPrice = CalculateFinalCoinsPrice(coinsPrice);

            string i2Key = "WANDERER_DLC/HAGGLER_UNLOCKER_QUESTION";

            shopperConfirmationPanel.Show(i2Key, true, 
                new KeyValuePair<string, string>("HAGGLER_UNLOCK_PRICE", finalPrice.ToString()));
            
            shopperConfirmationPanel.SetAcceptCallback(OnPromptAccepted);
            shopperConfirmationPanel.SetCancelCallback(OnPromptRefused);
            shopperConfirmationPanel.transform.position = transform.position + new Vector3(17, 17, 0);
            _showingConfirmPanel = true;
            // Waits until one of the two panel callbacks clears the flag.
            while (_showingConfirmPanel)
            {
                yield return null;
            }
        }
        
        IEnumerator ShowTransactionResult()
        {
            List<string> i2Key = new List<string>();
            List<string> translatedTexts = new List<string>();

            // With None, no text is added and ShowDialogTexts just hides the dialog.
            switch (_paymentResult)
            {
                case PaymentResult.Succeed: 
                    i2Key.Add("WANDERER_DLC/HAGGLER_UNLOCKER_POSITIVE");
                    break;
                case PaymentResult.Failed:
                    i2Key.Add("WANDERER_DLC/HAGGLER_UNLOCKER_NOT_ENOUGH_GOLD");
                    break;
                case PaymentResult.Refused:
                    i2Key.Add("WANDERER_DLC/HAGGLER_UNLOCKER_NEGATIVE");
                    break;
            }

            i2Key.ForEach(x =>
            {
                translatedTexts.AddRange(Localization.Get(x).Split(new[] { "(n)" }, System.StringSplitOptions.None));
            });
            
            yield return StartCoroutine(ShowDialogTexts(translatedTexts));
        }

        void EndDialogFlow()
        {
            shopperConfirmationPanel.Hide();
            
            // After a successful purchase, the player's controls stay locked while the NPC walks
            // to a fixed point. The unlock, the release of the locks and the destruction of this
            // object happen only on arrival.
            if (_unlocked)
            {
                _body.Speed = 100f;
                
                TutorialUtils.MoveAgentTo(new Vector3(118, -253, 0), _mind,
                    () =>
                    {
                        _haggler.UnlockHaggler();
                        _trigger.SetBlocked(false);
                        Citizen.canTalk = true;
                        GUIManager.Instance.canOpenPause = true;
                        GUIManager.Instance.AllowPanelChange();
                        HeroMerchant.Instance.heroMerchantController.AllowMovement();
                        Destroy(gameObject);
                    });
            }
            else
            {
                _trigger.SetBlocked(false);
                Citizen.canTalk = true;
                GUIManager.Instance.AllowPanelChange();
                HeroMerchant.Instance.heroMerchantController.AllowMovement();
                GUIManager.Instance.canOpenPause = true;
            }
        }
        
        void ClearInputState()
        {
            GUIManager.Instance.input.Action1.ClearInputState();
            GUIManager.Instance.input.Action2.ClearInputState();
        }
        
        #endregion

        void OnPromptAccepted()
        {
            // Set to Failed first, so the result stays Failed unless the charge goes through.
            _paymentResult = PaymentResult.Failed;
            int finalPrice = CalculateFinalCoinsPrice(coinsPrice);
            if (CanChargeCoinsPrice(finalPrice))
            {
                ChargeCoinsPrice(finalPrice);
                _unlocked = true;
                _paymentResult = PaymentResult.Succeed;
            }

            _showingConfirmPanel = false;
        }

        /// <summary>
        /// Multiplies by a constant only at plus levels 1 and 2; other levels keep the base price.
        /// Example: with a factor of 3 at level 1, 1000 becomes 3000.
        /// </summary>
        public int CalculateFinalCoinsPrice(int price)
        {
            int currentPlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
            var finalPrice = price;

            if (currentPlusLevel == 1)
            {
                finalPrice *= Constants.GetInt("ngpItemsValueFactor");
            }

            if (currentPlusLevel == 2)
            {
                finalPrice *= Constants.GetInt("ngpPostDLCItemsValueFactor");
            }

            return finalPrice;
        }

        void OnPromptRefused()
        {
            _showingConfirmPanel = false;
            _paymentResult = PaymentResult.Refused;
        }

        bool CanChargeCoinsPrice(int amount)
        {
            // Having exactly the price in gold is enough.
            return HeroMerchant.Instance.heroMerchantStats.gold.Value >= amount;
        }

        void ChargeCoinsPrice(int amount)
        {
            HeroMerchant.Instance.addGold(-amount);
        }
    }
}
