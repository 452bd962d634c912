/*
 * Lets the floor-unlock animation keep the wanderer NPC in place. When it starts, disappearance is
 * forbidden and the lift-unlock NPC is blocked; when it finishes, both are reversed. Both
 * references are found among the children of this object's parent in Start, so they must exist
 * there before either method is called.
 */
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererNPCAppearanceExternalController : MonoBehaviour
    {
        private WandererNPCAppearance _appearanceReference;
        private WandererDungeonLiftUnlock _wandererNpcUnlock;

        void Start()
        {
            var wandererParent = transform.parent;
            
            _appearanceReference = wandererParent.GetComponentInChildren<WandererNPCAppearance>();
            _wandererNpcUnlock = wandererParent.GetComponentInChildren<WandererDungeonLiftUnlock>();
        }

        public void UnlockingFloorAnimation_Started()
        {
            _appearanceReference.ForbidDisappearance();
            _wandererNpcUnlock.BlockNPC();
        }

        public void UnlockingFloorAnimation_Finished()
        {
            _appearanceReference.AllowDisappearance();
            _wandererNpcUnlock.UnblockNPC();
        }
    }
}
