/*
 * Serializable description of one dungeon room as authored in the room editor. It holds the room's
 * weight, culture, floors, allowed doors, and timing and level flags, plus lists of obstacle
 * packs, enemy packs and freely placed prefabs, and the settings for decorative detail generation.
 * The constructor seeds one empty obstacle pack, one empty enemy pack, an empty prefab list and a
 * detail settings object whose middle-zone list is empty, so a fresh instance has no null lists.
 * Tile and enemy spawns locate themselves by an integer index, and prefab spawns by a Vector2
 * position.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class DungeonRoomInfo
{
    [Serializable]
    public enum Doors
    {
        /// <summary>
        /// One bit per side, so several doors can be combined in a mask.
        /// </summary>
        North = (1 << 0),
        South = (1 << 1),
        West = (1 << 2),
        East = (1 << 3)
    }
    [Serializable]
    public enum DungeonTile
    {
        /// <summary>
        /// Single-bit values; combined members OR them together, so None_Holes = 1 | 2 = 3 and
        /// Holes_Rocks = 2 | 4 = 6.
        /// </summary>
        None = (1 << 0),
        Holes = (1 << 1),
        None_Holes = (1 << 0) | (1 << 1),
        Rocks = (1 << 2),
        Holes_Rocks = (1 << 1) | (1 << 2),
        FallingFloors = (1 << 3),
        Slime = (1 << 4),
        Chest = (1 << 5),
        Acid      = (1 << 6),
        Lava      = (1 << 7),
        Electric  = (1 << 8),
        // Single names of the obstacle grid values that DungeonRoomGenerator and FallingFloor
        // read: a hole, a rock and a falling floor tile.
        Hole = Holes,
        Rock = Rocks,
        FallingFloor = FallingFloors
    }

    public float weight = 1;
    public bool canContainChampion = true;
    public ItemMaster.Culture culture;
    public Vector2Int floors;

    public string name;

    public List<Doors> availableDoors;

    public DungeonRoomDetailsGenerationInfo detailGenerationInfo;
    public bool isTimedRoom;
    public bool isOnLevel1 = true;
    public bool isOnLevel2 = true;
    public bool isOnLevel3 = true;
    public DungeonRoomInfo()
    {
        obstaclesSpawnPacks = new List<ObstaclePack>();
        obstaclesSpawnPacks.Add(new ObstaclePack());

        enemiesSpawnPacks = new List<EnemyPack>();
        enemiesSpawnPacks.Add(new EnemyPack());

        prefabSpawnPacks = new List<PrefabSpawn>();

        detailGenerationInfo = new DungeonRoomDetailsGenerationInfo();
        detailGenerationInfo.middleDetailZones = new List<Rect>();
    }

    [Serializable]
    public class ObstaclePack
    {
        public List<TileSpawn> spawns = new List<TileSpawn>();

    }
    [Serializable]
    public class TileSpawn
    {
        public int index;

        public DungeonTile tile;
    }

    [Serializable]
    public class EnemyPack
    {
        public List<EnemySpawn> spawns = new List<EnemySpawn>();

    }
    [Serializable]
    public class EnemySpawn
    {
        public int index;
        public PrefabSpawnInfo enemy;

    }

    public List<ObstaclePack> obstaclesSpawnPacks;

    public List<EnemyPack> enemiesSpawnPacks;

    [Serializable]
    public class PrefabSpawn
    {
        public Vector2 position;
        public PrefabSpawnInfo prefab;

        public PrefabSpawn()
        {
            // Every PrefabSpawn built through this constructor gets a PrefabSpawnInfo ready to
            // edit.
            prefab = new PrefabSpawnInfo();
        }
    }

    public List<PrefabSpawn> prefabSpawnPacks;

    public void ObstacleImport()
    {

    }
}
[Serializable]
public class PrefabSpawnInfo
{
    public string name = string.Empty;
    /// <summary>
    /// Defaults to a quantity of one, with no name yet.
    /// </summary>
    public int quantity = 1;
}

[Serializable]
public class DungeonRoomDetailsGenerationInfo
{
    public float wallDetailGenerationProb = 0.75f;

    public int breakablesPerZone = 5;
    public float breakablesProbability = 0.2f;

    public int creaturesPerZone = 1;
    public float creaturesDetailGenerationProb = 0.2f;

    public float particlesDetailGenerationProb = 1.0f;

    public int middleDetailsPerZone = 1;
    public float middleDetailGenerationProb = 0.0f;
    /// <summary>
    /// This class's field initializers leave this list null; DungeonRoomInfo's constructor supplies
    /// the empty list.
    /// </summary>
    public List<Rect> middleDetailZones;
}
