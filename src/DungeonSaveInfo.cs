using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One dungeon floor as the emblem portal left it, so that DungeonGenerator.GenerateSavedDungeon
/// can rebuild it: the rooms (the boss room is not among them), where the portal stands, the
/// boss room's state and the floors the run chose for its special rooms.
/// </summary>
[Serializable]
public class DungeonSaveInfo
{
	/// <summary>
	/// A room of the floor. Connections are indexes into DungeonSaveInfo.rooms; door indexes are
	/// 0 north, 1 south, 2 west, 3 east, and -1 when the room has no such door.
	/// </summary>
	[Serializable]
	public class RoomSaveInfo
	{
		/// <summary>
		/// A chest of the room, or a mimic still waiting in it.
		/// </summary>
		[Serializable]
		public class RoomChestSaveInfo
		{
			public Chest.chestType type;
			public int tile;
			public bool isMimic;
			public ChestSaveInfo chestSave = new ChestSaveInfo();
		}

		public string roomInfoName;
		public ItemMaster.Culture culture;
		public int x;
		public int y;
		public bool visited;
		public bool isSecret;
		public bool wavesUsed;
		public bool dungeonToHomeChestUsed;
		public int lastLevelDoorIndex = -1;
		public int nextLevelDoorIndex = -1;
		public List<int> connections = new List<int>();
		public List<RoomChestSaveInfo> chests = new List<RoomChestSaveInfo>();
	}

	public ItemMaster.Culture culture = ItemMaster.Culture.Unknown;
	public int floor;
	public List<RoomSaveInfo> rooms = new List<RoomSaveInfo>();
	/// <summary>
	/// The room the portal stands in; -1 means the boss room.
	/// </summary>
	public int portalRoomIndex = -1;
	public Vector3 portalPosition;
	/// <summary>
	/// The room whose north door leads to the boss room; -1 when the floor has no boss room.
	/// </summary>
	public int bossContiguousRoomIndex = -1;
	public bool isBossVisited;
	public List<RoomSaveInfo.RoomChestSaveInfo> postBossChests = new List<RoomSaveInfo.RoomChestSaveInfo>();

	public int wavesRoomFloor = -1;
	public int corruptedRoomFloor = -1;
	public int crazyPeteRoomFloor = -1;
	public int abandonedItemsRoomFloor = -1;
	public int wandererNestRoomFloor = -1;

	public DungeonSaveInfo()
	{
	}

	/// <summary>
	/// Captures the floor the dungeon manager holds now, with the portal where the player left it.
	/// </summary>
	public DungeonSaveInfo(DungeonManager dungeonManager)
	{
		culture = dungeonManager.culture;
		floor = dungeonManager.level;

		DungeonBossRoom bossRoom = dungeonManager.bossRoom;
		List<DungeonRoom> floorRooms = new List<DungeonRoom>();
		if (dungeonManager.dungeonRooms != null)
		{
			floorRooms = dungeonManager.dungeonRooms.FindAll(x => x != null && x != bossRoom);
		}

		for (int i = 0; i < floorRooms.Count; i++)
		{
			rooms.Add(CaptureRoom(floorRooms[i], floorRooms));
		}

		portalRoomIndex = floorRooms.IndexOf(dungeonManager.currentDungeonRoom);
		if (GameManager.Instance != null && GameManager.Instance._dungeonPortal != null)
		{
			portalPosition = GameManager.Instance._dungeonPortal.transform.position;
		}
		else if (dungeonManager.currentDungeonRoom != null)
		{
			portalPosition = dungeonManager.currentDungeonRoom.transform.position;
		}

		if (bossRoom != null)
		{
			isBossVisited = bossRoom.hasBeenVisited;
			if (bossRoom.bossRoomEnterDoor != null)
			{
				DungeonRoom contiguousRoom = bossRoom.bossRoomEnterDoor.previousRoom != null ? bossRoom.bossRoomEnterDoor.previousRoom : bossRoom.bossRoomEnterDoor.doorRoom;
				bossContiguousRoomIndex = floorRooms.IndexOf(contiguousRoom);
			}
			for (int i = 0; i < bossRoom.roomChests.Count; i++)
			{
				Chest chest = bossRoom.roomChests[i];
				if (chest != null)
				{
					postBossChests.Add(CaptureChest(bossRoom, chest));
				}
			}
		}

		DungeonGenerator.FloorGenerationSaveInfo floorInfo = DungeonGenerator.floorGenerationSaveInfo;
		if (floorInfo != null)
		{
			wavesRoomFloor = floorInfo.wavesRoomFloor;
			corruptedRoomFloor = floorInfo.corruptedRoomFloor;
			crazyPeteRoomFloor = floorInfo.crazyPeteRoomFloor;
			abandonedItemsRoomFloor = floorInfo.abandonedItemsFloor;
			wandererNestRoomFloor = floorInfo.wandererNestRoomFloor;
		}
	}

	static RoomSaveInfo CaptureRoom(DungeonRoom room, List<DungeonRoom> floorRooms)
	{
		RoomSaveInfo info = new RoomSaveInfo();
		info.roomInfoName = room.roomInfo != null ? room.roomInfo.name : string.Empty;
		info.culture = room.roomInfo != null ? room.roomInfo.culture : ItemMaster.Culture.Unknown;
		info.x = room.x;
		info.y = room.y;
		info.visited = room.hasBeenVisited;
		info.isSecret = room.isSecret;

		EnemyWavesShrine waves = room.GetComponentInChildren<EnemyWavesShrine>(true);
		info.wavesUsed = waves != null && waves.used;
		// The chest that sends items home goes away once used; the room prefab brings it back
		// otherwise.
		info.dungeonToHomeChestUsed = room.GetComponentInChildren<DungeonToHomeChest>(true) == null;

		if (room.isInit)
		{
			info.lastLevelDoorIndex = room.specialRoomIndex;
		}
		if (room.GetSpecialDoor() is NextLevelDoor)
		{
			info.nextLevelDoorIndex = room.specialRoomIndex;
		}

		// Only rooms of this list on a neighbouring cell count; a secret room shares its host's
		// cell and is joined through the host instead.
		DungeonRoom[] neighbours = { room.GetNorthRoom(), room.GetSouthRoom(), room.GetWestRoom(), room.GetEastRoom() };
		for (int i = 0; i < neighbours.Length; i++)
		{
			int index = neighbours[i] != null ? floorRooms.IndexOf(neighbours[i]) : -1;
			if (index != -1 && (neighbours[i].x != room.x || neighbours[i].y != room.y) && !info.connections.Contains(index))
			{
				info.connections.Add(index);
			}
		}

		for (int i = 0; i < room.roomChests.Count; i++)
		{
			Chest chest = room.roomChests[i];
			if (chest != null && !(chest is DungeonToHomeChest))
			{
				info.chests.Add(CaptureChest(room, chest));
			}
		}

		for (int i = 0; i < room.roomEnemies.Count; i++)
		{
			Enemy enemy = room.roomEnemies[i];
			if (enemy != null && enemy.enemyBehaviour is Mimic && enemy.enemyStats != null && enemy.enemyStats.isAlive)
			{
				RoomSaveInfo.RoomChestSaveInfo mimic = new RoomSaveInfo.RoomChestSaveInfo();
				mimic.type = ((Mimic)enemy.enemyBehaviour).mimicType;
				mimic.tile = room.TranslatePositionToTile(enemy.transform.position);
				mimic.isMimic = true;
				info.chests.Add(mimic);
			}
		}

		return info;
	}

	static RoomSaveInfo.RoomChestSaveInfo CaptureChest(DungeonRoom room, Chest chest)
	{
		RoomSaveInfo.RoomChestSaveInfo info = new RoomSaveInfo.RoomChestSaveInfo();
		info.type = chest.type;
		info.tile = room.TranslatePositionToTile(chest.transform.position);
		info.chestSave = new ChestSaveInfo(chest);
		return info;
	}
}
