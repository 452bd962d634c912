using System;
using UnityEngine;
using UnityEngine.UI;

namespace Moonlighter.DLC.WandererDungeon
{
    /// <summary>
    /// Slot of the lift unlock panel that raises static events, so every listener hears about every
    /// lift slot and must check the slot or type passed in.
    /// </summary>
    public class LiftInventorySlotGUI : InventorySlotGUI
    {
        public enum ESlotGUIType
        {
            RingSlotI,
            RingSlotII,
            ChestSlotI,
            ChestSlotII,
        }

        /// <summary>
        /// Invokes an action on item picked or removed by the player
        /// LiftInventorySlotGUI is the selected slot and <see cref="ESlotGUIType"/> is the type of slot
        /// </summary>
        public static event Action<LiftInventorySlotGUI, ESlotGUIType> onItemPicked;

        /// <summary>
        /// Invokes an action on item placed by the player
        /// LiftInventorySlotGUI is the selected slot and <see cref="ESlotGUIType"/> is the type of slot
        /// </summary>
        public static event Action<LiftInventorySlotGUI, ESlotGUIType> onItemPlaced;

        /// <summary>
        /// Must be assigned before an item can go into a chest slot; CanPlaceItem calls it without
        /// a null check.
        /// </summary>
        public Func<ItemStack, bool> CanPlaceItemAppend = null;
        public ESlotGUIType slotGUIType;
        
        protected override bool CanPlaceItem(ItemStack stack)
        {
            // Only the two chest slots accept items, and only cursed chest items that also pass
            // the extra check. Ring slots never accept a placement here.
            return (slotGUIType == ESlotGUIType.ChestSlotI || slotGUIType == ESlotGUIType.ChestSlotII) && WandererDungeonLiftUnlockPanel.IsChestCursedItem(stack) && CanPlaceItemAppend(stack);
        }

        public override bool SetItemStack(ItemStack stack, bool forInitialize = false)
        {
            bool result = base.SetItemStack(stack, forInitialize);

            // Raised after the base call whatever it returned, so listeners also hear about failed
            // or initializing sets.
            onItemPlaced?.Invoke(this, slotGUIType);

            return result;
        }

        protected override void OnItemPicked()
        {
            base.OnItemPicked();

            onItemPicked?.Invoke(this, slotGUIType);
        }
    }
}
