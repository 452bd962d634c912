/*
 * Represents one procedurally filled dungeon room as a Unity component. It builds an obstacle grid
 * from its DungeonRoomInfo, links itself to neighbouring rooms through four compass door slots,
 * spawns enemies, chests and mimics on grid tiles, and paints floor-detail textures from sprite
 * lists. During generation, InitializeRoom must run before RoomPlaced: it hooks
 * OnAllEnemiesDefeated so chests unlock, doors open and combat ends, while RoomPlaced spawns
 * content, hides the enemies and labels connected walkable tile zones. At play time EnterRoom and
 * ExitRoom switch the room object, enemies, doors, ambient sound and minimap on and off.
 * EnemyDefeated keeps roomEnemies and deadEnemies in step and raises the cleared event. Static
 * sprite caches shared by every room let later rooms reuse generated floor textures until
 * FreeDetails resets them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using System.IO;
using System;
using EvsaLin.Platforms;
using EvsaLin.Utils;
using Debug = UnityEngine.Debug;
using Moonlighter.DungeonGeneration;
using DarkTonic.MasterAudio;
using System.Linq;

/// <summary>
/// Door slots in roomDoors and roomDoorsBoundaries share one fixed order: 0 is North, 1 is South, 2
/// is West and 3 is East. Process, InitializeRoom, the Get*Door methods and the Connect* methods
/// all index by this order.
/// </summary>
public class DungeonRoom : MonoBehaviour
{
    bool _areChestRoomLocked;
    [Header("Room")]
    public bool isInit;
    [Header("Room")]
    public bool isEnd;

    /// <summary>
    /// The setter writes _isLocked before acting, because CloseAllDoors reads isLocked to decide
    /// whether to close. Setting it to true closes the doors. Setting it to false while no
    /// vulnerable enemies remain raises OnAllEnemiesDefeated, which after InitializeRoom unlocks
    /// chests and opens doors.
    /// </summary>
    public bool isLocked
    {
        get { return _isLocked; }
        set
        {
            _isLocked = value;
            if (_isLocked)
            {
                CloseAllDoors();                
            }
            if(!_isLocked && areAllEnemiesDefeated)
            {
                OnAllEnemiesDefeated?.Invoke();
            }
        }
    }

    bool _isLocked;

    public bool hasBeenVisited;
    bool containsMimics;
    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this is true in any of these cases: isEnd is set;
    /// exactly one door has a destination while there is no special door and this is not the init
    /// room; the room holds any chest; or it spawned a mimic. For example, a room with two chests
    /// and three connections still counts as a dead end, so CloseAllDoors locks it while enemies
    /// remain.
    /// </summary>
    public bool isDeadEnd
    {
        get
        {
            return
                isEnd
    || roomDoors.FindAll(x => x != null && x.destinationRoom != null).Count == 1
    && specialRoomIndex == -1
    && !isInit
    || roomChests.Count > 0
    || containsMimics;
        }
    }


    public bool areChestRoomLocked{get { return _areChestRoomLocked; }set { _areChestRoomLocked = value; } }

    public bool isRoomVisited { get { return _isRoomVisited; }
        set { _isRoomVisited = value; }

    }

    bool _isRoomVisited;

    public bool isRoomCleared
    {
        get
        {
            return _isRoomCleared;
        }
        set
        {
            _isRoomCleared = value;
        }
    }

    /// <summary>
    /// Counts only enemies that are not InvulnerableEnemy, so an empty list, or a room holding
    /// nothing but invulnerable enemies, reports true. AreAllEnemiesDefeated adds the lock check on
    /// top of this.
    /// </summary>
    public bool areAllEnemiesDefeated
    {
        get
        {
            int leftEnemies = 0;
            for (int i = 0; i < roomEnemies.Count; i++)
            {
                // Ignore InvulnerbleEnemy
                if (!(roomEnemies[i] is InvulnerableEnemy))
                {
                    leftEnemies++;
                }
            }
            return leftEnemies == 0;
        }
    }
    bool isRoomInitialized;
    bool _isRoomCleared;

    /// <summary>
    /// Replaces both static caches with fresh empty arrays and resets their fill counters. After
    /// that, the next SpawnDetails calls generate new lower-layer textures instead of reusing the
    /// previous ones. Until this runs, once three sprites are cached per layer, every further room
    /// shares one of them.
    /// </summary>
    public static void FreeDetails()
    {
        cacheLowerDetails = new Sprite[CACHE_DETAILS_LENGTH];
        cacheLower2Details = new Sprite[CACHE_DETAILS_LENGTH];
        lowerDetailsIndex = 0;
        lower2DetailsIndex = 0;
    }
    /// <summary>
    /// These caches are static, so all DungeonRoom instances share them. Each index counts filled
    /// slots from 0 up to CACHE_DETAILS_LENGTH (3). When the index reaches the length, SpawnDetails
    /// stops generating and picks a random cached sprite instead.
    /// </summary>
    private static Sprite[] cacheLowerDetails = new Sprite[CACHE_DETAILS_LENGTH];
    private static Sprite[] cacheLower2Details = new Sprite[CACHE_DETAILS_LENGTH];
    private static int lowerDetailsIndex = 0;
    private static int lower2DetailsIndex = 0;
    private const int CACHE_DETAILS_LENGTH = 3;

    /// <summary>
    /// Seconds passed to StartTargetingPlayerAfterTime when EnableEnemies wakes the room's enemies.
    /// </summary>
    float enemyTimeToStartTargetingPlayer = 1.0f;
    public bool canContainMimics = true;

    /// <summary>
    /// Set from DungeonGenerationHoleData in SetHolesImages. When true, every detail SpriteRenderer
    /// configured afterwards gets VisibleOutsideMask.
    /// </summary>
    bool generateOutline = false;
    /// <summary>
    /// Room coordinates on the dungeon map. The Connect* methods assign them to the neighbour
    /// relative to this room, for example y + 1 for a north link.
    /// </summary>
    public int x;
    public int y;

    [Header("Generation Info")]
    public DungeonRoomInfo roomInfo;

    /// <summary>
    /// The tile grid is gridSlicesX columns by gridSlicesY rows (220 tiles with these defaults). A
    /// tile index is column + row * gridSlicesX, with row 0 at the bottom of the floor, as
    /// TranslateTileToPosition shows.
    /// </summary>
    [HideInInspector]
    public int gridSlicesX = 20;
    [HideInInspector]
    public int gridSlicesY = 11;

    /// <summary>
    /// Filled by LoadGridFromInfo with gridSlicesX + gridSlicesX * gridSlicesY entries, which is
    /// 240 with the defaults. Each entry holds a DungeonTile value cast to int. SpawnChests,
    /// IsWalkable and RoomPlaced read it.
    /// </summary>
    [HideInInspector]
    public int[] obstaclesGrid;

    /// <summary>
    /// Index into roomInfo.enemiesSpawnPacks, chosen at random in LoadGridFromInfo. SpawnEnemies
    /// falls back to 0 when the value is past the end of the list.
    /// </summary>
    public int currentSpawnPack;

    [Header("Refs")]
    public SpriteRenderer lights;
    public SpriteRenderer shadows;
    public Transform cameraObjective;
    public Transform baseDetail;
    public Transform middleDetail;
    public Transform lowerDetail;
    public Transform detailSpawners;
    public SpriteRenderer holesRenderer;
    public SpriteRenderer backgroundRenderer;
    /// <summary>
    /// World-space step between neighbouring room centres, used by the Connect* methods to place a
    /// linked room. It is also the size given to the PolyNav box collider.
    /// </summary>
    public Vector2 size = new Vector2(1120f, 720f);

    /// <summary>
    /// Floor size in pixels and world units. Generated detail textures are exactly this size (one
    /// pixel per unit), and the tile-mapping methods and GetRoomBounds are centred on it.
    /// </summary>
    public int roomFloorWidth = 484;
    public int roomFloorHeight = 268;

    [HideInInspector]
    public EmblemPortal portal;

    /// <summary>
    /// Four door slots in North, South, West, East order. A slot can be null after InitializeRoom
    /// destroys a door the room info does not list. roomDoorsBoundaries is parallel, so slot i of
    /// each list describes the same wall.
    /// </summary>
    public List<DungeonDoor> roomDoors = new List<DungeonDoor>();
    public List<GameObject> roomDoorsBoundaries = new List<GameObject>();
    public List<Collider2D> roomBoundaries = new List<Collider2D>();
    [HideInInspector]
    public List<Chest> roomChests = new List<Chest>();



    /// <summary>
    /// Door slot taken over by a special door (ReplaceSpecialDoor or AddSpecialInitDoor), or -1
    /// when there is none. It is used directly as an index into roomDoorsBoundaries.
    /// </summary>
    [HideInInspector]
    public int specialRoomIndex = -1;


    /// <summary>
    /// Enemies still alive in the room. Spawning adds to it, and EnemyDefeated removes from it.
    /// Emptiness (ignoring invulnerable enemies) drives room clearing.
    /// </summary>
    public List<Enemy> roomEnemies = new List<Enemy>();
    [HideInInspector]
    public float enemiesAppearDelay = 0.5f;
    public event Action<Enemy> OnEnemyDefeated;
    public event Action OnRoomExit;
    public event Action OnRoomEnter;
    public event Action OnAllEnemiesDefeated;
    public Action OnMustPlayMusic;
    /// <summary>
    /// Item stacks lying on the floor of this room. Every change to this list is followed by
    /// OnDropListChanged.
    /// </summary>
    List<ItemStack> _droppedItems = new List<ItemStack>();
    public event Action<List<ItemStack>> OnDropListChanged;
    GameObject particlesDetail;

    [Header("InitRoom")]
    public DungeonLastLevelDoor lastLevelDoor;
    public DungeonLastLevelDoor firstLevelDoor;
    /// <summary>
    /// Spawn records of enemies killed in this room. EnemyDefeated rewrites their index to the
    /// death tile, and ResurrectEnemy consumes them.
    /// </summary>
    public List<DungeonRoomInfo.EnemySpawn> deadEnemies;
    public DungeonRoom secretRoom;
    public bool isSecret;
    public int roomCenterYOffset;


    bool roomCleared;

    /// <summary>
    /// Distance in world units between a door and the player entry point set inside the destination
    /// room.
    /// </summary>
    private float doorSeparation = 35;

 
    /// <summary>
    /// Door layers and tags come from RoomPlaced (version 0) or from SetFloorData. Until one of
    /// them runs they keep the defaults: null tags and layer 0.
    /// </summary>
    string doorOpenedTag;
    string doorClosedTag;
    int doorClosedLayer;
    int doorOpenedLayer;
    int boundaryLayer;
    int enemyBoundaryLayer;
    bool disableColliderOnClose;
    DungeonDoor specialDoor;


    /// <summary>
    /// Spawn records created for mimics in SpawnChests and SpawnMimic. These have no entry in the
    /// room info's enemy packs.
    /// </summary>
    public List<DungeonRoomInfo.EnemySpawn> specialEnemiesSpawns = new List<DungeonRoomInfo.EnemySpawn>();
    GameObject enemiesContainer;
    public Action OnRoomInitialized;

    /// <summary>
    /// Links each spawned enemy to the spawn record that created it. EnemyDefeated uses this map to
    /// move the record into deadEnemies with the enemy's final tile.
    /// </summary>
    Dictionary<Enemy, DungeonRoomInfo.EnemySpawn> enemiesToSpawnSelection = new Dictionary<Enemy, DungeonRoomInfo.EnemySpawn>();

    /// <summary>
    /// Multiplier on a probability-map pixel's red channel in FillRoomTextureWithSprites. A fully
    /// red pixel gives a 0.5 chance of placing a detail.
    /// </summary>
    float percentLearnedAjustment = .5f;

    /// <summary>
    /// Maps each walkable tile index to its connected-zone number, as filled by SetTilesZones.
    /// Tiles that are not walkable have no entry.
    /// </summary>
    public Dictionary<int, int> tilesZones = new Dictionary<int, int>();

    public DungeonDoor GetSpecialDoor()
    {
        return specialDoor;
    }

    /// <summary>
    /// Only the first obstacle pack is read. The enemy pack is chosen at the same time, so both are
    /// fixed before RoomPlaced spawns anything. When the room info has no obstacle packs,
    /// obstaclesGrid and currentSpawnPack keep whatever values they already had.
    /// </summary>
    void LoadGridFromInfo()
    {
        if (roomInfo != null && roomInfo.obstaclesSpawnPacks != null && roomInfo.obstaclesSpawnPacks.Count > 0)
        {
            // The integer overload of Random.Range excludes its maximum, so with three packs this
            // yields 0, 1 or 2. When enemiesSpawnPacks is null it is Range(0, 1), which is always
            // 0.
            currentSpawnPack = UnityEngine.Random.Range(0, roomInfo.enemiesSpawnPacks == null ? 1 : roomInfo.enemiesSpawnPacks.Count);

            var obstacleSpawn = roomInfo.obstaclesSpawnPacks[0];
            obstaclesGrid = new int[gridSlicesX + gridSlicesX * gridSlicesY];
            // One coin flip per room resolves every None_Holes wildcard the same way, so all such
            // tiles become holes together or stay empty together. The next line does the same for
            // Holes_Rocks.
            var holes = UnityEngine.Random.Range(0f, 1f) > .5f ? DungeonRoomInfo.DungeonTile.None : DungeonRoomInfo.DungeonTile.Holes;
            var rocksHoles = UnityEngine.Random.Range(0f, 1f) > .5f ? DungeonRoomInfo.DungeonTile.Rocks : DungeonRoomInfo.DungeonTile.Holes;

            for (int i = 0; i < obstacleSpawn.spawns.Count; i++)
            {
                // Writes the raw tile value first. The two checks below then overwrite only the
                // wildcard values with this room's resolved choice.
                obstaclesGrid[obstacleSpawn.spawns[i].index] = (int)obstacleSpawn.spawns[i].tile;

                if (obstacleSpawn.spawns[i].tile == DungeonRoomInfo.DungeonTile.None_Holes)
                {
                    obstaclesGrid[obstacleSpawn.spawns[i].index] = (int)holes;
                }
                if (obstacleSpawn.spawns[i].tile == DungeonRoomInfo.DungeonTile.Holes_Rocks)
                {
                    obstaclesGrid[obstacleSpawn.spawns[i].index] = (int)rocksHoles;
                }
            }
        }
    }

    /// <summary>
    /// Returns the tile centre in the room's local space, without adding transform.position, so
    /// callers assign it to localPosition. For example, with a tileSize of 24, tile 21 is column 1,
    /// row 1: x = 1.5 * 24 - 242 + 2 = -204, and y = 1.5 * 24 - 134 + roomCenterYOffset + 2 = -96 +
    /// roomCenterYOffset.
    /// </summary>
    public Vector2 TranslateTileToPosition(int tile)
    {
        var translatedPosition = Vector2.zero;

        float tileSize = Constants.GetFloat("tileSize");

        translatedPosition.x = ((tile % gridSlicesX) + 0.5f) * tileSize - ((float)roomFloorWidth / 2f)
                                                                                + 2f;
        translatedPosition.y = ((float)(tile / gridSlicesX) + 0.5f) * tileSize - ((float)roomFloorHeight / 2f)
                                                                                        + roomCenterYOffset
                                                                                        + 2f;

        return translatedPosition;
    }

    /// <summary>
    /// Converts a world position into a tile index. It makes the point local to the room and its
    /// vertical offset, clamps it to the floor rectangle, and shifts the origin to the floor's
    /// lower-left corner. The floor size is first rounded down to whole tiles. Example with
    /// tileSize 24: 484 becomes 480 and 268 becomes 264, so the room centre maps to floor(240/24) +
    /// floor(132/24) * 20 = 10 + 5 * 20 = 110.
    /// </summary>
    public int TranslatePositionToTile(Vector2 worldPosition)
    {
        var tileSize = Constants.GetInt("tileSize");
        var roomFloorWidthSlick = roomFloorWidth - (roomFloorWidth % tileSize);
        var roomFloorHeightSlick = roomFloorHeight - (roomFloorHeight % tileSize);
        //Position relative to room origin
        worldPosition -= (Vector2)this.transform.position;
        worldPosition -= Vector2.up * roomCenterYOffset;
        worldPosition.x = Mathf.Clamp(worldPosition.x, -roomFloorWidth / 2f, roomFloorWidth / 2f);
        worldPosition.y = Mathf.Clamp(worldPosition.y, -roomFloorHeight / 2f, roomFloorHeight / 2f);

        //New (0,0) is now where the floor starts
        worldPosition += new Vector2(roomFloorWidthSlick / 2f, roomFloorHeightSlick / 2f);
        int indexX = (int)Mathf.Floor(worldPosition.x / tileSize);
        int indexY = (int)Mathf.Floor(worldPosition.y / tileSize);

        return indexX + indexY * gridSlicesX;
    }


    /// <summary>
    /// Same mapping as the index overload, but it returns column and row separately and does not
    /// clamp. A point outside the floor therefore gives negative coordinates, or coordinates past
    /// the grid edge.
    /// </summary>
    public void TranslatePositionToTile(Vector2 worldPosition, ref int x, ref int y)
    {
        var tileSize = Constants.GetInt("tileSize");
        var roomFloorWidthSlick = roomFloorWidth - (roomFloorWidth % tileSize);
        var roomFloorHeightSlick = roomFloorHeight - (roomFloorHeight % tileSize);
        //Position relative to room origin
        worldPosition -= (Vector2)this.transform.position;
        worldPosition -= Vector2.up * roomCenterYOffset;

        //New (0,0) is now where the floor starts
        worldPosition += new Vector2(roomFloorWidthSlick / 2f, roomFloorHeightSlick / 2f);
        x = (int)Mathf.Floor(worldPosition.x / tileSize);
        y = (int)Mathf.Floor(worldPosition.y / tileSize);
    }

    /// <summary>
    /// Valid indices are 0 through gridSlicesX * gridSlicesY - 1, so 0..219 with the defaults.
    /// Negative inputs, including the -1 sentinel, are rejected.
    /// </summary>
    public bool ExistsTile(int tileIndex)
    {
        return tileIndex >= 0 && tileIndex < gridSlicesX * gridSlicesY;
    }

    /// <summary>
    /// Returns -1 for an invalid input or for the top row. For example, tile 215 + 20 = 235 lies
    /// outside the grid, so the result is -1.
    /// </summary>
    public int GetUpTileIndex(int tileIndex)
    {
        int upTileIndex = tileIndex + gridSlicesX;

        return ExistsTile(tileIndex) && ExistsTile(upTileIndex) ? upTileIndex : -1;
    }

    /// <summary>
    /// The modulo test stops a move from wrapping to the next row. For tile 19, the candidate 20
    /// has 20 % 20 == 0, so the result is -1 instead of the first tile of row 1.
    /// </summary>
    public int GetRightTileIndex(int tileIndex)
    {
        int rightTileIndex = tileIndex + 1;

        return ExistsTile(tileIndex) && ExistsTile(rightTileIndex) && rightTileIndex % gridSlicesX > 0 ? rightTileIndex : -1;
    }

    public int GetDownTileIndex(int tileIndex)
    {
        int downTileIndex = tileIndex - gridSlicesX;

        return ExistsTile(tileIndex) && ExistsTile(downTileIndex) ? downTileIndex : -1;
    }

    /// <summary>
    /// Here the source column is tested instead of the target. Tile 20 is column 0 (20 % 20 == 0),
    /// so it has no left neighbour and returns -1.
    /// </summary>
    public int GetLeftTileIndex(int tileIndex)
    {
        int leftTileIndex = tileIndex - 1;

        return ExistsTile(tileIndex) && ExistsTile(leftTileIndex) && tileIndex % gridSlicesX > 0 ? leftTileIndex : -1;
    }

    /// <summary>
    /// Collects up to eight surrounding tiles in the order NW, N, NE, W, E, SW, S, SE. Diagonals
    /// come from chaining two moves; a -1 from the first move makes the second return -1 as well,
    /// because ExistsTile rejects it. After the -1 entries are removed, a corner tile yields 3
    /// neighbours and an edge tile yields 5.
    /// </summary>
    public List<int> GetNeighbourTiles(int tile)
    {
        List<int> neighbours = new List<int>();

        neighbours.Add(GetUpTileIndex(GetLeftTileIndex(tile)));
        neighbours.Add(GetUpTileIndex(tile));
        neighbours.Add(GetUpTileIndex(GetRightTileIndex(tile)));

        neighbours.Add(GetLeftTileIndex(tile));
        neighbours.Add(GetRightTileIndex(tile));

        neighbours.Add(GetDownTileIndex(GetLeftTileIndex(tile)));
        neighbours.Add(GetDownTileIndex(tile));
        neighbours.Add(GetDownTileIndex(GetRightTileIndex(tile)));

        neighbours.RemoveAll(t => t < 0);
        return neighbours;
    }

    /// <summary>
    /// Decorates the room from an already loaded DetailsPrefabRegister. It adds wall props on
    /// spawner children, two baked floor textures (lower and lower2), a composited middle layer, an
    /// optional particle effect, then breakables and creatures in the middle-detail zones. Rooms
    /// whose culture is Unknown get nothing.
    /// </summary>
    public void SpawnDetails(DetailsPrefabRegister detailsData)
    {
        if (roomInfo != null && roomInfo.culture != ItemMaster.Culture.Unknown)
        {
            var breakable = detailsData.breakableDetails;
            var particles = detailsData.particlesDetails;
            var creatures = detailsData.creatureDetails;
            var walls = detailsData.wallDetails;
            //Details
            var lowerLayers = detailsData.lowerLayerDetails;
            var lower2Layers = detailsData.lower2LayerDetails;
            var middleLayers = detailsData.middleLayerDetails;
            var lowerDetailsProbabilities = detailsData.lowerGenerationProbabilityImages;
            var lower2DetailsProbabilities = detailsData.lower2GenerationProbabilityImages;
            if (walls != null && walls.Count > 0 && detailSpawners != null)
            {
                // Spawn test: a child gets a wall prop when Random.value exceeds 1 - probability.
                // With wallDetailGenerationProb 0.3 the threshold is 0.7, so about 30% of spawner
                // children get a prop.
                float percentSpawnDetail = 1.0f - roomInfo.detailGenerationInfo.wallDetailGenerationProb;
                for (int i = 0; i < detailSpawners.childCount; i++)
                {
                    var spawnPercentage = UnityEngine.Random.value;
                    if (spawnPercentage > percentSpawnDetail)
                    {
                        GameObject wall = walls.GetRandom();
                        GameObject detailInstantiated = GameObject.Instantiate(wall);

                        detailInstantiated.transform.parent = detailSpawners.GetChild(i);
                        // Resetting after parenting puts the prop at its spawner's local origin,
                        // so the spawner child's transform decides where the prop sits.
                        detailInstantiated.transform.Reset();

                        Animator animator = detailInstantiated.GetComponent<Animator>();
                        if (animator != null)
                        {
                            animator.enabled = true;
                        }
                    }
                }
            }


            // True when this room's culture differs from the dungeon's. Textures for such rooms
            // are generated every time and never stored, so they cannot leak into the shared cache
            // of the main culture.
            bool isDiferentGenerator = roomInfo.culture != DungeonManager.Instance.culture;
            if (lowerLayers != null && lowerLayers.Count > 0)
            {
                // Generates a new texture while the cache has free slots, or always for a
                // foreign-culture room. The else branch is reached only when all three slots are
                // filled, so the random pick below never returns an empty slot.
                if (lowerDetailsIndex < cacheLowerDetails.Length || isDiferentGenerator)
                {
                    var lowerDetailsProbability = lowerDetailsProbabilities.GetRandom();

                    if (lowerDetailsProbability != null)
                    {
                        var createdSprite = FillRoomTextureWithSprites(lowerDetailsProbability, lowerLayers, lowerDetail.gameObject,
                            1f, 1, 0);

                        // The implicit bool test on a Unity object fails for null. When
                        // FillRoomTextureWithSprites places nothing, it returns null, and neither
                        // the cache nor the counter changes.
                        if (createdSprite && !isDiferentGenerator)
                        {
                            cacheLowerDetails[lowerDetailsIndex] = createdSprite;
                            lowerDetailsIndex++;
                        }
                    }
                }
                else
                {
                    var randomSprite = cacheLowerDetails[UnityEngine.Random.Range(0, cacheLowerDetails.Length)];
                    var spriteRenderer = lowerDetail.gameObject.GetOrAddComponent<SpriteRenderer>();
                    if (generateOutline)
                    {
                        spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                    }

                    if (spriteRenderer != null)
                    {
                        spriteRenderer.sprite = randomSprite;
                        // Reused sprites are given the same sorting layer and order that
                        // FillRoomWithSprites gives generated ones. Lower detail draws at order 0,
                        // base detail at 1 and middle detail at 2.
                        spriteRenderer.sortingLayerName = "Background";
                        spriteRenderer.sortingOrder = 0;
                    }
                }
            }

            if (lower2Layers != null && lower2Layers.Count > 0)
            {
                if (lower2DetailsIndex < cacheLower2Details.Length || isDiferentGenerator)
                {
                    var lower2DetailsProbability = lower2DetailsProbabilities.GetRandom();

                    if (lower2DetailsProbability != null)
                    {
                        // The second lower layer renders onto baseDetail with sorting order 1, so
                        // it draws above the lower layer's order 0.
                        var createdSprite = FillRoomTextureWithSprites(lower2DetailsProbability, lower2Layers, baseDetail.gameObject,
                           1f, 1, 1);

                        if (createdSprite && !isDiferentGenerator)
                        {
                            cacheLower2Details[lower2DetailsIndex] = createdSprite;
                            lower2DetailsIndex++;
                        }
                    }
                }
                else
                {
                    var randomSprite = cacheLower2Details[UnityEngine.Random.Range(0, cacheLower2Details.Length)];
                    var spriteRenderer = baseDetail.gameObject.GetOrAddComponent<SpriteRenderer>();
                    if (generateOutline)
                    {
                        spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                    }


                    if (spriteRenderer != null)
                    {
                        spriteRenderer.sprite = randomSprite;
                        spriteRenderer.sortingLayerName = "Background";
                        spriteRenderer.sortingOrder = 1;
                    }
                }
            }

            if (middleLayers != null && middleLayers.Count > 0)
            {
                // The middle layer is composed fresh for every room and never cached. It uses the
                // room info's hand-placed zones instead of a probability map.
                FillRoomZonesWithSprites(roomInfo.detailGenerationInfo.middleDetailZones, middleLayers, middleDetail.gameObject, roomInfo.detailGenerationInfo.middleDetailGenerationProb,
                    roomInfo.detailGenerationInfo.middleDetailsPerZone, 2);
            }



            // One roll per room. The particle prefab is parented to the room and centred on it
            // when the roll is below particlesDetailGenerationProb.
            var particlesProb = UnityEngine.Random.Range(0f, 1f);
            if (particlesProb < roomInfo.detailGenerationInfo.particlesDetailGenerationProb && particles != null && particles.Count > 0)
            {
                particlesDetail = GameObject.Instantiate(particles.GetRandom(), this.transform.position, Quaternion.identity);
                particlesDetail.transform.parent = this.transform;
                particlesDetail.transform.localPosition = Vector3.zero;
            }

            if (breakable != null && breakable.Count > 0)
            {
                FillRoomWithBreakables(roomInfo.detailGenerationInfo.middleDetailZones, breakable, roomInfo.detailGenerationInfo.breakablesPerZone, roomInfo.detailGenerationInfo.breakablesProbability);
            }
            if (creatures != null && creatures.Count > 0)
            {
                FillRoomWithCreatures(roomInfo.detailGenerationInfo.middleDetailZones, creatures, roomInfo.detailGenerationInfo.creaturesPerZone, roomInfo.detailGenerationInfo.creaturesDetailGenerationProb);
            }
        }
    }


    /// <summary>
    /// Performs the same generation as the DetailsPrefabRegister overload, step for step. The only
    /// difference is that each detail list is looked up here through the static per-culture,
    /// per-level accessors. GenerateDetailsToFile and RoomPlaced (version 0) call this form.
    /// </summary>
    public void SpawnDetails()
    {
        if (roomInfo != null && roomInfo.culture != ItemMaster.Culture.Unknown)
        {
            //Objects
            List<GameObject> breakable = null;
            breakable = DetailsPrefabRegister.GetBreakableDetailsByCulture(roomInfo.culture, DungeonManager.Instance.level);

            List<GameObject> particles = null;
            particles = DetailsPrefabRegister.GetParticleDetailsByCulture(roomInfo.culture, DungeonManager.Instance.level);

            List<GameObject> creatures = null;
            creatures = DetailsPrefabRegister.GetCreatureDetailsByCulture(roomInfo.culture, DungeonManager.Instance.level);

            List<GameObject> walls = null;
            walls = DetailsPrefabRegister.GetWallDetailsByCulture(roomInfo.culture, DungeonManager.Instance.level);

            //Details
            List<Sprite> lowerLayers = null;
            lowerLayers = DetailsPrefabRegister.GetLowerLayerDetailsByCulture(roomInfo.culture, DungeonManager.Instance.level);

            List<Sprite> lower2Layers = null;
            lower2Layers = DetailsPrefabRegister.GetLower2LayerDetailsByCulture(roomInfo.culture, DungeonManager.Instance.level);

            List<Sprite> middleLayers = null;
            middleLayers = DetailsPrefabRegister.GetMiddleLayerDetailsByCulture(roomInfo.culture, DungeonManager.Instance.level);

            List<Sprite> lowerDetailsProbabilities = null;
            lowerDetailsProbabilities = DetailsPrefabRegister.GetLower1GenerationProbabilitiesByCulture(roomInfo.culture, DungeonManager.Instance.level);

            List<Sprite> lower2DetailsProbabilities = null;
            lower2DetailsProbabilities = DetailsPrefabRegister.GetLower2GenerationProbabilitiesByCulture(roomInfo.culture, DungeonManager.Instance.level);

            DetailsPrefabRegister detailsData = DetailsPrefabRegister.LoadDetails(roomInfo.culture, DungeonManager.Instance.level);


            if (walls != null && walls.Count > 0 && detailSpawners != null)
            {
                // Same wall-prop rule as the other overload: a spawner child is filled when
                // Random.value is above 1 - wallDetailGenerationProb.
                float percentSpawnDetail = 1.0f - roomInfo.detailGenerationInfo.wallDetailGenerationProb;
                for (int i = 0; i < detailSpawners.childCount; i++)
                {
                    var spawnPercentage = UnityEngine.Random.value;
                    if (spawnPercentage > percentSpawnDetail)
                    {
                        GameObject wall = walls.GetRandom();
                        GameObject detailInstantiated = GameObject.Instantiate(wall);

                        detailInstantiated.transform.parent = detailSpawners.GetChild(i);
                        detailInstantiated.transform.Reset();

                        Animator animator = detailInstantiated.GetComponent<Animator>();
                        if (animator != null)
                        {
                            animator.enabled = true;
                        }
                    }
                }
            }


            // Foreign-culture rooms bypass the shared cache, for the same reason as in the other
            // overload.
            bool isDiferentGenerator = roomInfo.culture != DungeonManager.Instance.culture;
            if (lowerLayers != null && lowerLayers.Count > 0)
            {
                // Generates while the cache has free slots or the culture differs. Otherwise it
                // reuses one of the three cached sprites.
                if (lowerDetailsIndex < cacheLowerDetails.Length || isDiferentGenerator)
                {
                    var lowerDetailsProbability = lowerDetailsProbabilities.GetRandom();

                    if (lowerDetailsProbability != null)
                    {
                        var createdSprite = FillRoomTextureWithSprites(lowerDetailsProbability, lowerLayers, lowerDetail.gameObject,
                            1f, 1, 0);

                        // The sprite is stored only when generation placed something and the room
                        // uses the dungeon's main culture.
                        if (createdSprite && !isDiferentGenerator)
                        {
                            cacheLowerDetails[lowerDetailsIndex] = createdSprite;
                            lowerDetailsIndex++;
                        }
                    }
                }
                else
                {
                    var randomSprite = cacheLowerDetails[UnityEngine.Random.Range(0, cacheLowerDetails.Length)];
                    var spriteRenderer = lowerDetail.gameObject.GetOrAddComponent<SpriteRenderer>();
                    if (generateOutline)
                    {
                        spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                    }

                    if (spriteRenderer != null)
                    {
                        spriteRenderer.sprite = randomSprite;
                        spriteRenderer.sortingLayerName = "Background";
                        spriteRenderer.sortingOrder = 0;
                    }
                }
            }

            if (lower2Layers != null && lower2Layers.Count > 0)
            {
                if (lower2DetailsIndex < cacheLower2Details.Length || isDiferentGenerator)
                {
                    var lower2DetailsProbability = lower2DetailsProbabilities.GetRandom();

                    if (lower2DetailsProbability != null)
                    {
                        // Bakes onto baseDetail at sorting order 1, above the lower layer.
                        var createdSprite = FillRoomTextureWithSprites(lower2DetailsProbability, lower2Layers, baseDetail.gameObject,
                           1f, 1, 1);

                        if (createdSprite && !isDiferentGenerator)
                        {
                            cacheLower2Details[lower2DetailsIndex] = createdSprite;
                            lower2DetailsIndex++;
                        }
                    }
                }
                else
                {
                    var randomSprite = cacheLower2Details[UnityEngine.Random.Range(0, cacheLower2Details.Length)];
                    var spriteRenderer = baseDetail.gameObject.GetOrAddComponent<SpriteRenderer>();
                    if (generateOutline)
                    {
                        spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                    }


                    if (spriteRenderer != null)
                    {
                        spriteRenderer.sprite = randomSprite;
                        spriteRenderer.sortingLayerName = "Background";
                        spriteRenderer.sortingOrder = 1;
                    }
                }
            }

            if (middleLayers != null && middleLayers.Count > 0)
            {
                // Middle details come from the zone list and are composited into a single texture
                // at sorting order 2.
                FillRoomZonesWithSprites(roomInfo.detailGenerationInfo.middleDetailZones, middleLayers, middleDetail.gameObject, roomInfo.detailGenerationInfo.middleDetailGenerationProb,
                    roomInfo.detailGenerationInfo.middleDetailsPerZone, 2);
            }



            var particlesProb = UnityEngine.Random.Range(0f, 1f);
            if (particlesProb < roomInfo.detailGenerationInfo.particlesDetailGenerationProb && particles != null && particles.Count > 0)
            {
                particlesDetail = GameObject.Instantiate(particles.GetRandom(), this.transform.position, Quaternion.identity);
                particlesDetail.transform.parent = this.transform;
                particlesDetail.transform.localPosition = Vector3.zero;
            }

            if (breakable != null && breakable.Count > 0)
            {
                FillRoomWithBreakables(roomInfo.detailGenerationInfo.middleDetailZones, breakable, roomInfo.detailGenerationInfo.breakablesPerZone, roomInfo.detailGenerationInfo.breakablesProbability);
            }
            if (creatures != null && creatures.Count > 0)
            {
                FillRoomWithCreatures(roomInfo.detailGenerationInfo.middleDetailZones, creatures, roomInfo.detailGenerationInfo.creaturesPerZone, roomInfo.detailGenerationInfo.creaturesDetailGenerationProb);
            }
        }
    }


    /// <summary>
    /// Each zone is shrunk by half a 24×24 footprint on every side, so a breakable's square stays
    /// inside the zone. For a zone (0, 0, 100, 60), centres fall in x 12..88 and y 12..48. Each
    /// zone gets perzone independent tries at the given probability. A candidate that overlaps any
    /// breakable already placed in any zone is dropped, not retried.
    /// </summary>
    private void FillRoomWithBreakables(List<Rect> roomPositions, List<GameObject> breakables, int perzone, float probability)
    {
        List<Rect> breakablesCreated = new List<Rect>();


        Rect breakableRect = new Rect(0, 0, 0, 0);
        Vector2 breakableSize = Vector2.one * 24;
        breakableRect.size = breakableSize;

        foreach (Rect position in roomPositions)
        {

            Rect positionRect = new Rect(position.position + breakableSize * 0.5f, position.size - breakableSize);

            for (int j = 0; j < perzone; j++)
            {

                if (UnityEngine.Random.Range(0f, 1f) < probability)
                {


                    Vector2 createPosition = new Vector2(UnityEngine.Random.Range(positionRect.x, positionRect.x + positionRect.width),
                    UnityEngine.Random.Range(positionRect.y, positionRect.y + positionRect.height));


                    // Rect is a struct, so reusing breakableRect is fine: Add below stores a copy
                    // of its current value, not a shared reference.
                    breakableRect.position = createPosition - breakableSize * 0.5f;

                    int breakablesCount = breakablesCreated.Count;
                    bool alreadyIn = false;
                    for (int i = 0; i < breakablesCount; i++)
                    {
                        if (breakablesCreated[i].Intersect(breakableRect))
                        {
                            alreadyIn = true;

                            break;
                        }
                    }


                    if (!alreadyIn)
                    {
                        breakablesCreated.Add(breakableRect);

                        // Zone coordinates are relative to the room, so the room's world position
                        // is added. The instance is then parented to the room.
                        var obstacle = GameObject.Instantiate(breakables.GetRandom(), createPosition + (Vector2)this.transform.position, Quaternion.identity);
                        obstacle.transform.parent = this.transform;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Like FillRoomWithBreakables, but there is no margin and no overlap test. Creatures can land
    /// anywhere inside a zone, including on top of each other.
    /// </summary>
    private void FillRoomWithCreatures(List<Rect> roomPositions, List<GameObject> creatures, int perzone, float probability)
    {
        foreach (Rect position in roomPositions)
        {
            for (int j = 0; j < perzone; j++)
            {
                if (UnityEngine.Random.Range(0f, 1f) < probability)
                {
                    Vector2 createPosition = new Vector2(UnityEngine.Random.Range(position.x, position.x + position.width),
                        UnityEngine.Random.Range(position.y, position.y + position.height));

                    var obstacle = GameObject.Instantiate(creatures.GetRandom(), createPosition + (Vector2)this.transform.position, Quaternion.identity);
                    obstacle.transform.parent = this.transform;
                }
            }
        }
    }
    /// <summary>
    /// Gathers random positions for detail sprites inside each zone and hands them to
    /// FillRoomWithSprites, which bakes them into one texture. Positions are dictionary keys, so
    /// two rolls that land on the same point keep only the later sprite. A generationProb of 1
    /// fills every slot, because the test uses &lt;=. When nothing is rolled, the parent keeps
    /// whatever sprite it already had.
    /// </summary>
    private void FillRoomZonesWithSprites(List<Rect> roomPositions, List<Sprite> details, GameObject parent, float generationProb, int detailsPerZone, int layer)
    {

        Dictionary<Vector2, Sprite> roomDetails = new Dictionary<Vector2, Sprite>();
        foreach (Rect position in roomPositions)
        {

            for (int j = 0; j < detailsPerZone; j++)
            {

                if (UnityEngine.Random.Range(0f, 1f) <= generationProb)
                {
                    Sprite detail = details.GetRandom();

                    // The zone is shrunk by the sprite's texture size so the chosen point is a
                    // centre that keeps the whole sprite inside the zone.
                    Rect positionRect = new Rect(position.x + detail.texture.width / 2f, position.y + detail.texture.height / 2f,
                        position.width - detail.texture.width, position.height - detail.texture.height);
                    Vector2 detailPos = new Vector2(UnityEngine.Random.Range(positionRect.x, positionRect.x + positionRect.width),
                    UnityEngine.Random.Range(positionRect.y, positionRect.y + positionRect.height));

                    roomDetails[detailPos] = detail;
                }
            }
        }
        if (roomDetails.Count > 0)
        {
            FillRoomWithSprites(parent, layer, roomDetails);
        }
    }

    /// <summary>
    /// Treats detailProbSprite as a probability map. Each pixel covers a step-sized cell of the
    /// floor, and a detail is placed at the cell's corner with chance red * 0.5. Example: a 121×67
    /// map gives steps of (4, 4). Pixel (10, 5) maps to (40 - 242, 20 - 134) = (-202, -114), and a
    /// red value of 0.6 gives a 0.3 chance. Returns the baked sprite, or null when no pixel
    /// succeeds.
    /// </summary>
    Sprite FillRoomTextureWithSprites(Sprite detailProbSprite, List<Sprite> details, GameObject parent, float generationProb, int detailsPerZone, int layer)
    {

        Dictionary<Vector2, Sprite> roomDetails = new Dictionary<Vector2, Sprite>();

        Vector2 step = new Vector2((float)roomFloorWidth / detailProbSprite.texture.width,
            (float)roomFloorHeight / detailProbSprite.texture.height);
        Vector2 startPosition = new Vector2((float)roomFloorWidth * -0.5f, (float)roomFloorHeight * -0.5f);

        for (int x = 0; x < detailProbSprite.texture.width; x++)
        {
            for (int y = 0; y < detailProbSprite.texture.height; y++)
            {
                if (UnityEngine.Random.Range(0f, 1f) <= detailProbSprite.texture.GetPixel(x, y).r * percentLearnedAjustment)
                {
                    Sprite detail = details.GetRandom();
                    Vector2 detailPos = new Vector2(x * step.x, y * step.y) + startPosition;

                    roomDetails[detailPos] = detail;
                }

            }
        }

        if (roomDetails.Count > 0)
        {
            return FillRoomWithSprites(parent, layer, roomDetails);
        }
        return null;
    }

    /// <summary>
    /// Fills a GameObject with the sprites passed by parameters in the Dictionary
    /// </summary>
    /// <param name="parent">GameObject where the details will be added</param>
    /// <param name="layer">Layer depth set to the spriteRenderer of the parent</param>
    /// <param name="detailPositions">Dictionary with the local positions of the details</param>
    private Sprite FillRoomWithSprites(GameObject parent, int layer, Dictionary<Vector2, Sprite> detailPositions)
    {

        // A new floor-sized texture is created on every call. Nothing here releases it, so each
        // generated layer keeps its own texture.
        Texture2D destTex = new Texture2D(roomFloorWidth, roomFloorHeight, TextureFormat.ARGB32, false);


        // Only alpha is cleared in the loop below. The colour channels keep whatever the new
        // texture started with, which is harmless because a zero alpha hides them.
        Color32[] destPix = destTex.GetPixels32();

        //Set all the room textureAlpha to 0
        for (int y = 0; y < roomFloorHeight; y++)
        {
            int destRowStart = y * roomFloorWidth;

            for (int x = 0; x < roomFloorWidth; x++)
            {
                destPix[x
                    + destRowStart
                    ].a = 0;
            }
        }

        // Sprites are stamped in dictionary enumeration order. An opaque pixel from a later entry
        // overwrites an earlier one, while transparent source pixels leave what is already there.
        foreach (KeyValuePair<Vector2, Sprite> kvp in detailPositions)
        {
            // Get Sprite's pixel and size:
            Color32[] srcPix = kvp.Value.texture.GetPixels32();
            int srcWidth = kvp.Value.texture.width;
            int srcHeight = kvp.Value.texture.height;
            // The pos in the dest. texture, lower left corner of the sprite
            int xPos = (int)Mathf.Round(kvp.Key.x - srcWidth / 2f + roomFloorWidth / 2f);
            int yPos = (int)Mathf.Round(kvp.Key.y - srcHeight / 2f + roomFloorHeight / 2f);

            // A per-sprite coin flip picks one of two column mappings. The second writes the
            // columns in reverse order, so about half the details appear mirrored.
            bool shouldFlip = UnityEngine.Random.Range(0f, 1f) > 0.5f;

            // Copy the pixels
            for (int y = 0; y < srcHeight; y++)
            {
                int srcRowStart = y * srcWidth;
                for (int x = 0; x < srcWidth; x++)
                {
                    int xSpriteIndex = xPos + (shouldFlip ? x : srcWidth - x);
                    int ySpriteIndex = yPos + y;
                    // A 2-pixel margin on all four sides is never written, so details stop just
                    // short of the floor edge, and anything hanging off the floor is clipped
                    // instead of wrapping into the next row.
                    if (xSpriteIndex < roomFloorWidth - 2 && xSpriteIndex >= 2 && ySpriteIndex < roomFloorHeight - 2 && ySpriteIndex >= 2)
                    {
                        // Source and dest. pixel index
                        int srcPixelIndex = x + srcRowStart;
                        Color32 spritePixel = srcPix[srcPixelIndex];

                        int destPixelIndex = xSpriteIndex + ySpriteIndex * roomFloorWidth;

                        if (spritePixel.a != 0)
                        {
                            destPix[destPixelIndex] = spritePixel;
                        }
                    }
                }
            }
        }
        destTex.SetPixels32(destPix);
        // Apply uploads the edited pixels to the GPU. Without it, the sprite would show the
        // texture as it was created. Point filtering keeps pixel-art edges sharp.
        destTex.Apply();
        destTex.filterMode = FilterMode.Point;


        var spriteRenderer = parent.GetOrAddComponent<SpriteRenderer>();
        if (generateOutline)
        {
            spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
        }
        // A centre pivot and 1 pixel per unit make the sprite cover exactly roomFloorWidth by
        // roomFloorHeight world units, centred on the parent.
        spriteRenderer.sprite = Sprite.Create(destTex, new Rect(0, 0, roomFloorWidth, roomFloorHeight), new Vector2(0.5f, 0.5f), 1f);
        spriteRenderer.sortingLayerName = "Background";
        spriteRenderer.sortingOrder = layer;
        return spriteRenderer.sprite;
    }

    /// <summary>
    /// Loads the generator asset from Resources on each call. The cast yields null if the asset is
    /// missing or has a different type, and the call on the next line would then throw.
    /// </summary>
    public void GetMiddleDetailFromGrid()
    {
        var roomGenerator = Resources.Load("DungeonRoomGenerator") as DungeonRoomGenerator;
        roomGenerator.GetMiddleDetailZonesFromGrid(this);
    }

    /// <summary>
    /// Rebuilds roomEnemies and deadEnemies from the chosen spawn pack. At most one enemy becomes a
    /// champion, and only if the room allows champions and the roll passes; its slot is picked
    /// uniformly among the pack's spawns. Every enemy is parented under a fresh DungeonLevelEnemies
    /// container that SpawnChests and ResurrectEnemy reuse later.
    /// </summary>
    public void SpawnEnemies()
    {
        roomEnemies = new List<Enemy>();
        deadEnemies = new List<DungeonRoomInfo.EnemySpawn>();


        int championIndex = -1;

        var championProb = UnityEngine.Random.Range(0f, 1f);
        if (roomInfo.enemiesSpawnPacks != null && roomInfo.enemiesSpawnPacks.Count > 0 && roomInfo.canContainChampion)
        {
            float probChampion = Constants.GetFloat("championProb");
            // When the current day time is Afternoon, the champion chance is read from the
            // championProbAtNight constant instead.
            if (TimeManagerV2.Instance && TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon)
            { probChampion = Constants.GetFloat("championProbAtNight"); }
            championIndex = championProb < probChampion ? UnityEngine.Random.Range(0, roomInfo.enemiesSpawnPacks[currentSpawnPack].spawns.Count) : -1;
        }

        enemiesContainer = new GameObject("DungeonLevelEnemies");
        enemiesContainer.transform.SetParent(transform);
        enemiesContainer.transform.localPosition = Vector2.zero;

        // When the chosen pack index is past the end of the list, this falls back to the first
        // pack.
        if(roomInfo.enemiesSpawnPacks!= null && roomInfo.enemiesSpawnPacks.Count <= currentSpawnPack)
        {
            currentSpawnPack = 0; 
        }

        if (roomInfo.enemiesSpawnPacks != null && roomInfo.enemiesSpawnPacks.Count>0)
        {
            var enemyPacks = roomInfo.enemiesSpawnPacks[currentSpawnPack];

            if (enemyPacks.spawns.Count > 0)
            {
                for (int i = 0; i < enemyPacks.spawns.Count; i++)
                {
                    var spawnPair = enemyPacks.spawns[i];
                    var index = spawnPair.index;

                    // championIndex stays -1 unless the champion roll passed, so the comparison
                    // can be true for at most one spawn.
                    SpawnEnemy(spawnPair, index, championIndex == i);
                }
            }
        }
    }

    /// <summary>
    /// Spawns a single enemy on a tile, creating the container lazily so the method also works
    /// outside SpawnEnemies. Returns null when no prefab matches the name or the instance lacks an
    /// Enemy component; in the second case the instantiated object stays in the scene. A champion
    /// request is honoured only when the room allows champions.
    /// </summary>
    public Enemy SpawnEnemy(DungeonRoomInfo.EnemySpawn spawnPair, int tile, bool isChampion = false)
    {
        if (!enemiesContainer)
        {
            enemiesContainer = new GameObject("DungeonLevelEnemies");
            enemiesContainer.transform.SetParent(transform);
            enemiesContainer.transform.localPosition = Vector2.zero;
        }
        var enemyObject = CreateEnemyPrefab(tile, spawnPair.enemy, enemiesContainer.transform);
        if (enemyObject != null)
        {
            Enemy createdEnemy = enemyObject.GetComponent<Enemy>();

            if (createdEnemy != null)
            {
                // Recording the spawn record here is what lets EnemyDefeated later add this enemy
                // to deadEnemies for ResurrectEnemy.
                enemiesToSpawnSelection[createdEnemy] = spawnPair;
                createdEnemy.enemyRoom = this;
                createdEnemy.gameObject.SetActive(true);
                createdEnemy.Init(spawnPair.enemy.name);

                if (isChampion && roomInfo.canContainChampion)
                {
                    createdEnemy.TransformToChampion();
                }

                roomEnemies.Add(createdEnemy);
                return createdEnemy;
            }
        }
        return null;
    }

    /// <summary>
    /// Looks the name up in the enemy register first, then in the general prefab register. The
    /// instance is wrapped in an EnemySpawn holder placed at the tile, so the enemy itself sits at
    /// local zero. EnemyDefeated depends on this nesting when it moves the enemy up to the holder's
    /// parent.
    /// </summary>
    GameObject CreateEnemyPrefab(int tile, PrefabSpawnInfo enemyInfo, Transform parent)
    {
        GameObject enemyPrefab = null;
        enemyPrefab = EnemiesPrefabRegister.GetEnemyByName(enemyInfo.name);

        GameObject spawnedInstance = null;

        if (!enemyPrefab)
        {
            enemyPrefab = PrefabRegister.Instance.GetPrefabByName(enemyInfo.name);
        }
        if (enemyPrefab)
        {
            GameObject enemyContainer = new GameObject("EnemySpawn");
            enemyContainer.transform.SetParent(parent);
            enemyContainer.transform.localPosition = TranslateTileToPosition(tile);


            spawnedInstance = GameObject.Instantiate(enemyPrefab, enemyContainer.transform);
            spawnedInstance.transform.localPosition = Vector2.zero;
            spawnedInstance.transform.localRotation = Quaternion.identity;
            spawnedInstance.transform.localScale = Vector3.one;
        }
        else
        {
            Debug.Log("ENEMY " + enemyInfo.name + " WAS NOT FOUND \n room: " + this.name);
        }
        return spawnedInstance;
    }

    /// <summary>
    /// Brings back an enemy only from a record still in deadEnemies. The record is removed even if
    /// spawning fails, so each death can be undone at most once. The revived enemy starts targeting
    /// the player at once instead of waiting enemyTimeToStartTargetingPlayer. Depends on
    /// enemiesContainer, which SpawnEnemies creates.
    /// </summary>
    public void ResurrectEnemy(DungeonRoomInfo.EnemySpawn spawn)
    {
        if (spawn != null && deadEnemies.Contains(spawn))
        {
            var enemyObject = CreateEnemyPrefab(spawn.index, spawn.enemy, enemiesContainer.transform);
            deadEnemies.Remove(spawn);
            if (enemyObject != null)
            {
                Enemy createdEnemy = enemyObject.GetComponent<Enemy>();
                enemiesToSpawnSelection[createdEnemy] = spawn;

                if (createdEnemy != null)
                {
                    createdEnemy.enemyRoom = this;
                    createdEnemy.Init(spawn.enemy.name);
                    createdEnemy.enemyBehaviour.StartTargetingPlayer();
                    roomEnemies.Add(createdEnemy);
                }
            }
        }
    }

    /// <summary>
    /// The order matters. The enemy is removed first, so the cleared check sees the updated list.
    /// The cleared check (which also needs the room unlocked) marks the room, refreshes the minimap
    /// and raises OnAllEnemiesDefeated before OnEnemyDefeated. Only when the enemy was really in
    /// the list is it lifted out of its EnemySpawn holder and its spawn record stored in
    /// deadEnemies.
    /// </summary>
    internal void EnemyDefeated(Enemy enemy)
    {

        bool removed = roomEnemies.Remove(enemy);

        if (AreAllEnemiesDefeated())
        {
            isRoomCleared = true;
            HUDManager.Instance.minimap.UpdateRoom(this);
            if (OnAllEnemiesDefeated != null)
            {
                OnAllEnemiesDefeated();
            }
        }
        if (OnEnemyDefeated != null)
            OnEnemyDefeated(enemy);

        if (removed)
        {
            enemy.transform.SetParent(enemy.transform.parent.parent);

            if (enemiesToSpawnSelection.ContainsKey(enemy))
            {
                int x = 0, y = 0;
                TranslatePositionToTile(enemy.transform.position, ref x, ref y);
                // The death tile is rebuilt with the roomTileCountX constant as the row width. For
                // example, column 3, row 2 with a width of 20 gives index 43, which ResurrectEnemy
                // later passes to TranslateTileToPosition.
                enemiesToSpawnSelection[enemy].index = x + y * Constants.GetInt("roomTileCountX");
                deadEnemies.Add(enemiesToSpawnSelection[enemy]);
            }
        }
    }

    /// <summary>
    /// Called by name through Invoke from EnterRoom after enemiesAppearDelay, and cancelled by name
    /// in ExitRoom, so renaming it breaks both calls. Each enemy is reactivated and begins
    /// targeting after enemyTimeToStartTargetingPlayer seconds.
    /// </summary>
    public void EnableEnemies()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("DungeonRoom.EnableEnemies\n");
        sb.AppendFormat("  enemies {0} [{1}]\n", roomEnemies.Count, string.Join(", ", roomEnemies.ConvertAll<string>(x=>x.name).ToArray()));

        foreach (Enemy enemy in roomEnemies)
        {
            enemy.gameObject.SetActive(true);
            var enemyBehaviour = enemy.GetComponent<EnemyBehaviour>();
            if (enemyBehaviour != null)
            {
                enemyBehaviour.StartTargetingPlayerAfterTime(enemyTimeToStartTargetingPlayer);
            }
        }
    
        Debug.Log(sb);
    }


    /// <summary>
    /// Loops over a copy, so if roomEnemies changes during the behaviour callbacks the loop is not
    /// invalidated. Each behaviour is told the player left and has pending targeting cancelled
    /// before the enemy is deactivated.
    /// </summary>
    public void DisableEnemies()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("DungeonRoom.DisableEnemies\n");
        sb.AppendFormat("  enemies {0} [{1}]\n", roomEnemies.Count, string.Join(", ", roomEnemies.ConvertAll<string>(x => x.name).ToArray()));

        List<Enemy> checkList = new List<Enemy>(roomEnemies);
        foreach (Enemy enemy in checkList)
        {

            EnemyBehaviour enemyBehaviour = enemy.enemyBehaviour;
            if(enemyBehaviour)
            {
                enemyBehaviour.OnPlayerLeaveRoom();
                enemyBehaviour.CancelPlayerTargetingAfterTime();
            }
            enemy.gameObject.SetActive(false);
 
        }

        Debug.Log(sb);
    }



    /// <summary>
    /// Cleared means no vulnerable enemies remain and the room is not locked. EnemyDefeated and
    /// RoomPlaced gate OnAllEnemiesDefeated on this.
    /// </summary>
    public bool AreAllEnemiesDefeated()
    {
        return areAllEnemiesDefeated && !isLocked;
    }

    /// <summary>
    /// Stamps a corpse sprite into the middle-detail texture at a world position. The conversion
    /// subtracts the room position and adds half the floor size: with the room at (1120, 0) and the
    /// position (1130, 10), the target is (252, 144). This does nothing when middleDetail has no
    /// SpriteRenderer. The texture is edited in place, so the stamp persists for the room's
    /// lifetime.
    /// </summary>
    public void SpawnEnemyDeadSprite(Sprite s, Vector3 position)
    {
        position = -this.transform.position + new Vector3(roomFloorWidth / 2f, roomFloorHeight / 2f) + position;

        SpriteRenderer floor = middleDetail == null ? null : middleDetail.gameObject.GetComponent<SpriteRenderer>();

        if (floor != null)
        {

            var destination = floor.sprite.texture;

            int xStartPoint = (int)(position.x - s.texture.width / 2f);
            int yStartPoint = (int)(position.y - s.texture.height / 2f);

            bool shouldFlip = UnityEngine.Random.Range(0f, 1f) < 0.5f;

            for (int x = 0; x < s.texture.width; x++)
            {
                for (int y = 0; y < s.texture.height; y++)
                {
                    // Picks the mirrored or straight source column per call, so corpses face
                    // either way. Pixels with zero alpha and pixels outside the destination
                    // texture are skipped.
                    int xS = shouldFlip ? x : s.texture.width - x;
                    if (s.texture.GetPixel(xS, y).a > 0 &&
                        xStartPoint + x >= 0 && xStartPoint + x < destination.width
                        && yStartPoint + y >= 0 && yStartPoint + y < destination.height)
                    {
                        destination.SetPixel(xStartPoint + x, yStartPoint + y, s.texture.GetPixel(xS, y));
                    }
                }
            }
            destination.Apply();
            destination.filterMode = FilterMode.Point;

            floor.sprite = Sprite.Create(destination, new Rect(0.0f, 0.0f, destination.width, destination.height), new Vector2(0.5f, 0.5f), 1);
        }
    }

    /// <summary>
    /// Moves the boundary in this door's slot to the closed layer and tag. A door not found in
    /// roomDoors (index -1), or a slot with no boundary, is ignored. The door's own collider is
    /// switched off only when the floor data requested it.
    /// </summary>
    public void OnDoorClosed(DungeonDoor door)
    {
        int doorIndex = roomDoors.IndexOf(door);

        if (doorIndex >= 0 && roomDoorsBoundaries != null
            && doorIndex < roomDoorsBoundaries.Count && roomDoorsBoundaries[doorIndex] != null)
        {
            roomDoorsBoundaries[doorIndex].gameObject.layer = doorClosedLayer;
            roomDoorsBoundaries[doorIndex].gameObject.tag = doorClosedTag;
            if (disableColliderOnClose)
            {
                door.GetComponent<Collider2D>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Mirror of OnDoorClosed. The door's collider is re-enabled unconditionally, which undoes the
    /// optional disable done on close.
    /// </summary>
    public void OnDoorOpened(DungeonDoor door)
    {
        int doorIndex = roomDoors.IndexOf(door);

        if (doorIndex >= 0 && roomDoorsBoundaries != null
            && doorIndex < roomDoorsBoundaries.Count && roomDoorsBoundaries[doorIndex] != null)
        {
            roomDoorsBoundaries[doorIndex].gameObject.layer = doorOpenedLayer;
            roomDoorsBoundaries[doorIndex].gameObject.tag = doorOpenedTag;
            door.GetComponent<Collider2D>().enabled = true;
        }
    }

    /// <summary>
    /// Closes when the room is locked, or when it is an unlocked dead end that still holds enemies.
    /// Each door closes after 0.3 s and its boundary switches to the closed layer and tag. The
    /// special door is handled separately because its roomDoors slot may not hold it. The hero's
    /// warning animation follows after 0.5 s.
    /// </summary>
    void CloseAllDoors()
    {
        if (!isLocked && isDeadEnd && roomEnemies.Count > 0 || isLocked)
        {
            for (int i = 0; i < roomDoors.Count; i++)
            {
                if (roomDoors[i] != null)
                {
                    roomDoors[i].CloseDoorAfterTime(0.3f);

                    if (i < roomDoorsBoundaries.Count && roomDoorsBoundaries[i] != null)
                    {
                        roomDoorsBoundaries[i].layer = doorClosedLayer;
                        roomDoorsBoundaries[i].tag = doorClosedTag;
                    }
                }
            }

            if (specialDoor != null)
            {
                specialDoor.CloseDoorAfterTime(0.3f);

                if (specialRoomIndex < roomDoorsBoundaries.Count && roomDoorsBoundaries[specialRoomIndex] != null)
                {
                    roomDoorsBoundaries[specialRoomIndex].layer = doorClosedLayer;
                    roomDoorsBoundaries[specialRoomIndex].tag = doorClosedTag;
                }
            }

            HeroMerchant.Instance.heroMerchantController.PlayWarningAnimationAfterTime(0.5f);
        }
    }
    /// <summary>
    /// Opens every connected door when the room is unlocked, or when it is a dead end. In an
    /// Intermediate dungeon whose special door is a NextLevelDoor, ordinary slots are skipped, so
    /// only the special door opens. Doors without a destination stay shut.
    /// </summary>
    public void OpenAllDoors()
    {
        if (!isLocked || isDeadEnd)
        {
            for (int i = 0; i < roomDoors.Count; i++)
            {
                DungeonDoor currentEndDoor = roomDoors[i];
                if (!(currentEndDoor is NextLevelDoor) && DungeonManager.Instance.intermediateInfo.dungeonType ==
                    DungeonManager.DungeonType.Intermediate && specialDoor is NextLevelDoor)
                {
                    continue;
                }
                if (roomDoors[i] != null && roomDoors[i].destinationRoom != null)
                {
                    roomDoors[i].OpenDoor();

                    if (i < roomDoorsBoundaries.Count && roomDoorsBoundaries[i] != null)
                    {
                        roomDoorsBoundaries[i].layer = doorOpenedLayer;
                        roomDoorsBoundaries[i].tag = doorOpenedTag;
                    }
                }
            }

            if (specialDoor != null)
            {
                specialDoor.OpenDoor();

                if (specialRoomIndex < roomDoorsBoundaries.Count && roomDoorsBoundaries[specialRoomIndex] != null)
                {
                    roomDoorsBoundaries[specialRoomIndex].layer = doorOpenedLayer;
                    roomDoorsBoundaries[specialRoomIndex].tag = doorOpenedTag;
                }
            }
        }
    }

    /// <summary>
    /// Disables the door in slot i and its collider. The index is not range-checked, so i must be a
    /// valid slot.
    /// </summary>
    public void DisableDoor(int i)
    {
        if (roomDoors[i] != null)
        {
            roomDoors[i].DisableDoor();
            roomDoors[i].GetComponent<Collider2D>().enabled = false;
        }

        if (roomDoorsBoundaries.Count > specialRoomIndex && roomDoorsBoundaries[specialRoomIndex] != null)
        {
            roomDoorsBoundaries[specialRoomIndex].gameObject.layer = doorClosedLayer;
            roomDoorsBoundaries[specialRoomIndex].gameObject.tag = doorClosedTag;
        }
    }

    /// <summary>
    /// Shuts only doors that lead nowhere, turning off their colliders and moving their boundaries
    /// to the closed layer. The tag is skipped when doorClosedTag is null or empty, which is its
    /// state until RoomPlaced or SetFloorData assigns it.
    /// </summary>
    public void DisableAllDoors()
    {
        for (int i = 0; i < roomDoors.Count; i++)
        {
            if (roomDoors[i] != null && roomDoors[i].destinationRoom == null)
            {
                roomDoors[i].DisableDoor();
                roomDoors[i].GetComponent<Collider2D>().enabled = false;
                if (roomDoorsBoundaries.Count > i && roomDoorsBoundaries[i] != null)
                {
                    roomDoorsBoundaries[i].gameObject.layer = doorClosedLayer;
                    if (!String.IsNullOrEmpty(doorClosedTag))
                    {
                        roomDoorsBoundaries[i].gameObject.tag = doorClosedTag;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Re-enables a collider only for a door that is enabled, already open and not waiting on a
    /// pending CloseDoor invoke, so a door that is about to close does not become passable again.
    /// </summary>
    public void EnableRoomDoorsColliders()
    {
        for (int i = 0; i < roomDoors.Count; i++)
        {
            if (roomDoors[i] != null && !roomDoors[i].isDisabled && roomDoors[i].isOpened && !roomDoors[i].IsInvoking("CloseDoor"))
            {
                roomDoors[i].GetComponent<Collider2D>().enabled = true;
            }
        }
    }

    public void DisableRoomDoorsColliders()
    {
        for (int i = 0; i < roomDoors.Count; i++)
        {
            if (roomDoors[i] != null && !roomDoors[i].isDisabled)
            {
                roomDoors[i].GetComponent<Collider2D>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Returns true as soon as any slot holds a door with a destination room, meaning the room has
    /// at least one connection. Returns false for a room with no links.
    /// </summary>
    public bool HasFreeDoor()
    {
        for (int i = 0; i < roomDoors.Count; i++)
        {
            if (roomDoors[i] != null && roomDoors[i].destinationRoom != null)
            {
                return true;
            }
        }
        return false;
    }

    public void SetAsDeadEnd(bool value = true)
    {
        isEnd = value;
    }

    public List<DungeonDoor> GetUsedDoors()
    {
        List<DungeonDoor> usedDoors = new List<DungeonDoor>();

        for (int i = 0; i < roomDoors.Count; i++)
        {
            if (roomDoors[i] && roomDoors[i].destinationRoom)
            {
                usedDoors.Add(roomDoors[i]);
            }
        }

        return usedDoors;
    }

    /// <summary>
    /// Clears the caller's list, then copies all slots, including null ones, so index positions
    /// keep the North, South, West, East order. The return value tells whether any door reports
    /// CanBeConnected.
    /// </summary>
    public bool GetDoors(List<DungeonDoor> oDoors)
    {
        oDoors.Clear();

        bool canConnect = false;
        for (int i = 0; i < roomDoors.Count; ++i)
        {
            DungeonDoor door = roomDoors[i];
            canConnect |= (door && door.CanBeConnected);
            oDoors.Add(door);
        }

        return canConnect;
    }

    /// <summary>
    /// Direct slot lookups with no bounds check. They need roomDoors to hold four entries, as
    /// Process builds it, and may return null for a destroyed door.
    /// </summary>
    public DungeonDoor GetNorthDoor()
    {
        return roomDoors[0];
    }

    public DungeonDoor GetSouthDoor()
    {
        return roomDoors[1];
    }

    public DungeonDoor GetWestDoor()
    {
        return roomDoors[2];
    }

    public DungeonDoor GetEastDoor()
    {
        return roomDoors[3];
    }

    /// <summary>
    /// Returns the room beyond the north door, or null when the slot is empty or unconnected. The
    /// other three direction getters follow the same pattern.
    /// </summary>
    public DungeonRoom GetNorthRoom()
    {
        var doorToOtherRoom = GetNorthDoor();

        if (doorToOtherRoom != null)
        {
            return doorToOtherRoom.destinationRoom;
        }
        return null;


    }

    public DungeonRoom GetSouthRoom()
    {
        var doorToOtherRoom = GetSouthDoor();

        if (doorToOtherRoom != null)
        {
            return doorToOtherRoom.destinationRoom;
        }
        return null;
    }

    public DungeonRoom GetEastRoom()
    {
        var doorToOtherRoom = GetEastDoor();

        if (doorToOtherRoom != null)
        {
            return doorToOtherRoom.destinationRoom;
        }
        return null;
    }

    public DungeonRoom GetWestRoom()
    {
        var doorToOtherRoom = GetWestDoor();

        if (doorToOtherRoom != null)
        {
            return doorToOtherRoom.destinationRoom;
        }
        return null;
    }

    /// <summary>
    /// Links both rooms only when this room's north door and the other room's south door both exist
    /// and are free. The other room is moved one room height up and given map coordinates (x, y +
    /// 1). Both facing boundaries switch to the EnemyBoundary layer. Each door's entry point is set
    /// 35 units beyond the facing door, inside the destination room. Only this room's isEnd is
    /// cleared.
    /// </summary>
    public bool ConnectNorthRoom(DungeonRoom room)
    {
        bool connected = false;

        DungeonDoor upDoor = GetNorthDoor();
        DungeonDoor downDoor = room.GetSouthDoor();

        if (upDoor != null && downDoor != null && upDoor.destinationRoom == null && downDoor.destinationRoom == null)
        {
            upDoor.destinationRoom = room;
            downDoor.destinationRoom = this;

            upDoor.EnableDoor();
            downDoor.EnableDoor();

            Vector3 roomPosition = this.transform.position;
            roomPosition.y += size.y;

            room.transform.position = roomPosition;

            room.x = x;
            room.y = y + 1;

            if (roomDoorsBoundaries.Count > 0 && roomDoorsBoundaries[0] != null)
            {
                roomDoorsBoundaries[0].layer = LayerMask.NameToLayer("EnemyBoundary");
            }

            if (room.roomDoorsBoundaries.Count > 1 && room.roomDoorsBoundaries[1] != null)
            {
                room.roomDoorsBoundaries[1].layer = LayerMask.NameToLayer("EnemyBoundary");
            }
            // Entry point for the player going north: just above the other room's south door. For
            // a south door at y = -300 it sits at y = -265.
            upDoor.playerEnterDestinyRoomPoint.position = new Vector3(downDoor.transform.position.x,
                downDoor.transform.position.y + doorSeparation,
                downDoor.transform.position.z);

            downDoor.playerEnterDestinyRoomPoint.position = new Vector3(upDoor.transform.position.x,
                upDoor.transform.position.y - doorSeparation,
                upDoor.transform.position.z);
            isEnd = false;
            
            connected = true;
        }

        return connected;
    }

    /// <summary>
    /// Same linking as ConnectNorthRoom in the opposite direction: the other room goes one room
    /// height below, at (x, y - 1), and entry points are offset 35 units back toward each room's
    /// interior.
    /// </summary>
    public bool ConnectSouthRoom(DungeonRoom room)
    {
        bool connected = false;

        DungeonDoor downDoor = GetSouthDoor();
        DungeonDoor upDoor = room.GetNorthDoor();

        if (downDoor != null && upDoor != null && downDoor.destinationRoom == null && upDoor.destinationRoom == null)
        {
            downDoor.destinationRoom = room;
            upDoor.destinationRoom = this;

            downDoor.EnableDoor();
            upDoor.EnableDoor();

            Vector3 roomPosition = this.transform.position;
            roomPosition.y -= size.y;

            room.transform.position = roomPosition;

            room.x = x;
            room.y = y - 1;

            if (roomDoorsBoundaries.Count > 1 && roomDoorsBoundaries[1] != null)
            {
                roomDoorsBoundaries[1].layer = LayerMask.NameToLayer("EnemyBoundary");
            }
            if (room.roomDoorsBoundaries.Count > 0 && room.roomDoorsBoundaries[0] != null)
            {
                room.roomDoorsBoundaries[0].layer = LayerMask.NameToLayer("EnemyBoundary");
            }
            
            downDoor.playerEnterDestinyRoomPoint.position = new Vector3(upDoor.transform.position.x,
                upDoor.transform.position.y - doorSeparation,
                upDoor.transform.position.z);

            upDoor.playerEnterDestinyRoomPoint.position = new Vector3(downDoor.transform.position.x,
                downDoor.transform.position.y + doorSeparation,
                downDoor.transform.position.z);
            isEnd = false;

            connected = true;
        }

        return connected;
    }

    /// <summary>
    /// Horizontal counterpart of the vertical links. The other room is placed size.x to the right
    /// at (x + 1, y), boundary slots 3 and 2 switch to EnemyBoundary, and entry points are offset
    /// 35 units along x.
    /// </summary>
    public bool ConnectEastRoom(DungeonRoom room)
    {
        bool connected = false;

        DungeonDoor rightDoor = GetEastDoor();
        DungeonDoor leftDoor = room.GetWestDoor();

        if (rightDoor != null && leftDoor != null && rightDoor.destinationRoom == null && leftDoor.destinationRoom == null)
        {
            rightDoor.destinationRoom = room;
            leftDoor.destinationRoom = this;

            rightDoor.EnableDoor();
            leftDoor.EnableDoor();

            Vector3 roomPosition = this.transform.position;
            roomPosition.x += size.x;

            room.transform.position = roomPosition;

            room.x = x + 1;
            room.y = y;

            if (roomDoorsBoundaries.Count > 3 && roomDoorsBoundaries[3] != null)
            {
                roomDoorsBoundaries[3].layer = LayerMask.NameToLayer("EnemyBoundary");
            }
            if (room.roomDoorsBoundaries.Count > 2 && room.roomDoorsBoundaries[2] != null)
            {
                room.roomDoorsBoundaries[2].layer = LayerMask.NameToLayer("EnemyBoundary");
            }

            rightDoor.playerEnterDestinyRoomPoint.position = new Vector3(leftDoor.transform.position.x + doorSeparation,
                leftDoor.transform.position.y,
                leftDoor.transform.position.z);

            leftDoor.playerEnterDestinyRoomPoint.position = new Vector3(rightDoor.transform.position.x - doorSeparation,
                rightDoor.transform.position.y,
                rightDoor.transform.position.z);
            isEnd = false;

            connected = true;
        }
        return connected;
    }

    /// <summary>
    /// Places the other room size.x to the left at (x - 1, y), pairing this room's west slot 2 with
    /// its east slot 3.
    /// </summary>
    public bool ConnectWestRoom(DungeonRoom room)
    {
        bool connected = false;

        DungeonDoor leftDoor = GetWestDoor();
        DungeonDoor rightDoor = room.GetEastDoor();

        if (leftDoor != null && rightDoor != null && leftDoor.destinationRoom == null && rightDoor.destinationRoom == null)
        {
            leftDoor.destinationRoom = room;
            rightDoor.destinationRoom = this;

            leftDoor.EnableDoor();
            rightDoor.EnableDoor();

            Vector3 roomPosition = this.transform.position;
            roomPosition.x -= size.x;

            room.transform.position = roomPosition;

            room.x = x - 1;
            room.y = y;

            if (roomDoorsBoundaries.Count > 2 && roomDoorsBoundaries[2] != null)
            {
                roomDoorsBoundaries[2].layer = LayerMask.NameToLayer("EnemyBoundary");
            }
            if (room.roomDoorsBoundaries.Count > 3 && room.roomDoorsBoundaries[3] != null)
            {
                room.roomDoorsBoundaries[3].layer = LayerMask.NameToLayer("EnemyBoundary");
            }
            
            leftDoor.playerEnterDestinyRoomPoint.position = new Vector3(rightDoor.transform.position.x - doorSeparation,
                rightDoor.transform.position.y,
                rightDoor.transform.position.z);

            rightDoor.playerEnterDestinyRoomPoint.position = new Vector3(leftDoor.transform.position.x + doorSeparation,
                leftDoor.transform.position.y,
                leftDoor.transform.position.z);
            isEnd = false;

            connected = true;
        }
        return connected;
    }

    /// <summary>
    /// Only moves the boundary in the special door's slot to EnemyBoundary. A door not found in
    /// roomDoors is ignored.
    /// </summary>
    public void ConectSpecialDoor(DungeonDoor door)
    {
        int doorIndex = roomDoors.IndexOf(door);

        if (doorIndex != -1 && roomDoorsBoundaries.Count > doorIndex && roomDoorsBoundaries[doorIndex] != null)
        {
            roomDoorsBoundaries[doorIndex].layer = LayerMask.NameToLayer("EnemyBoundary");
        }
    }

    /// <summary>
    /// Scans obstaclesGrid for Chest tiles and picks a chest name for each based on culture and
    /// floor. Ordinary chests start locked until OnAllEnemiesDefeated runs UnLockRoomChests, and
    /// timed rooms give each one a slime. A prefab that carries an Enemy component is a mimic: it
    /// is wrapped and registered like a normal spawn. Needs enemiesContainer, so SpawnEnemies must
    /// have run first.
    /// </summary>
    public void SpawnChests()
    {
        roomChests = new List<Chest>();

        for (int i = 0; i < obstaclesGrid.Length; i++)
        {
            if (obstaclesGrid[i] == (int)DungeonRoomInfo.DungeonTile.Chest)
            {
                string chestName = DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer ?
                    GetWandererChestNameByFloor(!DungeonManager.Instance ? 0 : DungeonManager.Instance.level) :
                    GetChestNameByFloor(!DungeonManager.Instance ? 0 : DungeonManager.Instance.level);

                var spawnedChest = SpawnChest(i, chestName);

                if (spawnedChest != null)
                {
                    Chest chest = spawnedChest.GetComponent<Chest>();

                    if (chest != null)
                    {
                        roomChests.Add(chest);
                        chest.isLocked = true;

                        // Timed rooms attach a TimedChestSlime next to the chest, under the same
                        // parent, and point it at the chest.
                        if (roomInfo.isTimedRoom)
                        {
                            var timedChestPrefab = PrefabRegister.Instance.GetPrefabByName("TimedChestSlime");
                            if (timedChestPrefab)
                            {
                                var timedSlimeChest = GameObject.Instantiate(timedChestPrefab, chest.transform.parent);
                                if (timedSlimeChest)
                                {
                                    TimedChestSlime slime = timedSlimeChest.GetComponent<TimedChestSlime>();
                                    if (slime)
                                    {
                                        slime.chest = chest;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Enemy enemy = spawnedChest.GetComponent<Enemy>();
                        if (enemy != null)
                        {
                            // The mimic gets the same EnemySpawn holder nesting that
                            // CreateEnemyPrefab builds, which EnemyDefeated relies on when it
                            // reparents the dead enemy.
                            GameObject enemyContainer = new GameObject("EnemySpawn");
                            enemyContainer.transform.SetParent(enemiesContainer.transform);
                            enemyContainer.transform.localPosition = TranslateTileToPosition(i);
                            spawnedChest.transform.SetParent(enemyContainer.transform);

                            DungeonRoomInfo.EnemySpawn spawnPair = new DungeonRoomInfo.EnemySpawn();
                            spawnPair.enemy = new PrefabSpawnInfo();
                            spawnPair.enemy.name = chestName;
                            spawnPair.index = i;
                            specialEnemiesSpawns.Add(spawnPair);
                            enemiesToSpawnSelection[enemy] = spawnPair;

                            enemy.enemyRoom = this;
                            enemy.gameObject.SetActive(true);
                            enemy.Init(spawnPair.enemy.name);
                            roomEnemies.Add(enemy);
                            // Setting this makes isDeadEnd true, so CloseAllDoors will lock a room
                            // holding a mimic while enemies remain.
                            containsMimics = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns a mimic of the given chest type on a tile. The name is the room culture, then
    /// "Mimic", then the ChestsIDs entry at the enum's integer value; enum value 2, for example,
    /// reads the third ID. Assumes the prefab resolves and carries an Enemy component, because the
    /// result is used without null checks. Needs enemiesContainer to exist.
    /// </summary>
    public void SpawnMimic(Chest.chestType type, int tile)
    {
        string chestName = Constants.GetStringArray("ChestsIDs")[(int)type];
        chestName = roomInfo.culture.ToString() + "Mimic" + chestName;

        var spawnedChest = SpawnChest(tile, chestName);

        Enemy enemy = spawnedChest.GetComponent<Enemy>();

        GameObject enemyContainer = new GameObject("EnemySpawn");
        enemyContainer.transform.SetParent(enemiesContainer.transform);
        enemyContainer.transform.localPosition = TranslateTileToPosition(tile);
        spawnedChest.transform.SetParent(enemyContainer.transform);

        DungeonRoomInfo.EnemySpawn spawnPair = new DungeonRoomInfo.EnemySpawn();
        spawnPair.enemy = new PrefabSpawnInfo();
        spawnPair.enemy.name = chestName;
        spawnPair.index = tile;
        specialEnemiesSpawns.Add(spawnPair);
        enemiesToSpawnSelection[enemy] = spawnPair;

        enemy.enemyRoom = this;
        enemy.gameObject.SetActive(true);
        enemy.Init(spawnPair.enemy.name);
        roomEnemies.Add(enemy);
        containsMimics = true;
    }

    /// <summary>
    /// Searches the general prefab register first. The culture-specific enemy register is the
    /// fallback, which is where mimic prefabs resolve. A null prefab makes the overload below
    /// return null.
    /// </summary>
    public GameObject SpawnChest(int tile, string chestName)
    {
        GameObject prefab = PrefabRegister.Instance.GetPrefabByName(chestName);

        // Keep the check. So it can determine if this chest can be found in the register
        if (prefab == null)
        {
            prefab = EnemiesPrefabRegister.GetEnemyByName(roomInfo.culture, chestName);
        }

        return SpawnChest(tile, prefab);
    }

    /// <summary>
    /// Instantiates the prefab under the room at the tile's local centre. Returns null when the
    /// prefab is null.
    /// </summary>
    public GameObject SpawnChest(int tile, GameObject prefab)
    {
        GameObject spawnedInstance = null;
        if (prefab)
        {
            spawnedInstance = GameObject.Instantiate(prefab);

            if (spawnedInstance != null)
            {
                spawnedInstance.transform.SetParent(this.transform);
                spawnedInstance.transform.localPosition = TranslateTileToPosition(tile);
            }
        }
        return spawnedInstance;
    }

    public void LockRoomChests()
    {
        foreach (Chest chest in roomChests)
        {
            chest.isLocked = true;
        }
    }

    /// <summary>
    /// Runs as an OnAllEnemiesDefeated handler, so chests open, and play their unlock sound,
    /// exactly when the room is cleared.
    /// </summary>
    public void UnLockRoomChests()
    {
        foreach (Chest chest in roomChests)
        {
            chest.isLocked = false;
            chest.PlayUnlockChestSound();
        }
    }

    public bool ContainsPoint(Vector2 pos)
    {
        return GetRoomBounds().Contains(pos);
    }

    /// <summary>
    /// Floor rectangle in world space, centred on the room plus its vertical offset. With the room
    /// at the origin and roomCenterYOffset 10, the result is (-242, -124, 484, 268).
    /// </summary>
    public Rect GetRoomBounds()
    {
        var offset = transform.position;
        offset += new Vector3(0, roomCenterYOffset, 0);
        return new Rect((offset.x - roomFloorWidth * 0.5f), (offset.y - roomFloorHeight * 0.5f), roomFloorWidth, roomFloorHeight);
    }

    /// <summary>
    /// Leaving a room raises the exit events and marks it visited. It cancels a pending
    /// EnableEnemies so hidden enemies don't wake later, disables enemies, drops the inventory
    /// subscription and the drop-list coroutine, and updates the minimap. The room object itself is
    /// switched off 0.5 s later, and EnterRoom cancels that if the player comes back first. A
    /// foreign-culture room restores the dungeon's main ambient sound.
    /// </summary>
    public virtual void ExitRoom()
    {
        TriggerOnExitRoom();


        hasBeenVisited = true;
        CancelInvoke("EnableEnemies");
        DisableEnemies();

        HeroMerchantInventory.OnItemAddedToInventory -= OnHeroPickedItem;
        HeroMerchant.Instance.IsInCombat = false;
        // Stopping by name works only because EnterRoom starts the coroutine with its string name.
        StopCoroutine("CleanDropList");
        MimimapUpdateOnExitRoom();

        Invoke("DisableRoom", 0.5f);

        if (roomInfo.culture != DungeonManager.Instance.culture)
        {
            AmbientSoundManager.StopCurrentAmbient();
            AmbientSoundManager.PlayDungeonMainAmbient(DungeonManager.Instance.culture);
        }

    }

    /// <summary>
    /// Called through Invoke by name from ExitRoom. After the room is deactivated, the PolyNav map
    /// is regenerated.
    /// </summary>
    void DisableRoom()
    {
        gameObject.SetActive(false);
        PolyNav2D.current.GenerateMap(true);
    }

    /// <summary>
    /// Entering a room cancels a pending deactivation, schedules enemies to appear after
    /// enemiesAppearDelay, and subscribes to item pickups. It sets the combat flag if any enemy is
    /// listed, locks doors through CloseAllDoors when needed, updates the minimap and activates the
    /// room. Then it switches ambient sound for foreign cultures, raises enter events and passes
    /// the holes texture to detail materials before music starts.
    /// </summary>
    public virtual void EnterRoom()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("DungeonRoom.EnterRoom");
        sb.AppendFormat("  roomInfo.name: {0}", roomInfo.name);

        CancelInvoke("DisableRoom");
        Invoke("EnableEnemies", enemiesAppearDelay);


        // A coroutine cannot be started on an inactive object, so the drop-list cleanup starts
        // only when the room is already active at this point.
        if (gameObject.activeSelf)
            StartCoroutine("CleanDropList");

        HeroMerchantInventory.OnItemAddedToInventory += OnHeroPickedItem;

        if (roomEnemies.Count > 0)
        {
            HeroMerchant.Instance.IsInCombat = true;
        }
        CloseAllDoors();
        MimimapUpdateOnEnterRoom();
        gameObject.SetActive(true);


        if (roomInfo.culture != DungeonManager.Instance.culture)
        {
            AmbientSoundManager.StopCurrentAmbient();
            AmbientSoundManager.PlayDungeonMainAmbient(roomInfo.culture);
        }

        TriggerOnRoomEnter();

        //Holes guard
        if (holesRenderer && holesRenderer.material && holesRenderer.material.HasProperty("_HolesTexture"))
        {
            holesRenderer.material.SetTexture("_HolesTexture", holesRenderer.sprite.texture);

            if (backgroundRenderer && backgroundRenderer.material && backgroundRenderer.material.HasProperty("_HolesTexture"))
            {
            }

            var lowerRenderer = lowerDetail.GetComponent<SpriteRenderer>();
            if (lowerRenderer && lowerRenderer.material && lowerRenderer.material.HasProperty("_HolesTexture"))
            {
                lowerRenderer.material.SetTexture("_HolesTexture", holesRenderer.sprite.texture);
            }
            var baseRenderer = baseDetail.GetComponent<SpriteRenderer>();
            if (baseRenderer && baseRenderer.material && baseRenderer.material.HasProperty("_HolesTexture"))
            {
                baseRenderer.material.SetTexture("_HolesTexture", holesRenderer.sprite.texture);
            }
        }

        //Play music on call
        OnMustPlayMusic?.Invoke();
        Debug.Log(sb);
    }

    #region Generation Methods
    /// <summary>
    /// Centres the navigation area on the camera objective and sizes its collider to the room,
    /// shifted by the same vertical offset as the floor.
    /// </summary>
    public virtual void PreparePolyNavForRoom(PolyNav2D polyNav)
    {
        polyNav.transform.position = cameraObjective.gameObject.transform.position;
        polyNav.GetComponent<BoxCollider2D>().size = size;
        polyNav.GetComponent<BoxCollider2D>().offset = new Vector2(0, roomCenterYOffset);
    }

    public List<ItemStack> GetDropList()
    {
        return _droppedItems;
    }

    /// <summary>
    /// Appends the stacks and notifies listeners with the live list, not a copy.
    /// </summary>
    public void AddDropItems(List<ItemStack> items)
    {
        _droppedItems.AddRange(items);

        if (OnDropListChanged != null)
        {
            OnDropListChanged(_droppedItems);
        }
    }

    /// <summary>
    /// Listeners are notified only when the stack was actually removed. Null or unknown items
    /// change nothing.
    /// </summary>
    public void RemoveDropItem(ItemStack item)
    {
        if (item != null && _droppedItems.Remove(item))
        {
            if (OnDropListChanged != null)
            {
                OnDropListChanged(_droppedItems);
            }
        }
    }

    /// <summary>
    /// Runs every frame while the room is entered, removing null entries and notifying listeners
    /// only when something was removed.
    /// </summary>
    IEnumerator CleanDropList()
    {
        while (true)
        {
            if (_droppedItems.RemoveAll(x => x == null) > 0 && OnDropListChanged != null)
            {
                OnDropListChanged(_droppedItems);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Totals one item type across every place it can be in this room: inside chests, on the floor,
    /// and stolen by flying repair golems among the room's enemies.
    /// </summary>
    public int GetItemCountInRoom(ItemMaster item)
    {
        int count = 0;
        foreach (Chest chest in roomChests)
        {
            count += chest.GetItemCount(item);
        }

        foreach (var itemStack in _droppedItems.FindAll(x => x != null))
        {
            if (itemStack.master == item)
            {
                count += itemStack.Quantity;
            }
        }

        foreach (var enemy in roomEnemies)
        {
            if (enemy != null && enemy.enemyBehaviour is FlyingRepairGolemBehaviour)
            {
                FlyingRepairGolemBehaviour golem = (FlyingRepairGolemBehaviour)enemy.enemyBehaviour;
                foreach (var itemStack in golem.GetStolenItems())
                {
                    if (itemStack.master == item)
                    {
                        count += itemStack.Quantity;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Hooked to HeroMerchantInventory.OnItemAddedToInventory while the room is entered. A
    /// picked-up stack that is the same reference as a floor drop is removed from the drop list.
    /// </summary>
    void OnHeroPickedItem(ItemStack pickedItem, int slotIndex)
    {
        if (pickedItem != null)
        {
            int index = _droppedItems.FindIndex(x => x == pickedItem);
            if (index != -1)
            {
                _droppedItems.RemoveAt(index);
                if (OnDropListChanged != null)
                {
                    OnDropListChanged(_droppedItems);
                }
            }
        }
    }

    /// <summary>
    /// Finishes a placed room. It sets up music, spawns enemies and immediately hides them until
    /// EnterRoom, marks empty rooms cleared, spawns chests, and runs the generator passes that
    /// depend on the obstacle grid. Version 0 also sets holes, backgrounds, door layers and tags,
    /// and floor details. Tile zones are computed last, OnAllEnemiesDefeated fires right away for
    /// rooms already clear, and only the init room stays active.
    /// </summary>
    public virtual void RoomPlaced(int dungeonLevel, int version)
    {
        OnMustPlayMusic = () => { PlaylistManager.Instance.StartDungeonPlaylist(DungeonManager.Instance.level, DungeonManager.Instance.culture); };

        SpawnEnemies();
        DisableEnemies();
        // roomEnemies includes invulnerable enemies, so a room holding only those does not get
        // isRoomCleared here. AreAllEnemiesDefeated below still reports it clear when the room is
        // unlocked.
        if (roomEnemies.Count == 0)
        {
            isRoomCleared = true;
        }

        SpawnChests();

        if (obstaclesGrid != null && obstaclesGrid.Length > 0)
        {
            var roomGenerator = DungeonManager.Instance.roomGenerator;
            int floorVersion = DungeonManager.Instance.level;
            if (DungeonManager.Instance.culture != ItemMaster.Culture.Unknown)
            {
                roomGenerator.AddLightShadow(this);
                roomGenerator.GetMiddleDetailZonesFromGrid(this);
                roomGenerator.GenerateRocksPrefab(this);
                if (version == 0)
                {
                    roomGenerator.GenerateHolesPrefab(this);
                    roomGenerator.SetBackgroundImages(this, floorVersion);


                    // Version 0 rooms get fixed layers: closed doors behave as level boundaries
                    // and open doors as enemy boundaries, with the same tag in both states.
                    enemyBoundaryLayer = LayerMask.NameToLayer("EnemyBoundary");
                    boundaryLayer = LayerMask.NameToLayer("LevelBoundary");
                    doorClosedLayer = LayerMask.NameToLayer("LevelBoundary");
                    doorOpenedLayer = enemyBoundaryLayer;
                    doorClosedTag = "LevelBoundary";
                    doorOpenedTag = "LevelBoundary";
                    disableColliderOnClose = false;
                }
                roomGenerator.GenerateSlimePrefab(this);
                roomGenerator.GenerateAcidPrefab(this);
                roomGenerator.GenerateLavaPrefab(this);
                roomGenerator.GenerateElectricPrefab(this);
                roomGenerator.GenerateFallingFloorPrefab(this);
            }

            SpawnRoomPrefabs();
        }

        if (version == 0)
        {
            SpawnDetails();
        }
        SetTilesZones();

        // Fires the cleared handlers for rooms with nothing to fight, so their chests unlock and
        // doors open without any kill. The handlers are attached only if InitializeRoom ran
        // earlier.
        if (AreAllEnemiesDefeated())
        {
            OnAllEnemiesDefeated?.Invoke();
        }
        gameObject.SetActive(isInit);
    }

    /// <summary>
    /// Stores the outline flag before asking the generator for holes and outline, so detail
    /// renderers configured afterwards pick up the mask interaction.
    /// </summary>
    public void SetHolesImages(DungeonGenerationHoleData holeData)
    {
        var roomGenerator = DungeonManager.Instance.roomGenerator;


        generateOutline = holeData.generateOutline;
        roomGenerator.GenerateHolesPrefab(this, holeData);
        roomGenerator.GenerateOutlinePrefab(this, holeData); 
    }

    /// <summary>
    /// Applies floor data to the room. Door boundaries start in the closed state, with the
    /// configured closed layer and tag. Room boundaries get the floor's boundary tag and layer.
    /// Open doors always use the EnemyBoundary layer and the LevelBoundary tag.
    /// </summary>
    public void SetFloorData(DungeonGenerationFloorData floorData)
    {
        var roomGenerator = DungeonManager.Instance.roomGenerator;

        roomGenerator.SetBackgroundImages(this, floorData);

        enemyBoundaryLayer = LayerMask.NameToLayer("EnemyBoundary");
        boundaryLayer = LayerMask.NameToLayer(floorData.boundariesLayer);
        doorClosedLayer = LayerMask.NameToLayer(floorData.closedDoorLayer);
        doorOpenedLayer = enemyBoundaryLayer;
        doorClosedTag = floorData.closedDoorTag;
        doorOpenedTag = "LevelBoundary";
        disableColliderOnClose = floorData.disableDoorColliderOnClose;

        if (roomDoorsBoundaries.Count > 0)
        {
            roomDoorsBoundaries.ForEach(collider =>
            {
                collider.gameObject.tag = doorClosedTag;
                collider.gameObject.layer = doorClosedLayer;
            });
        }

        if (roomBoundaries.Count > 0)
        {
            roomBoundaries.ForEach(collider =>
            {
                collider.gameObject.tag = floorData.boundariesTag;
                collider.gameObject.layer = boundaryLayer;
            });
        }

    }

    /// <summary>
    /// Passes the light and shadow data on to the shared room generator. Nothing on this room
    /// itself changes.
    /// </summary>
    public void SetLightData(DungeonGenerationLightData lightData)
    {
        var roomGenerator = DungeonManager.Instance.roomGenerator;
        roomGenerator.SetLights(lightData.lights);
        roomGenerator.SetShadows(lightData.shadows);
    }

    /// <summary>
    /// Picks a chest type by weighted roll. Morning uses the daytime table and any other day time
    /// the night table. Level 1 and 2 have their own tables, and every other level uses the
    /// first-floor one. Weights are subtracted from the roll until it reaches zero: with [0.5, 0.3,
    /// 0.2] and a roll of 0.65, 0.15 remains after the first weight and -0.15 after the second, so
    /// index 1 wins. The chest may then become a culture mimic.
    /// </summary>
    string GetChestNameByFloor(int dungeonLevel)
    {
        bool intermediate = DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate;
        bool dayTime = TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning;
        float[] chestsProbabilities = dayTime ? Constants.GetFloatArray("firstFloorChestProbabilities") :
                                    Constants.GetFloatArray("firstFloorChestProbabilitiesAtNight");

        switch (dungeonLevel)
        {
            case 1:
                chestsProbabilities = dayTime ? Constants.GetFloatArray("secondFloorChestProbabilities") :
                                    Constants.GetFloatArray("secondFloorChestProbabilitiesAtNight");
                break;
            case 2:
                chestsProbabilities = dayTime ? Constants.GetFloatArray("thirdFloorChestProbabilities") :
                                    Constants.GetFloatArray("thirdFloorChestProbabilitiesAtNight");
                break;
        }

        var random = UnityEngine.Random.Range(0f, 1f);
        int index = 0;
        for (index = 0; index < chestsProbabilities.Length; index++)
        {
            random -= chestsProbabilities[index];
            if (random <= 0)
            {
                break;
            }
        }

        string chestName = Constants.GetStringArray("ChestsIDs")[index];


        // Intermediate dungeons, rooms with mimics disabled and timed rooms never turn chests into
        // mimics. Otherwise each chest type has its own mimic chance.
        if (!intermediate && canContainMimics && !roomInfo.isTimedRoom &&
            UnityEngine.Random.Range(0f, 1f) < Constants.GetFloatArray("mimicChestProbabilities")[index])
        {
            chestName = roomInfo.culture.ToString() + "Mimic" + chestName;
        }
        return chestName;
    }

    /// <summary>
    /// Same weighted roll as GetChestNameByFloor, but the four weights (wood, iron, gold, magic)
    /// are each read from a per-type table indexed by dungeonLevel, so the level must be a valid
    /// index into every table.
    /// </summary>
    string GetWandererChestNameByFloor(int dungeonLevel)
    {
        bool intermediate = DungeonManager.Instance.intermediateInfo.dungeonType == DungeonManager.DungeonType.Intermediate;
        List<float> chestsProbabilities;
        chestsProbabilities = new List<float> {
            Constants.GetFloatArray("wandererWoodChestFloorProbabilities")[dungeonLevel],
            Constants.GetFloatArray("wandererIronChestFloorProbabilities")[dungeonLevel],
            Constants.GetFloatArray("wandererGoldChestFloorProbabilities")[dungeonLevel],
            Constants.GetFloatArray("wandererMagicChestFloorProbabilities")[dungeonLevel] };


        var random = UnityEngine.Random.Range(0f, 1f);
        int index = 0;
        for (index = 0; index < chestsProbabilities.Count; index++)
        {
            random -= chestsProbabilities[index];
            if (random <= 0)
            {
                break;
            }
        }

        string chestName = Constants.GetStringArray("ChestsIDs")[index];


        if (!intermediate && canContainMimics && !roomInfo.isTimedRoom &&
            UnityEngine.Random.Range(0f, 1f) < Constants.GetFloatArray("mimicChestProbabilities")[index])
        {
            chestName = roomInfo.culture.ToString() + "Mimic" + chestName;
        }
        return chestName;
    }

    /// <summary>
    /// Both minimap helpers do nothing when the HUD has no minimap.
    /// </summary>
    void MimimapUpdateOnExitRoom()
    {
        if (HUDManager.Instance.minimap != null)
        {
            HUDManager.Instance.minimap.OnRoomExit(this);
        }
    }

    protected void MimimapUpdateOnEnterRoom()
    {
        if (HUDManager.Instance.minimap != null)
        {
            HUDManager.Instance.minimap.OnRoomEntered(this);
            HUDManager.Instance.minimap.Center(this);
        }
    }

    internal bool IsRoomAlreadyInitialized()
    {
        return isRoomInitialized;
    }

    /// <summary>
    /// Binds the room info and builds the grid. Then it destroys each door whose direction the info
    /// does not list, mapping slot 0..3 to North, South, West, East, and leaves that slot null.
    /// Finally it runs the one-time event wiring.
    /// </summary>
    [ContextMenu("InitializeAndGenerateCitizens")]
    internal void InitializeRoom(DungeonRoomInfo roomInfo)
    {
        this.roomInfo = roomInfo;
        LoadGridFromInfo();

        name = roomInfo.name;

        for (int i = 0; i < roomDoors.Count; i++)
        {
            bool existDoor = false;
            switch (i)
            {
                case 0: existDoor = roomInfo.availableDoors.Contains(DungeonRoomInfo.Doors.North); break;
                case 1: existDoor = roomInfo.availableDoors.Contains(DungeonRoomInfo.Doors.South); break;
                case 2: existDoor = roomInfo.availableDoors.Contains(DungeonRoomInfo.Doors.West); break;
                case 3: existDoor = roomInfo.availableDoors.Contains(DungeonRoomInfo.Doors.East); break;
            }
            if (!existDoor && roomDoors[i])
            {
                Destroy(roomDoors[i].gameObject);
                roomDoors[i] = null;
            }
        }
        InitializeRoom();
    }

    /// <summary>
    /// The isRoomInitialized guard makes the handlers attach only once, so repeated calls do not
    /// make the room unlock chests or open doors twice. They run in the order added: chests, doors,
    /// combat flag.
    /// </summary>
    public void InitializeRoom()
    {
        if (!isRoomInitialized)
        {
            OnAllEnemiesDefeated += UnLockRoomChests;
            OnAllEnemiesDefeated += OpenAllDoors;
            OnAllEnemiesDefeated += ResetHeroMerchantIsInCombat;

            isRoomInitialized = true;

            OnRoomInitialized?.Invoke();
        }
    }

    /// <summary>
    /// Returns the connected-zone number of a tile, or -1 for a tile that is not walkable or has
    /// not been zoned yet.
    /// </summary>
    public int GetTileZone(int tileIndex)
    {

        if (tilesZones.ContainsKey(tileIndex))
        {
            return tilesZones[tileIndex];
        }

        return -1;
    }

    List<int> GetWalkableTiles()
    {
        List<int> walkableTiles = new List<int>();

        for (int i = 0; i < gridSlicesX * gridSlicesY; ++i)
        {
            if (IsWalkable(i))
            {
                walkableTiles.Add(i);
            }
        }
        return walkableTiles;
    }

    /// <summary>
    /// A tile must be inside the grid. It is free when its value is 0 or shares no set bits with
    /// the mask 46. Indices at or past the end of obstaclesGrid count as door tiles.
    /// </summary>
    public virtual bool IsWalkable(int tileIndex)
    {
        bool existTile = ExistsTile(tileIndex);
        bool isDoorTile = tileIndex >= obstaclesGrid.Length;
        bool isFreeTile = tileIndex >= 0 && tileIndex < obstaclesGrid.Length
                                         && (obstaclesGrid[tileIndex] == 0 || (obstaclesGrid[tileIndex] & 46) == 0);

        return existTile && (isDoorTile || isFreeTile);
    }

    /// <summary>
    /// Labels walkable tiles by 4-way connectivity with a breadth-first flood fill. Each pass takes
    /// the lowest remaining walkable tile, spreads one zone number to every tile reachable through
    /// up, down, left and right moves, and then increments the number. Two floor areas separated by
    /// a full column of rocks therefore get zones 0 and 1. tilesZones is not cleared first.
    /// </summary>
    protected void SetTilesZones()
    {

        List<int> walkableTiles = GetWalkableTiles();

        int zone = 0;
        while (walkableTiles.Count > 0)
        {
            List<int> tilesToExplore = new List<int>();
            tilesToExplore.Add(walkableTiles[0]);

            while (tilesToExplore.Count > 0)
            {
                int currentTile = tilesToExplore[0];
                tilesZones[currentTile] = zone;

                // Removing each visited tile from the outer list is what makes the outer loop
                // finish once every walkable tile has a zone.
                walkableTiles.Remove(currentTile);

                tilesToExplore.RemoveAt(0);

                int upTile = GetUpTileIndex(currentTile);
                if (upTile != -1 && IsWalkable(upTile) && !tilesZones.ContainsKey(upTile))
                {
                    // AddUnique keeps a tile from being queued twice when two explored tiles both
                    // reach it before it is visited.
                    tilesToExplore.AddUnique(upTile);
                }

                int downTile = GetDownTileIndex(currentTile);
                if (downTile != -1 && IsWalkable(downTile) && !tilesZones.ContainsKey(downTile))
                {
                    tilesToExplore.AddUnique(downTile);
                }

                int rightTile = GetRightTileIndex(currentTile);
                if (rightTile != -1 && IsWalkable(rightTile) && !tilesZones.ContainsKey(rightTile))
                {
                    tilesToExplore.AddUnique(rightTile);
                }

                int leftTile = GetLeftTileIndex(currentTile);
                if (leftTile != -1 && IsWalkable(leftTile) && !tilesZones.ContainsKey(leftTile))
                {
                    tilesToExplore.AddUnique(leftTile);
                }
            }
            zone++;
        }
    }

    /// <summary>
    /// Prints the zone map with the top row first, so the text reads like the room. Each unzoned
    /// tile shows as "-".
    /// </summary>
    [ContextMenu("DebugTilesZones")]
    void DebugTilesZones()
    {
        string logMessage = string.Empty;
        Debug.Log("DebugTilesZones");
        for (int i = gridSlicesY - 1; i >= 0; i--)
        {
            for (int j = 0; j < gridSlicesX; j++)
            {
                int index = i * gridSlicesX + j;
                logMessage += tilesZones.ContainsKey(index) ? tilesZones[index].ToString() : "-";
            }

            logMessage += "\n";
        }

        Debug.Log(logMessage);
    }

    /// <summary>
    /// Recursive depth-first form of the same zone labelling. Non-walkable tiles are dropped from
    /// the remaining list, and already-zoned tiles stop recursion. Recursion can be as deep as the
    /// number of connected tiles.
    /// </summary>
    void TileZoneFiller(int tileIndex, int zone, List<int> remainingTilesToExplore)
    {
        if (!IsWalkable(tileIndex))
        {
            remainingTilesToExplore.Remove(tileIndex);
            return;
        }
        if (tilesZones.ContainsKey(tileIndex))
        {
            return;
        }

        tilesZones.Add(tileIndex, zone);
        remainingTilesToExplore.Remove(tileIndex);

        if (GetUpTileIndex(tileIndex) != -1)
        {
            TileZoneFiller(GetUpTileIndex(tileIndex), zone, remainingTilesToExplore);
        }

        if (GetRightTileIndex(tileIndex) != -1)
        {
            TileZoneFiller(GetRightTileIndex(tileIndex), zone, remainingTilesToExplore);
        }

        if (GetDownTileIndex(tileIndex) != -1)
        {
            TileZoneFiller(GetDownTileIndex(tileIndex), zone, remainingTilesToExplore);
        }

        if (GetLeftTileIndex(tileIndex) != -1)
        {
            TileZoneFiller(GetLeftTileIndex(tileIndex), zone, remainingTilesToExplore);
        }
    }

    /// <summary>
    /// Places the room info's hand-positioned prefabs at their local positions, looking first in
    /// the culture's obstacle register and then in the common one. Prefabs carrying an Enemy are
    /// initialised by name but not added to roomEnemies. Afterwards, one roll may turn a random
    /// breakable into a skeleton.
    /// </summary>
    protected void SpawnRoomPrefabs()
    {
        foreach (DungeonRoomInfo.PrefabSpawn spawnInfo in roomInfo.prefabSpawnPacks)
        {
            GameObject spawnPrefab = ObstaclePrefabRegister.GetObstacleByName(roomInfo.culture, spawnInfo.prefab.name);

            if (spawnPrefab == null)
            {
                spawnPrefab = ObstaclePrefabRegister.GetCommonObstacleByName(spawnInfo.prefab.name);
            }
            if (spawnPrefab != null)
            {

                var spawnedInstance = GameObject.Instantiate(spawnPrefab, this.transform);
                Enemy enemy = spawnedInstance.GetComponent<Enemy>();
                if (enemy != null)
                {
                    enemy.Init(spawnInfo.prefab.name);
                }
                spawnedInstance.transform.localPosition = spawnInfo.position;
            }
        }

        if (UnityEngine.Random.Range(0f, 1f) < Constants.GetFloat("roomSkeletonProbability"))
        {
            // FindObjectsOfType searches every active BreakableObjectBehaviour in the scene, so
            // the one transformed can belong to any active room, not only this one.
            var breakableInRoom = FindObjectsOfType<BreakableObjectBehaviour>();
            if (breakableInRoom != null && breakableInRoom.Length > 0)
            {
                BreakableObjectBehaviour breakableFound = breakableInRoom[UnityEngine.Random.Range(0, breakableInRoom.Length)];
                breakableFound.TransformToSkeleton();
            }
        }
    }

    /// <summary>
    /// Editor helper. It rebuilds the four door slots from the DungeonLevelDoors child, matching
    /// names containing Up, Down, Left and Right to slots 0 to 3, sets each door's owner to this
    /// room, and finds the camera objective if it is unset. Slots with no matching child stay null.
    /// </summary>
    [ContextMenu("Process")]
    void Process()
    {
        if (roomDoors == null)
            roomDoors = new List<DungeonDoor>();

        roomDoors.Clear();
        for (int i = 0; i < 4; i++)
            roomDoors.Add(null);
        foreach (Transform t in transform.Find("DungeonLevelDoors"))
        {
            if (t.name.Contains("Up"))
            {
                roomDoors[0] = t.GetComponent<DungeonDoor>();
                roomDoors[0].doorRoom = this;
            }

            if (t.name.Contains("Down"))
            {
                roomDoors[1] = t.GetComponent<DungeonDoor>();
                roomDoors[1].doorRoom = this;
            }

            if (t.name.Contains("Left"))
            {
                roomDoors[2] = t.GetComponent<DungeonDoor>();
                roomDoors[2].doorRoom = this;
            }

            if (t.name.Contains("Right"))
            {
                roomDoors[3] = t.GetComponent<DungeonDoor>();
                roomDoors[3].doorRoom = this;
            }
        }

        if (cameraObjective == null)
            cameraObjective = this.transform.Find("CameraObjective");

    }

    /// <summary>
    /// Puts a new door object where an existing slot's door stands: same parent and position,
    /// copied entry point. It stores the new door in the slot, switches the slot's boundary to
    /// EnemyBoundary and destroys the old door. Does nothing if replaceDoor is not found. The new
    /// object must carry a DungeonDoor.
    /// </summary>
    public void ReplaceNormalDoor(GameObject door, DungeonDoor replaceDoor)
    {
        int doorIndex = roomDoors.IndexOf(replaceDoor);
        DungeonDoor currentDoor = doorIndex == -1 ? null : roomDoors[doorIndex];
        if (doorIndex == -1 || !currentDoor)
        {
            return;
        }
        door.transform.SetParent(currentDoor.transform.parent);
        door.transform.position = currentDoor.transform.position;
        door.transform.localRotation = currentDoor.transform.rotation;

        DungeonDoor newDoor = door.GetComponent<DungeonDoor>();
        newDoor.playerEnterDestinyRoomPoint.position = replaceDoor.playerEnterDestinyRoomPoint.position;

        roomDoors[doorIndex] = newDoor;

        GameObject boundaryForDoor = roomDoorsBoundaries.Count > doorIndex ? roomDoorsBoundaries[doorIndex] : null;

        if (roomDoorsBoundaries.Count > doorIndex && boundaryForDoor != null)
        {
            boundaryForDoor.layer = LayerMask.NameToLayer("EnemyBoundary");
        }

        Destroy(currentDoor.gameObject);
    }

    /// <summary>
    /// Like ReplaceNormalDoor, but the new door is not stored in roomDoors. It is recorded as
    /// specialDoor, and its slot as specialRoomIndex. The old slot entry is destroyed, which Unity
    /// treats as null once destruction completes, so door loops skip it and CloseAllDoors and
    /// OpenAllDoors handle the special door separately.
    /// </summary>
    public void ReplaceSpecialDoor(GameObject door, DungeonDoor replaceDoor)
    {
        int doorIndex = roomDoors.IndexOf(replaceDoor);
        DungeonDoor currentDoor = doorIndex == -1 ? null : roomDoors[doorIndex];
        if (doorIndex == -1 || !currentDoor)
        {
            return;
        }
        door.transform.SetParent(currentDoor.transform.parent);
        door.transform.position = currentDoor.transform.position;
        door.transform.localRotation = currentDoor.transform.rotation;


        GameObject boundaryForDoor = roomDoorsBoundaries.Count > doorIndex ? roomDoorsBoundaries[doorIndex] : null;

        if (roomDoorsBoundaries.Count > doorIndex && boundaryForDoor != null)
        {
            boundaryForDoor.layer = LayerMask.NameToLayer("EnemyBoundary");
        }

        Destroy(currentDoor.gameObject);

        specialDoor = door.GetComponent<DungeonDoor>();

        specialRoomIndex = doorIndex;
    }

    /// <summary>
    /// Only the init room gets this door. It is created at the chosen slot's position and rotation,
    /// initialised and parented beside the old door, which is then disabled and destroyed. The
    /// local lastLevelDoor hides the field of the same name, so the field is not set here.
    /// </summary>
    public void AddSpecialInitDoor(GameObject door, int lastDoorDirectionIndex)
    {
        if (isInit)
        {
            int doorIndex = lastDoorDirectionIndex;

            DungeonLastLevelDoor lastLevelDoor = GameObject.Instantiate(door, roomDoors[doorIndex].transform.position,
            roomDoors[doorIndex].transform.rotation).GetComponent<DungeonLastLevelDoor>();
            lastLevelDoor.Initialize();
            lastLevelDoor.transform.SetParent(roomDoors[doorIndex].transform.parent);

            roomDoors[doorIndex].DisableDoor();
            Destroy(roomDoors[doorIndex].gameObject);

            specialRoomIndex = doorIndex;
        }
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;


        if (roomInfo != null && roomInfo.detailGenerationInfo != null &&
            roomInfo.detailGenerationInfo.middleDetailZones != null && roomInfo.detailGenerationInfo.middleDetailZones.Count > 0)
        {
            // Draws each middle-detail zone as a cyan rectangle offset by the room position, so
            // zone placement can be checked in the scene view.
            foreach (var zone in roomInfo.detailGenerationInfo.middleDetailZones)
            {
                Gizmos.DrawLine(new Vector3(zone.x + this.transform.position.x, zone.y + this.transform.position.y),
                new Vector3(zone.x + this.transform.position.x, zone.y + zone.height + this.transform.position.y));

                Gizmos.DrawLine(new Vector3(zone.x + this.transform.position.x, zone.y + zone.height + this.transform.position.y),
                new Vector3(zone.x + zone.width + this.transform.position.x, zone.y + zone.height + this.transform.position.y));

                Gizmos.DrawLine(new Vector3(zone.x + zone.width + this.transform.position.x, zone.y + zone.height + this.transform.position.y),
                new Vector3(zone.x + zone.width + this.transform.position.x, zone.y + this.transform.position.y));

                Gizmos.DrawLine(new Vector3(zone.x + this.transform.position.x, zone.y + this.transform.position.y),
                new Vector3(zone.x + zone.width + this.transform.position.x, zone.y + this.transform.position.y));
            }
        }


        if (tilesZones.Keys.Count > 1500)
        {
            return;
        }
    }

    /// <summary>
    /// Virtual so derived rooms can change how clearing ends combat. Does nothing when no
    /// HeroMerchant exists.
    /// </summary>
    protected virtual void ResetHeroMerchantIsInCombat()
    {
        if(HeroMerchant.Instance)
        {
            HeroMerchant.Instance.IsInCombat = false;
        }
    }

    #endregion

    #region Unity Methods
    /// <summary>
    /// Editor export. It runs detail generation, then writes the lower-detail texture as a PNG
    /// under the project's Assets/EditorExport folder, which must already exist. Needs lowerDetail
    /// to end up with a sprite.
    /// </summary>
    [ContextMenu("GenerateDetailsToFile")]
    private void GenerateDetailsToFile()
    {
        SpawnDetails();
        Texture2D savedTexture = lowerDetail.GetComponent<SpriteRenderer>().sprite.texture;

        string directoryPath = "/EditorExport/";
        string fileName = "lowertexture_" + this.gameObject.name;
        File.WriteAllBytes(Application.dataPath + directoryPath + fileName + ".png", savedTexture.EncodeToPNG());
    }

    /// <summary>
    /// Editor shortcut. It finds the first connected door in slots 0 to 3, teleports the hero 20%
    /// of the way from that door toward the room centre, then asks the manager to change rooms
    /// through it. A door at (0, 300) in a room at the origin gives (0, 240).
    /// </summary>
    [ContextMenu("Enter Room")]
    private void ForceEnterRoom()
    {
        bool existDoor = false;
        DungeonDoor door = null;
        for (int i = 0; i < 4 && !existDoor; i++)
        {
            DungeonDoor d = roomDoors[i];
            if (d != null && d.destinationRoom != null)
            {
                door = d;
                existDoor = true;
            }
        }

        if (door)
        {
            var position = door.transform.position;
            position += (transform.position - door.transform.position) * 0.2f;
            HeroMerchant.Instance.heroMerchantController.TeleportTo(position);
        }

        DungeonManager.Instance.ChangeRoomTo(DungeonManager.Instance.currentDungeonRoom, door);
    }

    private void PlayClearedRoomSound()
    {
        MasterAudio.PlaySound("dungeon_room_cleared");
    }

    /// <summary>
    /// A hole above a secret room moves the player there instead of a fall and returns false. The
    /// achievement stat counts only while the secret room's hasBeenVisited is false, which ExitRoom
    /// sets. Without a secret room, the fall animation plays and the method returns true.
    /// </summary>
    public bool OnPlayerFallsOnHole()
    {
        if (secretRoom != null)
        {
            DungeonManager.Instance.SpecialChangeRoomTo(secretRoom);
            if (!secretRoom.hasBeenVisited)
            {
                Platform.Achievements.AddToStatValue("SECRET_ROOM_FOUND_NUM", 1);
            }
            return false;
        }
        HeroMerchant.Instance.heroMerchantController.PlayFallAnimation();
        return true;
    }
    
    /// <summary>
    /// Local subscribers are notified before the DungeonManager. TriggerOnExitRoom keeps the same
    /// order.
    /// </summary>
    public void TriggerOnRoomEnter()
    {
        if (OnRoomEnter != null)
        {
            OnRoomEnter();
        }

        DungeonManager.Instance.TriggerOnEnterRoom(this);
    }

    public void TriggerOnExitRoom()
    {
        if (OnRoomExit != null)
        {
            OnRoomExit();
        }

        DungeonManager.Instance.TriggerOnExitRoom(this);
    }

    /// <summary>
    /// Confusion is applied through the shared prefab, whose confusedTime is overwritten. Each
    /// enemy's Invencible flag is cleared around the effect creation and then restored to its
    /// earlier value.
    /// </summary>
    public void ApplyConfusionEffectToAllEnemies(float confusedTime = 2.333f)
    {
        ConfusedEffect prefab;
        prefab = prefab = PrefabRegister.Instance.GetPrefabByName("ConfusedEffect").GetComponent<ConfusedEffect>();
        prefab.confusedTime = confusedTime;
        for (int i = 0; i < roomEnemies.Count; i++)
        {
            bool oldInvoencible = roomEnemies[i].enemyStats.Invencible;
            roomEnemies[i].enemyStats.Invencible = false;
            MoonlighterEffect.Create(prefab, roomEnemies[i].gameObject, roomEnemies[i].enemyStats);
            roomEnemies[i].enemyStats.Invencible = oldInvoencible;
        }

    }

    /// <summary>
    /// Each pass deals lethal damage to the first enemy and relies on EnemyDefeated removing it
    /// from roomEnemies. If an enemy is not removed, the loop does not end.
    /// </summary>
    [ContextMenu("Kill all enemies")]
    public void KillAllEnemies()
    {
        while (roomEnemies.Count > 0)
        {
            Debug.Log("Killing " + roomEnemies[0].name);
            roomEnemies[0].enemyStats.Invencible = false;
            roomEnemies[0].DealDamageToEnemy(999999);
        }
    }
    #endregion
}
