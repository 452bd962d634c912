/*
 * Offers the player a paid shop upgrade through an NPC conversation. Interacting blocks the
 * trigger, panel changes and hero movement. A coroutine chain then shows the intro pages, a
 * confirmation panel with the price, and the result pages. The panel's accept and refuse callbacks
 * set _paymentResult and clear _showingConfirmPanel, which the waiting coroutine polls each frame.
 * EndDialogFlow then either upgrades the shop to level 5 and plays the town upgrade animation, or
 * releases the blocks; OnWillWakesUp destroys the worker once the shop is at level 5 or above.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using EvsaLin.Languages.I2;

namespace Moonlighter.DLC.WandererDungeon.Town {
    public class Worker : MonoBehaviour, IActionable {
        public GameObject bubble;

        /// <summary>
        /// Instantiated lazily under the GUI canvas by shopperConfirmationPanel; with no prefab
        /// assigned, that property returns null.
        /// </summary>
        [BoxGroup("Shopper Confirmation")]public GameObject shopperConfirmationPrefab;
        [BoxGroup("Shopper Confirmation")]public Vector2 shopperConfirmationPanelInitialPos;

        /// <summary>
        /// Base price; CalculateFinalCoinsPrice scales it for the displayed amount and again when
        /// the player accepts.
        /// </summary>
        [BoxGroup("Haggler Unlock price")]public int coinsPrice = 1000;

        /// <summary>
        /// Set just before PromptTransactionDialog starts polling and cleared by either prompt
        /// callback; the coroutine waits each frame until it turns false.
        /// </summary>
        private bool _showingConfirmPanel;
        /// <summary>
        /// Outcome read by ShowTransactionResult and EndDialogFlow; if it is still None, no result
        /// pages are shown and the blocks are released.
        /// </summary>
        private PaymentResult _paymentResult = PaymentResult.None;

        private enum PaymentResult {
            Succeed, Failed, Refused, None
        } 

        private ActionTrigger _trigger;

        private CitizenDialog _citizenDialog;
        private ShoperConfirmationPanel _shopperConfirmationPanel;

        /// <summary>
        /// Multiplies by a constant factor chosen by game-plus level: level 1 uses
        /// ngpItemsValueFactor and level 2 uses ngpPostDLCItemsValueFactor. Any other level returns
        /// the price unchanged, so 1000 at level 0 stays 1000.
        /// </summary>
        public int CalculateFinalCoinsPrice (int price) {
            int ngpLevel = GameManager.Instance.GetCurrentGamePlusLevel ();

            int final = price;
            if (ngpLevel == 1)
                final *= Constants.GetInt ("ngpItemsValueFactor");
            if (ngpLevel == 2)
                final *= Constants.GetInt ("ngpPostDLCItemsValueFactor");

            return final;
        }

        #region  MonoBehaviours

        void Awake () {
            _trigger = GetComponent<ActionTrigger> ();
        }

        void Start () {
            // Start hands this instance to the unlocker and then deactivates the object, so it
            // stays hidden until activated again.
            var npcUnlocker = FindObjectOfType<DLCTownNPCUnlocker> ();
            npcUnlocker.worker = this;

            var townboardSaveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;

            int npcMaxLevel = WandererDLCController.Instance.saveInfo.maxLevelReachedInWandererDungeon;
            int shopLevel = townboardSaveInfo.GetShopLevel ();

            if (WandererDLCController.Instance.saveInfo.hasTalkedToWorker) {
                Destroy (bubble);
            }

            gameObject.SetActive (false);
        }

        void OnDestroy () {
            // Detaches from the static ShopManager event so it no longer calls into this destroyed
            // instance.
            ShopManager.OnWillWakeAnimationEnded -= OnWillWakesUp;
        }

        public void OnWillWakesUp () {
            var townboardSaveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;
            // Level 5 is the level EndDialogFlow unlocks, so the worker is removed half a second
            // after the shop reaches it.
            if (townboardSaveInfo.GetShopLevel () >= 5) {
                Destroy (gameObject, 0.5f);
            }
        }

        #endregion

        #region IActionable

        public void OnWillInteract () {
            if (bubble)
                Destroy (bubble);

            // These blocks are held for the whole conversation; EndDialogFlow releases them only
            // when the payment did not succeed.
            _trigger.BlockInteraction ();
            GUIManager.Instance.PreventPanelChange ();
            HeroMerchant.Instance.heroMerchantController.StopMovement ();
            // StartCoroutine runs StartDialogFlow up to its first yield before returning. It
            // therefore reads hasTalkedToWorker before the next line sets it, and picks the
            // first-time text on the first conversation.
            StartCoroutine (StartDialogFlow ());

            WandererDLCController.Instance.saveInfo.hasTalkedToWorker = true;
        }

        public bool IsInstantActionBlocked () {
            // Blocked state comes from the trigger itself, which OnWillInteract blocks and
            // EndDialogFlow unblocks.
            return _trigger.IsBlocked;
        }

        public string GetInstantActionText () {
            return Localization.Get ("GUI/ACTION_TRIGGER_TALK");
        }

        public bool IsLongPressedActionBlocked () {
            return true;
        }

        public string GetLongPressedActionText () {
            return string.Empty;
        }

        #endregion

        #region Private elements

        /// <summary>
        /// Lazily loads the CitizenDialog prefab from Resources, parents it under the "Canvas -
        /// GUI" object and hides it; later reads reuse the same instance.
        /// </summary>
        private CitizenDialog citizenDialog
        {
            get {
                if (_citizenDialog == null) {
                    var canvas = GameObject.Find ("Canvas - GUI");
                    var citizenPrefab = Resources.Load ("Citizen/CitizenDialog") as GameObject;

                    var instance = Instantiate (citizenPrefab);

                    _citizenDialog = instance.GetComponent<CitizenDialog> ();
                    _citizenDialog.transform.SetParent (canvas.transform);
                    _citizenDialog.HideDialog ();
                }

                return _citizenDialog;
            }
        }

        private ShoperConfirmationPanel shopperConfirmationPanel {
            get {
                // Created once, and only when a prefab is assigned. Zero anchors and pivot tie the
                // rect to its parent's lower-left corner, and the panel stays hidden until
                // PromptTransactionDialog shows it.
                if (shopperConfirmationPrefab && !_shopperConfirmationPanel) {
                    var parent = GameObject.Find ("Canvas - GUI").transform;
                    _shopperConfirmationPanel = Instantiate (shopperConfirmationPrefab, parent)
                        .GetComponent<ShoperConfirmationPanel> ();

                    _shopperConfirmationPanel.gameObject.transform.localPosition = Vector3.zero;
                    _shopperConfirmationPanel.gameObject.transform.localScale = Vector3.one;
                    _shopperConfirmationPanel.GetRectTransform ().anchorMin = Vector2.zero;
                    _shopperConfirmationPanel.GetRectTransform ().anchorMax = Vector2.zero;
                    _shopperConfirmationPanel.GetRectTransform ().pivot = Vector2.zero;

                    _shopperConfirmationPanel.Hide ();
                }

                return _shopperConfirmationPanel;
            }
        }

        #endregion

        #region Coroutines

        IEnumerator StartDialogFlow () {
            bool firstTimeTalkingToHandyman = !WandererDLCController.Instance.saveInfo.hasTalkedToWorker;
            string i2Key = firstTimeTalkingToHandyman ? "WANDERER_DLC/HANDYMAN_NEW_SHOP_OFFER" : "WANDERER_DLC/HANDYMAN_NEW_SHOP_OFFER_SECOND_TIME";
            var translatedKey = Localization.Get(i2Key);
            // Splits the translated text on the "(n)" marker into one page per piece;
            // StringSplitOptions.None keeps empty pieces, so "A(n)(n)B" yields three pages.
            var pendingDialogs = new List<string> (translatedKey.Split (new string[] { "(n)" }, StringSplitOptions.None));

            // Pause stays disabled across all three stages and is re-enabled only after
            // EndDialogFlow has run.
            GUIManager.Instance.canOpenPause = false;
            yield return StartCoroutine (ShowDialogTexts (pendingDialogs));
            yield return StartCoroutine (PromptTransactionDialog ());
            yield return StartCoroutine (ShowTransactionResult ());

            EndDialogFlow ();

            GUIManager.Instance.canOpenPause = true;
        }

        IEnumerator ShowDialogTexts (List<string> pendingDialogs) {
            while (pendingDialogs.Count > 0) {
                // Action2, checked before input is cleared, abandons any remaining pages.
                if (GUIManager.Instance.input.Action2.WasPressed) break;

                // Clearing both buttons keeps an already consumed press from advancing the next
                // page at once.
                ClearInputState ();

                yield return StartCoroutine (ShowDialogElement (pendingDialogs[0]));

                pendingDialogs.RemoveAt (0);
            }

            // Hides the dialog even when pages were skipped or the list was empty.
            citizenDialog.HideDialog ();

            yield return 0;
        }

        void ClearInputState () {
            GUIManager.Instance.input.Action1.ClearInputState ();
            GUIManager.Instance.input.Action2.ClearInputState ();
        }

        IEnumerator ShowDialogElement (string dialogText) {
            citizenDialog.transform.position = this.transform.position;
            citizenDialog.ShowDialog (dialogText);

            // The one-frame wait means input is first polled on the frame after the page appears.
            yield return null;
            while (citizenDialog.Active) {
                // A first press completes the typing animation, and a press on a finished page
                // leaves the loop; the loop also ends if the dialog becomes inactive.
                if (GUIManager.Instance.input.Action1.WasPressed ||
                    GUIManager.Instance.input.Action2.WasPressed) {
                    if (citizenDialog.IsAnimatingText ()) {
                        citizenDialog.CompleteTextAnimation ();
                    } else {
                        break;
                    }
                }

                yield return null;
            }
        }

        IEnumerator PromptTransactionDialog () {
            var finalPrice = CalculateFinalCoinsPrice (coinsPrice);
            string i2Key = "WANDERER_DLC/HANDYMAN_NEW_SHOP_QUESTION";
            // Passes the scaled price as the NEW_SHOP_PRICE value, so the question shows the same
            // amount OnPromptAccepted will charge.
            shopperConfirmationPanel.Show (i2Key, true,
                new KeyValuePair<string, string>("NEW_SHOP_PRICE", finalPrice.ToString())
            );

            shopperConfirmationPanel.SetAcceptCallback (OnPromptAccepted);
            shopperConfirmationPanel.SetCancelCallback (OnPromptRefused);

            // Places the panel 17 units right of and above the worker in world space.
            this.shopperConfirmationPanel.transform.position =
                this.transform.position + new Vector3 (17f, 17f, 0);

            _showingConfirmPanel = true;
            while (_showingConfirmPanel) yield return null;
        }

        IEnumerator ShowTransactionResult () {
            var i2Key = new List<string> ();
            var translatedTexts = new List<string>();

            // None adds no key, leaving translatedTexts empty, so ShowDialogTexts only hides the
            // dialog.
            switch (_paymentResult) {
                case PaymentResult.Succeed:
                    i2Key.Add ("WANDERER_DLC/HANDYMAN_NEW_SHOP_POSITIVE");
                    break;
                case PaymentResult.Failed:
                    i2Key.Add ("WANDERER_DLC/HANDYMAN_NEW_SHOP_NOT_ENOUGH_GOLD");
                    break;
                case PaymentResult.Refused:
                    i2Key.Add ("WANDERER_DLC/HANDYMAN_NEW_SHOP_NEGATIVE");
                    break;
            }

            i2Key.ForEach (x => {
                translatedTexts.AddRange (Localization.Get(x).Split(new string[] { "(n)" }, StringSplitOptions.None));
            });

            yield return StartCoroutine (ShowDialogTexts (translatedTexts));
        }

        void EndDialogFlow () {
            // Hidden here, after the result pages, in every outcome.
            shopperConfirmationPanel.Hide ();

            // On success, the shop is unlocked, marked seen and upgraded to level 5 in the save
            // and in ShopManager; the trigger, panel changes and movement are not released on this
            // branch.
            if (_paymentResult == PaymentResult.Succeed) {
                var townboardSaveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;
                var nextLevel = 5;

                townboardSaveInfo.UnlockShop (nextLevel);
                townboardSaveInfo.MarkShopUnlockAsSeen (nextLevel);
                townboardSaveInfo.UpgradeShop (nextLevel);
                ShopManager.Instance.UpgradeShopTo (nextLevel);

                var townCinematics = FindObjectOfType<TownCinematics> ();
                townCinematics.PlayShopUpgradeAnimation ();
            } else {
                // Undoes the three blocks set in OnWillInteract, so the player can talk to the
                // worker again.
                _trigger.UnblockInteraction ();
                GUIManager.Instance.AllowPanelChange ();
                HeroMerchant.Instance.heroMerchantController.AllowMovement ();
            }
        }

        #endregion

        #region Callbacks

        private void OnPromptAccepted () {
            var finalPrice = CalculateFinalCoinsPrice (coinsPrice);
            // Defaults to Failed so any path without a charge reports not enough gold; for
            // example, with 999 gold against a price of 1000, nothing is charged.
            _paymentResult = PaymentResult.Failed;
            if (CanChargeCoinsPrice (finalPrice)) {
                ChargeCoinsPrice (finalPrice);
                _paymentResult = PaymentResult.Succeed;
            }

            _showingConfirmPanel = false;
        }

        private void OnPromptRefused () {
            _paymentResult = PaymentResult.Refused;
            _showingConfirmPanel = false;
        }

        private bool CanChargeCoinsPrice (int amount) {
            // Equal gold is enough: 1000 gold covers a price of 1000.
            return HeroMerchant.Instance.heroMerchantStats.gold.Value >= amount;
        }

        private void ChargeCoinsPrice (int amount) {
            // Charges by adding the negated amount to the hero's gold.
            HeroMerchant.Instance.addGold (-amount);
        }

        #endregion
    }
}
