/*
 * Chest that, when it is closed with any item inside, locks, plays its despawn animation and is
 * destroyed ten seconds later. TransformItems runs on the chest-closed event that Start subscribes
 * to. It adds up quantity times gold value for each stack, so 3 items worth 10 each give 30.
 */
using EvsaLin;
using UnityEngine;
using UnityEngine.Events;

public class ValueChest : Chest, IActionable
{
	private DungeonRoom room;
	
	public ValueChest(int cap, Chest.chestType typ)
    : base(cap, typ)
	{
		this.type = typ;
		this.capacity = cap;
		isLocked = true;
	}

	// Use this for initialization
	void Start ()
	{
		room = DungeonManager.Instance.currentDungeonRoom;
		room.roomChests.Add(this);
        OnChestClosed += TransformItems;
	}
	
	private void OnDestroy()
	{
		if(room)
			room.roomChests.Remove(this);
	}

	public void TransformItems()
	{
		int contentCount = 0;
		float goldValue = 0;
		for (int i = 0; i < ChestContent.Count; i++) {
			ItemStack itemStack = ChestContent[i];
			if(itemStack)
			{
				contentCount++;
				goldValue+= itemStack.Quantity*itemStack.master.goldValue;
			}
		}
		if(contentCount > 0)
		{
			isLocked = true;
			_chestAnimator.SetTrigger("DeSpawn");
			Destroy(gameObject,10);
		}
	}

	void DropItem(ItemStack originalStack)
	{
		// Makes a single new item from the stack's master and drops it at a random point within 50
		// units of the chest.
		ItemStack item = ItemStack.Create(originalStack.master,1);
		item.Drop((Vector2)(transform.position+(Vector3)Random.insideUnitCircle*50), 30, room.transform);
	}
}
