/*
 * When this item is placed, it moves one neighbouring item out of the bag. The first occupied slot
 * in an affected direction goes to the shop if free shop capacity remains; otherwise that item is
 * dropped near this object. The slot is then cleared, OnSendToShopActionApplied reports its index,
 * and this item's effect is destroyed. Inventory events are hooked on the first SetSlotIndex.
 * Removal from this slot undoes the action, and OnRelease undoes and unhooks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SendItemToShopAction : InventorySlotAction
{
	private static Transform rescuedItemsParent;

	public static Action<int> OnSendToShopActionApplied;

	/// <summary>
	/// Makes base.Apply run only once per placement, while TryToSendToShop still runs on every
	/// Apply.
	/// </summary>
	private bool _applied;

	private bool _registered;

	private void Start()
	{
		if (rescuedItemsParent == null)
		{
			rescuedItemsParent = GameObject.Find("RescuedItems").transform;
		}
	}

	public override void Apply()
	{
		if (!_applied)
		{
			base.Apply();
			_applied = true;
		}
		TryToSendToShop();
	}

	public override void Undo()
	{
		base.Undo();
	}

	public override void SetSlotIndex(int slotIndex)
	{
		base.SetSlotIndex(slotIndex);
		if (!_registered)
		{
			HeroMerchantInventory.OnItemAddedToInventory += HeroMerchantInventory_OnItemAddedToInventory;
			HeroMerchantInventory.OnItemRemovedFromInventory += HeroMerchantInventory_OnItemRemovedFromInventory;
			_registered = true;
		}
		Apply();
	}

	private void HeroMerchantInventory_OnItemRemovedFromInventory(ItemStack stack, int slotIndex)
	{
		if (slotIndex == _slotIndex && _applied)
		{
			Undo();
			_applied = false;
		}
	}

	private void HeroMerchantInventory_OnItemAddedToInventory(ItemStack stack, int slotIndex)
	{
		if (slotIndex == _slotIndex)
		{
			Apply();
		}
	}

	public override void OnRelease()
	{
		if (_applied)
		{
			Undo();
			_applied = false;
		}
		base.OnRelease();
		if (_registered)
		{
			HeroMerchantInventory.OnItemAddedToInventory -= HeroMerchantInventory_OnItemAddedToInventory;
			HeroMerchantInventory.OnItemRemovedFromInventory -= HeroMerchantInventory_OnItemRemovedFromInventory;
			_registered = false;
		}
	}

	private void TryToSendToShop()
	{
		// A value of -1 means the action has no slot yet.
		if (_slotIndex == -1)
		{
			return;
		}
		List<InventorySlotAction.Direction> affectedDirections = GetAffectedDirections();
		for (int i = 0; i < affectedDirections.Count; i++)
		{
			InventorySlotAction.Direction direction = affectedDirections[i];
			int targetIndex = _slotIndex + InventorySlotAction.GetIndexByDirection(direction);
			// Skips targets outside slots 0 to 19, and targets the direction cannot reach from
			// this slot.
			if (targetIndex < 0 || targetIndex >= 20 || !InventorySlotAction.CanAffectSlotFrom(_slotIndex, direction))
			{
				continue;
			}
			HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
			ItemStack item = heroMerchantInventory.GetItem(targetIndex);
			if (!item)
			{
				continue;
			}
			// An item that is destroyed when the run ends stops the whole search instead of moving
			// on to the next direction.
			if (item.master.isDestroyedOnRunEnded)
			{
				return;
			}
			// Free capacity is the number of empty saved shop entries minus the items already
			// waiting under RescuedItems. For example, 3 empty entries and 2 waiting items leave
			// 1, so the item is moved.
			int freeShopSlots = 0;
			GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
			foreach (ChestSaveInfo shopChest in currentGameSlot.shopSaveInfo.shopChests)
			{
				foreach (ItemSaveInfo savedItem in shopChest.items)
				{
					if (string.IsNullOrEmpty(savedItem.name))
					{
						freeShopSlots++;
					}
				}
			}
			freeShopSlots -= rescuedItemsParent.childCount;
			if (freeShopSlots > 0)
			{
				item.transform.SetParent(rescuedItemsParent);
				if ((bool)item.effect)
				{
					item.effect.Destroy();
				}
			}
			else
			{
				item.Drop(base.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 50f, 30f, DungeonManager.Instance.currentDungeonRoom.transform);
			}
			heroMerchantInventory.SetItem(null, targetIndex);
			if (OnSendToShopActionApplied != null)
			{
				OnSendToShopActionApplied(targetIndex);
			}
			_item.effect.Destroy();
			return;
		}
	}
}
