using System;
using System.Collections.Generic;

/// <summary>
/// A curse breaker: when applied in the bag it removes the effects of the items in its affected
/// slots, reporting each broken slot through OnBreakEffectApplied (the bag panel plays the break
/// animation there).
/// </summary>
public class BreakEffectAction : InventorySlotAction
{
	public static event Action<int> OnBreakEffectApplied;

	public override void Apply()
	{
		base.Apply();
		if (_slotIndex < 0 || !HeroMerchant.Instance)
		{
			return;
		}

		HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
		List<int> targets = GetAffectedSlots(_slotIndex, inventory.slots.Length);
		foreach (int target in targets)
		{
			ItemStack item = inventory.GetItem(target);
			if (item && item.effect)
			{
				item.DestroyEffect();
				inventory.RefreshSlotAt(target);
				if (OnBreakEffectApplied != null)
				{
					OnBreakEffectApplied(target);
				}
			}
		}
	}
}
