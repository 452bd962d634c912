/*
 * Places the disguised Wanderer NPC in the world and runs the talk that leads into the Wanderer
 * shop panel. Start spawns the NPC appearance as a child and arms the action trigger. Interacting
 * freezes the hero, locks panel changes and blocks the trigger. A coroutine then shows either the
 * one-time unlock dialog or a random greeting, opens the shop panel, and lifts those locks only
 * after the panel closes. Dialog pages go through one lazily created CitizenDialog, advanced by
 * button presses polled each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EvsaLin;
using EvsaLin.Languages.I2;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererInDisguise : MonoBehaviour, IActionable
    {
        [BoxGroup("Components")] public ActionTrigger Trigger;

        [BoxGroup("Prefabs")] public GameObject NPCWandererPrefab;
        [BoxGroup("Prefabs")] public Vector3    spawnPosition = Vector3.zero;
        [BoxGroup("Citizen Dialog")] public Sprite portrait;
        [BoxGroup("Citizen Dialog")] public Vector3   dialogOffset  = new Vector3(35, -25, 0);
        /// <summary>
        /// Created on first use from Resources, parented under the GUI canvas, then hidden and
        /// flipped; later reads reuse that same instance.
        /// </summary>
        private                             CitizenDialog citizenDialog
        {
            get
            {
                if (_citizenDialog == null)
                {
                    var citizenPrefab = Resources.Load("Citizen/CitizenDialog") as GameObject;
                    var spawned       = UnityEngine.Object.Instantiate(citizenPrefab);
                    _citizenDialog = spawned.GetComponent<CitizenDialog>();
                    _citizenDialog.transform.SetParent(GameObject.Find("Canvas - GUI").transform);
                    _citizenDialog.HideDialog();
                    _citizenDialog.FlipVertically();
                }
                return _citizenDialog;
            }
        }

        private CitizenDialog _citizenDialog;

        /// <summary>
        /// Kept in step with the trigger's block state; IsInstantActionBlocked returns its
        /// negation.
        /// </summary>
        private bool _isActionable = true;

        private GameObject _wandererNPC;

        /// <summary>
        /// The spawned NPC is placed at spawnPosition relative to this object and given the
        /// Blueprints job.
        /// </summary>
        private void Start()
        {
            Trigger.ActivateWithCollider();
            _isActionable = true;
            _wandererNPC = Instantiate(NPCWandererPrefab, gameObject.transform, false);
            _wandererNPC.transform.SetAsLastSibling();
            _wandererNPC.transform.localPosition = spawnPosition;
            _wandererNPC.GetComponent<WandererNPCAppearance>().job = WandererNPCAppearance.EWandererJob.Blueprints;
        }

        /// <summary>
        /// Entry point for the talk action; the locks set here are released only at the end of
        /// EndDialogFlow.
        /// </summary>
        public void OnWillInteract()
        {
            HeroMerchant.Instance.heroMerchantController.StopMovement();
            GUIManager.Instance.PreventPanelChange();
            Trigger.BlockInteraction();
            _isActionable = false;
            StartCoroutine(StartDialogFlow());
        }

        /// <summary>
        /// Repeats the locks from OnWillInteract, then shows the unlock dialog on the first
        /// conversation and a greeting on later ones; both paths open the shop panel before
        /// EndDialogFlow.
        /// </summary>
        private IEnumerator StartDialogFlow()
        {
            HeroMerchant.Instance.heroMerchantController.StopMovement();
            GUIManager.Instance.PreventPanelChange();
            Trigger.BlockInteraction();
            _isActionable = false;

            if (HasToShowUnlockText())
            {
                yield return StartCoroutine(ShowUnlockText());
                OpenPanel();
            }
            else
            {
                yield return StartCoroutine(ShowGreetingsText());
                OpenPanel();
            }

            yield return StartCoroutine(EndDialogFlow());
        }

        private IEnumerator EndDialogFlow()
        {
            // Checks once per frame until GUIManager.Instance.currentInventory clears, so the
            // hero, panel changes and this NPC stay locked while the opened panel is up.
            while (GUIManager.Instance.currentInventory)
            {
                yield return null;
            }

            HeroMerchant.Instance.heroMerchantController.AllowMovement();
            GUIManager.Instance.AllowPanelChange();
            Trigger.UnblockInteraction();
            _isActionable = true;
        }

        private IEnumerator ShowUnlockText()
        {
            string i2Key         = "WANDERER_DLC/WANDERER_NPC_UNLOCK";
            string translatedText = Localization.Get(i2Key);
            // The localized unlock text is split on the literal marker (n), one page per part;
            // text with no marker becomes a single page.
            var    pendingDialogsKey =
                new List<string>((translatedText).Split(new[] { "(n)" }, StringSplitOptions.None));

            citizenDialog.HideDialog();
            yield return StartCoroutine(StartDialogSequence(pendingDialogsKey));

            // The first-time flag is cleared after the sequence ends, whether the pages were read
            // or skipped, so later visits get a greeting instead.
            WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithWandererNPC = false;
        }

        private IEnumerator ShowGreetingsText()
        {
            // Random.Range with ints excludes 4, so one of three greetings is picked.
            string i2Key         = $"WANDERER_DLC/WANDERER_NPC_GREETINGS_{UnityEngine.Random.Range(1, 4)}";
            var    translatedText = Localization.Get(i2Key);
            List<string> pendingDialogsKey = new List<string>
            {
                translatedText,
            };
            citizenDialog.HideDialog();
            yield return StartCoroutine(StartDialogSequence(pendingDialogsKey));
        }

        /// <summary>
        /// Shows pages in order, removing each one after it closes; an Action2 press seen before a
        /// page starts skips the rest. Both action states are cleared before each page so a press
        /// already registered does not carry into the next page.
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

                yield return StartCoroutine(ShowDialogElement(pendingDialogs[0]));
                pendingDialogs.RemoveAt(0);
            }

            citizenDialog.HideDialog();

            yield return null;
        }

        /// <summary>
        /// Places the dialog at this object's position plus dialogOffset. While the text is still
        /// typing, a press of either action completes it; a press after that plays the continue
        /// sound and ends the page. The loop also ends if the dialog closes on its own.
        /// </summary>
        private IEnumerator ShowDialogElement(string dialogText)
        {
            citizenDialog.transform.position = transform.position + dialogOffset;
            citizenDialog.ShowDialog(dialogText, portrait);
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

        private bool HasToShowUnlockText()
        {
            return WandererDLCController.Instance.saveInfo.isFirstTimePlayerSpeaksWithWandererNPC;
        }

        private bool HasBlueprints()
        {
            HeroMerchantInventory inv             = HeroMerchant.Instance.heroMerchantInventory;
            List<WandererBlueprintItemMaster> bps = inv.GetAllItems(x => x != null && x.master is WandererBlueprintItemMaster).ConvertAll(x => x.master as WandererBlueprintItemMaster);
            return bps.Count > 0;
        }


        private void OpenPanel()
        {
            GUIManager.Instance.AllowPanelChange();
            GUIManager.Instance.GoToWandererShopperPanel();
        }


        public string GetInstantActionText()
        {
            return Localization.Get("GUI/ACTION_TRIGGER_TALK");
        }

        public string GetLongPressedActionText()
        {
            return string.Empty;
        }

        public bool IsInstantActionBlocked()
        {
            return !_isActionable;
        }

        /// <summary>
        /// Only the instant talk action exists; the long-press action is always blocked and has
        /// empty text.
        /// </summary>
        public bool IsLongPressedActionBlocked()
        {
            return true;
        }

        /// <summary>
        /// UnblockNPC and BlockNPC set the trigger and _isActionable together so the two stay in
        /// step.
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
    }
}
