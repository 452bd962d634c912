/*
 * Special DungeonRoom whose grid is derived from its size, whose south door is swapped for a
 * separate door prefab, and whose entry handles familiars and an equipped ability itself. On entry
 * each familiar is sent to a fixed point, and its DungeonManager.OnEnterRoom handler is detached
 * while the base room entry runs, then reattached. After that, if the hero has an ability equipped
 * and the room contains a DungeonLastLevelDoor, the hero is teleported above that door, turned to
 * face back and made to use the ability.
 */
using UnityEngine;

public class DungeonRoomUnknownDungeon : DungeonRoom
{
    [Header("DungeonRoomUnknownDungeon")]
    public GameObject firstDungeonDoor;

    private void Awake()
    {
        // Tile size is truncated to an integer here.
        int tileSize = (int)Constants.GetFloat("tileSize");
        // Rounds slice counts up, then sets the floor to whole tiles. For example, a division
        // result of 10.625 gives 11 slices and, with tile 16, a floor width of 176.
        gridSlicesX = Mathf.CeilToInt(size.x / tileSize);
        gridSlicesY = Mathf.CeilToInt(size.y / tileSize);
        roomFloorWidth = gridSlicesX * tileSize;
        roomFloorHeight = gridSlicesY * tileSize;
    }
    private void Start()
    {
        if (GetSouthDoor() != null)
        {
            // A new instance of the door prefab replaces the existing south door; nothing happens
            // when there is none.
            ReplaceSpecialDoor(Instantiate(firstDungeonDoor), GetSouthDoor());
        }
    }

    public override void EnterRoom()
    {

        HeroMerchant merchant = HeroMerchant.Instance;
        if (merchant.familiars != null)
        {
            for (int i = 0, iMax = merchant.familiars.Count; i < iMax; i++)
            {
                merchant.familiars[i].OnChangeToDungeonArea();
                // Runs once per familiar, each time with the same fixed target point.
                FamiliarsManager.TeleportFamiliarsTo(new Vector3(40, 1460), false, false);
                merchant.familiars[i].ForceStatic();
                merchant.familiars[i].FamiliarMovement.StopMoving();
                // The handler is detached only while base.EnterRoom runs and reattached just
                // after, so any OnEnterRoom raised during it skips the familiars.
                DungeonManager.OnEnterRoom -= merchant.familiars[i].DungeonManager_OnEnterRoom;
            }
        }
        base.EnterRoom();
        if (merchant.familiars != null)
        {
            for (int i = 0, iMax = merchant.familiars.Count; i < iMax; i++)
            {
                DungeonManager.OnEnterRoom += merchant.familiars[i].DungeonManager_OnEnterRoom;
            }
        }
        DungeonLastLevelDoor door = GetComponentInChildren<DungeonLastLevelDoor>();
        // Vertical offset, in world units, of the hero above the door.
        float dungeonLastLevelAbilitySpawnHeigth = 64;

        if (merchant.heroMerchantController.currentEquipedAbility != null && door != null)
        {
            merchant.heroMerchantController.TeleportTo(door.transform.position + Vector3.up * dungeonLastLevelAbilitySpawnHeigth);
            merchant.heroMerchantController.inputDirection = HeroMerchantController.Direction.Back;
            merchant.heroMerchantController.UseAbility();
        }

    }

    /// <summary>
    /// Fits the navigation area to this room: same position, a collider the size of the room,
    /// shifted vertically by roomCenterYOffset.
    /// </summary>
    public override void PreparePolyNavForRoom(PolyNav2D polyNav)
    {
        polyNav.transform.position = transform.position;
        polyNav.GetComponent<BoxCollider2D>().size = size;
        polyNav.GetComponent<BoxCollider2D>().offset = new Vector2(0, roomCenterYOffset);
    }

    public void OnAreaEnter(Rect area)
    {

    }
}
