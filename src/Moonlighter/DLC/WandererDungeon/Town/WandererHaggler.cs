/*
 * Runs a conversation with a town haggler and, when it fits, opens the haggler shop panel.
 * OnWillInteract claims the shared Citizen.canTalk flag, then StartDialogFlow stops the hero,
 * locks panel changes and the trigger, and picks one of three dialogs: the first-visit unlock
 * text, a random greeting when the haggle generator reports stock, or a random out-of-stock line.
 * The unlock and greeting paths open the panel, and the panel's disable event later restores
 * movement and the trigger. The empty-stock path restores them itself. EndDialogFlow waits until
 * no shop panel is showing before releasing Citizen.canTalk.
 */
using EvsaLin;
using EvsaLin.Languages.I2;
using Moonlighter.DLC.WandererDungeon.Cinematics;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Moonlighter.DLC.WandererDungeon.HaggleManager;
using static Moonlighter.DLC.WandererDungeon.WandererHagglerPanel;

namespace Moonlighter.DLC.WandererDungeon.Town {
    public class WandererHaggler : MonoBehaviour, IActionable {
        [BoxGroup("Interaction")]
        public ActionTrigger trigger;
        [BoxGroup("Interaction")]
        public Sprite portrait;
        CitizenDialog _citizenDialog;
        /// <summary>
        /// Read by IsInstantActionBlocked. It is cleared while a dialog or panel runs and set again
        /// when the empty-stock dialog ends or the panel closes.
        /// </summary>
        bool _isActionable = true;

        /// <summary>
        /// The first read loads the dialog prefab from Resources, parents it under the canvas found
        /// by name and hides it so it starts closed. Later reads return the same instance.
        /// </summary>
        CitizenDialog citizenDialog {
            get {
                if (_citizenDialog == null) {

                    GameObject originalCitizenDialog = Resources.Load("Citizen/CitizenDialog") as GameObject;
                    GameObject citizenDialogGameObject = Instantiate(originalCitizenDialog);
                    _citizenDialog = citizenDialogGameObject.GetComponent<CitizenDialog>();

                    _citizenDialog.transform.SetParent(GameObject.Find("Canvas - GUI").transform);
                    _citizenDialog.HideDialog(null);
                }

                return _citizenDialog;
            }
        }

        protected void Start() {
            trigger.Activate();
            _isActionable = true;
        }

        public void OnWillInteract() {
            // Citizen.canTalk is static, so it is shared with every other talker. Clearing it here
            // keeps a second conversation from starting until EndDialogFlow sets it back.
            if (!Citizen.canTalk) {
                return;
            }

            Citizen.canTalk = false;
            StartCoroutine(StartDialogFlow());
        }

        IEnumerator StartDialogFlow() {

            HeroMerchant.Instance.heroMerchantController.StopMovement();

            GUIManager.Instance.PreventPanelChange();

            trigger.BlockInteraction();
            _isActionable = false;

            // The unlock check comes first, so the first visit opens the panel without consulting
            // stock.
            if (HasToShowUnlockText()) {
                yield return StartCoroutine(ShowUnlockText());
                OpenGUIPanel();
            } else if (HasItemsToSell()) {
                yield return StartCoroutine(ShowGreetingsText());
                OpenGUIPanel();
            } else {
                // No panel opens on this path, so there is no disable event to undo the locks, and
                // this branch undoes them itself.
                yield return StartCoroutine(ShowEmptyStockText());
                GUIManager.Instance.AllowPanelChange();
                trigger.UnblockInteraction();
                _isActionable = true;
            }

            yield return StartCoroutine(EndDialogFlow());
        }

        void EnableAllInteractions() {
            Citizen.canTalk = true;
        }

        IEnumerator EndDialogFlow() {

            // Polls once per frame while the haggler panel or the haggle panel is current, or
            // while panels cannot open. This holds the talk flag off for the whole shop session.
            while ((GUIManager.Instance.currentInventory as WandererHagglerPanel) != null || (GUIManager.Instance.currentInventory as HagglePanel) != null || !GUIManager.Instance.canOpenPanels) {
                yield return null;
            }

            EnableAllInteractions();
        }

        IEnumerator ShowUnlockText() {
            string i2Key = "WANDERER_DLC/RATMAN_UNLOCK";
            string translatedText = Localization.Get(i2Key);
            // Splits the localized text at each "(n)" marker into pages shown in turn. For
            // example, "Hi(n)Bye" yields the pages "Hi" and "Bye".
            List<string> pendingDialogsKey = new List<string>(translatedText.Split(new string[] { "(n)" }, StringSplitOptions.None));

            citizenDialog.HideDialog(null);

            yield return StartCoroutine(StartDialogSequence(pendingDialogsKey));

            // The flag is cleared even when the sequence was cut short, so the unlock text shows
            // only once.
            WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithHagglerNPC = false;
        }

        IEnumerator ShowGreetingsText() {
            // The integer Range excludes its maximum, so this picks key suffix 1, 2 or 3. The
            // out-of-stock line below picks from 1 to 6.
            string i2Key = $"WANDERER_DLC/RATMAN_GREETINGS_{UnityEngine.Random.Range(1, 4)}";
            string translatedText = Localization.Get(i2Key);
            List<string> pendingDialogsKey = new List<string>() { translatedText };

            citizenDialog.HideDialog(null);

            yield return StartCoroutine(StartDialogSequence(pendingDialogsKey));
        }

        IEnumerator ShowEmptyStockText() {
            string i2Key = $"WANDERER_DLC/RATMAN_NO_MORE_LEFT_{UnityEngine.Random.Range(1, 7)}";
            string translatedText = Localization.Get(i2Key);
            List<string> pendingDialogsKey = new List<string>() { translatedText };

            citizenDialog.HideDialog(null);

            yield return StartCoroutine(StartDialogSequence(pendingDialogsKey));
        }

        IEnumerator StartDialogSequence(List<string> pendingDialogs) {

            while (pendingDialogs.Count > 0) {
                // If Action2 reads as pressed when a page is about to start, the remaining pages
                // are dropped. Clearing the input before each page keeps an old press from acting
                // on the new page.
                if (GUIManager.Instance.input.Action2.WasPressed) {
                    break;
                }

                ClearInputState();
                yield return StartCoroutine(ShowDialogElement(pendingDialogs[0]));
                pendingDialogs.RemoveAt(0);
            }

            citizenDialog.HideDialog(null);
            yield return null;
        }

        void ClearInputState() {
            GUIManager.Instance.input.Action1.ClearInputState();
            GUIManager.Instance.input.Action2.ClearInputState();
        }

        IEnumerator ShowDialogElement(string dialogText) {

            // Places the box at the haggler's position plus the trigger's world offset.
            citizenDialog.transform.position = this.transform.position + trigger._worldOffset;
            citizenDialog.ShowDialog(dialogText, portrait, null);

            while (citizenDialog.Active) {
                if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed) {

                    // A first press while the text is still typing completes it, and the next
                    // press closes the page. The loop also ends if the dialog deactivates on its
                    // own.
                    if (citizenDialog.IsAnimatingText()) {
                        citizenDialog.CompleteTextAnimation();
                    } else {
                        break;
                    }
                }

                yield return null;
            }
        }

        bool HasToShowUnlockText() {
            return WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithHagglerNPC;
        }

        /// <summary>
        /// Stock counts as present when at least one offer the haggle generator returns, given
        /// these fixed parameters and the quantity constants, still has units left.
        /// </summary>
        bool HasItemsToSell() {
            // These parameters are built only for this check. The offers are not kept: the result
            // is true when any returned offer has ItemForWillQuantity above zero. Array.Exists
            // gives false for an empty array, so no offers counts as no stock.
            HaggleParams p = new HaggleParams() {
                mimimumMod = 0.3f,
                insultMod = 0.5f,
                twiceUnitsProb = 0.3f,

                minUnitsForInitialOffer = 6f,
                maxUnitsForInitialOffer = 60f,

                probWillInventories = 0.85f,
                probNormalItem = 0.15f,

                hasToClampItemForVisitorQuantity = true,
                initialClamp = Constants.GetInt("HaggleInitialClamp"),
                minRandomClamp = Constants.GetInt("HaggleMinRandomClamp"),
                maxRandomClamp = Constants.GetInt("HaggleMaxRandomClamp")
            };

            HaggleOffer[] availableOfferings = GetHagglerOffers(p, Constants.GetInt("HaggleNPCMinQuantity"), Constants.GetInt("HaggleNPCMaxQuantity"));

            return Array.Exists(availableOfferings, x => x.ItemForWillQuantity > 0);
        }

        protected void OpenGUIPanel() {

            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            trigger.BlockInteraction();

            GUIManager.Instance.AllowPanelChange();
            GUIManager.Instance.GoToWandererHagglerPanel(this);
            // Subscribes after the panel is requested. The handler removes itself, so each opening
            // gets one callback.
            WandererHagglerPanel.OnWandererHagglerPanelDisable += WandererHagglerPanel_OnWandererHagglerPanelDisable;
        }

        public void WandererHagglerPanel_OnWandererHagglerPanelDisable() {
            HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            GUIManager.Instance.AllowPanelChange();

            WandererHagglerPanel.OnWandererHagglerPanelDisable -= WandererHagglerPanel_OnWandererHagglerPanelDisable;
            trigger.UnblockInteraction();
            _isActionable = true;
        }


        #region IActionable Implementation
        public string GetInstantActionText() {
            return Localization.Get("GUI/ACTION_TRIGGER_TALK");
        }

        public string GetLongPressedActionText() {
            return string.Empty;
        }

        public bool IsInstantActionBlocked() {
            return !_isActionable;
        }

        public bool IsLongPressedActionBlocked() {
            // The long-press action has no text and is always blocked.
            return true;
        }
        #endregion
    }
}
