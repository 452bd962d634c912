/*
 * Builds one dungeon floor in the "Dungeon" scene in one of three ways: laying out a new random
 * floor, instancing a prebuilt dungeon prefab, or rebuilding a floor from a save. For a random
 * floor, the static GenerateDungeon loads bundles and spawns a culture-specific generator prefab.
 * GenerateDungeonCoroutine then grows a grid of CaveRooms with CaveGenerator miners and picks cave
 * rooms for special roles by connection count or distance. It turns each cave room into a
 * DungeonRoom from roomDatabase and links it to neighbours that are already built. The static
 * floorGenerationSaveInfo carries rolled special-room floors and the exit door side from one floor
 * to the next, and roomDatabase is cached across generations. Every path finishes with sounds, the
 * navigation map, the minimap and the OnGeneratedDungeon event, and a generator that generated its
 * floor destroys its own GameObject.
 */
using EvsaLin;
using Moonlighter;
using Moonlighter.DungeonGeneration;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using EvsaLin.Platforms;
using System.Text;
using Sirenix.OdinInspector;
using DG.Tweening;
using Moonlighter.DLC;

/// <summary>
/// Lives on culture- and floor-specific generator prefabs whose inspector fields hold door, boss,
/// rope and effect prefabs. One instance drives one floor, after which it is destroyed.
/// </summary>
public class DungeonGenerator : MonoBehaviour
{
    /// <summary>
    /// Handlers get the floor culture and the corrupted room's culture, with Merchant standing for
    /// no corrupted room. Each returns a coroutine that GenerateSounds runs to completion before
    /// starting the next.
    /// </summary>
    public delegate IEnumerator GenerateSoundsDelegate(ItemMaster.Culture culture, ItemMaster.Culture corruptedCulture);
    /// <summary>
    /// Raised once a floor is finished in all three paths. The prefab path delays it through a
    /// timed callback, and the random path raises it just before the generator destroys itself.
    /// </summary>
    public static event Action OnGeneratedDungeon;
    /// <summary>
    /// Handlers are pulled out of the invocation list and run as coroutines one after another, so
    /// each handler sees the work of the ones before it. The random path runs them after minimap
    /// and chest setup; the saved path runs them before the navigation map is generated.
    /// </summary>
    public static event Func<DungeonGenerator, IEnumerator> PostprocessDungeonEvent;
    public static event GenerateSoundsDelegate GenerateSoundsEvent;

    /// <summary>
    /// Static so it outlives each generator and spans the floors of a run. It is rerolled on floor
    /// 0 or in test mode, and replaced by a fresh instance when a saved floor is loaded.
    /// </summary>
    public static FloorGenerationSaveInfo floorGenerationSaveInfo;

    /// <summary>
    /// Loaded from the common bundle the first time it is needed and then kept. LoadFromJSON is
    /// still called before every generation.
    /// </summary>
    public static DungeonRoomDatabase roomDatabase;

    /// <summary>
    /// Floor numbers here are 0, 1 or 2. A value of -1 never equals a generated level, so that room
    /// kind is skipped on every floor of the run.
    /// </summary>
    public class FloorGenerationSaveInfo
    {
        /// <summary>
        /// Side of the next-level door on the floor just built (0 north, 1 south, 2 west, 3 east).
        /// AddNextLevelDoor writes it, and the next floor places its entrance on the complementary
        /// side.
        /// </summary>
        public int lastDoorDirectionIndex;
        public int wavesRoomFloor = -1;
        public int wandererNestRoomFloor = -1;
        public int abandonedItemsFloor = -1;
        public int dungeonToHomeFloor = -1;
        public int crazyPeteRoomFloor = -1;
        /// <summary>
        /// Defaults to 0 rather than -1, but ResetValues always rolls it to 0..2. Every run
        /// therefore has a corrupted room on one floor.
        /// </summary>
        public int corruptedRoomFloor;
        public int specialDungeonRoom = -1;
        public int desertHardEnemiesRoom = -1;

        /// <summary>
        /// Rolls which floors (0..2) of a run hold each optional special room. Every pick is
        /// cleared to -1 first, so a reused instance carries no old picks for rooms not rolled
        /// this time.
        /// </summary>
        public void ResetValues()
        {
            wavesRoomFloor = wandererNestRoomFloor = abandonedItemsFloor = dungeonToHomeFloor = crazyPeteRoomFloor = specialDungeonRoom = desertHardEnemiesRoom = -1;
            // Constants.GetFloat gives the chance of the camp room appearing at all. The integer
            // Range that follows has an exclusive upper bound, so the floor is 0, 1 or 2.
            if (UnityEngine.Random.Range(0f, 1f) < Constants.GetFloat("CrazyPeteRoomProbability"))
            {
                crazyPeteRoomFloor = UnityEngine.Random.Range(0, 3);
            }
            corruptedRoomFloor = UnityEngine.Random.Range(0, 3);
            if (UnityEngine.Random.Range(0f, 1f) < Constants.GetFloat("DungeonSpecialRoomProbability"))
            {
                // Range(0, 2) yields only 0 or 1, so this room never lands on the third floor.
                specialDungeonRoom = UnityEngine.Random.Range(0, 2);
            }
            if (UnityEngine.Random.Range(0f, 1f) < Constants.GetFloat("DesertHardEnemiesRoomProbability"))
            {
                desertHardEnemiesRoom = UnityEngine.Random.Range(0, 3);
            }

            // The second floor is drawn from the two floors other than floor1: a value in 0..1 is
            // shifted up by one when it is not below floor1. With floor1 = 1, a draw of 0 stays 0
            // and a draw of 1 becomes 2.
            int floor1 = UnityEngine.Random.Range(0, 3);
            int floor2 = UnityEngine.Random.Range(0, 2);
            floor2 += floor2 < floor1 ? 0 : 1;
            if (floor2 > 2)
            {
                floor2 = 0;
            }

            // Same skip-over trick across the four secret-room kinds, so index2 never equals
            // index1. With index1 = 2, draws of 0, 1 and 2 give 0, 1 and 3.
            int index1 = UnityEngine.Random.Range(0, 4);
            int index2 = UnityEngine.Random.Range(0, 3);
            index2 += index2 < index1 ? 0 : 1;
            if (floor2 > 3)
            {
                floor2 = 0;
            }

            // Exactly two of the four secret-room kinds get a floor each run; the other two keep
            // the -1 set above, which never matches a level.
            switch (index1)
            {
                case 0:
                    dungeonToHomeFloor = floor1;
                    break;
                case 1:
                    wavesRoomFloor = floor1;
                    break;
                case 2:
                    abandonedItemsFloor = floor1;
                    break;
                case 3:
                    wandererNestRoomFloor = floor1;
                    break;
            }

            switch (index2)
            {
                case 0:
                    dungeonToHomeFloor = floor2;
                    break;
                case 1:
                    wavesRoomFloor = floor2;
                    break;
                case 2:
                    abandonedItemsFloor = floor2;
                    break;
                case 3:
                    wandererNestRoomFloor = floor2;
                    break;
            }
        }
    }

    /// <summary>
    /// Culture and floor of the dungeon to build, normally preset on the generator prefab. level
    /// 0..2 selects room lists, room counts, chest counts, the entrance door prefab and whether a
    /// boss room is built.
    /// </summary>
    public ItemMaster.Culture culture;
    public int level;
    /// <summary>
    /// Read near the end of GenerateDungeonCoroutine to place the unlock object in the entrance
    /// room. It is set by the static GenerateDungeon after the coroutine has already started.
    /// </summary>
    public bool generateUnlockUtility = false;

    [Header("Special")]
    public GameObject guidanceEffect;
    public GameObject wanderer;
    public GameObject testInitialRoom;
    public GameObject ropePrefab;
    public GameObject secretRoomAdvisorPrefab;
    [Header("Prefab")]
    public GameObject dungeonPrefab;
    [Header("Boss")]
    public GameObject bossRoom;
    [Header("FirstLevelDoor")]
    public GameObject firstLevelDoor;
    [Header("LastLevelDoor")]
    public GameObject lastLevelDoor;
    [Header("NextLevelDoor")]
    public GameObject nextLevelDoor;
    [Header("Door animators")]
    public RuntimeAnimatorController doorAnimator;
    public List<RuntimeAnimatorController> corruptedDoorAnimators;
    public GameObject closeDoorEffect;
    [Header("Breakable")]
    public List<BreakableObjectBehaviour.BreakableObjectSkin> skeletonBreakableSkins;

    [HideInInspector]
    public DungeonManager dungeonManager;

    /// <summary>
    /// Rooms built for this floor in creation order. GetContiguousRooms, the shrine search and
    /// corrupted-room detection all walk it.
    /// </summary>
    private List<DungeonRoom> _roomsGenerated = new List<DungeonRoom>();

    private List<List<bool>> occupationGrid;
    private List<DungeonRoom> _roomsNotExpanded;
    /// <summary>
    /// Entrance door side for this floor, using the same 0..3 side numbering as
    /// FloorGenerationSaveInfo.
    /// </summary>
    private int _totalNumberOfRoomsGenerated;
    private int lastDoorDirectionIndex;
    /// <summary>
    /// Set only by the editor context-menu entry. It disables mimics and champions on the rooms it
    /// builds.
    /// </summary>
    private bool _isTest;

    [Header("Corrupted Rooms")]
    public ParticleSystem corruptedEffect;

    private int crazyPeteRoomFloor = -1;
    private int corruptedRoomFloor = -1;
    private int wavesRoomFloor;

    /// <summary>
    /// These point at the database's own DungeonRoomInfo objects. Writing culture to them changes
    /// what every later lookup of the same info sees.
    /// </summary>
    private DungeonRoomInfo healingRoom;
    private DungeonRoomInfo campRoom;
    private DungeonRoomInfo initialRoom;
    private DungeonRoomInfo waveRoom;
    private DungeonRoomInfo sendToHomeRoom;
    private DungeonRoomInfo wandererNestRoom;
    private DungeonRoomInfo abandonedItemsRoom;


    /// <summary>
    /// Cave layout for the random path only. The prefab and saved paths leave it null, which makes
    /// the minimap derive its size from room coordinates instead.
    /// </summary>
    private CaveGenerator cave;

    /// <summary>
    /// Role markers for cave rooms. The build loop compares each cave room to them by reference, so
    /// a room that matches several roles takes the first matching branch.
    /// </summary>
    private CaveRoom bossCaveRoom;
    private CaveRoom initCaveRoom;
    private CaveRoom onsenCaveRoom;
    private CaveRoom homeChestCaveRoom;
    private CaveRoom wavesCaveRoom;
    private CaveRoom wandererNestCaveRoom;
    private CaveRoom abandonedItemsCaveRoom;
    private List<CaveRoom> timedChestCaveRooms;
    private List<CaveRoom> chestCaveRooms;
    private CaveRoom crazyPeteCaveRoom;
    private CaveRoom specialDungeonCaveRoom;
    private CaveRoom corruptedCaveRoom;
    /// <summary>
    /// Cave rooms already given a role. Each later role search skips them, so the order of the
    /// Generate* calls decides which role gets the better candidates.
    /// </summary>
    private List<CaveRoom> usedSpecialCaveRooms = new List<CaveRoom>();

    /// <summary>
    /// Names of room infos already picked by GetRandomRoom, kept only to log an error when a name
    /// is picked twice.
    /// </summary>
    private Dictionary<string, int> roomNames = new Dictionary<string, int>();

    public List<DungeonRoom> GeneratedRooms
    {
        get
        {
            // Returns a copy, so callers cannot add to or remove from the generator's own list.
            return new List<DungeonRoom>(_roomsGenerated);
        }
    }

    public bool IsGeneratingDungeon { get; private set; }

    [ContextMenu("Generate Dungeon")]
    public void GenerateDungeonEditor()
    {
        _isTest = true;
        StartCoroutine(GenerateDungeonCoroutine());
    }

    public static DungeonGenerator GenerateDungeonPrefab(GameObject prefab)
    {
        // Creates a bare GameObject whose DungeonGenerator has no inspector references set. It
        // immediately starts building from the given prefab through the prefab coroutine.
        GameObject go = new GameObject("@PrefabDungeonGenerator", typeof(DungeonGenerator));

        DungeonGenerator generator = go.GetComponent<DungeonGenerator>();
        generator.Init(prefab);

        CameraManager.Instance.nightFilter.UpdateTime();
        return generator;
    }

    public static IEnumerator GenerateDungeon(ItemMaster.Culture culture, int level = 0, bool test = false)
    {
        // On Golem floors 1 and 2 this becomes true only when the saved maximum is one floor
        // lower, meaning the floor is being reached for the first time. It must be computed before
        // the maximum is raised below.
        bool spawnSpecialUnlockAtInit = false;
        if (GameManager.Instance)
        {
            GameSlot slot = GameManager.Instance.currentGameSlot;
            if (culture == ItemMaster.Culture.Golem)
            {
                if ((level == 1 && slot.maxDungeonLevelVisited[(int)culture] == 0) || (level == 2 && slot.maxDungeonLevelVisited[(int)culture] == 1))
                {
                    spawnSpecialUnlockAtInit = true;
                }
            }

            // Records the deepest floor visited for this culture. An Unknown-culture run is always
            // stored as 2 regardless of the floor entered.
            slot.maxDungeonLevelVisited[(int)culture] = Mathf.Max(slot.maxDungeonLevelVisited[(int)culture], level);

            if (culture == ItemMaster.Culture.Unknown)
            {
                slot.maxDungeonLevelVisited[(int)culture] = 2;
            }
        }

        ChestGeneration.RefreshWeightLists();

        AmuletUtility.Instance.MarkToResetAmuletLists();

        EvsaLin.Resources.BundleHandle commonHandle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_common");
        // The common bundle load is started first but awaited only after the culture bundle, so
        // both load at the same time.
        commonHandle.LoadBundleAsync();

        EvsaLin.Resources.BundleHandle handle = null;

        GameObject prefab = null;

        // In test mode nothing is loaded, prefab stays null and no generator is spawned; only the
        // common bundle and database are prepared.
        if (test)
        {

        }
        else
        {
            switch (culture)
            {
                case ItemMaster.Culture.Golem:
                    handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_golem");
                    handle.LoadBundleAsync();
                    yield return handle;
                    // Generator prefabs are looked up by culture and floor suffix, for example
                    // "-1" for the second floor.
                    prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/GolemDungeonGenerator-" + level);
                    break;

                case ItemMaster.Culture.Forest:
                    handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_forest");
                    handle.LoadBundleAsync();
                    yield return handle;
                    prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/ForestDungeonGenerator-" + level);
                    break;

                case ItemMaster.Culture.Desert:
                    handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_desert");
                    handle.LoadBundleAsync();
                    yield return handle;
                    prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/DesertDungeonGenerator-" + level);

                    break;

                case ItemMaster.Culture.Tech:
                    handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_tesla");
                    handle.LoadBundleAsync();
                    yield return handle;
                    prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/TeslaDungeonGenerator-" + level);
                    break;
                case ItemMaster.Culture.Unknown:
                    handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_unknown");
                    handle.LoadBundleAsync();
                    yield return handle;
                    prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/UknownDungeonGenerator-" + level);

                    // An Unknown floor also loads all four culture bundles after its own prefab
                    // has been fetched. Its rooms can come from any culture.
                    handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_golem");
                    handle.LoadBundleAsync();
                    yield return handle;

                    handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_forest");
                    handle.LoadBundleAsync();
                    yield return handle;
                    
                    handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_desert");
                    handle.LoadBundleAsync();
                    yield return handle;
                    
                    handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_tesla");
                    handle.LoadBundleAsync();
                    yield return handle;
                    break;
                default:
                    prefab = null;
                    break;
            }
        }

        yield return commonHandle;

        if (roomDatabase == null)
        {
            roomDatabase = commonHandle.LoadAssetContaining<DungeonRoomDatabase>("DungeonGeneration/DungeonRoomDatabase");
        }

        // Called on every generation, even when the database asset was already cached from an
        // earlier one.
        roomDatabase.LoadFromJSON();

        if (prefab)
        {
            GameObject generatedDungeonPrefab = Instantiate(prefab);
            DungeonGenerator generator = generatedDungeonPrefab.GetComponent<DungeonGenerator>();
            // Only starts coroutines; generation continues over later frames. That is why the
            // scene move and the unlock flag that follow still take effect before the rooms are
            // built.
            generator.GenerateDungeon();

            SceneManager.MoveGameObjectToScene(generatedDungeonPrefab, SceneManager.GetSceneByBuildIndex(SceneUtility.GetBuildIndexByScenePath("Scenes/Dungeon")));

            // The coroutine yields on FreeResources before reading anything else, so the flag set
            // here is already in place when the end of generation checks it.
            if (spawnSpecialUnlockAtInit)
            {
                generator.generateUnlockUtility = true;
            }
        }
    }

    private void GenerateDungeon()
    {
        // A generator prefab with a prebuilt dungeonPrefab is instanced as is. Otherwise Init
        // loads the special room infos and a random floor is grown.
        if (dungeonPrefab)
        {
            StartCoroutine(GeneratePrefabDungeonCoroutine(dungeonPrefab));
        }
        else
        {
            Init();
            StartCoroutine(GenerateDungeonCoroutine());
        }
    }

    public static IEnumerator GenerateSavedDungeon(DungeonSaveInfo info)
    {
        // Mirrors the static GenerateDungeon without the visited-floor bookkeeping or the golem
        // unlock. An Unknown floor here loads only its own bundle.
        ChestGeneration.RefreshWeightLists();

        AmuletUtility.Instance.MarkToResetAmuletLists();

        ItemMaster.Culture culture = info.culture;
        int level = info.floor;
        EvsaLin.Resources.BundleHandle commonHandle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_common");
        commonHandle.LoadBundleAsync();

        EvsaLin.Resources.BundleHandle handle = null;

        GameObject prefab = null;

        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_golem");
                handle.LoadBundleAsync();
                yield return handle;
                prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/GolemDungeonGenerator-" + level);
                break;

            case ItemMaster.Culture.Forest:
                handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_forest");
                handle.LoadBundleAsync();
                yield return handle;
                prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/ForestDungeonGenerator-" + level);
                break;

            case ItemMaster.Culture.Desert:
                handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_desert");
                handle.LoadBundleAsync();
                yield return handle;
                prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/DesertDungeonGenerator-" + level);

                break;

            case ItemMaster.Culture.Tech:
                handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_tesla");
                handle.LoadBundleAsync();
                yield return handle;
                prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/TeslaDungeonGenerator-" + level);
                break;
            case ItemMaster.Culture.Unknown:
                handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_unknown");
                handle.LoadBundleAsync();
                yield return handle;
                prefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/UknownDungeonGenerator-" + level);
                break;
            default:
                prefab = null;
                break;
        }

        yield return commonHandle;

        if (roomDatabase == null)
        {
            roomDatabase = commonHandle.LoadAssetContaining<DungeonRoomDatabase>("DungeonGeneration/DungeonRoomDatabase");
        }

        roomDatabase.LoadFromJSON();

        if (prefab)
        {
            GameObject generatedDungeonPrefab = Instantiate(prefab);
            DungeonGenerator generator = generatedDungeonPrefab.GetComponent<DungeonGenerator>();
            // Hands the save data to the spawned generator, which rebuilds the stored layout
            // instead of rolling a new one.
            generator.Init(info);
            SceneManager.MoveGameObjectToScene(generatedDungeonPrefab, SceneManager.GetSceneByBuildIndex(SceneUtility.GetBuildIndexByScenePath("Scenes/Dungeon")));
        }
    }

    private void Init(DungeonSaveInfo info)
    {
        Init();
        StartCoroutine(GenerateSavedDungeonCoroutine(info));
    }

    /// <summary>
    /// Fetches the fixed special room infos from the database and stamps this floor's culture on
    /// each. Because they are shared objects, the last generator to call Init sets the culture they
    /// report.
    /// </summary>
    public void Init()
    {
        initialRoom = roomDatabase.initRoomInfo;
        healingRoom = roomDatabase.healingRoomInfo;
        campRoom = roomDatabase.campRoomInfo;
        waveRoom = roomDatabase.waveRoomInfo;
        sendToHomeRoom = roomDatabase.sendToHomeRoomInfo;
        wandererNestRoom = roomDatabase.wandererNestRoomInfo;
        abandonedItemsRoom = roomDatabase.abandonedItemsRoomInfo;

        initialRoom.culture = culture;
        healingRoom.culture = culture;
        campRoom.culture = culture;
        waveRoom.culture = culture;
        sendToHomeRoom.culture = culture;
        wandererNestRoom.culture = culture;
        abandonedItemsRoom.culture = culture;
    }

    private void Init(GameObject prefab)
    {
        StartCoroutine(GeneratePrefabDungeonCoroutine(prefab));
    }

    private IEnumerator GenerateDungeonCoroutine()
    {
        // Unloads assets from the previous floor and drops the old DungeonManager before the new
        // one is created for this floor.
        yield return StartCoroutine(FreeResources());
        if (DungeonManager.Instance)
        {
            Destroy(DungeonManager.Instance.gameObject);
        }

        // Special-room floors are rolled only when a run starts or in test mode. Floors 1 and 2
        // reuse the floor-0 rolls, and level 1 or 2 need floorGenerationSaveInfo set by an earlier
        // floor or by a loaded save.
        if (level == 0 || GameManager.Instance.isTest)
        {
            if (floorGenerationSaveInfo == null)
            {
                floorGenerationSaveInfo = new FloorGenerationSaveInfo();
            }
            floorGenerationSaveInfo.ResetValues();
        }

        IsGeneratingDungeon = true;

        DungeonRoom initialInstanceRoom = null;
        List<DungeonRoomInfo> rooms = roomDatabase.GetRoomsByCulture(culture, level);
        // Room layouts whose only obstacle pack contains a Holes tile. They host secret rooms,
        // whose advisor can only be placed on hole tiles.
        List<DungeonRoomInfo> holesOnlyRooms = rooms.FindAll(x => x.obstaclesSpawnPacks.Count == 1 && x.obstaclesSpawnPacks[0].spawns.Find((y) => y.tile == DungeonRoomInfo.DungeonTile.Holes) != null);
        List<DungeonRoomInfo> timedChestRooms = roomDatabase.GetTimedChestRoomsByCulture(culture, level);
        List<DungeonRoomInfo> chestRooms = roomDatabase.GetChestRoomsByCulture(culture, level);
        List<DungeonRoomInfo> corruptedRooms = roomDatabase.GetCorruptedRooms(culture);
        DungeonRoomInfo specialDungeonRoom = roomDatabase.GetSpecialDungeonRoom(culture);
        // Maps each cave room to its built DungeonRoom, so a new room can link to neighbours that
        // were already instanced.
        Dictionary<CaveRoom, DungeonRoom> caveRoomToDungeonRoom = new Dictionary<CaveRoom, DungeonRoom>();

        _roomsGenerated = new List<DungeonRoom>();

        GameObject generatedDungeon = new GameObject("Dungeon");
        Scene dungeonScene = SceneManager.GetSceneByName("Dungeon");
        SceneManager.MoveGameObjectToScene(generatedDungeon, dungeonScene);
        dungeonManager = generatedDungeon.AddComponent<DungeonManager>();
        dungeonManager.skeletonBreakableSkins = skeletonBreakableSkins;
        dungeonManager.dungeonRooms = new List<DungeonRoom>();
        dungeonManager.SetDungeonAsNormal(culture, level);
        dungeonManager.Init();
        dungeonManager.wandererPrefab = wanderer;
        dungeonManager.guidancePrefab = guidanceEffect;

        // The constants are 2D arrays with one row per culture, indexed by the culture enum's
        // value.
        dungeonManager.SetBreakableProbs(
            Constants.GetString2DArray("breakableObjectsDrop")[(int)culture], Constants.GetFloat2DArray("breakableObjectsDropProbabilities")[(int)culture]);
        dungeonManager.SetSkeletonBreakableProbs(
            Constants.GetString2DArray("skeletonBreakableObjectsDrop")[(int)culture], Constants.GetFloat2DArray("skeletonBreakableObjectsDropProbabilities")[(int)culture]);

        IsGeneratingDungeon = true;

        // The first floor enters from the south (1). Later floors enter opposite the previous
        // exit; for example, an exit east (3) gives an entrance west (2).
        if (level == 0)
        {
            lastDoorDirectionIndex = 1;
        }
        else
        {
            lastDoorDirectionIndex = GetComplementaryDoorIndex(floorGenerationSaveInfo.lastDoorDirectionIndex);
        }

        int roomNumber = 20;
        if (level == 0)
        {
            roomNumber = Constants.GetInt("roomsInFloor1");
        }
        else if (level == 1)
        {
            roomNumber = Constants.GetInt("roomsInFloor2");
        }
        else
        {
            roomNumber = Constants.GetInt("roomsInFloor3");
        }

        cave = new CaveGenerator();
        cave.Init();

        List<Miner> commonMiners = new List<Miner>();
        // Five common-room miners dig the floor outward from the entrance room added below.
        for (int i = 0; i < 5; i++)
        {
            commonMiners.Add(cave.CreateMiner(new CommonRoomMiner()));
        }

        // The entrance side is blocked so no neighbour grows there, leaving that wall free for the
        // entrance door.
        initCaveRoom = new SingleCaveRoom();
        switch (lastDoorDirectionIndex)
        {
            case 0:
                initCaveRoom.units[0].blockedNorth = true;
                break;
            case 1:
                initCaveRoom.units[0].blockedSouth = true;
                break;
            case 2:
                initCaveRoom.units[0].blockedWest = true;
                break;
            case 3:
                initCaveRoom.units[0].blockedEast = true;
                break;
        }
        cave.AddRoom(initCaveRoom);

        // Mining stops at the target room count, when no miner is alive, or after 100 steps, so
        // the floor can end up smaller than roomNumber.
        int iteration = 100;
        while (cave.rooms.Count < roomNumber && cave.areMinersAlive && iteration > 0)
        {
            cave.IterateMinners();
            iteration--;
        }
        if (iteration <= 0)
        {
            Debug.LogError("BAAD THINGS ARE HAPPENING GENERIC");
        }
        cave.KillAllMiners();

        // The third floor spawns a boss-room miner and mines again. Other floors attach one extra
        // room that will hold the next-level door.
        if (level == 2)
        {
            cave.CreateMiner(new BossRoomMiner());
            bossCaveRoom = GenerateBossRoomCaveRoom();
        }
        else
        {
            bossCaveRoom = GenerateNextLevelCaveRoom();
        }
        // The entrance room is marked as used so no later role search picks it.
        usedSpecialCaveRooms.Add(initCaveRoom);

        timedChestCaveRooms = new List<CaveRoom>();
        chestCaveRooms = new List<CaveRoom>();

        // The healing room is chosen before any other role so it can take the room halfway along
        // the path to the boss or exit room.
        onsenCaveRoom = GenerateCaveOnsen();

        if (level == floorGenerationSaveInfo.dungeonToHomeFloor)
        {
            homeChestCaveRoom = GenerateHomeChestCaveRoom();
        }

        if (level == floorGenerationSaveInfo.wavesRoomFloor)
        {
            wavesCaveRoom = GenerateWavesCaveRoom();
        }

        if (level == floorGenerationSaveInfo.abandonedItemsFloor)
        {
            abandonedItemsCaveRoom = GenerateAbandonedItemsCaveRoom();
        }

        if (level == floorGenerationSaveInfo.wandererNestRoomFloor)
        {
            wandererNestCaveRoom = GenerateWandererCaveRoom();
        }

        // Timed-chest and camp rooms are picked on every floor. The secret-room kinds above are
        // picked only on the floors rolled for them.
        timedChestCaveRooms = GenerateTimedChestCaveRooms();
        crazyPeteCaveRoom = GenerateCrazyPeteCaveRoom();

        if (level == floorGenerationSaveInfo.specialDungeonRoom && roomDatabase.GetSpecialDungeonRoom(culture) != null)
        {
            // The special culture room reuses the camp-room search, which takes the unused room
            // with the fewest connections left.
            specialDungeonCaveRoom = GenerateCrazyPeteCaveRoom();
        }

        if (level == floorGenerationSaveInfo.corruptedRoomFloor)
        {
            // The corrupted room is picked after the other roles so it can sit as far as possible
            // from all of them.
            corruptedCaveRoom = GenerateCorruptedCaveRoom();
        }

        // Plain chest rooms are chosen last from whatever rooms remain unused.
        chestCaveRooms = GeneratChestRooms();

        yield return StartCoroutine(EnemiesPrefabRegister.LoadCommonBundle());
        yield return StartCoroutine(ObstaclePrefabRegister.LoadCommonBundle());
        Debug.Log("DungeonManager.Instance.culture: " + DungeonManager.Instance.culture);
        // The culture enemy, detail and obstacle bundles are loaded only for non-Unknown floors.
        // Corrupted rooms load their own culture's bundles when they are built.
        if (DungeonManager.Instance.culture != ItemMaster.Culture.Unknown)
        {
            yield return StartCoroutine(EnemiesPrefabRegister.LoadBundle(DungeonManager.Instance.culture));
            yield return StartCoroutine(DetailsPrefabRegister.LoadBundle(DungeonManager.Instance.culture));
            yield return StartCoroutine(ObstaclePrefabRegister.LoadBundle(DungeonManager.Instance.culture));
        }

        // Only cave rooms are counted here; any secret rooms built below are DungeonRooms and do
        // not change this count.
        int roomsCount = cave.rooms.Count;
        for (int i = 0; i < roomsCount; i++)
        {
            CaveRoom room = cave.rooms[i];

            if (room is SingleCaveRoom)
            {
                CaveRoomUnit unit = room.units[0];

                List<DungeonRoomInfo.Doors> desiredRoomIndexes = new List<DungeonRoomInfo.Doors>();
                // A door is required on every side that has a neighbour. The boss or exit room
                // asks for all four so whichever free side gets the next-level door exists in the
                // layout.
                if (room == bossCaveRoom || unit.connectedNorth != null)
                {
                    desiredRoomIndexes.Add(DungeonRoomInfo.Doors.North);
                }
                if (room == bossCaveRoom || unit.connectedSouth != null)
                {
                    desiredRoomIndexes.Add(DungeonRoomInfo.Doors.South);
                }
                if (room == bossCaveRoom || unit.connectedEast != null)
                {
                    desiredRoomIndexes.Add(DungeonRoomInfo.Doors.East);
                }
                if (room == bossCaveRoom || unit.connectedWest != null)
                {
                    desiredRoomIndexes.Add(DungeonRoomInfo.Doors.West);
                }

                DungeonRoomInfo roomInfo = null;
                if (room == initCaveRoom) // Special Rooms
                {
                    roomInfo = roomDatabase.initRoomInfo;
                }
                else if (room == onsenCaveRoom)
                {
                    roomInfo = roomDatabase.healingRoomInfo;
                }
                else if (room == specialDungeonCaveRoom)
                {
                    roomInfo = roomDatabase.GetSpecialDungeonRoom(culture);
                }
                else if (room == crazyPeteCaveRoom)
                {
                    roomInfo = roomDatabase.campRoomInfo;
                }
                else if (room == corruptedCaveRoom)
                {
                    // The corrupted room takes a random layout from another culture and loads that
                    // culture's prefab bundles before being instanced. It keeps its own culture,
                    // which later marks it as corrupted.
                    roomInfo = corruptedRooms.GetRandom();
                    Debug.Log("line 489");
                    yield return StartCoroutine(EnemiesPrefabRegister.LoadBundle(roomInfo.culture));
                    yield return StartCoroutine(DetailsPrefabRegister.LoadBundle(roomInfo.culture));
                    yield return StartCoroutine(ObstaclePrefabRegister.LoadBundle(roomInfo.culture));
                }
                else if (room == wavesCaveRoom || room == homeChestCaveRoom || room == wandererNestCaveRoom || room == abandonedItemsCaveRoom)
                {
                    roomInfo = GetRandomRoom(holesOnlyRooms, desiredRoomIndexes);
                }
                else // Generic rooms
                {
                    // A room in both the timed-chest and chest lists takes the chest layout. When
                    // no layout fits, it falls back to the general list, excluding layouts already
                    // used by adjacent rooms.
                    if (timedChestCaveRooms.IndexOf(room) != -1)
                    {
                        roomInfo = GetRandomRoom(timedChestRooms, desiredRoomIndexes);
                    }
                    if (chestCaveRooms.IndexOf(room) != -1)
                    {
                        roomInfo = GetRandomRoom(chestRooms, desiredRoomIndexes);
                    }
                    if (roomInfo == null)
                    {
                        roomInfo = GetRandomRoom(rooms, desiredRoomIndexes, GetContiguousRooms((int)(room.position.x - cave.minPos.x), (int)(room.position.y - cave.minPos.y)));
                    }
                }

                if (room != corruptedCaveRoom)
                {
                    roomInfo.culture = culture;
                }

                // On floors 0 and 1 the exit room is replaced by the culture's miniboss room
                // whatever doors it has. When there is none, the generic pick below takes over.
                if (room == bossCaveRoom)
                {
                    roomInfo = GetMinibossRoom(culture, level);
                }

                if (roomInfo == null)
                {
                    roomInfo = GetRandomRoom(rooms, desiredRoomIndexes, GetContiguousRooms((int)(room.position.x - cave.minPos.x), (int)(room.position.y - cave.minPos.y)));
                }

                // Cave positions are shifted by cave.minPos so the lowest room column and row
                // become grid 0.
                AddSingleDungeonRoom(culture, level, generatedDungeon, out GameObject roomInstanceGO, out DungeonRoom roomInstance, roomInfo, (int)(room.position.x - cave.minPos.x), (int)(room.position.y - cave.minPos.y));

                _roomsGenerated.Add(roomInstance);
                DungeonManager.Instance.currentDungeonRoom = roomInstance;

                // Links are made only to neighbours already built. A neighbour built later links
                // back when its own turn comes, so each pair is linked once, from the later room.
                if (unit.connectedEast != null && caveRoomToDungeonRoom.ContainsKey(unit.connectedEast))
                    ConnectRoomsByDirection(roomInstance, caveRoomToDungeonRoom[unit.connectedEast], Vector2.right);

                if (unit.connectedWest != null && caveRoomToDungeonRoom.ContainsKey(unit.connectedWest))
                    ConnectRoomsByDirection(roomInstance, caveRoomToDungeonRoom[unit.connectedWest], -Vector2.right);

                if (unit.connectedSouth != null && caveRoomToDungeonRoom.ContainsKey(unit.connectedSouth))
                    ConnectRoomsByDirection(roomInstance, caveRoomToDungeonRoom[unit.connectedSouth], -Vector2.up);

                if (unit.connectedNorth != null && caveRoomToDungeonRoom.ContainsKey(unit.connectedNorth))
                    ConnectRoomsByDirection(roomInstance, caveRoomToDungeonRoom[unit.connectedNorth], Vector2.up);

                caveRoomToDungeonRoom[room] = roomInstance;

                if (room == onsenCaveRoom)
                {
                    dungeonManager.healingDungeonRoom = roomInstance;
                }
                if (room == initCaveRoom)
                {
                    initialInstanceRoom = roomInstance;
                    initialInstanceRoom.isInit = true;
                    // Floor 0 uses the first-level door prefab and deeper floors the last-level
                    // one, placed on the entrance side worked out earlier.
                    initialInstanceRoom.AddSpecialInitDoor(level == 0 ? firstLevelDoor : lastLevelDoor, lastDoorDirectionIndex);
                }
                if (room == corruptedCaveRoom)
                {
                    var particle = Instantiate(corruptedEffect.gameObject, roomInstance.transform.position, Quaternion.identity);
                    particle.transform.parent = roomInstance.transform;
                }

                // The exit room is flagged as the end and gets the next-level door on a random
                // unconnected side. That side is saved for the next floor's entrance.
                if (room == bossCaveRoom)
                {
                    roomInstance.isEnd = true;
                    AddNextLevelDoor(unit, roomInstance, level);
                }

                // A secret room is a second DungeonRoom built at the same grid cell as its host.
                // Send-to-home is the default and is replaced by the waves, wanderer-nest or
                // abandoned-items info when the host has that role.
                if (room == wavesCaveRoom || room == homeChestCaveRoom || room == wandererNestCaveRoom || room == abandonedItemsCaveRoom)
                {
                    roomInfo = sendToHomeRoom;

                    if (room == wavesCaveRoom)
                    {
                        roomInfo = waveRoom;
                    }
                    if (room == wandererNestCaveRoom)
                    {
                        roomInfo = wandererNestRoom;
                    }
                    if (room == abandonedItemsCaveRoom)
                    {
                        roomInfo = abandonedItemsRoom;
                    }

                    roomInfo.culture = culture;

                    DungeonRoom secretRoom = null;
                    AddSingleDungeonRoom(culture, level, generatedDungeon, out roomInstanceGO, out secretRoom, roomInfo, (int)(room.position.x - cave.minPos.x), (int)(room.position.y - cave.minPos.y));

                    roomInstance.secretRoom = secretRoom;
                    secretRoom.isSecret = true;

                    AddSecretRoom(roomInstance, secretRoom, secretRoomAdvisorPrefab);
                }
            }
            else if (room is BossCaveRoom)
            {
                // Finds a unit of the boss cave room with a neighbour; within one unit, east
                // overrides west, west overrides north, and north overrides south. The boss room
                // is then attached to that neighbour's DungeonRoom.
                CaveRoom bossSingle = null;
                for (int j = 0; j < room.units.Count; j++)
                {
                    var roomUnit = room.units[j];

                    if (roomUnit.connectedSouth != null)
                        bossSingle = roomUnit.connectedSouth;

                    if (roomUnit.connectedNorth != null)
                        bossSingle = roomUnit.connectedNorth;

                    if (roomUnit.connectedWest != null)
                        bossSingle = roomUnit.connectedWest;

                    if (roomUnit.connectedEast != null)
                        bossSingle = roomUnit.connectedEast;

                    if (bossSingle != null)
                        break;
                }

                if (bossSingle != null && caveRoomToDungeonRoom.ContainsKey(bossSingle))
                {
                    AddBossRoom(caveRoomToDungeonRoom[bossSingle], bossRoom, generatedDungeon, (int)(room.position.x - cave.minPos.x), (int)(room.position.y - cave.minPos.y));
                    _roomsGenerated.Add(dungeonManager.bossRoom);
                }
            }

            // Yields one frame per cave room, so building a floor takes at least as many frames as
            // it has rooms.
            yield return new WaitForEndOfFrame();
        }

        // The first built room whose culture differs from the floor's is treated as the corrupted
        // room. With none, Merchant is passed to sound loading, which loads nothing for it.
        DungeonRoom corruptedRoom = _roomsGenerated.Find(delegate (DungeonRoom x) { return x.roomInfo.culture != dungeonManager.culture; });

        SpawnSpecialRoomsAfterGeneration();

        yield return StartCoroutine(GenerateSounds(culture, corruptedRoom != null ? corruptedRoom.roomInfo.culture : ItemMaster.Culture.Merchant));

        AmbientSoundManager.PlayDungeonMainAmbient(culture);

        dungeonManager.initialDungeonRoom = initialInstanceRoom;
        dungeonManager.currentDungeonRoom = initialInstanceRoom;

        PolyNav2D polyNavInstance = FindObjectOfType<PolyNav2D>();

        // The navigation map is prepared from the entrance room only, then generated.
        initialInstanceRoom.PreparePolyNavForRoom(polyNavInstance);

        polyNavInstance.GenerateMap(true);

        // Corrupted doors are placed only after all rooms are linked, since the code needs each
        // door's destination room.
        PlaceCorruptedRoomDoors(corruptedRoom);

        UpdateMinimapOnGeneratedDungeon(_roomsGenerated);

        UpdateChestCount(_roomsGenerated);

        if (generateUnlockUtility)
        {
            SpawnSpecialUnlockAtInit();
        }

        if (PostprocessDungeonEvent != null)
        {
            foreach (Func<DungeonGenerator, IEnumerator> postProcess in PostprocessDungeonEvent.GetInvocationList())
            {
                yield return StartCoroutine(postProcess(this));
            }
        }

        yield return StartCoroutine(FreeResources());

        IsGeneratingDungeon = false;

        if (OnGeneratedDungeon != null)
        {
            OnGeneratedDungeon();
        }

        MoonlighterAnalytics.DungeonLoadedLogEvent(level);

        if (level == 2)
        {
            switch (culture)
            {
                case ItemMaster.Culture.Golem: Platform.Achievements.AddToStatValue("GOLEM_THIRD_FLOOR_NUM", 1.0f); break;
                case ItemMaster.Culture.Forest: Platform.Achievements.AddToStatValue("FOREST_THIRD_FLOOR_NUM", 1.0f); break;
                case ItemMaster.Culture.Desert: Platform.Achievements.AddToStatValue("DESERT_THIRD_FLOOR_NUM", 1.0f); break;
                case ItemMaster.Culture.Tech: Platform.Achievements.AddToStatValue("TECH_THIRD_FLOOR_NUM", 1.0f); break;
            }
        }
        // Destroying the generator leaves the built dungeon and its DungeonManager in place.
        Destroy(gameObject);
    }

    /// <summary>
    /// Picks the miniboss room name for Golem, Forest, Desert or Tech on floor 0 or 1; any other
    /// culture or floor leaves the name empty. DLC controllers that can override rooms are asked in
    /// order and the first non-null answer wins. Otherwise the room is looked up in the database by
    /// name, which returns null for an empty name.
    /// </summary>
    private DungeonRoomInfo GetMinibossRoom(ItemMaster.Culture culture, int level)
    {
        string roomName = string.Empty;

        switch(culture)
        {
            case ItemMaster.Culture.Golem:
                if(level == 0)
                {
                    roomName = roomDatabase.database.GolemMinibossRoomName;
                }
                if(level == 1)
                {
                    roomName = roomDatabase.database.CorruptedGolemMinibossRoomName;
                }
                break;

            case ItemMaster.Culture.Forest:
                if (level == 0)
                {
                    roomName = roomDatabase.database.ForestMinibossRoomName;
                }
                if(level == 1)
                {
                    roomName = roomDatabase.database.CorruptedForestMinibossRoomName;
                }
                break;

            case ItemMaster.Culture.Desert:
                if(level == 0)
                {
                    roomName = roomDatabase.database.DesertMinibossRoomName;
                }
                if (level == 1)
                {
                    roomName = roomDatabase.database.CorruptedDesertMinibossRoomName;
                }
                break;

            case ItemMaster.Culture.Tech:
                if(level == 0)
                {
                    roomName = roomDatabase.database.TeslaMinibossRoomName;
                }
                if (level == 1)
                {
                    roomName = roomDatabase.database.CorruptedTeslaMinibossRoomName;
                }
                break;
        }

        DungeonRoomInfo room = null;
        //Look for dlc alternative room
        List < Moonlighter.DLC.IDLCController > controllers = GameManager.Instance.dlcControllers.FindAll(x => x is Moonlighter.DLC.IDLCControllerOverrideRoom);

        for (int i = 0; i < controllers.Count && room == null; ++i)
        {
            room = (controllers[i] as Moonlighter.DLC.IDLCControllerOverrideRoom).GetOverridenRoomInfo(culture, roomName, level);
        }

        //Otherwise get base room
        if (room == null && !string.IsNullOrEmpty(roomName))
        {
            room = roomDatabase.database.rooms.Find(x => x.name == roomName);
        }

        return room;
    }

    /// <summary>
    /// Unloads assets with no remaining references, forces a garbage collection, and clears the
    /// current manager's room generator when one exists.
    /// </summary>
    private IEnumerator FreeResources()
    {
        yield return Resources.UnloadUnusedAssets();
        GC.Collect();

        if (dungeonManager && dungeonManager.roomGenerator)
        {
            dungeonManager.roomGenerator.Clear();
        }
    }

    /// <summary>
    /// On the rolled Desert floor, finds the room with the most enemies, excluding the boss room,
    /// the room holding the boss enter door and the next-level door's room, and places a shrine in
    /// it. Every check is appended to one log entry written at the end.
    /// </summary>
    private void SpawnSpecialRoomsAfterGeneration()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("DungeonGenerator.SpawnSpecialRoomsAfterGeneration()\n");
        sb.AppendFormat("  culture is {0} and hadrEnemiesLevel is {1}\n", culture, floorGenerationSaveInfo.desertHardEnemiesRoom);
        if (culture == ItemMaster.Culture.Desert && floorGenerationSaveInfo.desertHardEnemiesRoom == level)
        {
            DungeonRoom roomWithMostEnemies = null;
            int maxEnemies = 0;
            NextLevelDoor nextLevelDoor = DungeonManager.Instance.GetComponentInChildren<NextLevelDoor>(true);
            DungeonRoom nextLevelRoom = nextLevelDoor ? nextLevelDoor.doorRoom : null;

            sb.AppendFormat("  Searching for hardest room:\n");
            for (int roomIndex = 0; roomIndex < _roomsGenerated.Count; ++roomIndex)
            {
                DungeonRoom currentRoom = _roomsGenerated[roomIndex];
                sb.AppendFormat("    Room: {0}\n", currentRoom.roomInfo.name);
                // Enemy counts must be strictly above the running maximum, which starts at 0. Ties
                // keep the earlier room, and rooms without enemies are never picked.
                bool isInBounds = currentRoom.roomEnemies.Count > maxEnemies;
                bool isBossRoom = currentRoom == dungeonManager.bossRoom;
                bool isBossRoomPlaced = dungeonManager.bossRoom != null;
                bool isRoomRightBeforeBoss = isBossRoomPlaced
                    && currentRoom.GetComponentInChildren<DungeonBossRoomEnterDoor>(true) != null;
                bool isRoomNextLevel = currentRoom == nextLevelRoom;
                sb.AppendFormat("      isInBounds: {0}\n", isInBounds);
                sb.AppendFormat("      isBossRoom: {0}\n", isBossRoom);
                sb.AppendFormat("      isBossRoomPlaced: {0}\n", isBossRoomPlaced);
                sb.AppendFormat("      isRoomRightBeforeBoss: {0}\n", isRoomRightBeforeBoss);
                sb.AppendFormat("      isRoomNextLevel: {0}\n", isRoomNextLevel);
                if (isInBounds && !isRoomRightBeforeBoss && !isBossRoom && !isRoomNextLevel)
                {
                    sb.AppendFormat("      isValid");
                    if (currentRoom.roomEnemies.Count > maxEnemies)
                    {
                        sb.AppendFormat(" and harder than previous");
                        maxEnemies = currentRoom.roomEnemies.Count;
                        roomWithMostEnemies = currentRoom;
                    }
                    sb.AppendFormat("\n");
                }
            }

            sb.AppendFormat("  Hardest room is {0}\n", roomWithMostEnemies != null ? roomWithMostEnemies.roomInfo.name : "none");
            if (roomWithMostEnemies != null)
            {
                int placementAttempts = 0;
                int itemTilePosition = -1;
                int tileCountX = Constants.GetInt("roomTileCountX");
                int tileCountY = Constants.GetInt("roomTileCountY");
                // Tries up to 50 random tiles; a tile qualifies when its obstacle grid value is 0
                // and it lies more than 40 units from each of the first four door boundaries. When
                // none qualifies, no shrine is placed.
                while (placementAttempts < 50 && itemTilePosition == -1)
                {
                    ++placementAttempts;
                    int tilePositionCandidate = UnityEngine.Random.Range(0, tileCountX * tileCountY);
                    // Tile positions are room-local, so the room's world position is added before
                    // measuring distances to the door boundaries.
                    Vector2 candidateWorldPosition = roomWithMostEnemies.TranslateTileToPosition(tilePositionCandidate)
                        + (Vector2)roomWithMostEnemies.transform.position;
                    if (roomWithMostEnemies.obstaclesGrid[tilePositionCandidate] == 0
                        && Vector2.Distance(candidateWorldPosition, roomWithMostEnemies.roomDoorsBoundaries[0].transform.position) > 40
                        && Vector2.Distance(candidateWorldPosition, roomWithMostEnemies.roomDoorsBoundaries[1].transform.position) > 40
                        && Vector2.Distance(candidateWorldPosition, roomWithMostEnemies.roomDoorsBoundaries[2].transform.position) > 40
                        && Vector2.Distance(candidateWorldPosition, roomWithMostEnemies.roomDoorsBoundaries[3].transform.position) > 40)
                    {
                        itemTilePosition = tilePositionCandidate;
                    }
                }
                if (itemTilePosition != -1)
                {
                    EvsaLin.Resources.BundleHandle handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_common");
                    GameObject shrinePrefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/Obstacles/Common/Shrine");
                    GameObject shrine = Instantiate(shrinePrefab, roomWithMostEnemies.transform);
                    shrine.transform.localPosition = roomWithMostEnemies.TranslateTileToPosition(itemTilePosition);
                    roomWithMostEnemies.name += "_Shrine";
                }
            }
        }
        Debug.Log(sb);
    }

    private IEnumerator WaitUntilDungeonSceneIsLoaded()
    {
        var dungeonScene = SceneManager.GetSceneByBuildIndex(SceneUtility.GetBuildIndexByScenePath("Scenes/Dungeon"));
        // The scene is looked up again each frame until it is both valid and loaded.
        while (!dungeonScene.isLoaded || !dungeonScene.IsValid())
        {
            yield return null;
            dungeonScene = SceneManager.GetSceneByBuildIndex(SceneUtility.GetBuildIndexByScenePath("Scenes/Dungeon"));
        }
    }

    /// <summary>
    /// Builds a floor from a prebuilt dungeon prefab instead of a random layout. Its rooms are
    /// already placed and linked, so each one only needs to be initialised.
    /// </summary>
    private IEnumerator GeneratePrefabDungeonCoroutine(GameObject dungeonPrefab)
    {
        IsGeneratingDungeon = true;

        yield return StartCoroutine(FreeResources());

        if (DungeonManager.Instance)
        {
            Destroy(DungeonManager.Instance.gameObject);
        }

        ChestGeneration.RefreshWeightLists();

        AmuletUtility.Instance.MarkToResetAmuletLists();

        // Stored so OnGeneratedDungeon can be raised about five seconds of real time after this
        // point.
        float timeStamp = Time.realtimeSinceStartup;

        yield return StartCoroutine(WaitUntilDungeonSceneIsLoaded());

        if (dungeonManager != null)
        {
            Destroy(dungeonManager.gameObject);
        }

        yield return StartCoroutine(EnemiesPrefabRegister.LoadCommonBundle());

        DungeonManager prefabDungeonManager = dungeonPrefab.GetComponent<DungeonManager>();

        // Culture and floor are set on the prefab asset's own DungeonManager before it is read and
        // instanced.
        prefabDungeonManager.SetDungeonAsNormal(prefabDungeonManager.prefabCulture, prefabDungeonManager.level);
        List<ItemMaster.Culture> culturesToLoad = new List<ItemMaster.Culture>() { prefabDungeonManager.culture };

        // An Unknown dungeon loads all four culture bundles. Any other dungeon loads its own
        // culture plus the culture of each room that differs from it. Unknown is then removed from
        // the list because these loads take only real cultures.
        if (prefabDungeonManager.culture == ItemMaster.Culture.Unknown)
        {
            culturesToLoad.Add(ItemMaster.Culture.Golem);
            culturesToLoad.Add(ItemMaster.Culture.Forest);
            culturesToLoad.Add(ItemMaster.Culture.Desert);
            culturesToLoad.Add(ItemMaster.Culture.Tech);
        }
        else
        {
            prefabDungeonManager.dungeonRooms.ForEach(x => 
            {
                if (x.roomInfo.culture != prefabDungeonManager.culture)
                {
                    culturesToLoad.AddUnique(x.roomInfo.culture);
                }
            });
        }

        culturesToLoad.Remove(ItemMaster.Culture.Unknown);

        yield return StartCoroutine(EnemiesPrefabRegister.LoadBundle(culturesToLoad.ToArray()));
        yield return StartCoroutine(DetailsPrefabRegister.LoadBundle(culturesToLoad.ToArray()));

        yield return StartCoroutine(ObstaclePrefabRegister.LoadCommonBundle());
        yield return StartCoroutine(ObstaclePrefabRegister.LoadBundle(culturesToLoad.ToArray()));

        var dungeonScene = SceneManager.GetSceneByName("Dungeon");
        GameObject generatedDungeon = Instantiate(dungeonPrefab);
        SceneManager.MoveGameObjectToScene(gameObject, dungeonScene);
        SceneManager.MoveGameObjectToScene(generatedDungeon, dungeonScene);
        dungeonManager = generatedDungeon.GetComponent<DungeonManager>();
        dungeonManager.skeletonBreakableSkins = skeletonBreakableSkins;

        DungeonRoom corruptedRoom = null;
        // The last room whose culture differs from the dungeon's becomes the corrupted room for
        // sounds. Chests in every room have their item effects removed.
        foreach (DungeonRoom room in dungeonManager.dungeonRooms)
        {
            room.InitializeRoom(room.roomInfo);
            room.RoomPlaced(0, 0);
            room.DisableAllDoors();

            foreach(Chest chest in room.roomChests)
            {
                chest.RemoveItemEffects();
            }

            if (room.roomInfo.culture != dungeonManager.culture)
            {
                corruptedRoom = room;
            }
        }

        yield return StartCoroutine(GenerateSounds(dungeonManager.culture, corruptedRoom ? corruptedRoom.roomInfo.culture : ItemMaster.Culture.Merchant));

        AmbientSoundManager.PlayDungeonMainAmbient(dungeonManager.culture);
        
        PolyNav2D polyNavInstance = FindObjectOfType<PolyNav2D>();

        dungeonManager.initialDungeonRoom.PreparePolyNavForRoom(polyNavInstance);

        polyNavInstance.GenerateMap(true);

        UpdateMinimapOnGeneratedDungeon(dungeonManager.dungeonRooms);

        // Delay is five seconds minus the time already spent; ignoring time scale, the callback
        // raises OnGeneratedDungeon and destroys the generator.
        DOVirtual.DelayedCall(5.0f - (Time.realtimeSinceStartup - timeStamp), () =>
        {
            if (OnGeneratedDungeon != null)
            {
                OnGeneratedDungeon();
            }
            Destroy(gameObject);
        }, true);

        if (DungeonManager.Instance.culture == ItemMaster.Culture.Unknown)
        {
            HUDManager.Instance.DisableMinimap();
        }

        CameraManager.Instance.RefreshDayTime();

        yield return StartCoroutine(FreeResources());

        IsGeneratingDungeon = false;
    }

    /// <summary>
    /// Rebuilds a saved floor room by room, then restores secret rooms, the boss room, chests,
    /// doors and the portal room. Rooms are instanced in save order, and links are made only to
    /// rooms that are already built.
    /// </summary>
    private IEnumerator GenerateSavedDungeonCoroutine(DungeonSaveInfo savedDungeon)
    {
        IsGeneratingDungeon = true;

        yield return StartCoroutine(FreeResources());

        ChestGeneration.RefreshWeightLists();

        AmuletUtility.Instance.MarkToResetAmuletLists();

        yield return StartCoroutine(WaitUntilDungeonSceneIsLoaded());

        if (dungeonManager != null)
        {
            Destroy(dungeonManager.gameObject);
        }

        GameObject generatedDungeon = new GameObject("Dungeon");
        Scene dungeonScene = SceneManager.GetSceneByBuildIndex(SceneUtility.GetBuildIndexByScenePath("Scenes/Dungeon"));
        SceneManager.MoveGameObjectToScene(generatedDungeon, dungeonScene);
        dungeonManager = generatedDungeon.AddComponent<DungeonManager>();
        dungeonManager.skeletonBreakableSkins = skeletonBreakableSkins;
        dungeonManager.dungeonRooms = new List<DungeonRoom>();

        dungeonManager.SetDungeonAsNormal(savedDungeon.culture, savedDungeon.floor);
        dungeonManager.Init();

        Debug.Log("line 991");
        yield return StartCoroutine(EnemiesPrefabRegister.LoadCommonBundle());
        yield return StartCoroutine(EnemiesPrefabRegister.LoadBundle(dungeonManager.culture));
        yield return StartCoroutine(DetailsPrefabRegister.LoadBundle(dungeonManager.culture));

        yield return StartCoroutine(ObstaclePrefabRegister.LoadCommonBundle());
        yield return StartCoroutine(ObstaclePrefabRegister.LoadBundle(dungeonManager.culture));

        // Only five floor rolls come from the save. The rest keep the fresh instance's defaults:
        // -1 for the special, home-chest and desert rooms, and 0 for the exit side.
        floorGenerationSaveInfo = new FloorGenerationSaveInfo();
        floorGenerationSaveInfo.wavesRoomFloor = savedDungeon.wavesRoomFloor;
        floorGenerationSaveInfo.corruptedRoomFloor = savedDungeon.corruptedRoomFloor;
        floorGenerationSaveInfo.crazyPeteRoomFloor = savedDungeon.crazyPeteRoomFloor;
        floorGenerationSaveInfo.abandonedItemsFloor = savedDungeon.abandonedItemsRoomFloor;
        floorGenerationSaveInfo.wandererNestRoomFloor = savedDungeon.wandererNestRoomFloor;

        Dictionary<DungeonSaveInfo.RoomSaveInfo, DungeonRoom> savedRoomToRoom = new Dictionary<DungeonSaveInfo.RoomSaveInfo, DungeonRoom>();
        DungeonRoom corruptedRoom = null;
        for (int i = 0; i < savedDungeon.rooms.Count; i++)
        {
            DungeonSaveInfo.RoomSaveInfo savedRoom = savedDungeon.rooms[i];
            DungeonRoomInfo roomInfo = roomDatabase.GetRoomByName(savedRoom.culture, savedRoom.roomInfoName);
            if (roomInfo != null)
            {
                // Written on the shared database info, so it also applies to later uses of this
                // layout.
                roomInfo.isTimedRoom = false;
                if (roomInfo.culture != dungeonManager.culture)
                {
                    Debug.Log("line 1020");
                    yield return StartCoroutine(EnemiesPrefabRegister.LoadBundle(roomInfo.culture));
                    yield return StartCoroutine(DetailsPrefabRegister.LoadBundle(roomInfo.culture));
                    yield return StartCoroutine(ObstaclePrefabRegister.LoadBundle(roomInfo.culture));
                }
                AddSingleDungeonRoom(savedDungeon.culture, savedDungeon.floor, generatedDungeon,
                    out GameObject instanceRoomGO, out DungeonRoom instanceRoom, roomInfo, savedRoom.x, savedRoom.y);
                instanceRoom.hasBeenVisited = savedRoom.visited;
                _roomsGenerated.Add(instanceRoom);
                if (roomInfo.culture != dungeonManager.culture)
                {
                    corruptedRoom = instanceRoom;
                }
                // The saved portal room becomes the current room.
                if (i == savedDungeon.portalRoomIndex)
                {
                    dungeonManager.currentDungeonRoom = instanceRoom;
                }

                if (savedRoom.wavesUsed)
                {
                    EnemyWavesShrine waves = instanceRoom.GetComponentInChildren<EnemyWavesShrine>(true);
                    if (waves != null)
                    {
                        Destroy(waves.gameObject);
                    }
                }

                if (roomInfo == roomDatabase.healingRoomInfo)
                {
                    dungeonManager.healingDungeonRoom = instanceRoom;
                }

                savedRoomToRoom[savedRoom] = instanceRoom;

                for (int j = 0; j < savedRoom.connections.Count; j++)
                {
                    DungeonSaveInfo.RoomSaveInfo otherRoom = savedDungeon.rooms[savedRoom.connections[j]];
                    if (otherRoom != null)
                    {
                        if (savedRoomToRoom.ContainsKey(otherRoom))
                        {
                            DungeonRoom otherGeneratedRoom = savedRoomToRoom[otherRoom];
                            // The link direction comes from grid offsets. For a room at (2,3), a
                            // linked room at (2,4) is north and one at (1,3) is west; non-adjacent
                            // pairs are only logged.
                            if (otherGeneratedRoom.y == (instanceRoom.y + 1))
                            {
                                instanceRoom.ConnectNorthRoom(otherGeneratedRoom);
                            }
                            else if (otherGeneratedRoom.y == (instanceRoom.y - 1))
                            {
                                instanceRoom.ConnectSouthRoom(otherGeneratedRoom);
                            }
                            else if (otherGeneratedRoom.x == (instanceRoom.x - 1))
                            {
                                instanceRoom.ConnectWestRoom(otherGeneratedRoom);
                            }
                            else if (otherGeneratedRoom.x == (instanceRoom.x + 1))
                            {
                                instanceRoom.ConnectEastRoom(otherGeneratedRoom);
                            }
                            else
                            {
                                Debug.LogError("EROOR: non contiguous rooms are saved as connected " + otherGeneratedRoom.roomInfo.name + "  " + roomInfo.name);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("ERROR: connected save room mismatch with name " + savedRoom.roomInfoName);
                    }
                }

                // Remove all chests
                for (int j = 0; j < instanceRoom.roomChests.Count; j++)
                {
                    Destroy(instanceRoom.roomChests[j].gameObject);
                }
                instanceRoom.roomChests.Clear();

                // Remove Mimics defeated
                for (int j = 0; j < instanceRoom.roomEnemies.Count; j++)
                {
                    Enemy enemy = instanceRoom.roomEnemies[j];
                    if (enemy.enemyBehaviour is Mimic)
                    {
                        enemy.enemyStats.MarkEnemyAsDefeated();
                        Destroy(enemy.gameObject);
                    }
                }

                instanceRoom.specialEnemiesSpawns.Clear();

                for (int j = 0; j < savedRoom.chests.Count; j++)
                {
                    if (j >= savedRoom.chests.Count)
                        continue;

                    DungeonSaveInfo.RoomSaveInfo.RoomChestSaveInfo savedRoomChest = savedRoom.chests[j];

                    var prefabName = Chest.GetPrefabName(savedRoomChest.type);

                    if (!string.IsNullOrEmpty(prefabName))
                    {
                        if (!savedRoomChest.isMimic)
                        {
                            GameObject chestGameObject = instanceRoom.SpawnChest(savedRoomChest.tile, prefabName);
                            Chest chest = chestGameObject.GetComponent<Chest>();
                            instanceRoom.roomChests.Add(chest);
                            chest.type = savedRoomChest.type;

                            ChestSaveInfo chestSave = savedRoomChest.chestSave;
                            chest.LoadFromSave(chestSave);
                        }
                        else
                        {
                            // Saved mimics are not respawned in the portal room, nor when their
                            // type index is outside the chest ID list.
                            if ((dungeonManager.currentDungeonRoom != instanceRoom) &&
                                (int)savedRoomChest.type < Constants.GetStringArray("ChestsIDs").Length)
                            {
                                instanceRoom.SpawnMimic(savedRoomChest.type, savedRoomChest.tile);
                            }
                        }
                    }
                }

                // The save stores door indices, with -1 meaning no such door. A stored entrance
                // index marks this room as the floor's entrance.
                if (savedRoom.lastLevelDoorIndex != -1)
                {
                    instanceRoom.isInit = true;
                    dungeonManager.initialDungeonRoom = instanceRoom;
                    instanceRoom.AddSpecialInitDoor(savedDungeon.floor == 0 ? firstLevelDoor : lastLevelDoor, savedRoom.lastLevelDoorIndex);
                }

                if (savedRoom.nextLevelDoorIndex != -1)
                {
                    instanceRoom.isEnd = true;

                    GameObject nextLevelDoorGameObject = Instantiate(nextLevelDoor, instanceRoom.transform);
                    NextLevelDoor nextLevelDoorInstance = nextLevelDoorGameObject.GetComponent<NextLevelDoor>();

                    instanceRoom.ReplaceSpecialDoor(nextLevelDoorInstance.gameObject, instanceRoom.roomDoors[savedRoom.nextLevelDoorIndex]);
                    nextLevelDoorInstance.doorRoom = instanceRoom;
                    nextLevelDoorInstance.Init(savedDungeon.floor, instanceRoom);
                }
            }
            else
            {
                Debug.LogError("ERROR: saved dungeon roominfo name missmatch");
            }
            yield return null;
        }

        // Secret rooms are paired in a second pass because their host must already be built. The
        // host is the non-secret saved room with the same x and y.
        for (int i = 0; i < savedDungeon.rooms.Count; i++)
        {
            DungeonSaveInfo.RoomSaveInfo savedRoom = savedDungeon.rooms[i];
            if (savedRoom.isSecret)
            {
                DungeonSaveInfo.RoomSaveInfo mainSavedRoom = savedDungeon.rooms.Find(room => room.x == savedRoom.x && room.y == savedRoom.y && !room.isSecret);
                if (savedRoomToRoom.ContainsKey(mainSavedRoom) && savedRoomToRoom.ContainsKey(savedRoom))
                {
                    AddSecretRoom(savedRoomToRoom[mainSavedRoom], savedRoomToRoom[savedRoom], secretRoomAdvisorPrefab);
                }
                else
                {
                    Debug.LogError("ERROR: something's wrong with the secret room matching. cannot match " + savedRoom.roomInfoName + " and " + mainSavedRoom.roomInfoName);
                }

                DungeonToHomeChest dungeonToHomeChest = savedRoomToRoom[savedRoom].GetComponentInChildren<DungeonToHomeChest>();
                if (dungeonToHomeChest && savedRoom.dungeonToHomeChestUsed)
                {
                    Destroy(dungeonToHomeChest.gameObject);
                }
            }
        }

        // Load PostBossChest and check proper chest logic
        if (savedDungeon.bossContiguousRoomIndex > -1 && savedRoomToRoom.ContainsKey(savedDungeon.rooms[savedDungeon.bossContiguousRoomIndex]))
        {
            DungeonRoom contiguousRoom = savedRoomToRoom[savedDungeon.rooms[savedDungeon.bossContiguousRoomIndex]];
            AddBossRoom(contiguousRoom, bossRoom, generatedDungeon, contiguousRoom.x, contiguousRoom.y + 1);
            dungeonManager.bossRoom.hasBeenVisited = savedDungeon.isBossVisited;
            if (savedDungeon.portalRoomIndex == -1)
            {
                dungeonManager.currentDungeonRoom = dungeonManager.bossRoom;
            }

            if (dungeonManager.bossRoom.noBossEnemyController != null)
            {
                dungeonManager.bossRoom.noBossEnemyController.SpawnSavedChests(savedDungeon.postBossChests);
            }

            dungeonManager.bossRoom.isRoomCleared = savedDungeon.isBossVisited;
        }

        // When no room holds the portal, it is moved to the entrance room and that room becomes
        // current.
        if (savedDungeon.portalRoomIndex == -1 && !dungeonManager.currentDungeonRoom)
        {
            Debug.LogError("ERROR: portal not instantiated in any room. Reset");
            savedDungeon.portalPosition = dungeonManager.initialDungeonRoom.transform.position;
            dungeonManager.currentDungeonRoom = dungeonManager.initialDungeonRoom;
        }

        yield return StartCoroutine(GenerateSounds(culture, corruptedRoom ? corruptedRoom.roomInfo.culture : ItemMaster.Culture.Merchant));

        AmbientSoundManager.PlayDungeonMainAmbient(culture);

        PlaceCorruptedRoomDoors(corruptedRoom);

        UpdateMinimapOnGeneratedDungeon(dungeonManager.dungeonRooms);

        UpdateChestCount(dungeonManager.dungeonRooms);

        // Enemies belonging to the current room are killed, so the player does not return into a
        // fight.
        Enemy[] enemies = dungeonManager.currentDungeonRoom.GetComponentsInChildren<Enemy>(true);

        for (int i = 0; i < enemies.Length; i++)
        {
            if (enemies[i].enemyRoom == dungeonManager.currentDungeonRoom)
            {
                enemies[i].enemyStats.Die();
            }
        }

        dungeonManager.wandererPrefab = wanderer;
        dungeonManager.guidancePrefab = guidanceEffect;

        PolyNav2D polyNavInstance = FindObjectOfType<PolyNav2D>();
        dungeonManager.currentDungeonRoom.PreparePolyNavForRoom(polyNavInstance);

        if (PostprocessDungeonEvent != null)
        {
            foreach (Func<DungeonGenerator, IEnumerator> postProcess in PostprocessDungeonEvent.GetInvocationList())
            {
                yield return StartCoroutine(postProcess(this));
            }
        }

        // The navigation map is generated only after the postprocess handlers have run.
        polyNavInstance.GenerateMap(true);

        yield return StartCoroutine(FreeResources());

        IsGeneratingDungeon = false;

        // A loaded floor shows the whole minimap at once.
        HUDManager.Instance.minimap.Reveal();

        if (OnGeneratedDungeon != null)
        {
            OnGeneratedDungeon();
        }
    }

    /// <summary>
    /// Collects the sides with no neighbour (east 3, west 2, south 1, north 0), picks one at random
    /// and stores it for the next floor's entrance. The door on that side is replaced by a
    /// next-level door.
    /// </summary>
    private void AddNextLevelDoor(CaveRoomUnit caveRoomUnit, DungeonRoom roomInstance, int level)
    {
        List<int> possibleIndexes = new List<int>();
        if (caveRoomUnit.connectedEast == null)
        {
            possibleIndexes.Add(3);
        }
        if (caveRoomUnit.connectedWest == null)
        {
            possibleIndexes.Add(2);
        }
        if (caveRoomUnit.connectedSouth == null)
        {
            possibleIndexes.Add(1);
        }
        if (caveRoomUnit.connectedNorth == null)
        {
            possibleIndexes.Add(0);
        }

        floorGenerationSaveInfo.lastDoorDirectionIndex = possibleIndexes.GetRandom();
        DungeonDoor doorToReplace = roomInstance.roomDoors[floorGenerationSaveInfo.lastDoorDirectionIndex];
        NextLevelDoor nextLevelDoorInstance = Instantiate(nextLevelDoor).GetComponent<NextLevelDoor>();
        roomInstance.ReplaceSpecialDoor(nextLevelDoorInstance.gameObject, doorToReplace);
        nextLevelDoorInstance.doorRoom = roomInstance;
        nextLevelDoorInstance.Init(level, roomInstance);
    }

    /// <summary>
    /// Links the host and the secret room, puts the rope in the secret room and the advisor in the
    /// host. The advisor is initialised only when the host's obstacle grid has a hole tile, on
    /// which it is placed at random.
    /// </summary>
    public void AddSecretRoom(DungeonRoom room, DungeonRoom secretRoom, GameObject advisorPrefab)
    {
        room.secretRoom = secretRoom;
        secretRoom.isSecret = true;
        GameObject dungeonRoomSecretRopeGameObject = Instantiate(ropePrefab, secretRoom.transform);
        DungeonRoomSecretRope dungeonRoomSecretRope = dungeonRoomSecretRopeGameObject.GetComponent<DungeonRoomSecretRope>();
        dungeonRoomSecretRope.Init(secretRoom, room);

        GameObject dungeonRoomSecretAdvisorGameObject = Instantiate(advisorPrefab, room.transform);
        DungeonRoomSecretAdvisor dungeonRoomSecretAdvisor = dungeonRoomSecretAdvisorGameObject.GetComponent<DungeonRoomSecretAdvisor>();

        List<int> validObstaclePositions = null;
        if (room.obstaclesGrid.Length > 0)
        {
            validObstaclePositions = new List<int>();
            for (int i = 0; i < room.obstaclesGrid.Length; ++i)
            {
                // Only hole tiles in the obstacle grid can hold the advisor; with none, the
                // advisor is created but not initialised.
                if (room.obstaclesGrid[i] == (int)DungeonRoomInfo.DungeonTile.Hole)
                {
                    validObstaclePositions.Add(i);
                }
            }
        }
        if (validObstaclePositions != null && validObstaclePositions.Count > 0)
        {
            dungeonRoomSecretAdvisor.Init(room, secretRoom, validObstaclePositions.GetRandom());
        }
    }

    /// <summary>
    /// Mines again, with at most 100 steps, until the boss miner stops, then returns the first
    /// BossCaveRoom found, or null when none was dug.
    /// </summary>
    private CaveRoom GenerateBossRoomCaveRoom()
    {
        CaveRoom bossCaveRoom = null;

        int iteration = 100;
        while (cave.areMinersAlive && iteration > 0)
        {
            cave.IterateMinners();
            iteration--;
        }

        if (iteration <= 0)
        {
            Debug.LogError("BAAD THINGS ARE HAPPENING");
        }

        for (int i = 0; i < cave.rooms.Count; i++)
        {
            if (cave.rooms[i] is BossCaveRoom)
            {
                bossCaveRoom = cave.rooms[i];
                break;
            }
        }

        return bossCaveRoom;
    }

    /// <summary>
    /// Scans rooms newest first and each unit in the order north, south, west, east for a side with
    /// no neighbour and a free grid cell. The new room is put there and linked both ways.
    /// </summary>
    private CaveRoom GenerateNextLevelCaveRoom()
    {
        SingleCaveRoom nextLevelCaveRoom = new SingleCaveRoom();
        CaveRoomUnit currentRoomUnit = null;
        Vector2 expansionDirection = Vector2.zero;
        for (int i = cave.rooms.Count - 1; i >= 0; i--)
        {
            CaveRoom room = cave.rooms[i];
            for (int j = 0; j < room.units.Count; j++)
            {
                CaveRoomUnit unit = room.units[j];
                Vector2 uintPos = unit.localPos + room.position;
                if (unit.connectedNorth == null && !cave.usedRoomUnits.ContainsKey(uintPos + Vector2.up))
                {
                    currentRoomUnit = unit;
                    nextLevelCaveRoom.position = room.position + unit.localPos + Vector2.up;
                    expansionDirection = Vector2.up;
                    break;
                }
                if (unit.connectedSouth == null && !cave.usedRoomUnits.ContainsKey(uintPos - Vector2.up))
                {
                    currentRoomUnit = unit;
                    nextLevelCaveRoom.position = room.position + unit.localPos - Vector2.up;
                    expansionDirection = -Vector2.up;
                    break;
                }
                if (unit.connectedWest == null && !cave.usedRoomUnits.ContainsKey(uintPos - Vector2.right))
                {
                    currentRoomUnit = unit;
                    nextLevelCaveRoom.position = room.position + unit.localPos - Vector2.right;
                    expansionDirection = -Vector2.right;
                    break;
                }
                if (unit.connectedEast == null && !cave.usedRoomUnits.ContainsKey(uintPos + Vector2.right))
                {
                    currentRoomUnit = unit;
                    nextLevelCaveRoom.position = room.position + unit.localPos + Vector2.right;
                    expansionDirection = Vector2.right;
                    break;
                }
            }
            if (nextLevelCaveRoom.position != Vector2.zero)
            {
                break;
            }
        }
        if (nextLevelCaveRoom.position != Vector2.zero)
        {
            currentRoomUnit.Connect(expansionDirection, nextLevelCaveRoom);
            nextLevelCaveRoom.units[0].Connect(-expansionDirection, currentRoomUnit.room);
            // Its path from the entrance is the parent's path plus the parent's position. The
            // healing-room pick reads this path.
            nextLevelCaveRoom.pathFromInit = new List<Vector2>(currentRoomUnit.room.pathFromInit);
            nextLevelCaveRoom.pathFromInit.Add(currentRoomUnit.room.position);
            cave.AddRoom(nextLevelCaveRoom);
            usedSpecialCaveRooms.Add(nextLevelCaveRoom);

            return nextLevelCaveRoom;
        }
        return null;
    }

    /// <summary>
    /// Takes the room at the middle of the boss or exit room's path from the entrance. A path of 7
    /// positions gives index 3; an empty path gives null.
    /// </summary>
    private CaveRoom GenerateCaveOnsen()
    {
        CaveRoom returnRoom = null;
        List<Vector2> path = bossCaveRoom.pathFromInit;
        if (path.Count > 0)
        {
            var middlePoint = path[path.Count / 2];
            returnRoom = cave.usedRoomUnits[middlePoint].room;
        }

        usedSpecialCaveRooms.Add(returnRoom);
        return returnRoom;
    }

    /// <summary>
    /// Degree is the number of linked sides summed over all of a room's units. This picks the
    /// unused room with the highest degree, and ties keep the earlier room.
    /// </summary>
    private CaveRoom GenerateHomeChestCaveRoom()
    {
        int maximumDegree = -1;
        CaveRoom returnRoom = null;
        for (int i = 0; i < cave.rooms.Count; i++)
        {
            int roomDegree = 0;
            CaveRoom roomCandidate = cave.rooms[i];
            for (int j = 0; j < roomCandidate.units.Count; j++)
            {
                CaveRoomUnit roomUnitCandidate = roomCandidate.units[j];
                if (roomUnitCandidate.connectedEast != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedNorth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedSouth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedWest != null)
                    roomDegree++;
            }

            if (roomCandidate != initCaveRoom && usedSpecialCaveRooms.IndexOf(roomCandidate) == -1 && roomDegree > maximumDegree)
            {
                returnRoom = roomCandidate;
                maximumDegree = roomDegree;
            }
        }

        usedSpecialCaveRooms.Add(returnRoom);
        return returnRoom;
    }

    /// <summary>
    /// Picks the unused non-entrance room with the lowest degree, usually a dead end. Ties keep the
    /// earlier room, and the pick is marked as used.
    /// </summary>
    private CaveRoom GenerateWavesCaveRoom()
    {
        int minimumDegree = Int32.MaxValue;
        CaveRoom returnRoom = null;
        for (int i = 0; i < cave.rooms.Count; i++)
        {
            int roomDegree = 0;
            CaveRoom roomCandidate = cave.rooms[i];
            for (int j = 0; j < roomCandidate.units.Count; j++)
            {
                CaveRoomUnit roomUnitCandidate = roomCandidate.units[j];
                if (roomUnitCandidate.connectedEast != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedNorth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedSouth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedWest != null)
                    roomDegree++;
            }

            if (roomCandidate != initCaveRoom && usedSpecialCaveRooms.IndexOf(roomCandidate) == -1 && roomDegree < minimumDegree)
            {
                returnRoom = roomCandidate;
                minimumDegree = roomDegree;
            }
        }

        usedSpecialCaveRooms.Add(returnRoom);
        return returnRoom;
    }

    /// <summary>
    /// Same lowest-degree search as the waves room. Since earlier picks are marked as used, it gets
    /// the next dead end.
    /// </summary>
    private CaveRoom GenerateAbandonedItemsCaveRoom()
    {
        int minimumDegree = Int32.MaxValue;
        CaveRoom returnRoom = null;
        for (int i = 0; i < cave.rooms.Count; i++)
        {
            int roomDegree = 0;
            CaveRoom roomCandidate = cave.rooms[i];
            for (int j = 0; j < roomCandidate.units.Count; j++)
            {
                CaveRoomUnit roomUnitCandidate = roomCandidate.units[j];
                if (roomUnitCandidate.connectedEast != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedNorth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedSouth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedWest != null)
                    roomDegree++;
            }

            if (roomCandidate != initCaveRoom && usedSpecialCaveRooms.IndexOf(roomCandidate) == -1 && roomDegree < minimumDegree)
            {
                returnRoom = roomCandidate;
                minimumDegree = roomDegree;
            }
        }

        usedSpecialCaveRooms.Add(returnRoom);
        return returnRoom;
    }

    /// <summary>
    /// Same lowest-degree search again, run after the other secret-room kinds have claimed their
    /// rooms.
    /// </summary>
    private CaveRoom GenerateWandererCaveRoom()
    {
        int minimumDegree = Int32.MaxValue;
        CaveRoom returnRoom = null;
        for (int i = 0; i < cave.rooms.Count; i++)
        {
            int roomDegree = 0;
            CaveRoom roomCandidate = cave.rooms[i];
            for (int j = 0; j < roomCandidate.units.Count; j++)
            {
                CaveRoomUnit roomUnitCandidate = roomCandidate.units[j];
                if (roomUnitCandidate.connectedEast != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedNorth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedSouth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedWest != null)
                    roomDegree++;
            }

            if (roomCandidate != initCaveRoom && usedSpecialCaveRooms.IndexOf(roomCandidate) == -1 && roomDegree < minimumDegree)
            {
                returnRoom = roomCandidate;
                minimumDegree = roomDegree;
            }
        }

        usedSpecialCaveRooms.Add(returnRoom);
        return returnRoom;
    }

    private List<CaveRoom> GenerateTimedChestCaveRooms()
    {
        List<CaveRoom> chestRooms = new List<CaveRoom>();
        // The integer Range excludes its maximum, so the count is from minTimedChestsPerFloor to
        // one less than maxTimedChestsPerFloor.
        int numberOfTimedChestRooms = UnityEngine.Random.Range(Constants.GetInt("minTimedChestsPerFloor"), Constants.GetInt("maxTimedChestsPerFloor"));
        for (int i = 1; i <= numberOfTimedChestRooms; i++)
        {
            for (int j = 0; j < cave.rooms.Count; j++)
            {
                if (IsTimedChestRoom(cave.rooms[j]))
                {
                    chestRooms.Add(cave.rooms[j]);
                    break;
                }
            }
        }

        usedSpecialCaveRooms.AddRange(chestRooms);
        return chestRooms;
    }

    /// <summary>
    /// A room qualifies when its units have more than two linked sides in total, or exactly two
    /// that meet at a corner, and it is not already used. A unit linked north and east is a corner;
    /// one linked north and south is a straight passage and does not qualify.
    /// </summary>
    private bool IsTimedChestRoom(CaveRoom room)
    {
        int connections = 0;
        bool isCurve = false;
        bool isGreaterThanTwo = false;
        for (int i = 0; i < room.units.Count; i++)
        {
            int unitConnection = 0;
            CaveRoomUnit roomUnitCandidate = room.units[i];
            if (roomUnitCandidate.connectedEast != null)
                unitConnection++;
            if (roomUnitCandidate.connectedNorth != null)
                unitConnection++;
            if (roomUnitCandidate.connectedSouth != null)
                unitConnection++;
            if (roomUnitCandidate.connectedWest != null)
                unitConnection++;
            connections += unitConnection;
        }

        if (connections == 2)
        {
            for (int i = 0; i < room.units.Count; i++)
            {
                int unitConnection = 0;
                CaveRoomUnit roomUnitCandidate = room.units[i];
                if (roomUnitCandidate.connectedEast != null)
                    unitConnection++;
                if (roomUnitCandidate.connectedNorth != null)
                    unitConnection++;
                if (roomUnitCandidate.connectedSouth != null)
                    unitConnection++;
                if (roomUnitCandidate.connectedWest != null)
                    unitConnection++;

                // Is a curve
                if (unitConnection == 2 && (roomUnitCandidate.connectedEast == null
                    || roomUnitCandidate.connectedWest == null) && (roomUnitCandidate.connectedNorth == null
                    || roomUnitCandidate.connectedSouth == null))
                {
                    isCurve = true;
                }
            }
        }

        isGreaterThanTwo = connections > 2;

        return ((isGreaterThanTwo || isCurve) && usedSpecialCaveRooms.IndexOf(room) == -1);
    }

    /// <summary>
    /// Lowest-degree unused room. The entrance room needs no separate check because it is already
    /// in the used list.
    /// </summary>
    private CaveRoom GenerateCrazyPeteCaveRoom()
    {
        int minimumDegree = Int32.MaxValue;
        CaveRoom returnRoom = null;
        for (int i = 0; i < cave.rooms.Count; i++)
        {
            int roomDegree = 0;
            CaveRoom roomCandidate = cave.rooms[i];
            for (int j = 0; j < roomCandidate.units.Count; j++)
            {
                CaveRoomUnit roomUnitCandidate = roomCandidate.units[j];
                if (roomUnitCandidate.connectedEast != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedNorth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedSouth != null)
                    roomDegree++;
                if (roomUnitCandidate.connectedWest != null)
                    roomDegree++;
            }

            if (usedSpecialCaveRooms.IndexOf(roomCandidate) == -1 && roomDegree < minimumDegree)
            {
                returnRoom = roomCandidate;
                minimumDegree = roomDegree;
            }
        }

        usedSpecialCaveRooms.Add(returnRoom);
        return returnRoom;
    }

    /// <summary>
    /// For each candidate, the distance to its nearest special room is computed, and the room where
    /// this is largest is picked. A room 3 from the entrance and 2 from the healing room scores 2.
    /// </summary>
    private CaveRoom GenerateCorruptedCaveRoom()
    {
        int minimumDistance = Int32.MinValue;
        CaveRoom returnRoom = null;
        for (int i = 0; i < cave.rooms.Count; i++)
        {
            CaveRoom roomCandidate = cave.rooms[i];
            if (roomCandidate != initCaveRoom && usedSpecialCaveRooms.IndexOf(roomCandidate) == -1)
            {
                int distanceToCandidate = TakeMinDistanceTospecialRooms(roomCandidate);
                if (distanceToCandidate > minimumDistance)
                {
                    minimumDistance = distanceToCandidate;
                    returnRoom = roomCandidate;
                }
            }
        }

        usedSpecialCaveRooms.Add(returnRoom);
        return returnRoom;
    }

    private List<CaveRoom> GeneratChestRooms()
    {
        List<CaveRoom> chestRooms = new List<CaveRoom>();
        int minChest = 1;
        int maxChest = 1;

        Debug.Log("Level to be generated: " + level);

        if (level == 0)
        {
            minChest = Constants.GetInt("minChestsFloor1");
            maxChest = Constants.GetInt("maxChestsFloor1");
        }
        else if(level == 1)
        {
            minChest = Constants.GetInt("minChestsFloor2");
            maxChest = Constants.GetInt("maxChestsFloor2");
        }
        else
        {
            minChest = Constants.GetInt("minChestsFloor3");
            maxChest = Constants.GetInt("maxChestsFloor3");
        }

        // Here the maximum is inclusive, so a floor gets between its min and max chest rooms.
        int numberOfChestRooms = UnityEngine.Random.Range(minChest, maxChest + 1);

        if (numberOfChestRooms > 0)
        {

            for (int i = 0; i < cave.rooms.Count; i++)
            {
                var candidate = cave.rooms[i];
                if (candidate != initCaveRoom && usedSpecialCaveRooms.IndexOf(candidate) == -1 && candidate != corruptedCaveRoom)
                {
                    chestRooms.Add(candidate);
                }
            }

            // Sort by the degree
            chestRooms.Sort(delegate (CaveRoom x, CaveRoom y) { return y.GetConnectedCount().CompareTo(x.GetConnectedCount()); });

            // The list is cut to its first upperBound entries; with 6 candidates and 3 wanted, the
            // last 3 are removed.
            int upperBound = Mathf.Min(chestRooms.Count - 1, numberOfChestRooms);

            if (chestRooms.Count - upperBound > 0)
            {
                chestRooms.RemoveRange(upperBound, chestRooms.Count - upperBound);
            }
        }

        return chestRooms;
    }

    /// <summary>
    /// Smallest Manhattan distance from the room to the entrance, boss or exit, healing,
    /// home-chest, waves and camp rooms and to each timed-chest room. Roles that were not picked
    /// are null and count as infinitely far.
    /// </summary>
    private int TakeMinDistanceTospecialRooms(CaveRoom room)
    {
        int minDistance = Int32.MaxValue;
        int distance = DistanceTo(room, initCaveRoom);

        if (distance < minDistance)
            minDistance = distance;
        distance = DistanceTo(room, bossCaveRoom);
        if (distance < minDistance)
            minDistance = distance;
        distance = DistanceTo(room, onsenCaveRoom);
        if (distance < minDistance)
            minDistance = distance;
        distance = DistanceTo(room, homeChestCaveRoom);
        if (distance < minDistance)
            minDistance = distance;
        distance = DistanceTo(room, wavesCaveRoom);
        if (distance < minDistance)
            minDistance = distance;
        distance = DistanceTo(room, crazyPeteCaveRoom);
        if (distance < minDistance)
            minDistance = distance;

        for (int i = 0; i < timedChestCaveRooms.Count; i++)
        {
            distance = DistanceTo(room, timedChestCaveRooms[i]);
            if (distance < minDistance)
                minDistance = distance;
        }

        return minDistance;
    }

    private int DistanceTo(CaveRoom room1, CaveRoom room2)
    {
        if (room2 == null)
        {
            return Int32.MaxValue;
        }
        // Manhattan distance on cave grid positions, truncated to ints. From (1,2) to (4,0) it is
        // 3 + 2 = 5.
        return Math.Abs((int)(room1.position.x - room2.position.x)) + Math.Abs((int)(room1.position.y - room2.position.y));
    }

    /// <summary>
    /// Instances the database's room prefab and places it at its size times the grid cell, under
    /// the dungeon root. It applies the room info, then sets every door's close effect and
    /// animator. Doors of a room whose culture differs from the floor's get that culture's
    /// animator. The doors start disabled.
    /// </summary>
    public void AddSingleDungeonRoom(ItemMaster.Culture culture, int level, GameObject generatedDungeon, out GameObject instance, out DungeonRoom instanceRoom, DungeonRoomInfo roomInfo, int x, int y)
    {
        instance = Instantiate(roomDatabase.dungeonRoomPrefab);
        instance.transform.SetParent(generatedDungeon.transform);
        instanceRoom = instance.GetComponent<DungeonRoom>();
        instance.transform.position = new Vector2(instanceRoom.size.x * x, instanceRoom.size.y * y);

        // Test mode turns champions off on the shared room info, not only on this instance.
        if (_isTest)
        {
            instanceRoom.canContainMimics = false;
            roomInfo.canContainChampion = false;
        }

        instanceRoom.InitializeRoom(roomInfo);
        
        //set door prefabs
        foreach (DungeonDoor door in instanceRoom.roomDoors)
        {
            if (door != null)
            {
                door.closedPatriclesPrefab = closeDoorEffect;
                Animator animator = door.GetComponent<Animator>();

                if (animator != null)
                {
                    animator.runtimeAnimatorController = doorAnimator;
                }

                if (instanceRoom.roomInfo.culture != culture)
                {
                    animator.runtimeAnimatorController = corruptedDoorAnimators[(int)instanceRoom.roomInfo.culture];
                }
            }
        }


        instanceRoom.DisableAllDoors();
        instanceRoom.x = x;
        instanceRoom.y = y;
        dungeonManager.dungeonRooms.Add(instanceRoom);
        instanceRoom.RoomPlaced(level, 0);
    }

    /// <summary>
    /// Puts the boss room one room height above the given room and swaps that room's north door for
    /// the boss enter door. It wires the door, rooms and boss together and marks the room as the
    /// floor's end. The stored x, y do not move the boss room.
    /// </summary>
    private void AddBossRoom(DungeonRoom room, GameObject bossRoom, GameObject generatedDungeon, int x, int y)
    {
        var bossRoomInstance = Instantiate(bossRoom).GetComponent<DungeonBossRoom>();
        bossRoomInstance.transform.SetParent(generatedDungeon.transform);
        bossRoomInstance.x = x;
        bossRoomInstance.y = y;


        var enterDoor = Instantiate(bossRoomInstance.enterRoomPrefab).GetComponent<DungeonBossRoomEnterDoor>();
        dungeonManager.dungeonBoosEnterDoor = enterDoor;
        enterDoor.bossRoom = bossRoomInstance;
        enterDoor.transform.SetParent(room.GetNorthDoor().transform.parent);
        // The enter door sits under the north door's parent at a fixed local height of 165.
        enterDoor.transform.localPosition = new Vector3(0, 165, 0);
        enterDoor.doorRoom = room;

        room.ReplaceSpecialDoor(enterDoor.gameObject, room.GetNorthDoor());

        room.isEnd = true;

        bossRoomInstance.bossRoomEnterDoor = enterDoor;
        dungeonManager.bossRoom = bossRoomInstance;

        Destroy(room.GetNorthDoor().gameObject);

        DungeonDoor bossRoomSouthDoor = bossRoomInstance.GetSouthDoor();

        enterDoor.previousRoom = room;
        enterDoor.destinationRoom = bossRoomInstance;
        bossRoomSouthDoor.destinationRoom = room;

        Vector3 newposition = room.transform.position;
        newposition.y += room.size.y;

        bossRoomInstance.transform.position = newposition;
        enterDoor.bossRoomDoor = bossRoomSouthDoor.gameObject;

        enterDoor.Boss = bossRoomInstance.Boss;

        // Boundary 0 is the north side, which now opens to the boss room, so it is moved to the
        // EnemyBoundary layer.
        room.roomDoorsBoundaries[0].gameObject.layer = LayerMask.NameToLayer("EnemyBoundary");

        // Entering the boss room puts the player two tiles above its south door.
        enterDoor.playerEnterDestinyRoomPoint.position = new Vector3(
            enterDoor.playerEnterDestinyRoomPoint.position.x, bossRoomSouthDoor.transform.position.y + Constants.GetFloat("tileSize") * 2f, enterDoor.playerEnterDestinyRoomPoint.position.z);

        bossRoomInstance.RoomPlaced(level, 0);
    }

    private void ConnectRoomsByDirection(DungeonRoom roomA, DungeonRoom roomB, Vector2 direction)
    {
        // Vector2.left equals the -Vector2.right passed by callers, so exactly one branch matches
        // each of the four directions.
        if (direction == Vector2.right)
        {
            roomA.ConnectEastRoom(roomB);
        }

        if (direction == Vector2.left)
        {
            roomA.ConnectWestRoom(roomB);
        }

        if (direction == Vector2.up)
        {
            roomA.ConnectNorthRoom(roomB);
        }

        if (direction == Vector2.down)
        {
            roomA.ConnectSouthRoom(roomB);
        }
    }

    /// <summary>
    /// Returns the infos of already built rooms directly north, south, east or west of the grid
    /// cell, so a neighbour's layout can be excluded.
    /// </summary>
    private List<DungeonRoomInfo> GetContiguousRooms(int x, int y)
    {
        List<DungeonRoomInfo> contiguousRooms = new List<DungeonRoomInfo>();
        for (int i = 0; i < _roomsGenerated.Count; i++)
        {
            var existingRoom = _roomsGenerated[i];

            if ((existingRoom.x + 1 == x || existingRoom.x - 1 == x) && existingRoom.y == y)
            {
                contiguousRooms.Add(existingRoom.roomInfo);
                continue;
            }

            if ((existingRoom.y + 1 == y || existingRoom.y - 1 == y) && existingRoom.x == x)
            {
                contiguousRooms.Add(existingRoom.roomInfo);
                continue;
            }
        }

        return contiguousRooms;
    }

    /// <summary>
    /// Keeps the rooms that have every desired door and are not in ignore, then draws one by
    /// weight. With weights 2, 1, 1 and a draw of 2.5, subtracting gives 0.5 then -0.5, so the
    /// second is picked. Returns null when nothing fits.
    /// </summary>
    private DungeonRoomInfo GetRandomRoom(List<DungeonRoomInfo> rooms, List<DungeonRoomInfo.Doors> desiredDoorIndex, List<DungeonRoomInfo> ignore = null )
    {
        List<DungeonRoomInfo> targetRooms = new List<DungeonRoomInfo>();
        float totalWeight = 0;

        for (int i = 0; i < rooms.Count; i++)
        {
            bool isValid = true;
            for (int j = 0; j < desiredDoorIndex.Count; j++)
            {
                if (rooms[i].availableDoors.IndexOf(desiredDoorIndex[j]) == -1)
                {
                    isValid = false;
                }
            }
            if (isValid)
            {
                if (ignore == null || (ignore != null && !ignore.Contains(rooms[i])))
                {
                    totalWeight += rooms[i].weight;
                    targetRooms.Add(rooms[i]);
                }
            }
        }

        float currentWeight = UnityEngine.Random.Range(0, totalWeight);
        DungeonRoomInfo returnRoom = null;
        for (int i = 0; i < targetRooms.Count; i++)
        {
            returnRoom = targetRooms[i];
            currentWeight -= returnRoom.weight;
            if (currentWeight <= 0)
            {
                break;
            }
        }

        if (returnRoom != null)
        {
            // The picked layout's weight is cut to a thousandth on the shared info, making it
            // unlikely to be picked again while that value lasts.
            returnRoom.weight = returnRoom.weight * 0.001f;

            if(roomNames.ContainsKey(returnRoom.name))
            {
                Debug.LogError("REPEATED ROOM");
            }

            roomNames[returnRoom.name] = 1;
        }

        return returnRoom;
    }

    /// <summary>
    /// Single-door variant taking a side index (0 north, 1 south, 2 west, 3 east). It halves the
    /// picked room's weight instead.
    /// </summary>
    private DungeonRoomInfo GetRandomRoom(List<DungeonRoomInfo> rooms, int desiredDoorIndex)
    {
        DungeonRoomInfo.Doors desiredRoomIndex = DungeonRoomInfo.Doors.North;
        switch (desiredDoorIndex)
        {
            case 0:
                desiredRoomIndex = DungeonRoomInfo.Doors.North;
                break;
            case 1:
                desiredRoomIndex = DungeonRoomInfo.Doors.South;
                break;
            case 2:
                desiredRoomIndex = DungeonRoomInfo.Doors.West;
                break;
            case 3:
                desiredRoomIndex = DungeonRoomInfo.Doors.East;
                break;
        }

        List<DungeonRoomInfo> targetRooms = new List<DungeonRoomInfo>();
        float totalWeight = 0;

        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].availableDoors.IndexOf(desiredRoomIndex) != -1)
            {
                totalWeight += rooms[i].weight;
                targetRooms.Add(rooms[i]);
            }
        }

        float currentWeight = UnityEngine.Random.Range(0, totalWeight);
        DungeonRoomInfo returnRoom = null;
        for (int i = 0; i < targetRooms.Count; i++)
        {
            returnRoom = targetRooms[i];
            currentWeight -= returnRoom.weight;
            if (currentWeight <= 0)
            {
                break;
            }
        }

        returnRoom.weight = returnRoom.weight * 0.5f;

        return returnRoom;
    }

    /// <summary>
    /// For each door of the corrupted room that leads somewhere, the neighbour's door facing back
    /// gets the corrupted culture's animator and door prefab. The code takes door indices in the
    /// order north, south, west, east, so the corrupted room's east door (3) maps to the
    /// neighbour's door 2.
    /// </summary>
    private void PlaceCorruptedRoomDoors(DungeonRoom corruptedRoom = null)
    {
        if (corruptedRoom != null)
        {
            // The corrupted door prefab comes from a DungeonPrefabRegister on this generator's own
            // GameObject.
            GameObject prefab = GetComponent<DungeonPrefabRegister>().GetCorruptedDoor(corruptedRoom.roomInfo.culture);

            for (int i = 0; i < corruptedRoom.roomDoors.Count; i++)
            {
                var door = corruptedRoom.roomDoors[i];

                if (door && door.destinationRoom != null)
                {
                    var oppositeDoor = door.destinationRoom.roomDoors[GetComplementaryDoorIndex(i)];
                    oppositeDoor.GetComponent<Animator>().runtimeAnimatorController = corruptedDoorAnimators[(int)corruptedRoom.roomInfo.culture];

                    GameObject generatedObject = Instantiate(prefab, oppositeDoor.transform);
                    generatedObject.transform.localEulerAngles = Vector3.zero;
                    generatedObject.transform.localPosition = Vector3.zero;
                }
            }
        }
    }

    public IEnumerator GenerateSounds(ItemMaster.Culture culture, ItemMaster.Culture corruptedCulture = ItemMaster.Culture.Merchant)
    {
        ResourceRequest cultureSoundsRequest = null;
        ResourceRequest corruptedCultureSoundsRequest = null;
        ResourceRequest generalSoundsRequest = null;

        // Sounds Base Dungeon
        string path = string.Empty;

        // All three sound loads are started before any is awaited, so they run together. Each
        // loaded object is parented to the dungeon manager.
        path = GetSoundPathByCulture(culture);
        if (!string.IsNullOrEmpty(path))
        {
            cultureSoundsRequest = Resources.LoadAsync<GameObject>(path);
        }

        path = GetSoundPathByCulture(corruptedCulture);
        if (!string.IsNullOrEmpty(path))
        {
            corruptedCultureSoundsRequest = Resources.LoadAsync<GameObject>(path);
        }

        path = "Sounds/Dungeon/Sounds - GeneralDungeons";
        if (!string.IsNullOrEmpty(path))
        {
            generalSoundsRequest = Resources.LoadAsync<GameObject>(path);
        }

        if (cultureSoundsRequest != null)
        {
            yield return cultureSoundsRequest;
            if (cultureSoundsRequest.asset)
            {
                var soundGo = Instantiate(cultureSoundsRequest.asset as GameObject);
                soundGo.transform.SetParent(dungeonManager.transform);
            }
        }
        else if (culture > ItemMaster.Culture.Merchant && culture < ItemMaster.Culture.Developer)
        {
            Debug.LogErrorFormat("Cannot load sounds for culture {0}", culture.ToString());
        }

        if (corruptedCultureSoundsRequest != null)
        {
            yield return corruptedCultureSoundsRequest;
            if (corruptedCultureSoundsRequest.asset)
            {
                var soundGo = Instantiate(corruptedCultureSoundsRequest.asset as GameObject);
                soundGo.transform.SetParent(dungeonManager.transform);
            }
        }
        else if (corruptedCulture > ItemMaster.Culture.Merchant && corruptedCulture < ItemMaster.Culture.Developer)
        {
            Debug.LogErrorFormat("Cannot load sounds for culture {0}", culture.ToString());
        }

        if (generalSoundsRequest != null)
        {
            yield return generalSoundsRequest;
            if (generalSoundsRequest.asset)
            {
                var soundGo = Instantiate(generalSoundsRequest.asset as GameObject);
                soundGo.transform.SetParent(dungeonManager.transform);
            }
        }

        // Registered sound handlers run after the built-in sounds, one after another.
        if (GenerateSoundsEvent != null)
        {
            var delegates = Array.ConvertAll(GenerateSoundsEvent.GetInvocationList(), x => (GenerateSoundsDelegate)x);

            if (delegates != null)
            {
                for (int i = 0; i < delegates.Length; ++i)
                {
                    yield return StartCoroutine(delegates[i](culture, corruptedCulture));
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Maps a culture to its sound prefab path in Resources; Merchant, Developer and any other
    /// culture get an empty path, which skips loading.
    /// </summary>
    public string GetSoundPathByCulture(ItemMaster.Culture culture)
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
            case ItemMaster.Culture.Developer:
                return string.Empty;
            default:
                return string.Empty;
        }
    }

    private void UpdateChestCount(List<DungeonRoom> rooms)
    {
        // Adds every Chest found in the scene to the count of chests listed on the given rooms.
        int chestCount = FindObjectsOfType<Chest>().Length;
        for (int i = 0; i < rooms.Count; i++)
        {
            DungeonRoom room = rooms[i];
            chestCount += room.roomChests.Count;
        }

        DungeonManager.Instance.chestCount = chestCount;
    }

    private void UpdateMinimapOnGeneratedDungeon(List<DungeonRoom> rooms)
    {
        // The random path uses the cave's size. Other paths take the room grid's extent, so rooms
        // spanning x 0..4 give a width of 4.
        Vector2 size = Vector2.zero;
        if (cave != null)
        {
            size = cave.size;
        }
        else
        {
            float minX = float.MaxValue, minY = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < rooms.Count; i++)
            {
                DungeonRoom room = rooms[i];
                if (room.x < minX)
                {
                    minX = room.x;
                }
                if (room.y < minY)
                {
                    minY = room.y;
                }
                if (room.x > maxX)
                {
                    maxX = room.x;
                }
                if (room.y > maxY)
                {
                    maxY = room.y;
                }
            }

            size.x = maxX - minX;
            size.y = maxY - minY;
        }

        if (HUDManager.Instance.minimap != null)
        {
            HUDManager.Instance.minimap.LoadDungeonGraphics(size, rooms);
        }
    }

    /// <summary>
    /// Maps a side index to its opposite: north 0 and south 1, west 2 and east 3; any other value
    /// gives -1.
    /// </summary>
    private static int GetComplementaryDoorIndex(int index)
    {
        int oppositeIndex = -1;
        switch (index)
        {
            case 0:
                oppositeIndex = 1;
                break;
            case 1:
                oppositeIndex = 0;
                break;
            case 2:
                oppositeIndex = 3;
                break;
            case 3:
                oppositeIndex = 2;
                break;
        }
        return oppositeIndex;
    }

    /// <summary>
    /// Places the camp unlock object from the common bundle inside the entrance room. The entrance
    /// room must already be set on the DungeonManager.
    /// </summary>
    public void SpawnSpecialUnlockAtInit()
    {
        EvsaLin.Resources.BundleHandle handle = EvsaLin.Resources.ResourceController.GetBundle("dungeon_common");

        GameObject unlockPrefab = handle.LoadAssetContaining<GameObject>("DungeonGeneration/Obstacles/Common/UnlockUtilityCamp");
        GameObject unlock = Instantiate(unlockPrefab, DungeonManager.Instance.initialDungeonRoom.transform);
        unlock.transform.Reset();
    }
}
