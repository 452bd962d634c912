/*
 * Builds one dungeon floor in two passes: first miners dig an abstract grid of cave rooms and
 * special rooms are added or marked in a registry, then each cave room becomes an instantiated
 * DungeonRoom with a chosen layout, doors, lights and details. CreateDungeonParent or
 * CreateIntermediateDungeonParent must run first, because they set the dungeonManager field that
 * the generation coroutine writes into. AddDatabase and AddSpecialDatabase must have supplied the
 * layout databases. The registry is recreated per floor and is the shared record of which cave
 * room carries which role ID, while the generation data object carries the exit door index from
 * one floor to the next. After the rooms exist, the coroutine loads sounds, sets up navigation,
 * the minimap and the chest count, and frees unused assets.
 */
using EvsaLin.Platforms;
using EvsaLin.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Moonlighter.DungeonGeneration
{
    public class DungeonGenerator : MonoBehaviour
    {
        /// <summary>
        /// Role registry for the current floor's cave rooms. A fresh one is created at the start of
        /// each GenerateDungeonCoroutine, so marks from an earlier floor never carry over.
        /// GenerateCave registers every dug room, and the special-room steps register and mark the
        /// rooms they add.
        /// </summary>
        DungeonRoomRegistry roomRegistry;

        /// <summary>
        /// Layout pools filled through AddDatabase. Normal, chest, secret and corrupted layouts are
        /// all drawn from these, while the special list feeds GetSpecialRoomInfo lookups by exact
        /// name.
        /// </summary>
        List<DungeonRoomDatabase> roomDatabases;
        List<SpecialRoomDatabase> specialRoomDatabases;

        /// <summary>
        /// Role IDs used as registry marks. Several also serve as the exact layout names looked up
        /// in the special databases: initial, miniboss, onsen, crazy pete and the wanderer onsen,
        /// shopper, hologram and miniboss rooms.
        /// </summary>
        const string initialID = "INITIAL";
        const string bossID = "BOSS";
        const string minibossID = "MINIBOSS";
        const string onsenID = "ONSEN";
        const string nextLevelID = "NEXT_LEVEL";
        const string chestID = "CHEST";
        const string timedChestID = "TIMED_CHEST";
        const string crazyPeteID = "CRAZY_PETE";
        const string wandererHologramID = "WND_HOLOGRAM";
        const string dungeonToHomeID = "DUNGEON_TO_HOME";
        const string wandererNestID = "WANDERER_NEST";
        const string corruptedID = "CORRUPTED";
        const string abandonedItemsID = "ABANDONED_ITEMS";
        const string wavesID = "WAVES";
        const string hardEnemiesID = "HARD_ENEMIES";
        const string wandererOnsenID = "WND_ONSEN";
        const string wandererShopperID = "WND_SHOPPER";
        const string wandererMinibossID = "WND_MINIBOSS";

        /// <summary>
        /// Minimum length of a room's pathFromInit before the boss room may sit above it. The path
        /// list starts with the initial room's own position, so 5 entries means the room is four
        /// steps from the start, and the boss room then becomes the sixth entry.
        /// </summary>
        const int bossRoomSeparationFromInit = 5;

        /// <summary>
        /// Set by CreateDungeonParent or CreateIntermediateDungeonParent. Every write of floor
        /// state (room lists, prefabs, probabilities, boss references, healing room) goes through
        /// it.
        /// </summary>
        DungeonManager dungeonManager;

        bool IsGeneratingDungeon;

        /// <summary>
        /// Coroutine that builds the floor with 0-based index floor from data. The order matters:
        /// resources are freed, the layout graph is generated and post-processed, bundles load, the
        /// rooms are instantiated one per frame, and then sounds, navigation, corrupted doors,
        /// minimap and chest count are set up. It also rewrites data.LastDoorindex so that the next
        /// floor knows which side its entry door is on.
        /// </summary>
        public IEnumerator GenerateDungeonCoroutine(DungeonGenerationData data, int floor)
        {
            Debug.LogFormat("Generating Dungeon floor {0} for dungeon {1}", floor, data.culture);
            DungeonGenerationFloorData dungeonFloorData = data.floors[floor];
            DungeonGenerationLightData lightData = null;
            DungeonGenerationHoleData holeData = null;
            lightData = dungeonFloorData.lightData;
            holeData = dungeonFloorData.holeData;

            yield return StartCoroutine(FreeResources());

            IsGeneratingDungeon = true;

            DungeonRoom initialRoom = null;
            // For an intermediate dungeon the layouts come from the intermediate culture instead
            // of the manager's own culture. The floor index selects the level in both cases.
            List<DungeonRoomInfo> rooms = GetRoomsByCultureAndLevel(dungeonManager.intermediateInfo.dungeonType!= DungeonManager.DungeonType.Intermediate ? dungeonManager.culture: dungeonManager.intermediateInfo.intermediateCulture, floor);
            // Secret layouts are those with exactly one obstacle spawn pack that contains at least
            // one Holes tile. They also stay in the normal pool, since only chest and timed
            // layouts are removed below.
            List<DungeonRoomInfo> secretRooms = rooms.FindAll(x => x.obstaclesSpawnPacks.Count == 1 && x.obstaclesSpawnPacks[0].spawns.Find(y => y.tile == DungeonRoomInfo.DungeonTile.Holes) != null);
            List<DungeonRoomInfo> timedChestRooms = rooms.FindAll(x => x.isTimedRoom);
            // Reads obstaclesSpawnPacks[0] of every layout in the pool, so each layout here needs
            // at least one spawn pack. Any layout whose first pack places a Chest tile counts as a
            // chest layout.
            List<DungeonRoomInfo> chestRooms = rooms.FindAll(x => x.obstaclesSpawnPacks[0].spawns.FindIndex(y => y.tile == DungeonRoomInfo.DungeonTile.Chest) > -1);
            // Corrupted layouts are picked by the names listed in the data and searched across all
            // databases without the culture and floor filter, so they can belong to another
            // culture.
            List<DungeonRoomInfo> corruptedRooms = GetRooms(data.corruptedRoomNames.ToArray());

            // remove special rooms from normal rooms
            rooms.RemoveAll(x => timedChestRooms.Contains(x) || chestRooms.Contains(x));

            // Maps each cave room to the room built for it. A neighbour link is made only toward
            // rooms already in this map, so each pair of rooms is linked when the later of the two
            // is built.
            Dictionary<CaveRoom, DungeonRoom> dungeonRooms = new Dictionary<CaveRoom, DungeonRoom>();
            // Every built room in build order, boss room included. It drives the neighbour layout
            // exclusion, the minimap and the chest count.
            List<DungeonRoom> generatedDungeonRooms = new List<DungeonRoom>();

            // Track used room names (to avoid duplicates)
            Dictionary<string, int> usedRoomNames = new Dictionary<string, int>();

            dungeonManager.skeletonBreakableSkins = dungeonFloorData.skeletonBreakableSkins;
            // Floor-wide lights and shadows are pushed to the manager's room generator before any
            // room is built, so every room created below uses them.
            dungeonManager.roomGenerator.SetLights(dungeonFloorData.lightData.lights);
            dungeonManager.roomGenerator.SetShadows(dungeonFloorData.lightData.shadows);

            dungeonManager.loadWanderer = data.hasWanderer;

            IsGeneratingDungeon = true;
            // generate room layout
            int roomNumber = UnityEngine.Random.Range(dungeonFloorData.minRoomCount, dungeonFloorData.maxRoomCount);
            if (floor == 0)
            {
                // On the first floor the per-run floor stats are reset. PostProcessCave and the
                // shrine check below compare the floor index against floor fields of data such as
                // WavesRoomFloor and HardEnemiesRoomFloor.
                data.ResetFloorStats();
            }

            roomRegistry = new DungeonRoomRegistry();
            roomRegistry.Init();
            // Digs the graph starting from the previous floor's exit door side. The floor's
            // initial and max miner counts feed the extra-miner phase and the static miner cap.
            CaveGenerator cave = GenerateCave(data.LastDoorindex, roomNumber, dungeonFloorData.minPathLength, dungeonFloorData.probMinerRandomPos, dungeonFloorData.initialMiners, dungeonFloorData.maxMiners);

            // Adds the end room (boss, miniboss, shopper or next level) and marks the special
            // rooms. The boss step can flip the whole cave, which is why the flip check follows.
            PostProcessCave(data, floor, cave);

            // mirror rooms and doors if needed
            if (cave.isFlipped)
            {
                // When the cave was flipped, the entry door index is mirrored within its axis
                // pair, so 0 and 1 swap and 2 and 3 swap. For example, index 2 gives ((2 + 1) % 2)
                // + 2 = 3, and index 1 gives (1 + 1) % 2 = 0. The initial room's special door
                // below uses the mirrored index.
                if (data.LastDoorindex < 2)
                {
                    data.LastDoorindex = (data.LastDoorindex + 1) % 2;
                }
                else
                {
                    data.LastDoorindex = ((data.LastDoorindex + 1) % 2) + 2;
                }
            }

            // Common enemy and obstacle bundles load before the culture bundles. Both must finish
            // before any room is instantiated, because rooms spawn enemies and obstacles as they
            // are placed.
            yield return StartCoroutine(LoadCommonResources());

            Debug.Log("DungeonManager.Instance.culture: " + DungeonManager.Instance.culture);

            // load the culture resources unless the culture is unknown
            if (DungeonManager.Instance.culture != ItemMaster.Culture.Unknown)
            {
                // The Unknown culture skips the culture-specific enemy, detail and obstacle bundle
                // loads.
                yield return StartCoroutine(LoadResources(data.culture));
            }

            // expose resources
            BundleHandle dungeonGenerationResources = ResourceController.GetBundle("dungeon_common");
            // The shared dungeon_common bundle is loaded asynchronously and waited on. Every
            // LoadAsset call below reads from it first. It is unloaded near the end with false,
            // which keeps the assets already taken from it alive.
            dungeonGenerationResources.LoadBundleAsync();
            yield return dungeonGenerationResources;
            dungeonManager.guidancePrefab = LoadAsset<GameObject>("GuidanceEffect");
            dungeonManager.wandererPrefab = EnemiesPrefabRegister.GetPrefabByName("Wanderer");
            GameObject roomPrefab = LoadAsset<GameObject>("DungeonRoom");
            // Culture-specific prefabs are found by prefixing the culture enum name, so for the
            // Forest culture the close door effect is looked up as ForestCloseDoorEffect.
            GameObject closeDoorEffectPrefab = LoadAsset<GameObject>(data.culture + "CloseDoorEffect");

            RuntimeAnimatorController doorAnimator = LoadAsset<RuntimeAnimatorController>(data.culture + "Door");
            // A door animator set in the floor data overrides the culture's default door animator
            // for every non-corrupted room on the floor.
            if (data.floors[floor].basicDoorAnimator != null)
            {
                doorAnimator = data.floors[floor].basicDoorAnimator;
            }
            GameObject nextLevelDoorPrefab = LoadAsset<GameObject>(data.culture + "NextLevelDoor");
            GameObject firstLevelDoorPrefab = LoadAsset<GameObject>(data.culture + "FirstLevelDoor");
            GameObject lastLevelDoorPrefab = LoadAsset<GameObject>(data.culture + "LastLevelDoor");
            GameObject corruptedEffectPrefab = LoadAsset<GameObject>("CorruptedEffect");

            // Tracks the built room with the most enemies, which later receives the hard enemies
            // shrine. The corrupted room is kept separately for its doors and sounds.
            DungeonRoom roomWithMostEnemies = null;
            DungeonRoom corruptedRoom = null;

            // Decides which room gets the next level door. When a miniboss or wanderer miniboss
            // room exists, that room gets it; otherwise the wanderer shopper room does. A
            // dedicated next level room always gets one.
            bool existsMinibossRoom = roomRegistry.GetFirstRoomMarkedAs(minibossID) != null || roomRegistry.GetFirstRoomMarkedAs(wandererMinibossID) != null;

            int rCount = cave.rooms.Count;
            // Builds one cave room per iteration and yields a frame after each, which spreads the
            // instantiation cost over several frames.
            for (int i = 0; i < rCount; i++)
            {
                CaveRoom caveRoomUnit = cave.rooms[i];
                // The ID is the role mark from the registry. Unmarked rooms match none of the
                // constants and fall through to the normal layout pool.
                string caveRoomID = roomRegistry.GetRoomId(caveRoomUnit);
                // do all the things for a single cave room
                if (caveRoomUnit is SingleCaveRoom)
                {
                    bool isInitialRoom = caveRoomID == initialID;
                    bool isBossRoom = caveRoomID == bossID;
                    bool isMinibossRoom = caveRoomID == minibossID;
                    bool isOnsenRoom = caveRoomID == onsenID;
                    bool isNextLevelRoom = caveRoomID == nextLevelID;
                    bool isChestRoom = caveRoomID == chestID;
                    bool isTimedChestRoom = caveRoomID == timedChestID;
                    bool isCrazyPeteRoom = caveRoomID == crazyPeteID;
                    bool isDungeonToHomeRoom = caveRoomID == dungeonToHomeID;
                    bool isWandererNestRoom = caveRoomID == wandererNestID;
                    bool isCorruptedRoom = caveRoomID == corruptedID;
                    bool isAbandonedItemsRoom = caveRoomID == abandonedItemsID;
                    bool isWavesRoom = caveRoomID == wavesID;
                    bool isHardEnemiesRoom = caveRoomID == hardEnemiesID;
                    bool isWandererOnsenRoom = caveRoomID == wandererOnsenID;
                    bool isWandererShopperRoom = caveRoomID == wandererShopperID;
                    bool isWandererHologramRoom = caveRoomID == wandererHologramID;
                    bool isWandererMinibossroom = caveRoomID == wandererMinibossID;

                    // Doors the layout must offer, taken from the cave connections of the room's
                    // single unit. GetRandomRoom accepts a layout only if it has every one of
                    // these doors; it may have more.
                    List<DungeonRoomInfo.Doors> doors = new List<DungeonRoomInfo.Doors>();
                    CaveRoomUnit room = (caveRoomUnit).units[0];
                    if (room.connectedNorth != null) doors.Add(DungeonRoomInfo.Doors.North);
                    if (room.connectedSouth != null) doors.Add(DungeonRoomInfo.Doors.South);
                    if (room.connectedEast != null) doors.Add(DungeonRoomInfo.Doors.East);
                    if (room.connectedWest != null) doors.Add(DungeonRoomInfo.Doors.West);

                    DungeonRoomInfo roomInfo = null;

                    // Fixed-role rooms take the layout whose name is exactly the role ID from the
                    // special databases. Chest, corrupted and secret roles draw randomly from
                    // their filtered pools under the same door constraint. A null result from any
                    // branch falls back to the normal pool below.
                    if (isInitialRoom)
                    {
                        roomInfo = GetSpecialRoomInfo(initialID);
                    }
                    else if (isMinibossRoom)
                    {
                        roomInfo = GetSpecialRoomInfo(minibossID);
                    }
                    else if (isOnsenRoom)
                    {
                        roomInfo = GetSpecialRoomInfo(onsenID);
                    }
                    else if (isChestRoom)
                    {
                        roomInfo = GetRandomRoom(chestRooms, doors, usedRoomNames);
                        if (roomInfo == null)
                        {
                            Debug.LogFormat("ROOM INFO FOR CHEST ROOM NOT FOUND - [{0}]", string.Join(", ", doors.ConvertAll(u => u.ToString()).ToArray()));
                        }
                    }
                    else if (isTimedChestRoom)
                    {
                        roomInfo = GetRandomRoom(chestRooms, doors, usedRoomNames);
                        if (roomInfo == null)
                        {
                            Debug.LogFormat("ROOM INFO FOR TIMED CHEST ROOM NOT FOUND - [{0}]", string.Join(", ", doors.ConvertAll(u => u.ToString()).ToArray()));
                        }
                    }
                    else if (isCrazyPeteRoom)
                    {
                        roomInfo = GetSpecialRoomInfo(crazyPeteID);
                    }
                    else if (isCorruptedRoom)
                    {
                        roomInfo = GetRandomRoom(corruptedRooms, doors, usedRoomNames);
                        if (roomInfo == null)
                        {
                            Debug.LogFormat("ROOM INFO FOR CORRUPT ROOM NOT FOUND - [{0}]", string.Join(", ", doors.ConvertAll(u => u.ToString()).ToArray()));
                        }
                        else
                        {
                            // A corrupted room may use a different culture from the floor, so that
                            // culture's enemy, detail and obstacle bundles are loaded here. A
                            // missing corrupted layout loads nothing and falls back to the normal
                            // pool below, like the other special rooms.
                            yield return StartCoroutine(EnemiesPrefabRegister.LoadBundle(roomInfo.culture));
                            yield return StartCoroutine(DetailsPrefabRegister.LoadBundle(roomInfo.culture));
                            yield return StartCoroutine(ObstaclePrefabRegister.LoadBundle(roomInfo.culture));
                        }
                    }
                    else if (isAbandonedItemsRoom || isWandererNestRoom || isWavesRoom || isDungeonToHomeRoom)
                    {
                        // Four different secret roles share the hole-based secret layout pool, so
                        // they differ only by their registry mark.
                        roomInfo = GetRandomRoom(secretRooms, doors, usedRoomNames);
                        if (roomInfo == null)
                        {
                            Debug.LogFormat("ROOM INFO FOR SECRET ROOM NOT FOUND - [{0}]", string.Join(", ", doors.ConvertAll(u => u.ToString()).ToArray()));
                        }

                    }
                    else if (isWandererOnsenRoom)
                    {
                        roomInfo = GetSpecialRoomInfo(wandererOnsenID);
                    }
                    else if (isWandererShopperRoom)
                    {
                        roomInfo = GetSpecialRoomInfo(wandererShopperID);
                    }
                    else if (isWandererHologramRoom)
                    {
                        roomInfo = GetSpecialRoomInfo(wandererHologramID);
                    }
                    else if (isWandererMinibossroom)
                    {
                        roomInfo = GetSpecialRoomInfo(wandererMinibossID);
                    }

                    // Grid coordinates are shifted by the cave's minimum position so the lowest
                    // room sits at 0. For a room at (-2, 3) with minPos (-3, 1), x = 1 and y = 2.
                    // The same coordinates place the room in world space and feed the neighbour
                    // check.
                    int x = (int)(caveRoomUnit.position.x - cave.minPos.x);
                    int y = (int)(caveRoomUnit.position.y - cave.minPos.y);
                    if (roomInfo == null)
                    {
                        // The normal pool excludes layouts already used by built rooms directly
                        // beside this grid cell, so adjacent rooms filled through this path never
                        // repeat a layout.
                        roomInfo = GetRandomRoom(rooms, doors, usedRoomNames, GetContiguousRooms(x, y, generatedDungeonRooms));
                        if (roomInfo == null)
                        {
                            Debug.LogFormat("ROOM INFO NOT FOUND - [{0}]", string.Join(", ", doors.ConvertAll(u => u.ToString()).ToArray()));
                        }
                    }

                    // With no layout at all, the cave room is skipped: no room is built or mapped,
                    // and its neighbours get no link to it. The continue also skips this
                    // iteration's frame yield. The chain below only builds a readable role name
                    // for the error log.
                    if (roomInfo == null)
                    {
                        string className = "Normal";

                        if (isInitialRoom) className = initialID;
                        if (isBossRoom) className = bossID;
                        if (isMinibossRoom) className = minibossID;
                        if (isOnsenRoom) className = onsenID;
                        if (isNextLevelRoom) className = nextLevelID;
                        if (isChestRoom) className = chestID;
                        if (isTimedChestRoom) className = timedChestID;
                        if (isCrazyPeteRoom) className = crazyPeteID;
                        if (isDungeonToHomeRoom) className = dungeonToHomeID;
                        if (isWandererNestRoom) className = wandererNestID;
                        if (isCorruptedRoom) className = corruptedID;
                        if (isAbandonedItemsRoom) className = abandonedItemsID;
                        if (isWavesRoom) className = wavesID;
                        if (isHardEnemiesRoom) className = hardEnemiesID;
                        if (isWandererOnsenRoom) className = wandererOnsenID;
                        if (isWandererShopperRoom) className = wandererShopperID;
                        if (isWandererHologramRoom) className = wandererHologramID;
                        if (isWandererMinibossroom) className = wandererMinibossID;


                        Debug.LogErrorFormat("DungeonGenerator could not find a roomInfo for {0}", className);
                        continue;
                    }

                    // The floor culture is written onto each layout before instantiation.
                    // Corrupted layouts keep their own culture, which drives their bundles, door
                    // animator and sounds.
                    if (!isCorruptedRoom)
                    {
                        roomInfo.culture = data.culture;
                    }

                    DungeonRoom roomInstance;
                    // Non-test placement disables all of the room's doors before the neighbour
                    // connections and door setup below are applied.
                    AddSingleDungeonRoom(roomPrefab, data.culture, floor, dungeonManager.gameObject, out roomInstance, roomInfo, x, y, false);
                    roomInstance.SetFloorData(dungeonFloorData);
                    roomInstance.SetHolesImages(holeData);
                    roomInstance.SetLightData(lightData);
                    roomInstance.SpawnDetails(dungeonFloorData.detailData);
                    // Floor data, hole images, lights and details are applied before RoomPlaced is
                    // called with the floor index.
                    roomInstance.RoomPlaced(floor, 1);
                    // notify dungeon manager about the room
                    DungeonManager.Instance.currentDungeonRoom = roomInstance;
                    generatedDungeonRooms.Add(roomInstance);
                    // End, miniboss and waves rooms are never shrine candidates. A room becomes
                    // the first candidate only if it has at least one enemy, and a later room
                    // replaces it only with strictly more enemies. With counts 3, 5, 5, the first
                    // room holding 5 wins.
                    if (!isNextLevelRoom
                        && !isMinibossRoom
                        && !isWandererMinibossroom
                        && !isWavesRoom)
                    {
                        if (roomWithMostEnemies == null)
                        {
                            if (roomInstance.roomEnemies.Count > 0)
                            {
                                roomWithMostEnemies = roomInstance;
                            }
                        }
                        else
                        {
                            if (roomWithMostEnemies.roomEnemies.Count < roomInstance.roomEnemies.Count)
                            {
                                roomWithMostEnemies = roomInstance;
                            }
                        }
                    }

                    // connect dungeon room to its neighbors
                    if (room.connectedEast != null && dungeonRooms.ContainsKey(room.connectedEast))
                        ConnectRoomsByDirection(roomInstance, dungeonRooms[room.connectedEast], Vector2.right);
                    // Each direction is linked only if the neighbour was built already.
                    // -Vector2.right and -Vector2.up equal Vector2.left and Vector2.down, which
                    // ConnectRoomsByDirection compares against.
                    if (room.connectedWest != null && dungeonRooms.ContainsKey(room.connectedWest))
                        ConnectRoomsByDirection(roomInstance, dungeonRooms[room.connectedWest], -Vector2.right);
                    if (room.connectedSouth != null && dungeonRooms.ContainsKey(room.connectedSouth))
                        ConnectRoomsByDirection(roomInstance, dungeonRooms[room.connectedSouth], -Vector2.up);
                    if (room.connectedNorth != null && dungeonRooms.ContainsKey(room.connectedNorth))
                        ConnectRoomsByDirection(roomInstance, dungeonRooms[room.connectedNorth], Vector2.up);

                    // map cave rooms to generated dungeon ones
                    dungeonRooms[caveRoomUnit] = roomInstance;

                    // set healing rooms
                    if (isOnsenRoom || isWandererOnsenRoom)
                        dungeonManager.healingDungeonRoom = roomInstance;

                    // place edge cases
                    if (isInitialRoom)
                    {
                        // The initial room gets its entry door on the side given by
                        // data.LastDoorindex, the same side that GenerateCave blocked. Floor 0
                        // uses the first level door prefab and later floors use the last level
                        // door prefab.
                        initialRoom = roomInstance;
                        initialRoom.isInit = true;
                        // add initial door
                        initialRoom.AddSpecialInitDoor(floor != 0 ? lastLevelDoorPrefab : firstLevelDoorPrefab, data.LastDoorindex);
                    }
                    // A corrupted room gets the corruption effect as a child and door animators
                    // from its own culture. These are loaded straight from dungeon_common, without
                    // the DLC fallback of LoadAsset.
                    if (isCorruptedRoom)
                    {
                        corruptedRoom = roomInstance;
                        // corrupted effect
                        GameObject corruptedEffect = Instantiate(corruptedEffectPrefab, roomInstance.transform.position, Quaternion.identity);
                        corruptedEffect.transform.parent = roomInstance.transform;

                        RuntimeAnimatorController eDoorAnimator = dungeonGenerationResources.LoadAssetContaining<RuntimeAnimatorController>(roomInfo.culture + "Door");
                        PlaceRoomDoors(roomInstance, eDoorAnimator, closeDoorEffectPrefab);
                    }
                    else
                    {
                        PlaceRoomDoors(roomInstance, doorAnimator, closeDoorEffectPrefab);
                    }

                    //put the next level door
                    if (isNextLevelRoom || ((existsMinibossRoom && (isMinibossRoom || isWandererMinibossroom)) || (!existsMinibossRoom && isWandererShopperRoom)))
                    {
                        // The chosen exit side is stored in data.LastDoorindex. The next floor
                        // passes it to GenerateCave as the side to block on its initial room.
                        roomInstance.isEnd = true;
                        data.LastDoorindex = AddNextLevelDoor(room, roomInstance, floor, nextLevelDoorPrefab);
                    }
                    // if is a wandererShopper Room
                    if (isWandererShopperRoom)
                    {
                        // Finds the first used door of the shopper room that is not a next level
                        // door and whose destination room has no next level door. It then takes
                        // the door on the neighbour's facing side, so this room's east door maps
                        // to the neighbour's west door.
                        DungeonDoor nextLevelDoor = roomInstance.GetUsedDoors().FirstOrDefault(j => j != null && !(j is NextLevelDoor) && !j.destinationRoom.GetUsedDoors().Any(z => z is NextLevelDoor));
                        DungeonDoor wandererDoor = nextLevelDoor;

                        if (roomInstance.GetEastDoor() == nextLevelDoor) wandererDoor = nextLevelDoor.destinationRoom.GetWestDoor();
                        if (roomInstance.GetWestDoor() == nextLevelDoor) wandererDoor = nextLevelDoor.destinationRoom.GetEastDoor();
                        if (roomInstance.GetNorthDoor() == nextLevelDoor) wandererDoor = nextLevelDoor.destinationRoom.GetSouthDoor();
                        if (roomInstance.GetSouthDoor() == nextLevelDoor) wandererDoor = nextLevelDoor.destinationRoom.GetNorthDoor();
                    }
                }
                // if is a boss cave room
                else if (caveRoomUnit is BossCaveRoom)
                {
                    // A boss cave room spans several units, and the first unit with any connection
                    // gives the neighbour. When a unit has several connections, east wins over
                    // west, then north, then south, because later checks overwrite earlier ones.
                    CaveRoom neighbourCaveRoom = null;
                    for (int j = 0; j < caveRoomUnit.units.Count; j++)
                    {
                        CaveRoomUnit u = caveRoomUnit.units[j];

                        if (u.connectedSouth != null) neighbourCaveRoom = u.connectedSouth;
                        if (u.connectedNorth != null) neighbourCaveRoom = u.connectedNorth;
                        if (u.connectedWest != null) neighbourCaveRoom = u.connectedWest;
                        if (u.connectedEast != null) neighbourCaveRoom = u.connectedEast;

                        if (neighbourCaveRoom != null) break;
                    }

                    // The boss room is built only if its neighbour's room already exists. Its grid
                    // position uses the same minPos shift as single rooms.
                    if (neighbourCaveRoom != null && dungeonRooms.ContainsKey(neighbourCaveRoom))
                    {
                        int bossX = (int)(caveRoomUnit.position.x - cave.minPos.x);
                        int bossY = (int)(caveRoomUnit.position.y - cave.minPos.y);
                        GameObject bossRoomPrefab = LoadAsset<GameObject>(data.culture + "BossRoom");
                        DungeonBossRoom bossRoom = AddBossRoom(dungeonRooms[neighbourCaveRoom], bossRoomPrefab, dungeonManager.gameObject, bossX, bossY, floor, false);
                        bossRoom.SpawnDetails(dungeonFloorData.detailData);
                        generatedDungeonRooms.Add(bossRoom);
                    }
                }

                yield return null;
            }

            // The shrine goes into the room with the most enemies, but only on the floor the data
            // picked for it and only if such a room exists.
            if (floor == data.HardEnemiesRoomFloor && roomWithMostEnemies != null)
            {
                GameObject shrinePrefab = dungeonGenerationResources.LoadAssetContaining<GameObject>("Shrine");
                GenerateHardEnemiesDungeonRoom(shrinePrefab, roomWithMostEnemies);
            }

            // With no corrupted room the culture passed is Merchant, whose sound path is empty, so
            // no extra corrupted music is requested.
            ItemMaster.Culture corruptedCulture = corruptedRoom != null ? corruptedRoom.roomInfo.culture : ItemMaster.Culture.Merchant;
            yield return StartCoroutine(LoadSounds(data.culture, corruptedCulture));

            AmbientSoundManager.PlayDungeonMainAmbient(data.culture);

            // Load dungeon manager data
            dungeonManager.initialDungeonRoom = initialRoom;
            // After the loop the manager's current room is set back to the initial room, alongside
            // initialDungeonRoom.
            dungeonManager.currentDungeonRoom = initialRoom;

            // Breakable drop tables are passed as two parallel lists, names and probabilities, in
            // the same order as the data entries.
            dungeonManager.SetBreakableProbs(data.breakableProbs.breakableProbs.ConvertAll(x => x.itemName), data.breakableProbs.breakableProbs.ConvertAll(x => x.prob));
            dungeonManager.SetSkeletonBreakableProbs(data.breakableProbs.sekeletonProbs.ConvertAll(x => x.itemName), data.breakableProbs.sekeletonProbs.ConvertAll(x => x.prob));

            // The navigation map is rebuilt around the initial room, centred on its camera target
            // and sized to the room. This requires the initial room to have been built.
            PolyNav2D nav = FindObjectOfType<PolyNav2D>();
            nav.transform.position = initialRoom.cameraObjective.gameObject.transform.position;
            nav.GetComponent<BoxCollider2D>().size = initialRoom.size;
            nav.GenerateMap(true);

            // Corruption portals go on the neighbours' doors that face the corrupted room. The
            // door prefab and animator are found by the corrupted room's culture name.
            if (corruptedRoom)
            {
                GameObject corruptedDoorPrefab = dungeonGenerationResources.LoadAssetContaining<GameObject>(corruptedCulture + "CorruptedDoorPrefab");
                RuntimeAnimatorController corruptedDoorAnimator = dungeonGenerationResources.LoadAssetContaining<RuntimeAnimatorController>(corruptedRoom.roomInfo.culture + "Door");
                PlaceCorruptedRoomDoors(corruptedRoom, corruptedDoorPrefab, corruptedDoorAnimator);
            }

            // The minimap and the chest count run after every room exists, since both read the
            // full room list.
            UpdateMinimapOnGeneratedDungeon(cave, generatedDungeonRooms);
            UpdateChestCount(generatedDungeonRooms);

            //LOAD BACKGROUND EFFECT
            GameObject backgroundEffect = Resources.Load<GameObject>(string.Format("TestDungeonGeneration/{0}BackgroundEffect", data.culture));
            // A background effect found in Resources under TestDungeonGeneration takes precedence
            // over the one set in the data. The chosen prefab is attached under the camera.
            if (!backgroundEffect) backgroundEffect = data.backgroundEffect;
            if (backgroundEffect)
            {
                dungeonManager.backgroundEffect = CameraManager.Instance.AddChild(backgroundEffect, true);
            }

            dungeonGenerationResources.UnloadBundle(false);

            // A second FreeResources pass, which also clears the room generator, runs before the
            // flag drops and the floor-loaded analytics event is sent.
            yield return StartCoroutine(FreeResources());

            IsGeneratingDungeon = false;
            MoonlighterAnalytics.DungeonLoadedLogEvent(floor);

            // Floor index 2 is the third floor. Reaching it adds 1 to a per-culture platform stat
            // for the four listed cultures and to nothing for any other culture.
            if (floor == 2)// third floor
            {
                switch (data.culture)
                {
                    case ItemMaster.Culture.Golem:
                        Platform.Achievements.AddToStatValue("GOLEM_THIRD_FLOOR_NUM", 1f);
                        break;

                    case ItemMaster.Culture.Forest:
                        Platform.Achievements.AddToStatValue("FOREST_THIRD_FLOOR_NUM", 1f);
                        break;

                    case ItemMaster.Culture.Desert:
                        Platform.Achievements.AddToStatValue("DESERT_THIRD_FLOOR_NUM", 1f);
                        break;

                    case ItemMaster.Culture.Tech:
                        Platform.Achievements.AddToStatValue("TECH_THIRD_FLOOR_NUM", 1f);
                        break;
                }
            }
        }

        /// <summary>
        /// Finds an asset by name in dungeon_common first, then in each DLC bundle of category
        /// DUNGEON in order, stopping at the first hit. It returns null when nothing matches, so
        /// callers such as the door prefab loads can receive null.
        /// </summary>
        T LoadAsset<T>(string assetName) where T:UnityEngine.Object
        {
            BundleHandle commonBundle = ResourceController.GetBundle("dungeon_common");
            T asset = commonBundle.LoadAssetContaining<T>(assetName);
            if (!asset)
            {
                DLCHandle[] dlcs = Platform.DLC.GetByCategory("DUNGEON");
                for (int i = 0; i < dlcs.Length && (!asset); i++)
                {
                    asset = AssetBundleUtils.LoadAssetContaining<T>(dlcs[i].bundle, assetName);
                }
            }
            return asset;
        }

        /// <summary>
        /// Builds a one-room test dungeon for the given layout. It creates a new dungeon parent for
        /// floor 0, places the room at grid (0, 0), and places a second room from the same layout
        /// at (0, 1) that every door of the first room leads to. Both rooms are built in test mode,
        /// so their doors stay enabled and mimics and champions are turned off.
        /// </summary>
        public IEnumerator GenerateOneRoomDungeonCoroutine(DungeonRoomInfo roomInfo, DungeonGenerationFloorData floorData)
        {
            if (DungeonManager.Instance)
            {
                Destroy(DungeonManager.Instance.gameObject);
            }
            DungeonGenerationLightData lightData = null;
            DungeonGenerationHoleData holeData = null;
            lightData = floorData.lightData;
            holeData = floorData.holeData;

            GameObject generatedDungeon = CreateDungeonParent(roomInfo.culture, 0);
            BundleHandle dungeonGenerationResources = ResourceController.GetBundle("dungeon_common");
            dungeonGenerationResources.LoadBundleAsync();
            yield return dungeonGenerationResources;
            // Loads every enemy bundle rather than just the layout's culture, then that culture's
            // detail and obstacle bundles. This is the same order as LoadCommonResources followed
            // by LoadResources.
            yield return (this.StartCoroutine(EnemiesPrefabRegister.LoadCommonBundle()));
            yield return (this.StartCoroutine(ObstaclePrefabRegister.LoadCommonBundle()));
            yield return (this.StartCoroutine(EnemiesPrefabRegister.LoadAllBundles()));
            yield return (this.StartCoroutine(DetailsPrefabRegister.LoadBundle(roomInfo.culture)));
            yield return (this.StartCoroutine(ObstaclePrefabRegister.LoadBundle(roomInfo.culture)));
            GameObject roomPrefab = dungeonGenerationResources.LoadAssetContaining<GameObject>("DungeonRoom");
            GameObject closeDoorEffectPrefab = dungeonGenerationResources.LoadAssetContaining<GameObject>(roomInfo.culture + "CloseDoorEffect");
            RuntimeAnimatorController doorAnimator = dungeonGenerationResources.LoadAssetContaining<RuntimeAnimatorController>(roomInfo.culture + "Door");
            DungeonRoom roomInstance;
            AddSingleDungeonRoom(roomPrefab, roomInfo.culture, floorData.level, generatedDungeon, out roomInstance, roomInfo, 0, 0, true);
            roomInstance.SetFloorData(floorData);
            roomInstance.SetHolesImages(holeData);
            roomInstance.SetLightData(lightData);
            DungeonManager.Instance.currentDungeonRoom = roomInstance;
            dungeonManager.initialDungeonRoom = roomInstance;
            roomInstance.isInit = true;
            roomInstance.SpawnDetails(floorData.detailData);
            roomInstance.RoomPlaced(floorData.level, 1);
            PlaceRoomDoors(roomInstance, doorAnimator, closeDoorEffectPrefab);
            DungeonRoom nextRoom;
            AddSingleDungeonRoom(roomPrefab, roomInfo.culture, 0, generatedDungeon, out nextRoom, roomInfo, 0, 1, true);
            // Each door is opened and pointed at the second room, and its player entry point is
            // moved onto the door's own position.
            foreach (var door in roomInstance.roomDoors)
            {
                if (door != null)
                {
                    door.OpenDoor();
                    door.doorRoom = roomInstance;
                    door.destinationRoom = nextRoom;
                    door.playerEnterDestinyRoomPoint.position = door.transform.position;
                }
            }
            yield return StartCoroutine(LoadSounds(roomInfo.culture));
            // Only the first room is activated here; the second room serves as the doors'
            // destination.
            roomInstance.gameObject.SetActive(true);
        }

        /// <summary>
        /// Places the shrine on a random free tile of the room. Up to 50 tile indexes are drawn
        /// from the full grid of roomTileCountX by roomTileCountY tiles. A tile is accepted when
        /// its obstacle grid value is 0 and its world position is more than 40 units from each of
        /// the four door boundaries. If all 50 draws fail, no shrine is placed and only a log line
        /// is written.
        /// </summary>
        void GenerateHardEnemiesDungeonRoom(GameObject shrinePrefab, DungeonRoom roomWithHardestEnemies)
        {
            int tries = 0;
            int chosenTileIndex = -1;
            int tileCountX = Constants.GetInt("roomTileCountX");
            int tileCountY = Constants.GetInt("roomTileCountY");
            while (tries < 50 && chosenTileIndex == -1)
            {
                int tileIndex = UnityEngine.Random.Range(0, tileCountX * tileCountY);
                // TranslateTileToPosition gives a position local to the room, so the room's world
                // position is added before measuring the distance to the door boundaries in world
                // space.
                Vector2 worldPos = roomWithHardestEnemies.TranslateTileToPosition(tileIndex) + (Vector2)roomWithHardestEnemies.transform.position;
                if (roomWithHardestEnemies.obstaclesGrid[tileIndex] == 0 && Vector2.Distance(worldPos, roomWithHardestEnemies.roomDoorsBoundaries[0].transform.position) > 40f
                    && Vector2.Distance(worldPos, roomWithHardestEnemies.roomDoorsBoundaries[1].transform.position) > 40f
                    && Vector2.Distance(worldPos, roomWithHardestEnemies.roomDoorsBoundaries[2].transform.position) > 40f
                    && Vector2.Distance(worldPos, roomWithHardestEnemies.roomDoorsBoundaries[3].transform.position) > 40f)
                {
                    chosenTileIndex = tileIndex;
                }
                tries++;
            }
            if (chosenTileIndex != -1)
            {
                // The shrine is parented to the room and placed with the local tile position. The
                // room's name gets a _Shrine suffix.
                GameObject shrineSpawned = Instantiate(shrinePrefab, roomWithHardestEnemies.transform);
                shrineSpawned.transform.localPosition = roomWithHardestEnemies.TranslateTileToPosition(chosenTileIndex);
                roomWithHardestEnemies.name += "_Shrine";
            }
            else
            {
                Debug.Log("NotSpaceForSpecialShrine " + roomWithHardestEnemies.roomInfo.name);
            }
            
        }

        /// <summary>
        /// Replaces any existing dungeon with a new root object named Dungeon, moved into the scene
        /// named Dungeon, which must be loaded for the move to work. The DungeonManager added to it
        /// becomes this generator's dungeonManager. It is set up as a normal dungeon of the given
        /// culture and floor, with an empty room list, before Init.
        /// </summary>
        public GameObject CreateDungeonParent(ItemMaster.Culture culture, int floor)
        {
            if (DungeonManager.Instance)
            {
                Destroy(DungeonManager.Instance.gameObject);
            }
            GameObject dungeonGameObject = new GameObject("Dungeon");
            Scene scene = SceneManager.GetSceneByName("Dungeon");
            SceneManager.MoveGameObjectToScene(dungeonGameObject, scene);
            dungeonManager = dungeonGameObject.AddComponent<DungeonManager>();

            dungeonManager.SetDungeonAsNormal(culture, floor);
            dungeonManager.dungeonRooms = new List<DungeonRoom>();
            dungeonManager.Init();

            return dungeonGameObject;
        }

        /// <summary>
        /// Same as CreateDungeonParent, except the manager is set up as an intermediate dungeon
        /// that records the intermediate culture and floor alongside the main ones.
        /// </summary>
        public GameObject CreateIntermediateDungeonParent(ItemMaster.Culture culture, int floor, ItemMaster.Culture intermediateCulture, int intermediateFloor)
        {
            
                if (DungeonManager.Instance)
            {
                Destroy(DungeonManager.Instance.gameObject);
            }
            GameObject dungeonGameObject = new GameObject("Dungeon");
            Scene scene = SceneManager.GetSceneByName("Dungeon");
            SceneManager.MoveGameObjectToScene(dungeonGameObject, scene);
            dungeonManager = dungeonGameObject.AddComponent<DungeonManager>();

            dungeonManager.SetDungeonAsIntermediate(culture, floor, intermediateCulture, intermediateFloor);
            dungeonManager.dungeonRooms = new List<DungeonRoom>();
            dungeonManager.Init();

            return dungeonGameObject;
        }

        /// <summary>
        /// Picks a random side with no cave connection and swaps that side's door for a next level
        /// door. The index order is 0 north, 1 south, 2 west, 3 east, matching roomDoors. A room
        /// connected only east and south yields the candidates 2 and 0. The returned index becomes
        /// the next floor's entry side.
        /// </summary>
        int AddNextLevelDoor(CaveRoomUnit caveRoomUnit, DungeonRoom roomInstance, int floor, GameObject nextLevelDoorPrefab)
        {
            // add next level door
            List<int> validDoors = new List<int>();
            if (caveRoomUnit.connectedEast == null) validDoors.Add(3);
            if (caveRoomUnit.connectedWest == null) validDoors.Add(2);
            if (caveRoomUnit.connectedSouth == null) validDoors.Add(1);
            if (caveRoomUnit.connectedNorth == null) validDoors.Add(0);
            int chosenIndex = validDoors.GetRandom();
            DungeonDoor door = roomInstance.roomDoors[chosenIndex];
            NextLevelDoor nextLevelDoor = Instantiate(nextLevelDoorPrefab).GetComponent<NextLevelDoor>();
            roomInstance.ReplaceSpecialDoor(nextLevelDoor.gameObject, door);
            nextLevelDoor.doorRoom = roomInstance;
            nextLevelDoor.Init(floor, roomInstance);
            return chosenIndex;
        }

        /// <summary>
        /// Links a secret room to a room. The secret room gets a rope initialised with both rooms,
        /// and the room gets an advisor. The advisor is initialised only when the room's first
        /// spawn pack holds Holes tiles, and it then gets the index of a random one of them.
        /// </summary>
        void AddSecretRoom(DungeonRoom room, DungeonRoom secretRoom, GameObject ropePrefab, GameObject secretRoomAdvisorPrefab)
        {
            room.secretRoom = secretRoom;
            secretRoom.isSecret = true;
            GameObject secretRope = Instantiate(ropePrefab, secretRoom.transform);
            DungeonRoomSecretRope roomSecretRope = secretRope.GetComponent<DungeonRoomSecretRope>();
            roomSecretRope.Init(secretRoom, room);

            GameObject advisor = Instantiate(secretRoomAdvisorPrefab, room.transform);
            DungeonRoomSecretAdvisor roomSecretAdvisor = advisor.GetComponent<DungeonRoomSecretAdvisor>();
            List<DungeonRoomInfo.TileSpawn> secretTileSpawns = null;
            if (room.roomInfo.obstaclesSpawnPacks.Count > 0)
            {
                secretTileSpawns = room.roomInfo.obstaclesSpawnPacks[0].spawns.FindAll(x => x.tile == DungeonRoomInfo.DungeonTile.Holes);
            }
            if (secretTileSpawns != null && secretTileSpawns.Count > 0)
            {
                roomSecretAdvisor.Init(room, secretRoom, secretTileSpawns.GetRandom().index);
            }
        }

        /// <summary>
        /// Instantiates a room under the dungeon root and places it at its grid coordinates times
        /// the room size, so with size (20, 12) grid cell (2, 1) lands at (40, 12). Test rooms turn
        /// off mimics and clear canContainChampion on the layout itself before InitializeRoom.
        /// Normal rooms have all their doors disabled after it. Every room is added to the
        /// manager's room list.
        /// </summary>
        void AddSingleDungeonRoom(GameObject roomPrefab, ItemMaster.Culture culture, int floor, GameObject generatedDungeon, out DungeonRoom instanceRoom, DungeonRoomInfo roomInfo, int x, int y, bool isTest)
        {
            GameObject roomSpawned = Instantiate(roomPrefab);
            roomSpawned.transform.SetParent(generatedDungeon.transform);
            instanceRoom = roomSpawned.GetComponent<DungeonRoom>();
            roomSpawned.transform.position =
                new Vector2(instanceRoom.size.x * x, instanceRoom.size.y * y);
            if (isTest)
            {
                instanceRoom.canContainMimics = false;
                roomInfo.canContainChampion = false;
            }
            instanceRoom.InitializeRoom(roomInfo);
            if (!isTest)
            {
                instanceRoom.DisableAllDoors();
            }
            instanceRoom.x = x;
            instanceRoom.y = y;
            dungeonManager.dungeonRooms.Add(instanceRoom);
        }

        /// <summary>
        /// Gives every existing door the close effect prefab and, where the door has an Animator,
        /// the animator controller. Null door slots are skipped.
        /// </summary>
        static void PlaceRoomDoors(DungeonRoom instanceRoom, RuntimeAnimatorController doorAnimator, GameObject closeDoorEffect)
        {
            //place doors
            foreach (var door in instanceRoom.roomDoors)
            {
                if (door != null)
                {
                    // add correct animator
                    door.closedPatriclesPrefab = closeDoorEffect;
                    var doorAnimatorComponent = door.GetComponent<Animator>();
                    if (doorAnimatorComponent != null)
                    {
                        doorAnimatorComponent.runtimeAnimatorController = doorAnimator;
                    }
                }

            }
        }

        /// <summary>
        /// Places the boss room one room height above the given room. If the boss prefab has an
        /// enter door prefab, that door replaces the room's north door: it is parented beside the
        /// north door at local height 165, linked to the boss room and to the boss room's south
        /// door, and the old north door object is destroyed. Without an enter door prefab, the two
        /// rooms are joined by a plain south connection. Either way the room is marked as an end
        /// room and the manager records the boss room.
        /// </summary>
        DungeonBossRoom AddBossRoom(DungeonRoom room, GameObject bossRoom, GameObject generatedDungeon,  int x, int y, int floor, bool isTest)
        {
            DungeonBossRoom bossRoomInstance = Instantiate(bossRoom).GetComponent<DungeonBossRoom>();
            bossRoomInstance.transform.SetParent(generatedDungeon.transform);
            bossRoomInstance.x = x;
            bossRoomInstance.y = y;

            {
                Vector3 pos = room.transform.position;
                pos.y += room.size.y;
                bossRoomInstance.transform.position = pos;

                if (bossRoomInstance.enterRoomPrefab)
                {
                    DungeonBossRoomEnterDoor bossRoomEnterDoor = Instantiate(bossRoomInstance.enterRoomPrefab).GetComponent<DungeonBossRoomEnterDoor>();

                    dungeonManager.dungeonBoosEnterDoor = bossRoomEnterDoor;

                    bossRoomEnterDoor.bossRoom = bossRoomInstance;
                    bossRoomEnterDoor.transform.SetParent(room.GetNorthDoor().transform.parent);
                    bossRoomEnterDoor.transform.localPosition = new Vector3(0f, 165f, 0f);
                    bossRoomEnterDoor.doorRoom = room;
                    room.ReplaceSpecialDoor(bossRoomEnterDoor.gameObject, room.GetNorthDoor());
                    bossRoomInstance.bossRoomEnterDoor = bossRoomEnterDoor;
                    

                    Destroy(room.GetNorthDoor().gameObject);

                    // destination room set
                    var destroomDoorInfo = bossRoomInstance.GetSouthDoor();
                    bossRoomEnterDoor.previousRoom = room;
                    bossRoomEnterDoor.destinationRoom = bossRoomInstance;
                    destroomDoorInfo.destinationRoom = room;
                    bossRoomEnterDoor.bossRoomDoor = destroomDoorInfo.gameObject;

                    bossRoomEnterDoor.Boss = bossRoomInstance.Boss;

                    // change layer to avoid boss chasing player
                    room.roomDoorsBoundaries[0].gameObject.layer = LayerMask.NameToLayer("EnemyBoundary");

                    // Adjust the land distance for the north.
                    Vector3 destPos = bossRoomEnterDoor.playerEnterDestinyRoomPoint.position;
                    // The landing height is two tiles above the boss room's south door, keeping
                    // the original point's x and z. With a tileSize of 16, that is 32 units above
                    // the door.
                    bossRoomEnterDoor.playerEnterDestinyRoomPoint.position =
                        new Vector3(destPos.x, destroomDoorInfo.transform.position.y + (Constants.GetFloat("tileSize") * 2), destPos.z);
                }
                else
                {
                    ConnectRoomsByDirection(bossRoomInstance, room, -Vector2.up);
                }
            }

            room.isEnd = true;
            dungeonManager.bossRoom = bossRoomInstance;
            bossRoomInstance.RoomPlaced(floor, 1);
            return bossRoomInstance;
        }

        /// <summary>
        /// Only the four unit directions do anything, compared with Unity's approximate Vector2
        /// equality; any other vector leaves the rooms unconnected. Only roomA's connect method is
        /// called here.
        /// </summary>
        void ConnectRoomsByDirection(DungeonRoom roomA, DungeonRoom roomB, Vector2 direction)
        {
            if (direction == Vector2.right)
                roomA.ConnectEastRoom(roomB);
            if (direction == Vector2.left)
                roomA.ConnectWestRoom(roomB);
            if (direction == Vector2.up)
                roomA.ConnectNorthRoom(roomB);
            if (direction == Vector2.down)
                roomA.ConnectSouthRoom(roomB);
        }

        /// <summary>
        /// Collects the layouts of built rooms exactly one cell away horizontally or vertically.
        /// For (2, 3) these are (1, 3), (3, 3), (2, 2) and (2, 4); diagonals and farther rooms are
        /// ignored. Because &amp;&amp; binds tighter than ||, the condition splits into the two
        /// axis cases.
        /// </summary>
        List<DungeonRoomInfo> GetContiguousRooms(int x, int y, List<DungeonRoom> roomsGenerated)
        {
            List<DungeonRoomInfo> contiguousRooms = new List<DungeonRoomInfo>();
            for (int j = 0; j < roomsGenerated.Count; j++)
            {
                DungeonRoom roomGenerated = roomsGenerated[j];
                if (((roomGenerated.x + 1 == x) || (roomGenerated.x - 1 == x)) && roomGenerated.y == y
                    || ((roomGenerated.y + 1 == y) || (roomGenerated.y - 1 == y)) && roomGenerated.x == x)
                {
                    contiguousRooms.Add(roomGenerated.roomInfo);
                }
            }

            return contiguousRooms;
        }

        /// <summary>
        /// Makes a weighted random pick among layouts that have every requested door and are not in
        /// ignore. A draw in [0, weightSum] is reduced by each weight in order until it reaches 0
        /// or less: weights 1 and 3 with a draw of 2.5 give 1.5, then -1.5, which picks the second
        /// layout. The picked layout's weight is then multiplied by 0.001 on the info object,
        /// making repeats unlikely in later picks. With no eligible layout it logs and returns
        /// null.
        /// </summary>
        DungeonRoomInfo GetRandomRoom(List<DungeonRoomInfo> rooms, List<DungeonRoomInfo.Doors> desiredDoorIndex, Dictionary<string, int> roomNames, List<DungeonRoomInfo> ignore = null)
        {
            List<DungeonRoomInfo> eligibleRooms = new List<DungeonRoomInfo>();
            float weightSum = 0;
            for (int i = 0; i < rooms.Count; i++)
            {
                bool valid = true;
                for (int j = 0; j < desiredDoorIndex.Count; j++)
                {
                    if (rooms[i].availableDoors.IndexOf(desiredDoorIndex[j]) == -1)
                    {
                        valid = false;
                    }
                }
                if (valid)
                {
                    if (ignore == null || (ignore != null && !ignore.Contains(rooms[i])))
                    {
                        weightSum += rooms[i].weight;
                        eligibleRooms.Add(rooms[i]);
                    }
                }
            }
            // If every eligible weight is 0, the draw is 0 and the first eligible layout is taken,
            // since 0 - 0 <= 0.
            float chosenRoomNumber = UnityEngine.Random.Range(0f, weightSum);
            DungeonRoomInfo chosen = null;
            for (int i = 0; i < eligibleRooms.Count; i++)
            {
                chosen = eligibleRooms[i];
                chosenRoomNumber -= chosen.weight;
                if (chosenRoomNumber <= 0)
                {
                    break;
                }
            }
            if (chosen != null)
            {
                chosen.weight *= 0.001f;
                // add room info name to used names
                if (roomNames.ContainsKey(chosen.name))
                    Debug.LogError("REPEATED ROOM");

                // The name dictionary only feeds the repeat log; a repeated name is logged but
                // still returned, and the dictionary never filters candidates.
                roomNames[chosen.name] = 1;
            }
            else
            {
                Debug.LogError("ROOM NOT FOUND");
            }
            return chosen;
        }

        /// <summary>
        /// Single-door variant. It maps index 0 to North, 1 to South, 2 to West and 3 to East (the
        /// same order as roomDoors), keeps layouts offering that door, and does the same weighted
        /// pick, but halves the chosen weight instead.
        /// </summary>
        DungeonRoomInfo GetRandomRoom(List<DungeonRoomInfo> rooms, int desiredDoorIndex)
        {
            DungeonRoomInfo.Doors doorDirection = DungeonRoomInfo.Doors.North;
            switch (desiredDoorIndex)
            {
                case 0:
                    doorDirection = DungeonRoomInfo.Doors.North;
                    break;
                case 1:
                    doorDirection = DungeonRoomInfo.Doors.South;
                    break;
                case 2:
                    doorDirection = DungeonRoomInfo.Doors.West;
                    break;
                case 3:
                    doorDirection = DungeonRoomInfo.Doors.East;
                    break;
            }
            List<DungeonRoomInfo> eligibleRooms = new List<DungeonRoomInfo>();
            float weightSum = 0;
            for (int i = 0; i < rooms.Count; i++)
            {
                if (rooms[i].availableDoors.IndexOf(doorDirection) != -1)
                {
                    weightSum += rooms[i].weight;
                    eligibleRooms.Add(rooms[i]);
                }
            }
            float chosenRoomNumber = UnityEngine.Random.Range(0f, weightSum);
            DungeonRoomInfo chosen = null;
            for (int i = 0; i < eligibleRooms.Count; i++)
            {
                chosen = eligibleRooms[i];
                chosenRoomNumber -= chosen.weight;
                if (chosenRoomNumber <= 0)
                {
                    break;
                }
            }
            chosen.weight *= 0.5f;
            return chosen;
        }

        /// <summary>
        /// For each door index with a destination, the neighbour's facing door is found through
        /// GetComplementaryDoorIndex, so the corrupted room's north door (0) gives the neighbour's
        /// south door (1). That door gets the corrupted animator and a portal effect child with
        /// zero local position and rotation.
        /// </summary>
        void PlaceCorruptedRoomDoors(DungeonRoom corruptedRoom, GameObject corruptedDoorPrefab, RuntimeAnimatorController corruptedDoorAnimator)
        {
            // add corruption portals
            if (corruptedRoom != null)
            {
                for (int i = 0; i < corruptedRoom.roomDoors.Count; i++)
                {
                    DungeonDoor corruptedRoomDoor = corruptedRoom.roomDoors[i];
                    if (corruptedRoomDoor && corruptedRoomDoor.destinationRoom != null)
                    {
                        DungeonDoor destRoomDoor = corruptedRoomDoor.destinationRoom.roomDoors[GetComplementaryDoorIndex(i)];
                        destRoomDoor.GetComponent<Animator>().runtimeAnimatorController = corruptedDoorAnimator;
                        var effect = Instantiate(corruptedDoorPrefab, destRoomDoor.transform);
                        effect.transform.localEulerAngles = Vector3.zero;
                        effect.transform.localPosition = Vector3.zero;
                    }
                }
            }
        }

        /// <summary>
        /// The total counts the Chest components found in the scene plus every generated room's
        /// roomChests entries, and writes the sum to the manager.
        /// </summary>
        void UpdateChestCount(List<DungeonRoom> rooms)
        {
            int chestCount = GameObject.FindObjectsOfType<Chest>().Length;
            for (int i = 0; i < rooms.Count; i++)
            {
                DungeonRoom room = rooms[i];
                chestCount += room.roomChests.Count;
            }
            DungeonManager.Instance.chestCount = chestCount;
        }

        /// <summary>
        /// Computes dimensions in grid cells, from the cave when one is given and otherwise from
        /// the spread of room coordinates. The four thresholds hold minimum x, minimum y, maximum x
        /// and maximum y, so rooms at (0, 0) and (3, 1) give (3, 1). The minimap is loaded only
        /// when the HUD has one.
        /// </summary>
        void UpdateMinimapOnGeneratedDungeon(CaveGenerator cave, List<DungeonRoom> rooms)
        {
            // calculate dimensions of generated dungeon in tile count
            Vector2 dim = Vector2.zero;
            if (cave != null)
            {
                dim = cave.size;
            }
            else
            {
                float normalThreshold = float.MaxValue;
                float horizontalThreshold = float.MaxValue;
                float verticalThreshold = float.MinValue;
                float hugeThreshold = float.MinValue;
                for (int j = 0; j < rooms.Count; j++)
                {
                    DungeonRoom room = rooms[j];

                    if (room.x < normalThreshold) normalThreshold = room.x;
                    if (room.y < horizontalThreshold) horizontalThreshold = room.y;

                    if (room.x > verticalThreshold) verticalThreshold = room.x;
                    if (room.y > hugeThreshold) hugeThreshold = room.y;
                }
                dim.x = verticalThreshold - normalThreshold;
                dim.y = hugeThreshold - horizontalThreshold;
            }

            if(HUDManager.Instance.minimap!=null)
                HUDManager.Instance.minimap.LoadDungeonGraphics(dim, rooms);

        }

        /// <summary>
        /// Maps a door index to the opposite side in the order 0 north, 1 south, 2 west, 3 east, so
        /// 0 pairs with 1 and 2 with 3. Any other value returns -1.
        /// </summary>
        static int GetComplementaryDoorIndex(int index)
        {
            int otherIndex = -1;
            switch (index)
            {
                case 0:
                    otherIndex = 1;
                    break;
                case 1:
                    otherIndex = 0;
                    break;
                case 2:
                    otherIndex = 3;
                    break;
                case 3:
                    otherIndex = 2;
                    break;
            }
            return otherIndex;
        }

        /// <summary>
        /// Spawns the utility camp unlock object from dungeon_common as a child of the manager's
        /// initial room and then calls Reset on its transform. It needs initialDungeonRoom to be
        /// set.
        /// </summary>
        void SpawnSpecialUnlockAtInit()
        {
            BundleHandle commonBundle = ResourceController.GetBundle("dungeon_common");
            GameObject unlockPrefab = commonBundle.LoadAssetContaining<GameObject>("DungeonGeneration/Obstacles/Common/UnlockUtilityCamp");

            GameObject rockObject = Instantiate(unlockPrefab, DungeonManager.Instance.initialDungeonRoom.transform);
            rockObject.transform.Reset();
        }

        /// <summary>
        /// The list is created even when the argument is null, so any later lookup sees an empty
        /// list rather than null. Null databases are never added.
        /// </summary>
        public void AddDatabase(DungeonRoomDatabase database)
        {
            if (roomDatabases == null)
            {
                roomDatabases = new List<DungeonRoomDatabase>();
            }
            if (database == null) return;
            roomDatabases.Add(database);
        }

        public void AddSpecialDatabase(SpecialRoomDatabase database)
        {
            if (specialRoomDatabases == null)
            {
                specialRoomDatabases = new List<SpecialRoomDatabase>();
            }
            if (database == null) return;
            specialRoomDatabases.Add(database);
        }

        /// <summary>
        /// Returns the first special layout whose name equals the given ID, searching the databases
        /// in the order they were added, or null when none matches. AddSpecialDatabase must have
        /// been called at least once first.
        /// </summary>
        DungeonRoomInfo GetSpecialRoomInfo(string name)
        {
            for (int j = 0; j < specialRoomDatabases.Count; j++)
            {
                DungeonRoomInfo oRoom = specialRoomDatabases[j].specialRooms.Find(x => x.name == name);
                if (oRoom != null)
                {
                    return oRoom;
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match name lookup, over the normal layout databases.
        /// </summary>
        DungeonRoomInfo GetRoomInfo(string name)
        {
            for (int j = 0; j < roomDatabases.Count; j++)
            {
                DungeonRoomInfo oRoom = roomDatabases[j].rooms.Find(x => x.name == name);
                if (oRoom != null)
                {
                    return oRoom;
                }
            }
            return null;
        }

        /// <summary>
        /// Concatenates each database's layouts for the culture and floor, skipping databases that
        /// return null.
        /// </summary>
        List<DungeonRoomInfo> GetRoomsByCultureAndLevel(ItemMaster.Culture culture, int floor)
        {
            List<DungeonRoomInfo> rooms = new List<DungeonRoomInfo>();
            for (int j = 0; j < roomDatabases.Count; j++)
            {
                List<DungeonRoomInfo> databaseRooms = roomDatabases[j].GetRoomsByCultureAndLevel(culture, floor);
                if (databaseRooms != null)
                {
                    rooms.AddRange(databaseRooms);
                }
            }
            return rooms;
        }

        /// <summary>
        /// For each requested name, gathers the matching layouts from every database through
        /// AddRangeUnique, ignoring culture and floor.
        /// </summary>
        List<DungeonRoomInfo> GetRooms(string[] v)
        {
            List<DungeonRoomInfo> rooms = new List<DungeonRoomInfo>();
            for (int j = 0; j < v.Length; j++)
            {
                for (int k = 0; k < roomDatabases.Count; k++)
                {
                    rooms.AddRangeUnique(roomDatabases[k].rooms.FindAll(x => x.name == v[j]));
                }
            }
            return rooms;
        }

        /// <summary>
        /// Loads the common enemy and obstacle bundles in sequence, each finishing before the next
        /// starts.
        /// </summary>
        IEnumerator LoadCommonResources()
        {
            yield return (this.StartCoroutine(EnemiesPrefabRegister.LoadCommonBundle()));
            yield return (this.StartCoroutine(ObstaclePrefabRegister.LoadCommonBundle()));
        }

        /// <summary>
        /// Loads all enemy bundles, then the detail and obstacle bundles of one culture, in
        /// sequence.
        /// </summary>
        IEnumerator LoadResources(ItemMaster.Culture culture)
        {
            yield return (this.StartCoroutine(EnemiesPrefabRegister.LoadAllBundles()));
            yield return (this.StartCoroutine(DetailsPrefabRegister.LoadBundle(culture)));
            yield return (this.StartCoroutine(ObstaclePrefabRegister.LoadBundle(culture)));
        }

        /// <summary>
        /// Starts up to three async Resources loads (culture music, corrupted culture music,
        /// general dungeon sounds) before waiting on any of them, so they load in parallel. Every
        /// loaded prefab is instantiated under the dungeon manager. A culture with an empty path,
        /// such as Merchant, requests nothing; an error is logged only when that culture's enum
        /// value is above 0 and below Unknown.
        /// </summary>
        IEnumerator LoadSounds(ItemMaster.Culture culture, ItemMaster.Culture corruptedCulture=ItemMaster.Culture.Merchant)
        {
            ResourceRequest cultureMusicReq=null;
            ResourceRequest corruptedCultureMusicReq = null;
            ResourceRequest generalDungeonSoundReq = null;
            string path=string.Empty;

            path = GetSoundPathByCulture(culture);
            if (!string.IsNullOrEmpty(path))
            {
                cultureMusicReq = Resources.LoadAsync<GameObject>(path);
            }
            path = GetSoundPathByCulture(corruptedCulture);
            if (!string.IsNullOrEmpty(path))
            {
                corruptedCultureMusicReq = Resources.LoadAsync<GameObject>(path);
            }
            path = "Sounds/Dungeon/Sounds - GeneralDungeons";
            if (!string.IsNullOrEmpty(path))
            {
                generalDungeonSoundReq = Resources.LoadAsync<GameObject>(path);
            }
           

            if (cultureMusicReq != null)
            {
                yield return cultureMusicReq;
                if (cultureMusicReq.asset)
                {
                    GameObject sound = Instantiate((GameObject)cultureMusicReq.asset);
                    sound.transform.SetParent(dungeonManager.transform);
                }
                else
                {
                    // If the culture prefab request returns no asset, a second request uses path,
                    // which at this point holds the general dungeon sounds path.
                    ResourceRequest fallbackSoundReq = Resources.LoadAsync<GameObject>(path);
                    if (fallbackSoundReq != null)
                    {
                        yield return fallbackSoundReq;
                        if (fallbackSoundReq.asset)
                        {
                            GameObject sound = Instantiate((GameObject)fallbackSoundReq.asset);
                            sound.transform.SetParent(dungeonManager.transform);
                        }
                    }
                }
            }
            else if (culture > 0 && culture < ItemMaster.Culture.Unknown)
            {
                Debug.LogErrorFormat("Cannot load sounds for culture {0}", culture.ToString());
            }
            if (corruptedCultureMusicReq != null)
            {
                yield return corruptedCultureMusicReq;
                if (corruptedCultureMusicReq.asset)
                {
                    GameObject sound = Instantiate((GameObject)corruptedCultureMusicReq.asset);
                    sound.transform.SetParent(dungeonManager.transform);
                }
            }
            else
            if (corruptedCulture > 0 && corruptedCulture < ItemMaster.Culture.Unknown)
            {
                Debug.LogErrorFormat("Cannot load sounds for culture {0}", culture.ToString());
            }
            if (generalDungeonSoundReq != null)
            {
                yield return generalDungeonSoundReq;
                if (generalDungeonSoundReq.asset)
                {
                    GameObject sound = Instantiate((GameObject)generalDungeonSoundReq.asset);
                    sound.transform.SetParent(dungeonManager.transform);
                }
            }
            yield return null;
        }

        /// <summary>
        /// Returns the sound prefab path for each culture. Merchant, Developer and any unlisted
        /// culture return an empty string, which LoadSounds treats as nothing to load.
        /// </summary>
        string GetSoundPathByCulture(ItemMaster.Culture culture)
        {
            switch (culture)
            {
                case ItemMaster.Culture.Merchant:
                    return string.Empty;
                case ItemMaster.Culture.Golem:
                    return "Sounds/Dungeon/Sounds - GolemDungeon";
                case ItemMaster.Culture.Forest:
                    return "Sounds/Dungeon/Sounds - ForestDungeon";
                case ItemMaster.Culture.Desert:
                    return "Sounds/Dungeon/Sounds - DesertDungeon";
                case ItemMaster.Culture.Tech:
                    return "Sounds/Dungeon/Sounds - TeslaDungeon";
                case ItemMaster.Culture.Unknown:
                    return "Sounds/Dungeon/Sounds - UnknownDungeon";
                case ItemMaster.Culture.Wanderer:
                    return "Sounds/Dungeon/Sounds - Wanderer";
                case ItemMaster.Culture.Developer:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Waits for Unity to unload unused assets, then forces a garbage collection, then clears
        /// the room generator when both a manager and a generator exist.
        /// </summary>
        IEnumerator FreeResources()
        {
            yield return Resources.UnloadUnusedAssets();
            System.GC.Collect();

            if (dungeonManager && dungeonManager.roomGenerator)
            {
                dungeonManager.roomGenerator.Clear();
            }
        }


        /// <summary>
        /// Digs the floor graph. The initial room blocks the side given by lastDoorDirectionIndex
        /// (0 north, 1 south, 2 west, 3 east), and -1 picks a side at random. A FixedStepsMiner
        /// initialised with minPathLength runs first, then the extra-miner phase follows. Finally
        /// every room is registered and the first room is marked as initial.
        /// </summary>
        CaveGenerator GenerateCave(int lastDoorDirectionIndex, int roomNumber, int minPathLength, float probRandomPos = 0f, int miners = 5, int maxCommonMiners = 200, int iterations = 100)
        {
            // The miner cap is a static on CommonRoomMiner, so it applies to every common miner
            // and stays in effect until the next call sets it.
            CommonRoomMiner.maxCommonMiners = maxCommonMiners;
            CaveGenerator cave = new CaveGenerator();
            cave.Init();

            SingleCaveRoom room = new SingleCaveRoom();
            if (lastDoorDirectionIndex == -1)
            {
                lastDoorDirectionIndex = UnityEngine.Random.Range(0, 4);
            }
            // block doors in the opposite direction you came from
            switch (lastDoorDirectionIndex)
            {
                case 0:
                    room.units[0].blockedNorth = true;
                    break;
                case 1:
                    room.units[0].blockedSouth = true;
                    break;
                case 2:
                    room.units[0].blockedWest = true;
                    break;
                case 3:
                    room.units[0].blockedEast = true;
                    break;
            }
            // A room's pathFromInit holds the grid positions from the initial room to that room,
            // starting with the initial room itself. Later steps compare path lengths to find far
            // rooms.
            room.pathFromInit = new List<Vector2> { room.position };
            cave.AddRoom(room);

            FixedStepsMiner minner = new FixedStepsMiner();
            minner.Init(minPathLength);
            cave.AddMiner(minner);

            cave.areMinersAlive = true;
            // This first loop has no iteration cap and ends only when the cave reports that its
            // miners are dead.
            while (cave.areMinersAlive)
            {
                cave.IterateMinners();
            }

            List<Miner> extraMiners = new List<Miner>();

            // Each extra common miner starts where CreateMiner puts it. With chance probRandomPos
            // it moves to the position of a random existing room instead, so a probRandomPos of
            // 0.25 moves about one miner in four.
            for (int i = 0; i < miners; i++)
            {
                CommonRoomMiner extraMiner = new CommonRoomMiner();

                extraMiners.Add(cave.CreateMiner(extraMiner));

                if (UnityEngine.Random.value < probRandomPos)
                {
                    extraMiner.currentPosition = cave.rooms.GetRandom().position;
                }
            }

            cave.areMinersAlive = true;
            int remainingIterations = iterations;
            // The second phase stops at the first of three conditions: the room count reaches
            // roomNumber, all miners are dead, or the iterations run out (100 by default). Running
            // out logs an error but keeps the rooms dug so far.
            while (cave.rooms.Count < roomNumber && cave.areMinersAlive && remainingIterations > 0)
            {
                cave.IterateMinners();
                remainingIterations--;
            }

            if (remainingIterations <= 0)
            {
                Debug.LogError("BAAD THINGS ARE HAPPENING GENERIC");
            }
            cave.KillAllMiners();

            for (int i = 0; i < cave.rooms.Count; i++)
            {
                CaveRoom cRoom = cave.rooms[i];
                // Every dug room is registered before any mark is set, so any room except the
                // initial one can later take a chest, secret or onsen role.
                roomRegistry.AddRoom(cRoom);
            }

            roomRegistry.MarkRoomAs(room, initialID);

            return cave;

        }

        /// <summary>
        /// Adds or marks the special rooms. The end room is added first, because the onsen rooms
        /// are placed along its path. Secret and chest rooms are marked last, so they can only take
        /// rooms left unmarked. The miniboss step and chest floor ranges are one-based
        /// (floorNumber = floor + 1); the secret-room floors from ResetFloorStats are floor indexes.
        /// </summary>
        void PostProcessCave(DungeonGenerationData data, int floor, CaveGenerator cave)
        {
            CaveRoom lastCaveRoom = null;
            // add the special rooms if needed
            int floorNumber = floor + 1;

            // boss or next level room
            if (data.floors[floor].hasBoss)
            {
                // A boss floor ends in the boss room, and none of the miniboss, shopper or next
                // level options apply.
                lastCaveRoom = AddBossCaveRoom(cave);
            }
            else
            {
                // With a minibossFloorStep of 3, floor indexes 2 and 5 (floor numbers 3 and 6) get
                // the miniboss. A step of 1 means every floor.
                if (data.hasMinibossRoom
                    && (data.minibossFloorStep == 1 || floorNumber % data.minibossFloorStep == 0))
                {

                    if (data.hasWandererShopperRoom)
                    {
                        // When a shopper is placed on a miniboss floor, it goes first, using a
                        // free run of 2 cells, and the miniboss room is then attached to the
                        // shopper room.
                        lastCaveRoom = AddWandererShopperRoom(cave, 2);
                    }
                    lastCaveRoom = AddMinibossRoom(cave, lastCaveRoom);
                }
                else if (data.hasWandererMinibossRoom
                    && (data.wandererMinibossFloorStep == 1 || floorNumber % data.wandererMinibossFloorStep == 0))
                {

                    if (data.hasWandererShopperRoom)
                    {
                        lastCaveRoom = AddWandererShopperRoom(cave, 2);
                    }
                    lastCaveRoom = AddWandererMinibossRoom(cave, lastCaveRoom);
                }
                else if (data.hasWandererShopperRoom)
                {
                    lastCaveRoom = AddWandererShopperRoom(cave);
                }
                else
                {
                    lastCaveRoom = AddNextLevelRoom(cave);
                }
            }

            if (data.hasCrazyPeteRoom)
            {
                AddCrazyPeteRoom(cave);
            }

            if (data.hasWandererHologramRoom)
            {
                AddWandererHologramRoom(cave);
            }

            // Onsen rooms are marked only when an end room exists, because their positions come
            // from that room's path from the initial room.
            if (lastCaveRoom != null)
            {
                if (data.hasWandererOnsenRoom)
                {
                    GenerateWandererOnsenRoom(cave, lastCaveRoom);
                }
                if (data.hasOnsenRoom)
                {
                    GenerateCaveOnsenRoom(cave, lastCaveRoom);
                }
            }

            // Each secret role is marked only on its own chosen floor index, on a room whose
            // GetMinLinearDistanceTo value is at least 2.
            if (floor == data.DungeonToHomeRoomFloor)
            {
                GenerateSecretRoom(cave, dungeonToHomeID, 2);
            }

            if (floor == data.WavesRoomFloor)
            {
                GenerateSecretRoom(cave, wavesID, 2);
            }

            if (floor == data.AbandonedItemsRoomFloor)
            {
                GenerateSecretRoom(cave, abandonedItemsID, 2);
            }

            if (floor == data.WandererNestRoomFloor)
            {
                GenerateSecretRoom(cave, wandererNestID, 2);
            }

            if (floor == data.CorruptedRoomFloor)
            {
                GenerateSecretRoom(cave, corruptedID, 2);
            }

            // spawn chests

            if (data.hasChestRooms
                && floorNumber >= data.chestFloors.x
                && floorNumber <= data.chestFloors.y)
            {
                // The chest floor bounds are inclusive floor numbers, so chestFloors (2, 4) covers
                // floor indexes 1 to 3.
                GenerateChestRooms(cave, data.floors[floor].minChestRoomCount, data.floors[floor].maxChestRoomCount);
            }

            // spawn timeed chests
            if (data.hasTimedChestRooms
                && floorNumber >= data.timedChestFloors.x
                && floorNumber <= data.timedChestFloors.y)
            {
                GenerateTimedChestRooms(cave, data.maxTimedChestRoomsPerFloor);
            }
        }

        /// <summary>
        /// Takes the first unmarked room, in registry order, whose GetMinLinearDistanceTo value is
        /// at least distance, and marks it with id. No random choice is made. If no room qualifies,
        /// nothing is marked and null is returned.
        /// </summary>
        CaveRoom GenerateSecretRoom(CaveGenerator cave, string id, int distance)
        {
            CaveRoom secretRoom = null;

            // add secret rooms

            List<CaveRoom> notMarkedRooms = roomRegistry.GetNotMarkedRooms(x => roomRegistry.GetMinLinearDistanceTo(x) >= distance);

            if (notMarkedRooms.Count > 0)
            {
                secretRoom = notMarkedRooms[0];
                roomRegistry.MarkRoomAs(secretRoom, id);
            }

            return secretRoom;
        }

        /// <summary>
        /// Attaches a new one-unit room to a random unmarked room that has a side which is neither
        /// blocked, connected nor occupied in the grid. Candidates are drawn at random and removed
        /// until one fits, and clearing the list then ends the loop. The new room's path extends
        /// the neighbour's path, and the room is added to the cave and registry and marked. If no
        /// candidate fits, the returned room was never added to the cave.
        /// </summary>
        CaveRoom AddWandererHologramRoom(CaveGenerator cave)
        {
            SingleCaveRoom wandererHologramRoomRoom = new SingleCaveRoom();
            List<Vector2> validPositions = new List<Vector2>();

            List<CaveRoom> notMarkedRooms = roomRegistry.GetRooms();

            while (notMarkedRooms.Count > 0)
            {
                CaveRoom roomToConnect = notMarkedRooms.GetRandom();

                notMarkedRooms.Remove(roomToConnect);

                if (roomRegistry.IsRoomMarked(roomToConnect)) continue;

                validPositions.Clear();

                CaveRoomUnit caveRoomUnit = roomToConnect.units[0];
                // Offsets are grid steps: (1, 0) east, (0, 1) north, (0, -1) south, (-1, 0) west.
                // Only the candidate's first unit is checked.
                if (!caveRoomUnit.blockedEast && caveRoomUnit.connectedEast == null) validPositions.Add(new Vector2(1, 0));
                if (!caveRoomUnit.blockedNorth && caveRoomUnit.connectedNorth == null) validPositions.Add(new Vector2(0, 1));
                if (!caveRoomUnit.blockedSouth && caveRoomUnit.connectedSouth == null) validPositions.Add(new Vector2(0, -1));
                if (!caveRoomUnit.blockedWest && caveRoomUnit.connectedWest == null) validPositions.Add(new Vector2(-1, 0));

                // Drops offsets whose target cell already holds a room unit, so the new room never
                // overlaps another one.
                validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));

                if (validPositions.Count > 0)
                {
                    Vector2 newRoomOffset = validPositions.GetRandom();

                    caveRoomUnit.Connect(newRoomOffset, roomToConnect);
                    wandererHologramRoomRoom.units[0].Connect(-newRoomOffset, roomToConnect);

                    wandererHologramRoomRoom.position = roomToConnect.position + newRoomOffset;

                    wandererHologramRoomRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
                    wandererHologramRoomRoom.pathFromInit.Add(wandererHologramRoomRoom.position);
                    cave.AddRoom(wandererHologramRoomRoom);
                    roomRegistry.AddRoom(wandererHologramRoomRoom);
                    roomRegistry.MarkRoomAs(wandererHologramRoomRoom, wandererHologramID);
                    notMarkedRooms.Clear();
                }

            }

            return wandererHologramRoomRoom;

        }

        /// <summary>
        /// Same placement as the hologram room, but marked with the crazy pete ID.
        /// </summary>
        CaveRoom AddCrazyPeteRoom(CaveGenerator cave)
        {
            SingleCaveRoom crazyPeteRoom = new SingleCaveRoom();
            List<Vector2> validPositions = new List<Vector2>();

            List<CaveRoom> notMarkedRooms = roomRegistry.GetRooms();

            while (notMarkedRooms.Count > 0)
            {
                CaveRoom roomToConnect = notMarkedRooms.GetRandom();

                notMarkedRooms.Remove(roomToConnect);

                if (roomRegistry.IsRoomMarked(roomToConnect)) continue;

                validPositions.Clear();

                CaveRoomUnit caveRoomUnit = roomToConnect.units[0];
                if (!caveRoomUnit.blockedEast && caveRoomUnit.connectedEast == null) validPositions.Add(new Vector2(1, 0));
                if (!caveRoomUnit.blockedNorth && caveRoomUnit.connectedNorth == null) validPositions.Add(new Vector2(0, 1));
                if (!caveRoomUnit.blockedSouth && caveRoomUnit.connectedSouth == null) validPositions.Add(new Vector2(0, -1));
                if (!caveRoomUnit.blockedWest && caveRoomUnit.connectedWest == null) validPositions.Add(new Vector2(-1, 0));

                validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));

                if (validPositions.Count > 0)
                {
                    Vector2 newRoomOffset = validPositions.GetRandom();

                    caveRoomUnit.Connect(newRoomOffset, roomToConnect);
                    crazyPeteRoom.units[0].Connect(-newRoomOffset, roomToConnect);

                    crazyPeteRoom.position = roomToConnect.position + newRoomOffset;

                    crazyPeteRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
                    crazyPeteRoom.pathFromInit.Add(crazyPeteRoom.position);
                    cave.AddRoom(crazyPeteRoom);
                    roomRegistry.AddRoom(crazyPeteRoom);
                    roomRegistry.MarkRoomAs(crazyPeteRoom, crazyPeteID);
                    notMarkedRooms.Clear();
                }

            }

            return crazyPeteRoom;
        }

        /// <summary>
        /// The count is drawn with an exclusive maximum, so a maximum of 3 gives 0 to 2 rooms. Each
        /// pick is a random unmarked room whose GetMinLinearDistanceTo value for the chest role is
        /// more than 1. The loop stops early when the pick is null.
        /// </summary>
        List<CaveRoom> GenerateTimedChestRooms(CaveGenerator cave, int maxTimedChestRoomsPerFloor)
        {
            List<CaveRoom> chestRooms = new List<CaveRoom>();
            int numChestRooms = UnityEngine.Random.Range(0, maxTimedChestRoomsPerFloor);

            List<CaveRoom> eligibleRooms = roomRegistry.GetNotMarkedRooms(x => x.pathFromInit.Count > 2 && x.GetConnectedCount() == 2);
            for (int i = 0; i < numChestRooms; i++)
            {
                CaveRoom caveRoom = roomRegistry.GetNotMarkedRooms(x => roomRegistry.GetMinLinearDistanceTo(x, chestID) > 1).GetRandom();
                if (caveRoom == null) break;
                roomRegistry.MarkRoomAs(caveRoom, timedChestID);
                eligibleRooms.Remove(caveRoom);
                chestRooms.Add(caveRoom);
            }

            return chestRooms;
        }

        /// <summary>
        /// Marks between minChestRoomCount and maxChestRoomCount - 1 random unmarked rooms as chest
        /// rooms, because the int Range excludes the maximum. It stops early when no room is
        /// returned.
        /// </summary>
        List<CaveRoom> GenerateChestRooms(CaveGenerator cave, int minChestRoomCount, int maxChestRoomCount)
        {
            List<CaveRoom> chestRooms = new List<CaveRoom>();
            int numChestRooms = UnityEngine.Random.Range(minChestRoomCount, maxChestRoomCount);
            for (int i = 0; i < numChestRooms; i++)
            {
                CaveRoom caveRoom = roomRegistry.GetNotMarkedRooms().GetRandom();
                if (caveRoom == null) break;
                roomRegistry.MarkRoomAs(caveRoom, chestID);
                chestRooms.Add(caveRoom);
                
            }
            return chestRooms;
        }

        /// <summary>
        /// Marks an existing room on the end room's path as the wanderer onsen, at index max(2,
        /// ceil(n / 2)) of a path with n entries: n = 7 gives 4 and n = 3 gives 2. The path needs
        /// at least 3 entries. The room is found through the cave's unit map at that grid position.
        /// </summary>
        CaveRoom GenerateWandererOnsenRoom(CaveGenerator cave, CaveRoom lastCaveRooom)
        {
            CaveRoom onsenPathRoom = null;

            Vector2 positionToCopy = (lastCaveRooom).pathFromInit[Mathf.Max(2, Mathf.CeilToInt((lastCaveRooom).pathFromInit.Count / 2f))];
            onsenPathRoom = cave.usedRoomUnits[positionToCopy].room;

            Debug.LogFormat("GenerateWandererOnsen - Path=[{0}]", string.Join(", ", lastCaveRooom.pathFromInit.ConvertAll(x => string.Format("({0}, {1})", x.x, x.y)).ToArray()));
            Debug.LogFormat("GenerateWandererOnsen - Selected={0}", string.Format("({0}, {1})", positionToCopy.x, positionToCopy.y));

            roomRegistry.MarkRoomAs(onsenPathRoom, wandererOnsenID);

            return onsenPathRoom;
        }

        /// <summary>
        /// Marks the onsen on the end room's path at index min(2, ceil(n / 2)): n = 7 gives 2,
        /// placing the onsen two steps from the initial room, and n = 2 gives 1. The path needs at
        /// least 2 entries.
        /// </summary>
        CaveRoom GenerateCaveOnsenRoom(CaveGenerator cave, CaveRoom bossCaveRoom)
        {
            CaveRoom onsenPathRoom = null;

            Vector2 positionToCopy = (bossCaveRoom).pathFromInit[Mathf.Min(2, Mathf.CeilToInt((bossCaveRoom).pathFromInit.Count / 2f))];
            onsenPathRoom = cave.usedRoomUnits[positionToCopy].room;

            roomRegistry.MarkRoomAs(onsenPathRoom, onsenID);

            return onsenPathRoom;
        }

        /// <summary>
        /// Adds the shopper room next to a far room. When expandableCount is above 1, it asks for a
        /// far room with a free run of that many cells and puts the shopper on the run's first
        /// cell; a two-cell run means the cell beyond the shopper was free when searched, which
        /// leaves space for the miniboss attached next. Otherwise it uses any free side of the
        /// furthest expandable room. If no room is found, the returned room is not in the cave.
        /// </summary>
        CaveRoom AddWandererShopperRoom(CaveGenerator cave, int expandableCount = 1)
        {
            SingleCaveRoom shopRoom = new SingleCaveRoom();
            List<Vector2> validPositions = new List<Vector2>();
            List<Vector2> expandableCaveRooms = new List<Vector2>();


            // add some rooms in the path
            CaveRoom roomToConnect;
            if (expandableCount > 1)
            {
                roomToConnect = GetFurthestExpandableRoomPath(cave, expandableCount, expandableCaveRooms);
            }
            else
            {
                roomToConnect = GetFurthestExpandableRoom(cave);
            }
            if (roomToConnect != null)
            {
                if (expandableCaveRooms.Count == 0)
                {
                    roomToConnect.GetAvailableConnectionOffsets(validPositions);

                    validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));
                }
                else
                {
                    validPositions.Add(expandableCaveRooms[0] - roomToConnect.position);
                }

                Vector2 newRoomOffset = validPositions.GetRandom();

                CaveRoomUnit caveRoomUnit = roomToConnect.units[0];
                caveRoomUnit.Connect(newRoomOffset, roomToConnect);
                shopRoom.units[0].Connect(-newRoomOffset, roomToConnect);

                shopRoom.position = roomToConnect.position + newRoomOffset;

                shopRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
                shopRoom.pathFromInit.Add(shopRoom.position);
                cave.AddRoom(shopRoom);
                roomRegistry.AddRoom(shopRoom);
                roomRegistry.MarkRoomAs(shopRoom, wandererShopperID);
            }
            return shopRoom;
        }
        /// <summary>
        /// Attaches the miniboss room on a random free side of the furthest expandable room,
        /// extends that room's path, and registers and marks the new room.
        /// </summary>
        CaveRoom AddMinibossRoom(CaveGenerator cave)
        {
            SingleCaveRoom minibossRoom = new SingleCaveRoom();
            List<Vector2> validPositions = new List<Vector2>();

            // add some rooms in the path
            CaveRoom roomToConnect = GetFurthestExpandableRoom(cave);

            roomToConnect.GetAvailableConnectionOffsets(validPositions);

            validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));

            Vector2 newRoomOffset = validPositions.GetRandom();

            CaveRoomUnit caveRoomUnit = roomToConnect.units[0];
            caveRoomUnit.Connect(newRoomOffset, roomToConnect);
            minibossRoom.units[0].Connect(-newRoomOffset, roomToConnect);

            minibossRoom.position = roomToConnect.position + newRoomOffset;

            minibossRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
            minibossRoom.pathFromInit.Add(minibossRoom.position);
            cave.AddRoom(minibossRoom);
            roomRegistry.AddRoom(minibossRoom);
            roomRegistry.MarkRoomAs(minibossRoom, minibossID);
            return minibossRoom;
        }

        /// <summary>
        /// Attaches the miniboss room to the given room, usually the shopper room. With no room
        /// given, it goes on the furthest expandable room.
        /// </summary>
        CaveRoom AddMinibossRoom(CaveGenerator cave, CaveRoom roomToConnect)
        {
            if (roomToConnect == null) return AddMinibossRoom(cave);

            SingleCaveRoom minibossRoom = new SingleCaveRoom();
            List<Vector2> validPositions = new List<Vector2>();

            // add some rooms in the path

            CaveRoomUnit caveRoomUnit = roomToConnect.units[0];
            roomToConnect.GetAvailableConnectionOffsets(validPositions);

            validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));

            Vector2 newRoomOffset = validPositions.GetRandom();

            caveRoomUnit = roomToConnect.units[0];
            caveRoomUnit.Connect(newRoomOffset, roomToConnect);
            minibossRoom.units[0].Connect(-newRoomOffset, roomToConnect);

            minibossRoom.position = roomToConnect.position + newRoomOffset;

            minibossRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
            minibossRoom.pathFromInit.Add(minibossRoom.position);
            cave.AddRoom(minibossRoom);
            roomRegistry.AddRoom(minibossRoom);
            roomRegistry.MarkRoomAs(minibossRoom, minibossID);
            return minibossRoom;
        }

        /// <summary>
        /// Like AddMinibossRoom, but marked with the wanderer miniboss ID, and it falls back to the
        /// furthest expandable room when no room is given.
        /// </summary>
        CaveRoom AddWandererMinibossRoom(CaveGenerator cave, CaveRoom roomToConnect)
        {
            SingleCaveRoom wandererMinibossRoom = new SingleCaveRoom();
            List<Vector2> validPositions = new List<Vector2>();

            // add some rooms in the path

            if (roomToConnect == null)
            {
                roomToConnect = GetFurthestExpandableRoom(cave);
            }

            CaveRoomUnit caveRoomUnit = roomToConnect.units[0];
            roomToConnect.GetAvailableConnectionOffsets(validPositions);

            validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));

            Vector2 newRoomOffset = validPositions.GetRandom();

            caveRoomUnit = roomToConnect.units[0];
            caveRoomUnit.Connect(newRoomOffset, roomToConnect);
            wandererMinibossRoom.units[0].Connect(-newRoomOffset, roomToConnect);

            wandererMinibossRoom.position = roomToConnect.position + newRoomOffset;

            wandererMinibossRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
            wandererMinibossRoom.pathFromInit.Add(wandererMinibossRoom.position);
            cave.AddRoom(wandererMinibossRoom);
            roomRegistry.AddRoom(wandererMinibossRoom);
            roomRegistry.MarkRoomAs(wandererMinibossRoom, wandererMinibossID);
            return wandererMinibossRoom;
        }

        /// <summary>
        /// Sorts the rooms with fewer than 4 connections by path length, longest first, and returns
        /// the first one with a free, unoccupied side. If none has one, the last candidate tried is
        /// returned, and null is returned only when there are no candidates.
        /// </summary>
        CaveRoom GetFurthestExpandableRoom(CaveGenerator cave)
        {
            List<Vector2> validPositions = new List<Vector2>();
            // add some rooms in the path
            CaveRoom roomToConnect = null;
            List<CaveRoom> furthestRooms = null;

            furthestRooms = roomRegistry.GetRooms(x=>x.GetConnectedCount() < 4);
            furthestRooms.Sort((x, y) => y.pathFromInit.Count.CompareTo(x.pathFromInit.Count));
            
            for (int i = 0; i < furthestRooms.Count && validPositions.Count == 0; i++)
            {
                roomToConnect = furthestRooms[i];

                validPositions.Clear();

                roomToConnect.GetAvailableConnectionOffsets(validPositions);

                validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));
            }

            return roomToConnect;
        }

        /// <summary>
        /// Uses the same ordering as GetFurthestExpandableRoom, but for each free side of each
        /// candidate a recursive search tries to collect desiredLenght free cells starting from
        /// that side. The first search that reaches the full length stops both loops, its cells go
        /// to positions, and the candidate is returned. Without a full-length result, null is
        /// returned and positions stays unchanged.
        /// </summary>
        CaveRoom GetFurthestExpandableRoomPath(CaveGenerator cave, int desiredLenght, List<Vector2> positions)
        {
            List<Vector2> validPositions = new List<Vector2>();
            List<CaveRoom> furthestRooms = roomRegistry.GetRooms(x => x.GetConnectedCount() < 4);
            // add some rooms in the path
            furthestRooms.Sort((x, y) => y.pathFromInit.Count.CompareTo(x.pathFromInit.Count));
            List<Vector2> expandableCaveRooms = new List<Vector2>();

            CaveRoom roomToConnect = null;
            for (int i = 0; i < furthestRooms.Count && expandableCaveRooms.Count < desiredLenght; i++)
            {
                roomToConnect = furthestRooms[i];

                validPositions.Clear();

                roomToConnect.GetAvailableConnectionOffsets(validPositions);

                validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));

                for (int j = 0; j < validPositions.Count && expandableCaveRooms.Count < desiredLenght; j++)
                {
                    expandableCaveRooms.Clear();
                    GetExpandableRoomPathFromPosition(cave, roomToConnect.position + validPositions[j], desiredLenght, expandableCaveRooms);
                }
            }
            if (expandableCaveRooms.Count == desiredLenght)
            {
                positions.AddRange(expandableCaveRooms);
                return roomToConnect;
            }

            return null;
        }
        /// <summary>
        /// Depth-first fill. A free cell is appended while the list is under the limit, then the
        /// four neighbours are tried starting from a random direction and rotating through right,
        /// up, down and left. Cells already in the cave end a branch, and once the list holds
        /// length cells every further call returns at once. For length 2, the second cell is always
        /// a neighbour of the first.
        /// </summary>
        void GetExpandableRoomPathFromPosition(CaveGenerator cave, Vector2 position, int length, List<Vector2> validPositions)
        {
            if (cave.usedRoomUnits.ContainsKey(position)) return;
            
            if (validPositions.Count == length) return;

            validPositions.Add(position);

            int r = UnityEngine.Random.Range(0, 4);
            for (int i = 0; i < 4; r = (r + 1) % 4, i++)
            {
                switch (r)
                {
                    case 0:
                        GetExpandableRoomPathFromPosition(cave, position + Vector2.right, length, validPositions);
                        break;
                    case 1:
                        GetExpandableRoomPathFromPosition(cave, position + Vector2.up, length, validPositions);
                        break;
                    case 2:
                        GetExpandableRoomPathFromPosition(cave, position + Vector2.down, length, validPositions);
                        break;
                    case 3:
                        GetExpandableRoomPathFromPosition(cave, position + Vector2.left, length, validPositions);
                        break;
                    default:
                        break;
                }

            }

        }

        /// <summary>
        /// Attaches the next level room on a random free side of the furthest expandable room,
        /// extends that room's path, and registers and marks the new room.
        /// </summary>
        CaveRoom AddNextLevelRoom(CaveGenerator cave)
        {
            SingleCaveRoom nextLevelRoom = new SingleCaveRoom();
            List<Vector2> validPositions = new List<Vector2>();

            // add some rooms in the path
            CaveRoom roomToConnect = GetFurthestExpandableRoom(cave);

            roomToConnect.GetAvailableConnectionOffsets(validPositions);

            validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));

            Vector2 newRoomOffset = validPositions.GetRandom();

            CaveRoomUnit caveRoomUnit = roomToConnect.units[0];
            caveRoomUnit.Connect(newRoomOffset, roomToConnect);
            nextLevelRoom.units[0].Connect(-newRoomOffset, roomToConnect);

            nextLevelRoom.position = roomToConnect.position + newRoomOffset;

            nextLevelRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
            nextLevelRoom.pathFromInit.Add(nextLevelRoom.position);
            cave.AddRoom(nextLevelRoom);
            roomRegistry.AddRoom(nextLevelRoom);
            roomRegistry.MarkRoomAs(nextLevelRoom, nextLevelID);
            return nextLevelRoom;
        }

        /// <summary>
        /// Same placement, but on the given room. A null room defers to the overload above.
        /// </summary>
        CaveRoom AddNextLevelRoom(CaveGenerator cave, CaveRoom roomToConnect)
        {
            if (roomToConnect == null) return AddNextLevelRoom(cave);

            SingleCaveRoom nextLevelRoom = new SingleCaveRoom();
            List<Vector2> validPositions = new List<Vector2>();
            // add some rooms in the path

            CaveRoomUnit caveRoomUnit = roomToConnect.units[0];
            roomToConnect.GetAvailableConnectionOffsets(validPositions);

            validPositions.RemoveAll(x => cave.usedRoomUnits.ContainsKey(x + roomToConnect.position));

            Vector2 newRoomOffset = validPositions.GetRandom();

            caveRoomUnit = roomToConnect.units[0];
            caveRoomUnit.Connect(newRoomOffset, roomToConnect);
            nextLevelRoom.units[0].Connect(-newRoomOffset, roomToConnect);

            nextLevelRoom.position = roomToConnect.position + newRoomOffset;

            nextLevelRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
            nextLevelRoom.pathFromInit.Add(nextLevelRoom.position);

            cave.AddRoom(nextLevelRoom);
            roomRegistry.AddRoom(nextLevelRoom);
            roomRegistry.MarkRoomAs(nextLevelRoom, nextLevelID);
            return nextLevelRoom;
        }

        /// <summary>
        /// Puts the boss room directly north of a room, trying three ways in order. First it tries
        /// a random room that can connect north, lies no lower than the initial room, is at least
        /// bossRoomSeparationFromInit path entries long and has space above. Failing that, the cave
        /// is flipped around the initial position and the same test repeats with the original
        /// initialY. Last, the highest room that can connect north is taken and plain rooms are
        /// stacked above it until the boss fits.
        /// </summary>
        CaveRoom AddBossCaveRoom(CaveGenerator cave)
        {
            BossCaveRoom bossCaveRoom = new BossCaveRoom();
            CaveRoom roomToConnect = null;

            Vector2 initialPosition = roomRegistry.GetFirstRoomMarkedAs(initialID).position;
            float initialY = initialPosition.y;

            List<CaveRoom> eligibleCandidates = null;

            // Try to get a room that can connect to the north so the boss room is placed above the rest of the dungeon.
            eligibleCandidates = roomRegistry.GetRooms(x => x.CanConnectNorth() && x.position.y >= initialY && x.pathFromInit.Count >= bossRoomSeparationFromInit && cave.CanPlaceRoomAt(bossCaveRoom, new Vector2(x.position.x, x.position.y + 1)));

            roomToConnect = eligibleCandidates.GetRandom();

            if (roomToConnect == null)
            {
                // if not, flip the cave to check again for any room that can connect to the north
                cave.Flip(initialPosition);
                eligibleCandidates = roomRegistry.GetRooms(x => x.CanConnectNorth() && x.position.y >= initialY && x.pathFromInit.Count >= bossRoomSeparationFromInit && cave.CanPlaceRoomAt(bossCaveRoom, new Vector2(x.position.x, x.position.y + 1)));

                roomToConnect = eligibleCandidates.GetRandom();

            }
            if (roomToConnect == null)
            {
                // pick the highest room that can connect to the north and
                // stack rooms above it until the boss room can be placed
                eligibleCandidates = roomRegistry.GetRooms(x => x.CanConnectNorth() && x.position.y >= initialY);
               
                for (int i = 0; i < eligibleCandidates.Count; i++)
                {
                    CaveRoom candidate = eligibleCandidates[i];

                    if (roomToConnect == null)
                    {
                        roomToConnect = candidate;
                    } else
                    {
                        if (candidate.position.y > roomToConnect.position.y) {
                            roomToConnect = candidate;
                        }
                    }
                }

                Vector2 tempPosition = roomToConnect.position;
                tempPosition.y++;
                // Stacking example: a highest room with 3 path entries gets rooms at y + 1 and y +
                // 2 (entries 4 and 5), and once the boss fits at y + 3 the loop stops. Stacked
                // rooms are registered but left unmarked, so later steps may give them roles.
                while (roomToConnect.pathFromInit.Count < bossRoomSeparationFromInit || !cave.CanPlaceRoomAt(bossCaveRoom, tempPosition))
                {
                    // create room above room to connect
                    var tempRoom = new SingleCaveRoom();
                    tempRoom.position = tempPosition;
                    tempRoom.units[0].connectedSouth = roomToConnect;
                    roomToConnect.units[0].connectedNorth = tempRoom;

                    tempRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
                    tempRoom.pathFromInit.Add(tempPosition);

                    cave.AddRoom(tempRoom);
                    roomRegistry.AddRoom(tempRoom);
                    tempPosition.y++;
                    roomToConnect = tempRoom;
                }
            }

            if (roomToConnect != null)
            {
                bossCaveRoom.position = roomToConnect.position + Vector2.up;

                bossCaveRoom.pathFromInit = new List<Vector2>(roomToConnect.pathFromInit);
                bossCaveRoom.pathFromInit.Add(bossCaveRoom.position);

                // The boss room's unit at local (0, 0) is the one joined to the room below.
                CaveRoomUnit unit = bossCaveRoom.units.Find(x => x.localPos.x == 0 && x.localPos.y == 0);

                unit.connectedSouth = roomToConnect;
                roomToConnect.units[0].connectedNorth = bossCaveRoom;

                cave.AddRoom(bossCaveRoom);
                roomRegistry.AddRoom(bossCaveRoom);
                roomRegistry.MarkRoomAs(bossCaveRoom, bossID);
            }
            return bossCaveRoom;
        }

        /// <summary>
        /// Cave drawn by OnDrawGizmos in the editor when it is set.
        /// </summary>
        public CaveGenerator testCave;

        /// <summary>
        /// Editor gizmos for testCave. Each unit is drawn as a 16 by 9 wire box at its grid
        /// position scaled by that size. Connected sides get solid door boxes and blocked sides get
        /// wire boxes, 8 to the side or 4.5 above or below the centre. Each room's pathFromInit is
        /// drawn as connected lines. The room ID lookup reads roomRegistry, so a registry must
        /// exist.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (testCave == null) return;

            var roomSize = new Vector3(16f, 9f);
            var doorSize = new Vector3(4, 3f);

            for (int i = 0; i < testCave.rooms.Count; i++)
            {
                CaveRoom room = testCave.rooms[i];

                Vector3 roomPos = room.position;
                roomPos.x *= roomSize.x;
                roomPos.y *= roomSize.y;

                for (int j = 0; j < room.units.Count; j++)
                {
                    CaveRoomUnit caveRoomUnit = room.units[j];

                    Vector3 unitPos = roomPos;
                    unitPos.x += caveRoomUnit.localPos.x * roomSize.x;
                    unitPos.y += caveRoomUnit.localPos.y * roomSize.y;

                    Gizmos.DrawWireCube(unitPos, roomSize);

                    if (caveRoomUnit.connectedEast != null) Gizmos.DrawCube(new Vector3(unitPos.x + 8, unitPos.y), doorSize);
                    if (caveRoomUnit.connectedNorth != null) Gizmos.DrawCube(new Vector3(unitPos.x, unitPos.y + 4.5f), doorSize);
                    if (caveRoomUnit.connectedSouth != null) Gizmos.DrawCube(new Vector3(unitPos.x, unitPos.y - 4.5f), doorSize);
                    if (caveRoomUnit.connectedWest != null) Gizmos.DrawCube(new Vector3(unitPos.x - 8, unitPos.y), doorSize);

                    if (caveRoomUnit.blockedEast) Gizmos.DrawWireCube(new Vector3(unitPos.x + 8, unitPos.y), doorSize);
                    if (caveRoomUnit.blockedNorth) Gizmos.DrawWireCube(new Vector3(unitPos.x, unitPos.y + 4.5f), doorSize);
                    if (caveRoomUnit.blockedSouth) Gizmos.DrawWireCube(new Vector3(unitPos.x, unitPos.y - 4.5f), doorSize);
                    if (caveRoomUnit.blockedWest) Gizmos.DrawWireCube(new Vector3(unitPos.x - 8, unitPos.y), doorSize);

                }


                string roomID = roomRegistry.GetRoomId(room);
                if (!string.IsNullOrEmpty(roomID))
                {
                    var tmp = roomPos;
                    tmp.y += roomSize.y * 0.25f;
                }


                if (room.pathFromInit.Count > 0)
                {
                    Vector2 p = room.pathFromInit[0];
                    p.x *= roomSize.x;
                    p.y *= roomSize.y;
                    for (int k = 1; k < room.pathFromInit.Count; k++)
                    {
                        Vector2 t = room.pathFromInit[k];
                        t.x *= roomSize.x;
                        t.y *= roomSize.y;

                        Gizmos.DrawLine(p, t);

                        p = t;
                    }

                }
            }
        }
    }
}
