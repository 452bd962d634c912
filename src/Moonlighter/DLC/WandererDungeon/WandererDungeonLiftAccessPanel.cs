/*
 * Lists the lift's floors and marks each element unlocked or locked by whether its floor is in the
 * lift's unlockedFloors. When the panel closes, it hands control back to that lift.
 * Enable(WandererDungeonLiftAccess) must run before the parameterless Enable, because refreshing,
 * closing and entering all read the stored reference.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererDungeonLiftAccessPanel : Panel
    {
        public Button                                     firstSelected;
        public List<WandererDungeonLiftAccessPanel_FloorElement>
                                                          floors;

        private WandererDungeonLiftAccess   _accessReference;

        private void Awake()
        {
            
        }

        public void Enable(WandererDungeonLiftAccess accessReference)
        {
            _accessReference = accessReference;
        }

        public override void Enable()
        {
            base.Enable();
            EnableInput();
            HUDManager.Instance.HideAll();
            
            InitFloorElements();
            // Init has given each element this panel before Lock or Unlock is called on it.
            RefreshFloorElements();
            
            SelectFloorElement();
        }

        public override void Disable()
        {
            base.Disable();
            // ShowAll(false) undoes the HideAll done in Enable.
            HUDManager.Instance.ShowAll(false);
            _accessReference.EndInteraction();
        }

        public void EnterDungeon(int floor)
        {
            // Disable runs first, so EndInteraction restores the hero's movement and the trigger
            // before the lift teleports the player.
            Disable();
            _accessReference.GoToDungeonFloor(floor);
        }

        private void InitFloorElements()
        {
            floors.ForEach(x => x.Init(this));
        }

        private void RefreshFloorElements()
        {
            var unlockedFloors = _accessReference.unlockedFloors;
            for(int i = 0; i < floors.Count; i++)
            {
                if (unlockedFloors.Contains(floors[i].floor))
                {
                    //Unlocked floor
                    floors[i].Unlock();
                }
                else
                    floors[i].Lock();
            }            
        }

        private void SelectFloorElement()
        {
            firstSelected.Select();
        }

        #region IGamepadButtonProxy
        public override bool OnBButtonPressed()
        {
            // The panel closes only when the base handler accepts the press; otherwise the press
            // is reported as unhandled.
            if (base.OnBButtonPressed())
            {
                Disable();
                return true;
            }
            return false;
        }
        public override bool OnYButtonPressed()
        {
            if (base.OnYButtonPressed())
            {
                Disable();
                return true;
            }
            return false;
        }
        #endregion
    }
}
