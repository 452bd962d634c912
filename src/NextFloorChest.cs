/*
 * Chest that, once closed with at least five item stacks inside, locks itself, plays its despawn
 * animation and freezes the hero. CreatePortal then gives back movement, spawns the portal prefab
 * in the room and destroys the chest two seconds later. NextFloorCheck runs on the chest-closed
 * event that Start subscribes to.
 */
using EvsaLin;
using UnityEngine;
using UnityEngine.Events;

public class NextFloorChest : Chest, IActionable
{
	private DungeonRoom room;
	public GameObject portalPrefab;

	public NextFloorChest(int cap, Chest.chestType typ)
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
        OnChestClosed += NextFloorCheck;
	}
	
	private void OnDestroy()
	{
		if(room)
			room.roomChests.Remove(this);
	}

	public void NextFloorCheck()
	{
		int contentCount = 0;
		for (int i = 0; i < ChestContent.Count; i++) {
			ItemStack itemStack = ChestContent[i];
			if(itemStack)
			{
				contentCount++;
			}
		}
		if(gameObject && contentCount >= 5)
		{
			isLocked = true;
			_chestAnimator.SetTrigger("DeSpawn");
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        }
	}

	public void CreatePortal()
	{
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
		Instantiate(portalPrefab,room.transform);
		Destroy(gameObject,2);
	}
}
