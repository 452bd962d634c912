/*
 * Keeps a bag slot's GUI in step with the hero merchant's inventory. Placing or clearing a stack
 * here is mirrored into heroMerchantInventory at the same slotIndex. Placement is allowed only
 * where that inventory accepts the stack. A stack whose effect carries an InventorySlotAction is
 * told its slot index, and the replaced stack's effect is switched off.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BagInventorySlotGUI : InventorySlotGUI
{
    public override bool SetItemStack(ItemStack stack, bool forInitialize = false)
    {
        // Re-setting the same stack skips consumption, effect toggling and the inventory sync.
        if (itemStack == stack) return base.SetItemStack(stack, forInitialize);

        // An auto-consumable stack is used up on arrival: it fires its consume event and reports
        // success without entering the slot.
        if (stack && stack.AutoConsumable)
        {
            stack.Consumable.SendConsumeEvent();
            return true;
        }

        if (itemStack && itemStack.effect)
        {
            itemStack.effect.SetActive(false);
        }

        bool result = base.SetItemStack(stack, forInitialize);

        // During initialization the inventory is not written back. Otherwise a placed stack must
        // pass CanPlaceItemAt before SetItem, and an empty slot clears the matching inventory
        // entry.
        if (!forInitialize)
        {
            if (result)
            {
                if (itemStack != null)
                {
                    result = HeroMerchant.Instance.heroMerchantInventory.CanPlaceItemAt(itemStack, slotIndex, false);
                    if (result) result = HeroMerchant.Instance.heroMerchantInventory.SetItem(itemStack, slotIndex);
                }
                else
                {
                    HeroMerchant.Instance.heroMerchantInventory.SetItem(null, slotIndex);
                    result = true;
                }
            }
        }

        if (result && itemStack && itemStack.effect)
        {
            InventorySlotAction action = itemStack.effect.GetAction() as InventorySlotAction;
            if (action)
            {
                action.SetSlotIndex(slotIndex);
            }

            if (itemStack.effect)
            {
                itemStack.effect.SetActive(true);
            }
        }

        return result;
    }

    public override void DropItem()
    {
        base.DropItem();

        HeroMerchant.Instance.heroMerchantInventory.SetItem(null, slotIndex);
    }

    public override void UpdateItem()
    {
        base.UpdateItem();
    }

    public override void SetInventorySlotIndex(int index)
    {
        base.SetInventorySlotIndex(index);
    }

    protected override bool CanPlaceItem(ItemStack stack)
    {
        return HeroMerchant.Instance.heroMerchantInventory.CanPlaceItemAt(stack, slotIndex, false);
    }

    [ContextMenu("GetReferences")]
    public override void GetReferences()
    {
        base.GetReferences();
    }
}
