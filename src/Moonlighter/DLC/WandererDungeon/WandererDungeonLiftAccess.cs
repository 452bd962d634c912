/*
 * Opens a lift to chosen dungeon floors once the save holds any unlocked-floor bits. Start unlocks
 * the world door. It then either wires the trigger to onExecute, decodes the bitmask into
 * unlockedFloors and makes the object actionable, or disables the component. Either way, the floor
 * 1, 3, 5 and 7 pillars follow the list. Interacting blocks the trigger, stops the hero and opens
 * the lift panel. The panel then calls EndInteraction to undo those steps, or GoToDungeonFloor to
 * save the choice and teleport. unlockedFloors is created in Awake, so it exists before Start
 * fills it and before the panel reads it.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererDungeonLiftAccess : MonoBehaviour, IActionable
    {
        [BoxGroup("Components")]
        public WandererWorldDungeonDoor       wandererWorldDoor;
        public ActionTrigger                  trigger;
        public UnityEngine.Events.UnityEvent  onExecute;

        [BoxGroup("Pillars reference")]
        public GameObject       floor_1;
        [BoxGroup("Pillars reference")]
        public GameObject       floor_3;
        [BoxGroup("Pillars reference")]
        public GameObject       floor_5;
        [BoxGroup("Pillars reference")]
        public GameObject       floor_7;

        /// <summary>
        /// Stays false while the lift is locked. IsInstantActionBlocked returns its negation, and
        /// an interaction clears it until EndInteraction sets it again.
        /// </summary>
        private bool            _isActionable;

        //Unlocked floors
        [HideInInspector]
        public List<int>        unlockedFloors;

        public void Awake()
        {
            unlockedFloors = new List<int>();
        }

        public void Start()
        {
            wandererWorldDoor.UnlockDoor();
            if (IsLiftUnlocked())
            {
                trigger.onExecuteAction = onExecute;
                BuildUnlockedFloorsDict();
                _isActionable = true;
            }
            else
            {
                //No magic yet, disable it
                this.enabled = false;
                floor_1.SetActive(false);
                floor_3.SetActive(false);
                floor_5.SetActive(false);
                floor_7.SetActive(false);
            }
            // In the locked branch unlockedFloors is still empty, so this leaves all four pillars
            // hidden.
            ShowFloorPillars();
        }

        private void ShowFloorPillars()
        {
            floor_1.SetActive(unlockedFloors.Contains(1));
            floor_3.SetActive(unlockedFloors.Contains(3));
            floor_5.SetActive(unlockedFloors.Contains(5));
            floor_7.SetActive(unlockedFloors.Contains(7));
        }
        
        private void HideFloorPillars()
        {
        }

        private void BuildUnlockedFloorsDict()
        {
            //Decode bitwise flags
            int flag = WandererDLCController.Instance.saveInfo.unlockedLiftToFloors;

            //{0, 1, 3, 5, 7}
            int i = 0;
            // Floor 0 is always the first entry of an unlocked lift, whatever the flags hold.
            unlockedFloors.Add(0);
            while(flag > 0)
            {
                var mask = 1 << i;
                // Each set bit adds its index and is then cleared, so the loop ends right after
                // the highest set bit. Example: flag 10 (binary 1010) adds 1, leaving 8, then adds
                // 3, leaving 0, giving {0, 1, 3}.
                if((flag & mask) == mask)
                {
                    flag &= ~mask;
                    unlockedFloors.Add(i);
                }
                i++;
            }
        }

        private bool IsLiftUnlocked()
        {
            // Any positive mask counts as unlocked; zero or a negative value leaves the lift
            // locked.
            return WandererDLCController.Instance.saveInfo.unlockedLiftToFloors > 0;
        }

        #region IActionableComponent
        public void OnWillInteract()
        {
            _isActionable = false;
            trigger.BlockInteraction();

            HeroMerchant.Instance.heroMerchantController.StopMovement();
            GUIManager.Instance.GoToDungeonLiftAccessPanel(this);
        }

        public void EndInteraction()
        {
            _isActionable = true;
            trigger.UnblockInteraction();
            HeroMerchant.Instance.heroMerchantController.AllowMovement();
        }
    #endregion

        #region Panel_UnloackedDungeonList

        public void GoToDungeonFloor(int floor)
        {
            //Update last selected floor in case of FastTravel
            WandererDLCController.Instance.saveInfo.lastLiftAccessOptionSelected = floor;
            // Set before AbsorbPlayerAndTeleportPlayerToDungeon is called, so that call already
            // sees the chosen floor.
            wandererWorldDoor.defaultDungeonLevel = floor;
            
            wandererWorldDoor.AbsorbPlayerAndTeleportPlayerToDungeon();
            HeroMerchant.Instance.currentDungeonLevel = floor;
            GameManager.Instance.SaveSlotOnGoToDungeon(true);
        }

    #endregion

    #region IActionable Methods

        public bool IsInstantActionBlocked()
        {
            return !_isActionable;
        }
        public string GetInstantActionText()
        {
            return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_TALK");
        }
        public bool IsLongPressedActionBlocked()
        {
            // Only the instant action is offered; the long press is always blocked.
            return true;
        }
        public string GetLongPressedActionText()
        {
            return string.Empty;
        }

    #endregion
    }
}
