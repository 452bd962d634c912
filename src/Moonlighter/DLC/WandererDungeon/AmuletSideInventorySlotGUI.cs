/*
 * Amulet equipment slot in the side inventory. Setting a stack here also equips it on the hero in
 * equipmentSlot, and picking the item out unequips that slot.
 */
namespace Moonlighter.DLC.WandererDungeon
{
    public class AmuletSideInventorySlotGUI : InventorySlotGUI 
    {
        public HeroMerchantInventory.EquipmentSlot equipmentSlot;

        /// <summary>
        /// Always refuses placement, so stacks arrive only through SetItemStack.
        /// </summary>
        protected override bool CanPlaceItem(ItemStack stack)
        {
            return false;
        }

        public override bool SetItemStack(ItemStack stack, bool forInitialize = false)
        {
            // Equips only when the base class accepted the stack.
            if (base.SetItemStack(stack, forInitialize))
            {
                HeroMerchant.Instance.heroMerchantInventory.SetEquippedItemByType(stack, equipmentSlot);
                return true;
            }
            return false;
        }

        protected override void OnItemPicked()
        {
            base.OnItemPicked();
            HeroMerchant.Instance.heroMerchantInventory.Unequip(equipmentSlot);
        }
    }
}
