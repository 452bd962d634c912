/*
 * Chest that, when TeleportChest runs, sends as many of its items as fit into empty shop chest
 * slots under the RescuedItems object and keeps the rest for dropping. It registers with the
 * current room in Start and removes itself when destroyed. DropUnteleportedItems drops the kept
 * items above the chest into the current room.
 */
using System.Collections.Generic;
using EvsaLin;
using UnityEngine;

public class DungeonToHomeChest : Chest
{
	private DungeonRoom room;
	private Transform rescuedItemsParent;
	private List<ItemStack> dropItems;

	public DungeonToHomeChest(int cap, Chest.chestType typ)
    : base(cap, typ)
	{
		this.type = typ;
		this.capacity = cap;
		isLocked = true;
	}

	// Use this for initialization
	void Start ()
	{
		dropItems = new List<ItemStack>();
		rescuedItemsParent = GameObject.Find("RescuedItems").transform;
		room = DungeonManager.Instance.currentDungeonRoom;
		room.roomChests.Add(this);
	}

	private void OnDestroy()
	{
		if(room)
			room.roomChests.Remove(this);
	}

	public void TeleportChest()
	{
		int unfinishedShopCount = 0;
		GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
		foreach (ChestSaveInfo chestSaveInfo in currentGameSlot.shopSaveInfo.shopChests) {
			foreach (ItemSaveInfo itemSaveInfo in chestSaveInfo.items) {
				if(string.IsNullOrEmpty(itemSaveInfo.name))
				{
					unfinishedShopCount++;
				}
			}
		}
		// Free room is the empty saved slots minus the items already rescued: 6 empty slots and 2
		// rescued items leave 4, so content slots 0 to 3 go home. Empty content slots still use up
		// indexes.
		unfinishedShopCount -= rescuedItemsParent.childCount;
		for (int i = 0; i < ChestContent.Count; i++) {
			ItemStack itemStack = ChestContent[i];
			if(itemStack)
			{
				if(i < unfinishedShopCount)
				{
					itemStack.transform.parent = rescuedItemsParent;
					if(itemStack.effect)
					{
						itemStack.effect.Destroy();
					}
				}
				else
				{
					dropItems.Add(itemStack);
				}
			}
		}
		if(gameObject)
		{
			_chestAnimator.SetTrigger("DeSpawn");
			Destroy(gameObject,10);
		}
	}

	public void DropUnteleportedItems()
	{
		foreach (ItemStack itemStack in dropItems) {
			itemStack.Drop((Vector2)(transform.position+Vector3.up*64f), 30, DungeonManager.Instance.currentDungeonRoom.transform);
		}
	}
}
