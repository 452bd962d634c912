/// <summary>
/// Applies the effect each time an item is added to the inventory. It subscribes only when the
/// owning Effect's action is an InventorySlotAction, and Disable unsubscribes and undoes.
/// </summary>
public class PlaceItemTrigger : EffectTrigger
{
	private InventorySlotAction _slotAction;

	public override void Enable()
	{
		_slotAction = GetComponent<Effect>().GetAction() as InventorySlotAction;
		if ((bool)_slotAction)
		{
			HeroMerchantInventory.OnItemAddedToInventory += HeroMerchantInventory_OnItemAddedToInventory;
		}
	}

	public override void Disable()
	{
		HeroMerchantInventory.OnItemAddedToInventory -= HeroMerchantInventory_OnItemAddedToInventory;
		TriggerUndo();
	}

	private void HeroMerchantInventory_OnItemAddedToInventory(ItemStack arg1, int arg2)
	{
		TriggerApply();
	}
}
