/*
 * Runs an NPC that sells lift access to the current dungeon level. Start creates a citizen dialog
 * and an interactive dialog under the GUI canvas and spawns the NPC prefab as a child. It also
 * reads whether this level's bit is set in the saved unlockedLiftToFloors mask. An interaction
 * blocks hero movement, panel changes and the trigger, then plays localized lines one at a time. A
 * paid level gets an already-opened line. An unpaid one opens the lift unlock panel and waits for
 * the inventory to close before unblocking. PaymentSucceed sets the level's bit, checks the floor
 * achievements and fires the matching animator trigger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using UnityEngine;
using UnityEngine.Serialization;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;

namespace Moonlighter.DLC.WandererDungeon
{
    // Lift unlock = npc wanderer in this game
    public class WandererDungeonLiftUnlock : MonoBehaviour, IActionable
    {
        #region Member Variables
        /// <summary>
        /// Prices for one level. GetPaymentFor picks the entry by matching floor exactly.
        /// </summary>
        [Serializable]
        public struct SPaymentElement
        {
            [Tooltip("This value 'floor' is zero based. 1, 3, 5 are even floors")]
            public int floor;
            public int chestItem2Quantity;
            public int goldQuantity;
            public int slimeQuantity;
            public int chestItemQuantity;
        }

        [BoxGroup("Components")]
        public ActionTrigger Trigger;

        [BoxGroup("Prefabs")]
        public GameObject NPCWandererPrefab;
        [BoxGroup("Prefabs")]
        public Vector3 spawnPosition = Vector3.zero;

        [BoxGroup("UnlockAnimator")]
        public Animator unlockAnimator;

        [BoxGroup("Citizen Dialog")]
        public Sprite portrait;
        [BoxGroup("Citizen Dialog")]
        public Vector3 dialogOffset = new Vector3(-35f, -25f, 0f);

        [BoxGroup("Prices")]
        public List<SPaymentElement> PaymentDescriptorPerFloor;

        /// <summary>
        /// Mirrors this level's bit in the save mask. It decides whether talking shows the
        /// already-opened line or the payment flow.
        /// </summary>
        private bool _hasBeenPaid = false;
        /// <summary>
        /// Reported through IsInstantActionBlocked; it is false from BlockInteraction until the
        /// dialog flow unblocks.
        /// </summary>
        private bool _isActionable = true;
        private CitizenDialog _citizenDialog;
        private InteractiveDialog _interactiveDialog;

        private GameObject _wandererNPC;

        #endregion

        #region Startup
        public void Start()
        {
            // GameObject.Find matches the exact name. If no such object exists, guiCanvas is null
            // and the later SetParent calls throw.
            GameObject guiCanvas = GameObject.Find("Canvas - GUI");
            Trigger.Activate();
            _isActionable = true;
            // Read at startup, so a level paid on an earlier visit goes straight to the
            // already-opened line.
            this._hasBeenPaid = IsThisFloorUnlocked();
            GameObject prefabCitizenDialog = Instantiate(Resources.Load("Citizen/CitizenDialog") as GameObject);
            this._citizenDialog = prefabCitizenDialog.GetComponent<CitizenDialog>();
            GameObject prefabInteractiveDialog = Instantiate(Resources.Load("Dialogs/InteractiveDialog") as GameObject);
            this._interactiveDialog = prefabInteractiveDialog.GetComponent<InteractiveDialog>();
            _citizenDialog.FlipVertically();
            _citizenDialog.FlipHorizontally();
            _citizenDialog.transform.SetParent(guiCanvas.transform);
            _citizenDialog.HideDialog();
            _interactiveDialog.transform.SetParent(guiCanvas.transform);
            _interactiveDialog.transform.localScale = Vector3.one;
            _interactiveDialog.HideDialog();

            // Instantiate the wanderer NPC as a child of this GameObject at the spawn position
            _wandererNPC = Instantiate(NPCWandererPrefab, gameObject.transform, false);
            _wandererNPC.transform.SetAsLastSibling();
            _wandererNPC.transform.localPosition = spawnPosition;
            // Sets the spawned NPC's job to Lift.
            _wandererNPC.GetComponent<WandererNPCAppearance>().job = WandererNPCAppearance.EWandererJob.Lift;
        }
        #endregion

        #region Unlocking Logic
        private void UnlockThisFloor()
        {
            int unlockedFloors = WandererDLCController.Instance.saveInfo.unlockedLiftToFloors;

            // Each zero-based level owns one bit. Example: level 3 gives 1 << 3 = 8, and a mask of
            // 2 becomes 2 | 8 = 10. The OR never clears bits already set. C# masks int shift
            // counts to their low five bits, so level 32 would land on bit 0.
            int floorValue = 1 << DungeonManager.Instance.level;
            int value = unlockedFloors | floorValue;
            WandererDLCController.Instance.saveInfo.unlockedLiftToFloors = value;

            // Recomputed from the mask just written rather than set to true, so the flag cannot
            // drift from the save data.
            _hasBeenPaid = IsThisFloorUnlocked();
            CheckUnlockedLiftAchievemnts();
        }

        private bool IsThisFloorUnlocked()
        {
            int unlockedFloors = WandererDLCController.Instance.saveInfo.unlockedLiftToFloors;
            int floorValue = 1 << DungeonManager.Instance.level;

            // True only when that level's single bit is set.
            return ((unlockedFloors & floorValue) == floorValue);
        }

        /// <summary>
        /// Checks the whole mask, not just the new bit, so every call requests again each
        /// achievement whose bit is set. Bits 1, 3, 5 and 7 are zero-based levels 1, 3, 5 and 7.
        /// </summary>
        private void CheckUnlockedLiftAchievemnts()
        {
            int unlockedFloors = WandererDLCController.Instance.saveInfo.unlockedLiftToFloors;
            int comparison = 0;

            // Floor 2nd
            comparison = 2;
            if ((comparison & unlockedFloors) == comparison)
            {
                Platform.Achievements.UnlockAchievement("SECOND_FLOOR");
            }

            // Floor 4th
            comparison = 8;
            if ((comparison & unlockedFloors) == comparison)
            {
                Platform.Achievements.UnlockAchievement("FOURTH_FLOOR");
            }

            // Floor 6th
            comparison = 32;
            if ((comparison & unlockedFloors) == comparison)
            {
                Platform.Achievements.UnlockAchievement("SIXTH_FLOOR");
            }

            // Floor 8th
            comparison = 128;
            if ((comparison & unlockedFloors) == comparison)
            {
                Platform.Achievements.UnlockAchievement("EIGHT_FLOOR");
            }
        }
        #endregion

        #region Getters
        public SPaymentElement GetPaymentFor(int floor)
        {
            // The first matching entry wins. With no match, List.Find returns a default struct
            // with every field zero.
            return PaymentDescriptorPerFloor.Find(x => x.floor == floor);
        }
        #endregion

        #region IActionable

        public void OnWillInteract()
        {
            StartDialogFlow();
        }
        #endregion

        #region IActionable

        /// <summary>
        /// Blocking comes first so the hero cannot move or re-trigger the NPC while a dialog
        /// coroutine runs. Each branch ends by unblocking: the already-opened path calls
        /// UnblockInteraction, and the payment path goes through EndDialogFlow.
        /// </summary>
        private void StartDialogFlow()
        {
            BlockInteraction();

            if (_hasBeenPaid)
            {
                StartCoroutine(ShowAlreadyOpenedDialog());
            }
            else
            {
                StartCoroutine(DialogRequestPayment());
            }
        }

        private IEnumerator DialogRequestPayment()
        {
            // The first-time flag is cleared only after the intro sequence finishes.
            if (WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithWandererNPC)
            {
                string dialogKey = "WANDERER_DLC/WANDERER_NPC_UNLOCK";
                string text = Localization.Get(dialogKey);
                // Splits the localized text on the "(n)" marker, one dialog box per piece; "A(n)B"
                // gives two boxes.
                List<string> pendingDialogsKey = new List<string>(text.Split(new string[] { "(n)" }, StringSplitOptions.None));
                yield return StartCoroutine(StartDialogSequence(pendingDialogsKey));
                WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithWandererNPC = false;
            }
            else
            {
                // The integer Random.Range excludes its upper bound, so the suffix is 1, 2 or 3.
                string dialogKey = "WANDERER_DLC/WANDERER_NPC_PORTAL_GREETING_" + UnityEngine.Random.Range(1, 4);
                string text = Localization.Get(dialogKey);
                List<string> pendingDialogsKey = new List<string>
                {
                    text
                };
                yield return StartCoroutine(StartDialogSequence(pendingDialogsKey));
            }

            GUIManager.Instance.GoToWandererDungeonLiftUnlockPanel(this);
            yield return StartCoroutine(EndDialogFlow());
        }

        private IEnumerator EndDialogFlow()
        {
            // Polls once per frame until the GUI no longer has a current inventory, then restores
            // what BlockInteraction took.
            while (GUIManager.Instance.currentInventory)
            {
                yield return null;
            }
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            GUIManager.Instance.AllowPanelChange();
            Trigger.UnblockInteraction();
            _isActionable = true;
        }

        public void BlockInteraction()
        {
            HeroMerchant.Instance.heroMerchantController.StopMovement();
            GUIManager.Instance.PreventPanelChange();
            Trigger.BlockInteraction();
            this._isActionable = false;
        }

        public void UnblockInteraction()
        {
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            GUIManager.Instance.AllowPanelChange();
            Trigger.UnblockInteraction();
            _isActionable = true;
        }

        private IEnumerator ShowAlreadyOpenedDialog()
        {
            List<string> pendingDialogs = new List<string>
            {
                Localization.Get("WANDERER_DLC/WANDERER_NPC_PORTAL_ALREADY_OPENED")
            };

            yield return StartCoroutine(StartDialogSequence(pendingDialogs));

            UnblockInteraction();
        }

        /// <summary>
        /// Pressing Action2 at the top of the loop drops the remaining lines. Input state is
        /// cleared before each line so that press does not carry into the next box. The caller's
        /// list is consumed: each shown line is removed from index 0, leaving the list empty.
        /// </summary>
        private IEnumerator StartDialogSequence(List<string> pendingDialogs)
        {
            while (pendingDialogs.Count > 0)
            {
                if (GUIManager.Instance.input.Action2.WasPressed)
                {
                    break;
                }

                GUIManager.Instance.input.Action1.ClearInputState();
                GUIManager.Instance.input.Action2.ClearInputState();

                // Show the first dialog in the queue (pendingDialogs[0])
                yield return StartCoroutine(ShowDialogElement(pendingDialogs[0]));

                // After showing it, remove it from the queue
                pendingDialogs.RemoveAt(0);
            }

            _citizenDialog.HideDialog();
            yield return null;
        }

        /// <summary>
        /// The first press while text is still animating completes the text, and the next press
        /// breaks the loop. The loop also ends when the dialog stops being active.
        /// </summary>
        private IEnumerator ShowDialogElement(string dialogText)
        {
            _citizenDialog.transform.position = this.transform.position + this.dialogOffset;
            _citizenDialog.ShowDialog(dialogText, portrait);

            while (_citizenDialog.Active)
            {
                if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
                {
                    PlayContinueDialogSound();
                    if (_citizenDialog.IsAnimatingText())
                    {
                        _citizenDialog.CompleteTextAnimation();
                    }
                    else
                    {
                        PlayContinueDialogSound();
                        break;
                    }
                }

                yield return null;
            }
        }
        public static void PlayContinueDialogSound()
        {
            MasterAudio.PlaySound("gui_press_button");
        }
        #endregion

        #region Conector
        /// <summary>
        /// Sets the bit first, so _hasBeenPaid and the achievements see the new level. Example:
        /// level 3 fires the trigger "Unlocked_Floor_3".
        /// </summary>
        public void PaymentSucceed()
        {
            UnlockThisFloor();
            ShowUnlockFloorAnimation(DungeonManager.Instance.level);
        }

        private void ShowUnlockFloorAnimation(int floor)
        {
            // The game is unpaused before the trigger fires.
            GameManager.Instance.UnpauseGame();
            unlockAnimator.SetTrigger("Unlocked_Floor_" + floor.ToString());
        }
        #endregion

        #region GUI Action Legends
        public bool IsInstantActionBlocked()
        {
            return !_isActionable;
        }

        public string GetInstantActionText()
        {
            return Localization.Get("GUI/ACTION_TRIGGER_TALK");
        }

        /// <summary>
        /// Long press is always blocked, and its legend text is empty.
        /// </summary>
        public bool IsLongPressedActionBlocked()
        {
            return true;
        }

        public string GetLongPressedActionText()
        {
            return string.Empty;
        }
        #endregion

        #region Unnecessary (placeholders)

        /// <summary>
        /// Touches only the trigger and the flag. Unlike UnblockInteraction, it leaves hero
        /// movement and panel changes as they are.
        /// </summary>
        public void UnblockNPC()
        {
            Trigger.UnblockInteraction();
            _isActionable = true;
        }

        public void BlockNPC()
        {
            Trigger.BlockInteraction();
            _isActionable = false;
        }

        #endregion
    }
}
