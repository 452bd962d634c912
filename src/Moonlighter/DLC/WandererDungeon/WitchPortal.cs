/*
 * Runs a conversation with a witch NPC that ends by opening the wanderer witch panel. Start spawns
 * the NPC as a child with the potions job. OnWillInteract blocks hero movement, panel changes and
 * the trigger, and StartDialogFlow shows either a one-time unlock text or a random greeting before
 * opening the panel. EndDialogFlow waits until GUIManager has no current inventory and then
 * releases the blocks; _isActionable is kept in step with the trigger's block state and is what
 * IsInstantActionBlocked reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EvsaLin.Languages.I2;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon {
    public class WitchPortal : MonoBehaviour, IActionable {
        [BoxGroup("Components")] public ActionTrigger Trigger;

        [BoxGroup("DialogBox")] public Sprite portrait;

        [BoxGroup("Prefabs")] public GameObject NPCWandererPrefab;
        [BoxGroup("Prefabs")] public Vector3 spawnPosition = Vector3.zero;

        /// <summary>
        /// World offset from the portal at which each dialog page is placed.
        /// </summary>
        [BoxGroup("Citizen Dialog")] public Vector3 dialogOffset = new Vector3(-75, -15, 0);

        private GameObject _wandererNPC;
        private CitizenDialog _citizenDialog;

        private WandererWitchPanel _witchPanel;

        /// <summary>
        /// Reported through IsInstantActionBlocked; cleared and set together with the trigger's
        /// block state.
        /// </summary>
        private bool _isActionable = true;

        /// <summary>
        /// Lazily instantiated from Resources, parented under "Canvas - GUI", hidden and flipped
        /// horizontally once; later reads reuse it.
        /// </summary>
        private CitizenDialog citizenDialog
        {
            get {
                if (_citizenDialog == null) {
                    var citizenPrefab = Resources.Load ("Citizen/CitizenDialog") as GameObject;
                    var instance = Instantiate (citizenPrefab);
                    _citizenDialog = instance.GetComponent<CitizenDialog> ();
                    _citizenDialog.transform.SetParent (GameObject.Find ("Canvas - GUI").transform);
                    _citizenDialog.HideDialog ();
                    _citizenDialog.FlipHorizontally ();
                }

                return _citizenDialog;
            }
        }

        private WandererWitchPanel witchPanel
        {
            get {
                if (_witchPanel == null) {
                    // Searched among GUIManager's children; if none is found it stays null and the
                    // search repeats on the next read.
                    _witchPanel = GUIManager.Instance.gameObject.GetComponentInChildren<WandererWitchPanel> ();
                }

                return _witchPanel;
            }
        }

        void Start () {
            Trigger.ActivateWithCollider ();

            _isActionable = true;
            // Instantiated as a child keeping local coordinates, moved to the last sibling slot,
            // then placed at spawnPosition.
            _wandererNPC = Instantiate (NPCWandererPrefab, gameObject.transform, false);
            _wandererNPC.transform.SetAsLastSibling();
            _wandererNPC.transform.localPosition = spawnPosition;
            _wandererNPC.GetComponent<WandererNPCAppearance>().job = WandererNPCAppearance.EWandererJob.Potions;
        }

        #region IActionable

        public void OnWillInteract () {
            HeroMerchant.Instance.heroMerchantController.StopMovement ();
            GUIManager.Instance.PreventPanelChange ();
            Trigger.BlockInteraction ();
            _isActionable = false;

            StartCoroutine (StartDialogFlow ());
        }

        #endregion

        #region Coroutines

        IEnumerator StartDialogFlow () {
            // Repeats the blocks from OnWillInteract, so the flow sets them itself before any text
            // appears.
            HeroMerchant.Instance.heroMerchantController.StopMovement ();
            GUIManager.Instance.PreventPanelChange ();
            Trigger.BlockInteraction ();
            _isActionable = false;

            // The unlock text plays while the save flag isFirstTimePlayerSpeaksWithWandererNPC is
            // true; ShowUnlockText clears it, so later visits get a greeting. Both paths open the
            // panel afterward.
            if (HasToShowUnlockText ()) {
                yield return StartCoroutine (ShowUnlockText ());
                OpenPanel();
            } else {
                yield return StartCoroutine (ShowGreetingsText ());
                OpenPanel ();
            }

            yield return StartCoroutine (EndDialogFlow ());
        }

        IEnumerator EndDialogFlow () {
            // Polls each frame while GUIManager.currentInventory is non-null; the blocks stay
            // until it becomes null.
            while (GUIManager.Instance.currentInventory)
                yield return null;

            HeroMerchant.Instance.heroMerchantController.AllowMovement ();
            GUIManager.Instance.AllowPanelChange ();
            Trigger.UnblockInteraction ();
            _isActionable = true;
        }

        IEnumerator ShowUnlockText () {
            string i2Key = "WANDERER_DLC/WANDERER_NPC_UNLOCK";
            var translatedText = Localization.Get(i2Key);
            var pendingDialogsKey = new List<string>(translatedText.Split(new string[] { "(n)" }, StringSplitOptions.None));

            citizenDialog.HideDialog ();
            yield return StartCoroutine (StartDialogSequence (pendingDialogsKey));

            // Cleared only after the sequence finishes, which includes a sequence cut short with
            // Action2.
            WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithWandererNPC = false;
        }

        IEnumerator ShowGreetingsText () {
            // Random.Range with int bounds excludes the upper bound, so the key ends in 1, 2 or 3.
            string i2Key = "WANDERER_DLC/WANDERER_NPC_GREETINGS_" + UnityEngine.Random.Range (1, 4);
            var translatedText = Localization.Get(i2Key);
            List<string> pendingDialogsKey = new List<string> ();
            pendingDialogsKey.Add (translatedText);

            citizenDialog.HideDialog ();
            yield return StartCoroutine (StartDialogSequence (pendingDialogsKey));
        }

        IEnumerator StartDialogSequence (List<string> pendingDialogs) {
            while (pendingDialogs.Count > 0) {
                // Action2 abandons the remaining pages; input is cleared before each page so a
                // consumed press does not carry over.
                if (GUIManager.Instance.input.Action2.WasPressed) break;

                GUIManager.Instance.input.Action1.ClearInputState ();
                GUIManager.Instance.input.Action2.ClearInputState ();

                yield return StartCoroutine (ShowDialogElement (pendingDialogs[0]));

                pendingDialogs.RemoveAt (0);
            }

            citizenDialog.HideDialog ();

            yield return null;
        }

        IEnumerator ShowDialogElement (string dialogText) {
            // Input is polled from the frame the page is shown. Each press plays the continue
            // sound; the first completes the typing animation, and a press on a finished page
            // plays it again and leaves the loop.
            citizenDialog.transform.position = this.transform.position + dialogOffset;
            citizenDialog.ShowDialog (dialogText, portrait);

            while (citizenDialog.Active) {
                if (GUIManager.Instance.input.Action1.WasPressed ||
                    GUIManager.Instance.input.Action2.WasPressed) {
                    PlayContinueDialogSound ();
                    if (citizenDialog.IsAnimatingText ()) {
                        citizenDialog.CompleteTextAnimation ();
                    } else {
                        PlayContinueDialogSound ();
                        break;
                    }
                }

                yield return null;
            }
        }

        #endregion

        #region Helpers

        public static void PlayContinueDialogSound() {
            // Plays the "gui_press_button" MasterAudio sound at full volume.
            MasterAudio.PlaySound("gui_press_button", 1f, null, 0f, null, false);
        }

        bool HasToShowUnlockText () {
            return WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithWandererNPC;
        }

        bool HasPotions () {
            if (witchPanel == null)
                return false;

            return witchPanel.maxQuantityToSell > 0;
        }

        protected void OpenPanel () {
            // Undoes the PreventPanelChange made at interaction start before asking GUIManager for
            // the witch panel.
            GUIManager.Instance.AllowPanelChange();
            GUIManager.Instance.GoToWandererWitchPanel();
        }

        #endregion

        #region IActionable interface implements

        public string GetInstantActionText () {
            return Localization.Get ("GUI/ACTION_TRIGGER_TALK");
        }

        public string GetLongPressedActionText () {
            return string.Empty;
        }

        public bool IsInstantActionBlocked() {
            // Reflects _isActionable rather than the trigger's own state.
            return !_isActionable;
        }

        public bool IsLongPressedActionBlocked() {
            return true;
        }

        /// <summary>
        /// Sets the trigger and _isActionable together so both keep the same blocked state.
        /// </summary>
        public void UnblockNPC () {
            Trigger.UnblockInteraction ();
            _isActionable = true;
        }

        public void BlockNPC () {
            Trigger.BlockInteraction ();
            _isActionable = false;
        }

        #endregion
    }
}
