/*
 * Builds the generated layers of a dungeon room from its tile grid. It paints hole, outline and
 * slime-like tiles into one texture per layer, traces polygon colliders around groups of matching
 * tiles, spawns rock and falling-floor prefabs, and picks background, light and shadow sprites.
 * The rasterizers queue SpriteTransform placements in the shared sprites list, and
 * FillTextureWithSpriteTransforms then blends them into the shared texturePixels buffer, caching
 * each sprite's pixels in loadedSprites. Every public Generate method stores its room in
 * currentRoom first, because all grid helpers read it. Hole sprites come either from
 * DungeonGenerationHoleData or, on the obsolete path, from per-culture data held in a static
 * cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Moonlighter.DungeonGeneration;
using EvsaLin.Resources;

/// <summary>
/// A ScriptableObject that holds inspector-set slime sprites, materials and prefabs, together with
/// working state (current room, hole sprite set, caches) that each generation call overwrites and
/// later helpers read back.
/// </summary>
[CreateAssetMenu(menuName = "Scriptables/DungeonRoomGenerator")]
public class DungeonRoomGenerator : ScriptableObject
{
    /// <summary>
    /// One sprite placement in texture pixels. The position is the lower-left pixel offset before
    /// the border is added. The scale is read only for its sign: exactly -1 on an axis mirrors the
    /// sprite along that axis.
    /// </summary>
    [Serializable]
    public class SpriteTransform
    {
        public Sprite sprite;
        public Vector3 position;
        public Vector3 scale;
    }

    /// <summary>
    /// Shadow materials used by AddLightShadow: the oscillating one for Forest rooms and the normal
    /// one for every other culture.
    /// </summary>
    [HeaderAttribute("Materials")]
    public Material normalShadows;
    public Material oscilationShadows;

    [HeaderAttribute("SPRITES SLIME")]
    public List<Sprite> slimeSprites;
    public List<Sprite> acidSprites;
    public List<Sprite> lavaSprites;
    public List<Sprite> electricSprites;
    /// <summary>
    /// Handed to every slime, acid, lava and electric area component. Each damage info goes to the
    /// SlimeDamageArea of its own kind.
    /// </summary>
    public SpeedEffect speedEffectPrefab;
    public SlimeDamageAreaInfo acidDamageAreaInfo;
    public SlimeDamageAreaInfo lavaDamageAreaInfo;
    public SlimeDamageAreaInfo electricDamageAreaInfo;
    /// <summary>
    /// Instantiated once per acid or electric tile by GenerateParticleSystemPerTile. lavaMaterial
    /// instead replaces the material on the lava texture's renderer.
    /// </summary>
    public GameObject acidParticlesPrefab;
    public Material lavaMaterial;
    public GameObject electricParticlesPrefab;

    /// <summary>
    /// Per-culture cache indexed by the culture's integer value and shared by every instance.
    /// GetGenerationDataByCulture fills a slot on first lookup; culture values of 6 or more are
    /// never cached.
    /// </summary>
    private static DungeonRoomGenerationData[] generationDataByCulture = new DungeonRoomGenerationData[6];

    /// <summary>
    /// Hole sprite set read by RasterizeHolesImage and AddTileSprite. It is filled from
    /// DungeonGenerationHoleData or, through OnCultureChanged, from culture data, and it stays
    /// until the next such call.
    /// </summary>
    Material holeMaterial;
    Sprite holeSprite;
    Sprite outlineSprite;
    List<Sprite> holeBorderHorizontalUpSprite;
    List<Sprite> holeBorderHorizontalDownSprite;
    List<Sprite> holeBorderVerticalSprite;
    List<Sprite> holeWallHorizontalSprite;
    List<Sprite> holeWallVerticalSprite;
    List<Sprite> holeWallCornerSprite;
    List<Sprite> holeWallBorderHorizontalUpSprite;
    List<Sprite> holeWallBorderHorizontalDownSprite;
    List<Sprite> holeWallBorderVerticalSprite;
    List<Sprite> holeBorderCornerUpSprites;
    List<Sprite> holeBorderCornerDownSprites;
    List<Sprite> currentRocksSprite;
    List<Sprite> holeSlopeSprite;
    List<Sprite> holeSlopeVerticalSprite;
    List<Sprite> holeSlopeHorizontalSprite;
    List<Sprite> holeSlopeCornerSprite;
    /// <summary>
    /// Room being generated. Every grid helper reads its obstaclesGrid and slice counts, so a
    /// public entry point must set this before any helper runs.
    /// </summary>
    DungeonRoom currentRoom;
    /// <summary>
    /// Null after Clear and on the obsolete path. RasterizeHolesImage adds its mask and outline
    /// sorting only when this is set with generateOutline, and RasterizeOutlineImage reads its
    /// outline material.
    /// </summary>
    DungeonGenerationHoleData currentHoleData;
    /// <summary>
    /// Placements for one rasterizer pass. Each rasterizer clears the list before adding to it, and
    /// FillTextureWithSpriteTransforms then consumes it.
    /// </summary>
    List<SpriteTransform> sprites = new List<SpriteTransform>();
    /// <summary>
    /// Pixel arrays read from each sprite's texture. They are kept until Clear, so a sprite that
    /// repeats across tiles and rooms is read only once.
    /// </summary>
    Dictionary<Sprite, Color32[]> loadedSprites = new Dictionary<Sprite, Color32[]>();
    /// <summary>
    /// Keyed by culture, an underscore, then the prefab name. A failed lookup is stored as null as
    /// well, so it is not retried until Clear.
    /// </summary>
    Dictionary<string, GameObject> loadedPrefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Filled on the first AddLightShadow call from culture data, or by SetLights and SetShadows.
    /// Clear leaves these lists alone, so once filled they serve later rooms whatever their
    /// culture.
    /// </summary>
    List<Sprite> lights = new List<Sprite>();
    List<Sprite> shadows = new List<Sprite>();
    /// <summary>
    /// Working pixel buffer of the texture being rasterized. The rasterizers write it,
    /// FillTextureWithSpriteTransforms blends into it, and SetPixels32 copies it back.
    /// </summary>
    Color32[] texturePixels;

    /// <summary>
    /// Room size in pixels. Textures are this size plus twice the border, e.g. 480 + 2*2 = 484 by
    /// 264 + 2*2 = 268. Collider vertices are shifted by half of it so they are centred.
    /// </summary>
    int gridX = 480;
    int gridY = 264;

    /// <summary>
    /// Tile counts. gridSlicesX is the row stride that CheckGridTrue, CheckGridFalse and the
    /// rasterizers use to index obstaclesGrid as i + j * stride; both values also centre the rects
    /// made by CreateMiddleDetailZones.
    /// </summary>
    int gridSlicesX = 20;
    int gridSlicesY = 11;

    /// <summary>
    /// Padding in pixels on every side of a rasterized texture. FillTextureWithSpriteTransforms
    /// adds it to each placement, and GenerateOutlinePrefab raises it to 30 for the duration of its
    /// own call.
    /// </summary>
    int borderX = 2;
    int borderY = 2;

    Vector2 polygonPoint;

    [SerializeField]
    public enum EditionMode
    {
        NONE,
        HOLES,
        ROCKS,
        SLIME,
        FALLINGROCK,
        SPAWNER,
        SOLID_OBSTACLE,
        NON_SOLID_OBSTACLE,
        ELECTRIC_OBSTACLE
    }

    /// <summary>
    /// Drops the sprite pixel and prefab caches and the hole data. Until new hole data arrives,
    /// hole rasterizing skips the mask branch. Lights, shadows and the hole sprite fields are kept.
    /// </summary>
    public void Clear()
    {
        loadedSprites.Clear();
        loadedPrefabs.Clear();
        currentHoleData = null;
    }

    /// <summary>
    /// Resolves a prefab for the current room's culture. It tries the culture-specific register
    /// first, then the common one, and caches the result (null included) under the culture-prefixed
    /// name.
    /// </summary>
    private GameObject GetObstacle(string prefabname)
    {
        string name = currentRoom.roomInfo.culture.ToString() + "_" + prefabname;
        GameObject prefab = null;
        if (loadedPrefabs.ContainsKey(name))
            prefab = loadedPrefabs[name];
        else
        {
            prefab = ObstaclePrefabRegister.GetObstacleByName(currentRoom.roomInfo.culture, prefabname);
            if (prefab == null)
            {
                prefab = ObstaclePrefabRegister.GetCommonObstacleByName(prefabname);
            }
            loadedPrefabs[name] = prefab;
        }
        return prefab;
    }

    /// <summary>
    /// Sets the background and wall sprites to entry level of the culture data. It expects child 1
    /// of the room to hold the background at its child 0 and the wall at its child 1, and it
    /// changes nothing when either renderer is missing.
    /// </summary>
    [Obsolete]
    public void SetLightImages(DungeonRoom room, int level = 0)
    {
        SpriteRenderer spriteRendererBackground = room.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
        SpriteRenderer spriteRendererBackgroundWall = room.transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>();

        DungeonRoomGenerationData data = GetGenerationDataByCulture(room.roomInfo.culture);

        if (spriteRendererBackground != null && spriteRendererBackgroundWall != null)
        {
            spriteRendererBackground.sprite = data.roomBackground[level];
            spriteRendererBackgroundWall.sprite = data.roomBackgroundWalls[level];
        }
    }

    /// <summary>
    /// Does the same assignment as SetLightImages: level indexes both roomBackground and
    /// roomBackgroundWalls of the culture data.
    /// </summary>
    [Obsolete]
    public void SetBackgroundImages(DungeonRoom room, int level = 0)
    {
        SpriteRenderer spriteRendererBackground = room.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
        SpriteRenderer spriteRendererBackgroundWall = room.transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>();

        DungeonRoomGenerationData data = GetGenerationDataByCulture(room.roomInfo.culture);
        if (spriteRendererBackground != null && spriteRendererBackgroundWall != null)
        {
            spriteRendererBackground.sprite = data.roomBackground[level];
            spriteRendererBackgroundWall.sprite = data.roomBackgroundWalls[level];
        }
    }

    /// <summary>
    /// Picks random background and wall sprites and their materials from the floor data. With
    /// outline generation on, the background renders only outside sprite masks. This pairs with the
    /// SpriteMask that RasterizeHolesImage puts on the hole image, so floor art is hidden where
    /// holes are. backgroundRenderer is assigned even when the renderers are missing and the rest
    /// is skipped.
    /// </summary>
    public void SetBackgroundImages(DungeonRoom room, DungeonGenerationFloorData floorData)
    {
        SpriteRenderer spriteRendererBackground = room.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>();
        SpriteRenderer spriteRendererBackgroundWall = room.transform.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>();

        if (spriteRendererBackground && spriteRendererBackgroundWall)
        {
            spriteRendererBackground.sprite = floorData.roomBackground.GetRandom();
            spriteRendererBackground.material = floorData.backgroundMaterial;
            if (floorData.holeData.generateOutline)
                spriteRendererBackground.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
            spriteRendererBackgroundWall.sprite = floorData.roomBackgroundWall.GetRandom();
            spriteRendererBackgroundWall.material = floorData.backgroundWallMaterial;
        }
        room.backgroundRenderer = spriteRendererBackground;
    }

    /// <summary>
    /// Older hole path. It loads hole sprites from culture data through OnCultureChanged and always
    /// creates a new holes object. It leaves currentHoleData and holeMaterial as they were, so the
    /// mask branch in RasterizeHolesImage follows whatever an earlier call or Clear left behind.
    /// </summary>
    [Obsolete]
    public void GenerateHolesPrefab(DungeonRoom room)
    {
        currentRoom = room;

        OnCultureChanged(currentRoom.roomInfo.culture);

        GameObject holesObject = new GameObject();
        holesObject.name = "DungeonLevelRoomHoles";
        holesObject.transform.SetParent(currentRoom.transform);
        holesObject.transform.localPosition = Vector2.zero;
        List<int> unusedTiles = new List<int>{ (int)DungeonRoomInfo.DungeonTile.Hole };
        // Hole and falling-floor tiles are both painted, but the collider pass below uses only
        // Hole tiles.
        RasterizeHolesImage(holesObject, new Vector2Int(gridX + borderX * 2, gridY + borderY * 2), Vector2Int.zero);
        GenerateCollidersFromGrid(holesObject, "SunkenObstacle", "Hole", unusedTiles);
        // Null when no hole tile was painted, because the rasterizer then adds no SpriteRenderer
        // to the new object.
        room.holesRenderer = holesObject.GetComponent<SpriteRenderer>();

        // At this point the new object's only children are the traced colliders, so each collider
        // gets a PolyNavObstacle with invertPolygon set.
        foreach(Transform hole in holesObject.transform)
        {
            PolyNavObstacle obstacle = hole.gameObject.AddComponent<PolyNavObstacle>();
            obstacle.invertPolygon = true;
        }
    }

    /// <summary>
    /// Paints outlineSprite over every tile that is neither hole nor falling floor, into a wider
    /// texture on a reused or new DungeonRoomOutline child. It returns early when no outline sprite
    /// is given. AddTileSprite anchors on holeSprite's width, so hole sprites must already be set
    /// by an earlier hole call.
    /// </summary>
    public void GenerateOutlinePrefab(DungeonRoom room, DungeonGenerationHoleData holeData)
    {
        if (holeData.outlineSprite == null)
            return;

        currentRoom = room;
        currentHoleData = holeData;

        Transform check = room.transform.Find("DungeonRoomOutline");
        GameObject holesObject;
        if (check)
            holesObject = check.gameObject;
        else
        {
            holesObject = new GameObject();
            holesObject.name = "DungeonRoomOutline";
            holesObject.transform.SetParent(currentRoom.transform);
            holesObject.transform.localPosition = Vector2.zero;
        }

        outlineSprite = holeData.outlineSprite;

        int savedBorderX = borderX;
        int savedBorderY = borderY;

        // Widens the texture to 540 by 324 and offsets every placement by 30 pixels.
        // FillTextureWithSpriteTransforms reads borderX and borderY while the call runs, so the
        // override has to span it and is restored afterwards.
        borderX = 30;
        borderY = 30;

        RasterizeOutlineImage(holesObject, new Vector2Int(gridX + borderX * 2, gridY + borderY * 2), Vector2Int.zero);

        borderX = savedBorderX;
        borderY = savedBorderY;
    }

    /// <summary>
    /// Copies the whole hole sprite set from holeData into the fields that RasterizeHolesImage and
    /// AddTileSprite read. It then rasterizes, builds solid colliders on layer SunkenObstacle
    /// tagged Hole for Hole tiles only, and stores the renderer on the room.
    /// </summary>
    public void GenerateHolesPrefab(DungeonRoom room, DungeonGenerationHoleData holeData)
    {
        currentRoom = room;
        currentHoleData = holeData;

        // Reuses the child object if present; a second call reuses its SpriteRenderer but still
        // adds new colliders to it.
        Transform check = room.transform.Find("DungeonLevelRoomHoles");
        GameObject holesObject;
        if (check)
            holesObject = check.gameObject;
        else
        {
            holesObject = new GameObject();
            holesObject.name = "DungeonLevelRoomHoles";
            holesObject.transform.SetParent(currentRoom.transform);
            holesObject.transform.localPosition = Vector2.zero;
        }

        List<int> unusedTiles = new List<int> { (int)DungeonRoomInfo.DungeonTile.Hole };
        holeMaterial = holeData.holeMaterial;
        holeSprite = holeData.holeSprite;
        holeBorderHorizontalUpSprite = holeData.holeBorderHorizontalUpSprite;
        holeBorderHorizontalDownSprite = holeData.holeBorderHorizontalDownSprite;
        holeBorderVerticalSprite = holeData.holeBorderVerticalSprite;
        holeWallHorizontalSprite = holeData.holeWallHorizontalSprite;
        holeWallVerticalSprite = holeData.holeWallVerticalSprite;
        holeWallCornerSprite = holeData.holeWallCornerSprite;
        holeWallBorderHorizontalUpSprite = holeData.holeWallBorderHorizontalUpSprite;
        holeWallBorderHorizontalDownSprite = holeData.holeWallBorderHorizontalDownSprite;
        holeWallBorderVerticalSprite = holeData.holeWallBorderVerticalSprite;
        holeBorderCornerUpSprites = holeData.holeBorderCornerUpSprites;
        holeBorderCornerDownSprites = holeData.holeBorderCornerDownSprites;
        holeSlopeSprite = holeData.holeSlopeSprite;
        holeSlopeVerticalSprite = holeData.holeWallSlopeVerticalSprite;
        holeSlopeHorizontalSprite = holeData.holeWallSlopeHorizontalSprite;
        holeSlopeCornerSprite = holeData.holeSlopeCornerSprite;
        // currentHoleData was set above, so the rasterizer's mask and sorting choices follow this
        // holeData.
        RasterizeHolesImage(holesObject, new Vector2Int(gridX + borderX * 2, gridY + borderY * 2), Vector2Int.zero);
        GenerateCollidersFromGrid(holesObject, "SunkenObstacle", "Hole", unusedTiles);
        room.holesRenderer = holesObject.GetComponent<SpriteRenderer>();

        foreach (Transform hole in holesObject.transform)
        {
            PolyNavObstacle obstacle = hole.gameObject.AddComponent<PolyNavObstacle>();
            obstacle.invertPolygon = true;
        }
    }

    /// <summary>
    /// Builds the slime layer: a texture, trigger colliders shrunk inward, and a slowing SlimeArea
    /// on each collider child. Unlike the acid, lava and electric versions, it creates the parent
    /// object even when the room has no slime tiles.
    /// </summary>
    public void GenerateSlimePrefab(DungeonRoom room)
    {
        currentRoom = room;

        GameObject slimeParent = new GameObject();
        slimeParent.name = "DungeonLevelRoomSlime";
        slimeParent.transform.SetParent(currentRoom.transform);
        slimeParent.transform.localPosition = Vector2.zero;

        // Slime
        List<Vector2> slimeTiles = GetTilesWithDungeonTile(DungeonRoomInfo.DungeonTile.Slime);
        if (slimeTiles.Count > 0)
        {
            RasterizeSlimeImage(slimeTiles, slimeParent, DungeonRoomInfo.DungeonTile.Slime, slimeSprites);
            List<int> unusedTiles = new List<int> { (int)DungeonRoomInfo.DungeonTile.Slime };
            // The -8 shrink moves each vertex inward for the counter-clockwise loops the tracer
            // produces (see InnerPerimeterFromCurrentPerimeter), so the trigger starts a little
            // inside the painted area.
            GenerateCollidersFromGrid(slimeParent, "Default", "Slime", unusedTiles, true, -8);
            // The renderer sits on slimeParent itself, so the children here are only the traced
            // colliders and each loop gets one SlimeArea.
            for (int counter = 0; counter < slimeParent.transform.childCount; ++counter)
            {
                SlimeArea slimeArea = slimeParent.transform.GetChild(counter).gameObject.AddComponent<SlimeArea>();
                slimeArea.areaType = SlimeArea.SlowAreaType.Slime;
                slimeArea.speedEffectPrefab = speedEffectPrefab;
                slimeArea.isStickyForItems = true;
            }
        }
    }

    /// <summary>
    /// Builds the acid layer only when acid tiles exist. It creates a texture, one particle
    /// instance per tile, shrunk trigger colliders, an EnemyStats on the parent, and a damaging
    /// SlimeDamageArea on each child.
    /// </summary>
    public void GenerateAcidPrefab(DungeonRoom room)
    {
        currentRoom = room;

        List<Vector2> acidTiles = GetTilesWithDungeonTile(DungeonRoomInfo.DungeonTile.Acid);

        if (acidTiles.Count > 0)
        {
            GameObject slimeParent = new GameObject();
            slimeParent.name = "DungeonLevelRoomAcid";
            slimeParent.transform.SetParent(currentRoom.transform);
            slimeParent.transform.localPosition = Vector2.zero;

            SpriteRenderer renderer = RasterizeSlimeImage(acidTiles, slimeParent, DungeonRoomInfo.DungeonTile.Acid, acidSprites);

            
            // renderer is non-null here, because every listed tile counts as written in
            // RasterizeSlimeImage. It is the SpriteRenderer on slimeParent, so the particle
            // instances become children of slimeParent.
            GenerateParticleSystemPerTile(acidTiles , DungeonRoomInfo.DungeonTile.Acid , acidParticlesPrefab, renderer.transform);

            List<int> unusedTiles = new List<int> { (int)DungeonRoomInfo.DungeonTile.Acid };
            GenerateCollidersFromGrid(slimeParent, "Default", "Slime", unusedTiles, true, -8);

            EnemyStats stats = slimeParent.AddComponent<EnemyStats>();
            stats.Init("AcidSlimeArea");
            // I should't iterate every child probably, this layer idea probably should not work like that
            for (int counter = 0; counter < slimeParent.transform.childCount; ++counter)
            {
                SlimeDamageArea slimeArea = slimeParent.transform.GetChild(counter).gameObject.AddComponent<SlimeDamageArea>();
                slimeArea.areaType = SlimeArea.SlowAreaType.Acid;
                slimeArea.speedEffectPrefab = speedEffectPrefab;
                slimeArea.slimeDamageAreaInfo = acidDamageAreaInfo;
                slimeArea.isStickyForItems = true;
            }
        }
    }

    /// <summary>
    /// Same build as acid but without particles. The lava texture renderer gets lavaMaterial, and
    /// each area gets the lava damage info.
    /// </summary>
    public void GenerateLavaPrefab(DungeonRoom room)
    {
        currentRoom = room;

        List<Vector2> slimeTiles = GetTilesWithDungeonTile(DungeonRoomInfo.DungeonTile.Lava);

        if (slimeTiles.Count > 0)
        {
            GameObject slimeParent = new GameObject();
            slimeParent.name = "DungeonLevelRoomLava";
            slimeParent.transform.SetParent(currentRoom.transform);
            slimeParent.transform.localPosition = Vector2.zero;

            SpriteRenderer renderer = RasterizeSlimeImage(slimeTiles, slimeParent, DungeonRoomInfo.DungeonTile.Lava, lavaSprites);

            if (renderer != null)
                renderer.material = lavaMaterial;

            List<int> unusedTiles = new List<int> { (int)DungeonRoomInfo.DungeonTile.Lava };
            GenerateCollidersFromGrid(slimeParent, "Default", "Slime", unusedTiles, true, -8);

            EnemyStats stats = slimeParent.AddComponent<EnemyStats>();
            stats.Init("LavaSlimeArea");
            // I should't iterate every child probably, this layer idea probably should not work like that
            for (int counter = 0; counter < slimeParent.transform.childCount; ++counter)
            {
                SlimeDamageArea slimeArea = slimeParent.transform.GetChild(counter).gameObject.AddComponent<SlimeDamageArea>();
                slimeArea.areaType = SlimeArea.SlowAreaType.Lava;
                slimeArea.speedEffectPrefab = speedEffectPrefab;
                slimeArea.slimeDamageAreaInfo = lavaDamageAreaInfo;
                slimeArea.isStickyForItems = true;
            }
        }
    }

    /// <summary>
    /// Same build as acid, using electric sprites, particles and damage info, but with no
    /// EnemyStats component on the parent.
    /// </summary>
    public void GenerateElectricPrefab(DungeonRoom room)
    {
        currentRoom = room;


        List<Vector2> electricTiles = GetTilesWithDungeonTile(DungeonRoomInfo.DungeonTile.Electric);
        if (electricTiles.Count > 0)
        {
            GameObject electricParent = new GameObject();
            electricParent.name = "DungeonLevelRoomElectric";
            electricParent.transform.SetParent(currentRoom.transform);
            electricParent.transform.localPosition = Vector2.zero;
            SpriteRenderer renderer = RasterizeSlimeImage(electricTiles, electricParent, DungeonRoomInfo.DungeonTile.Electric, electricSprites);
            GenerateParticleSystemPerTile(electricTiles, DungeonRoomInfo.DungeonTile.Electric, electricParticlesPrefab, renderer.transform);
            List<int> unusedTiles = new List<int> { (int)DungeonRoomInfo.DungeonTile.Electric };
            GenerateCollidersFromGrid(electricParent, "Default", "Slime", unusedTiles, true, -8);
            // I should't iterate every child probably, this layer idea probably should not work like that
            for (int counter = 0; counter < electricParent.transform.childCount; ++counter)
            {
                SlimeDamageArea electricArea = electricParent.transform.GetChild(counter).gameObject.AddComponent<SlimeDamageArea>();
                electricArea.areaType = SlimeArea.SlowAreaType.Electric;
                electricArea.speedEffectPrefab = speedEffectPrefab;
                electricArea.slimeDamageAreaInfo = electricDamageAreaInfo;
                electricArea.isStickyForItems = true;
            }
        }
    }

    /// <summary>
    /// Creates a holder child centred on the room and instantiates the culture's rock prefab on
    /// every Rock tile.
    /// </summary>
    public void GenerateRocksPrefab(DungeonRoom room)
    {
        currentRoom = room;
        GameObject rockParent = new GameObject();
        rockParent.name = "DungeonLevelRoomRocks";
        rockParent.transform.SetParent(currentRoom.transform);
        rockParent.transform.localPosition = Vector2.zero;
        GenerateRockObjects(rockParent);
    }

    /// <summary>
    /// Creates a holder child centred on the room and instantiates the culture's falling-floor
    /// prefab on every FallingFloor tile.
    /// </summary>
    public void GenerateFallingFloorPrefab(DungeonRoom room)
    {
        currentRoom = room;
        GameObject rockParent = new GameObject();
        rockParent.name = "DungeonLevelRoomFAllingRocks";
        rockParent.transform.SetParent(currentRoom.transform);
        rockParent.transform.localPosition = Vector2.zero;
        GenerateFallingFloorObjects(rockParent);
    }

    /// <summary>
    /// Rebuilds the room's middle detail zones from its grid. It writes into roomInfo and creates
    /// no objects.
    /// </summary>
    public void GetMiddleDetailZonesFromGrid(DungeonRoom room)
    {
        currentRoom = room;
        CreateMiddleDetailZones();
    }

    /// <summary>
    /// Gives the room a random light sprite and a randomly mirrored shadow sprite. Each list is
    /// loaded from culture data only while it is empty, so after the first room, or after SetLights
    /// or SetShadows, the same lists serve every later room. An empty list clears the renderer's
    /// sprite.
    /// </summary>
    public void AddLightShadow(DungeonRoom instanceRoom)
    {
        ItemMaster.Culture culture = instanceRoom.roomInfo.culture;

        if (lights.Count == 0)
            lights = GetLightsByCulture(culture);
        if (shadows.Count == 0)
            shadows = GetShadowsByCulture(culture);

        SpriteRenderer lightsObject = instanceRoom.lights;
        if (lightsObject != null)
        {
            if (lights.Count > 0)
            {
                lightsObject.sprite = lights.GetRandom();
                lightsObject.sortingLayerName = "Lights";
            }
            else
            {
                lightsObject.sprite = null;
            }
        }

        SpriteRenderer shadowsObject = instanceRoom.shadows;
        if (shadowsObject != null)
        {
            // Each axis is mirrored with even odds before the sprite is chosen, so the flip is
            // applied even when the sprite is then cleared.
            shadowsObject.transform.localScale = new Vector3(UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? -1 : 1, UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? -1 : 1, 1);
            if (shadows.Count > 0)
            {
                shadowsObject.sprite = shadows.GetRandom();

                shadowsObject.material = instanceRoom.roomInfo.culture == ItemMaster.Culture.Forest ? oscilationShadows : normalShadows;
                shadowsObject.sortingLayerName = "Shadows";
            }
            else
            {
                shadowsObject.sprite = null;
            }
        }
    }

    [Obsolete]
    private List<Sprite> GetLightsByCulture(ItemMaster.Culture culture)
    {
        DungeonRoomGenerationData cultureData = GetGenerationDataByCulture(culture);

        if (cultureData == null)
            return new List<Sprite>();

        return cultureData.lights;
    }

    /// <summary>
    /// Replaces the cached light list's contents. Passing an empty list makes AddLightShadow reload
    /// from culture data on its next call.
    /// </summary>
    public void SetLights(List<Sprite> lights)
    {
        this.lights.Clear();
        this.lights.AddRange(lights);
    }

    [Obsolete]
    private List<Sprite> GetShadowsByCulture(ItemMaster.Culture culture)
    {
        DungeonRoomGenerationData cultureData = GetGenerationDataByCulture(culture);

        if (cultureData == null)
            return new List<Sprite>();

        return cultureData.shadows;
    }

    /// <summary>
    /// Replaces the cached shadow list's contents. Passing an empty list makes AddLightShadow
    /// reload from culture data on its next call.
    /// </summary>
    public void SetShadows(List<Sprite> shadows)
    {
        this.shadows.Clear();
        this.shadows.AddRange(shadows);
    }

    /// <summary>
    /// Paints the hole layer into a new texture. It clears the texture to transparent, queues
    /// sprites for each hole or falling-floor tile based on its four neighbours, blends them, and
    /// puts the result on holesObject's SpriteRenderer. A neighbour inside the grid that is not a
    /// hole gets border and corner pieces; a neighbour outside the grid gets wall and slope pieces.
    /// Flips are random, so two calls give different images.
    /// </summary>
    private void RasterizeHolesImage(GameObject holesObject, Vector2Int textureSize, Vector2Int textureOffset)
    {
        List<int> unusedTiles = new List<int> { (int)DungeonRoomInfo.DungeonTile.Hole ,(int)DungeonRoomInfo.DungeonTile.FallingFloor };
        sprites.Clear();
        Texture2D texture = new Texture2D(textureSize.x, textureSize.y);
        texturePixels = texture.GetPixels32();
        texture.filterMode = FilterMode.Point;

        // Alpha 0 lets any sprite pixel with higher alpha win in FillTextureWithSpriteTransforms.
        Color32 transparent = new Color32(255, 255, 255, 0);
        int width = texture.width;
        int height = texture.height;
        for (int i = 0; i < height; i++)
        {
            int lineInit = i * width;
            for (int j = 0; j < width; j++)
            {
                texturePixels[j + lineInit] = transparent;
            }
        }

        int finalWrittenTiles = 0;

        for (int i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
            {
                // Example: a hole at (0,5) with a hole above, floor below and a hole to the right
                // gets holeSprite, a downward horizontal border, a mirrored vertical wall for the
                // off-grid left side, and a wall border at scale (-1,-1) toward the floor below.
                if (unusedTiles.IndexOf(currentRoom.obstaclesGrid[i + j * gridSlicesX]) != -1)
                {
                    // Base piece: a random slope sprite when the tile above is floor or outside
                    // the grid, and plain holeSprite when it is another hole. Next come corner
                    // pieces wherever two adjacent sides both touch floor inside the grid; the
                    // sign pair picks the quadrant.
                    ++finalWrittenTiles;

                    //base tile
                    if (!CheckGridTrue(i, j + 1, unusedTiles))
                        AddTileSprite(i, j, holeSlopeSprite.GetRandom(), UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 1 : -1, 1);
                    else
                        AddTileSprite(i, j, holeSprite, 1, 1);

                    //diagonal slope
                    if (CheckGridFalse(i, j + 1, unusedTiles) && CheckGridFalse(i + 1, j, unusedTiles))
                        AddTileSprite(i, j, holeBorderCornerUpSprites.GetRandom(), 1, 1);
                    // This check and the two below it mirror the first corner test for the other
                    // three quadrants of the tile.
                    if (CheckGridFalse(i, j + 1, unusedTiles) && CheckGridFalse(i - 1, j, unusedTiles))
                        AddTileSprite(i, j, holeBorderCornerUpSprites.GetRandom(), -1, 1);
                    if (CheckGridFalse(i, j - 1, unusedTiles) && CheckGridFalse(i + 1, j, unusedTiles))
                        AddTileSprite(i, j, holeBorderCornerDownSprites.GetRandom(), 1, -1);
                    if (CheckGridFalse(i, j - 1, unusedTiles) && CheckGridFalse(i - 1, j, unusedTiles))
                        AddTileSprite(i, j, holeBorderCornerDownSprites.GetRandom(), -1, -1);

                    //border sprite
                    if (CheckGridFalse(i + 1, j, unusedTiles))
                        AddTileSprite(i, j, holeBorderVerticalSprite.GetRandom(), 1, UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 1 : -1);
                    // Edge borders: a vertical piece toward floor on the right or left, and
                    // horizontal up or down pieces toward floor above or below, each with a random
                    // flip along the edge.
                    if (CheckGridFalse(i - 1, j, unusedTiles))
                        AddTileSprite(i, j, holeBorderVerticalSprite.GetRandom(), -1, UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 1 : -1);
                    if (CheckGridFalse(i, j + 1, unusedTiles))
                        AddTileSprite(i, j, holeBorderHorizontalUpSprite.GetRandom(), UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 1 : -1, 1);
                    if (CheckGridFalse(i, j - 1, unusedTiles))
                        AddTileSprite(i, j, holeBorderHorizontalDownSprite.GetRandom(), UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 1 : -1, -1);

                    //slope wall
                    if (!CheckGrid(i, j + 1))
                    {
                        // The tile above is outside the grid: a horizontal slope wall, plus
                        // vertical wall borders toward floor on either side.
                        AddTileSprite(i, j, holeSlopeHorizontalSprite.GetRandom(), 1, 1);
                        if (CheckGridFalse(i - 1, j, unusedTiles))
                            AddTileSprite(i, j, holeWallBorderVerticalSprite.GetRandom(), -1, 1);
                        if (CheckGridFalse(i + 1, j, unusedTiles))
                            AddTileSprite(i, j, holeWallBorderVerticalSprite.GetRandom(), 1, 1);
                    }
                    // The tile below is outside the grid: a horizontal wall mirrored downward,
                    // plus wall borders toward floor on either side.
                    if (!CheckGrid(i, j - 1))
                    {
                        AddTileSprite(i, j, holeWallHorizontalSprite.GetRandom(), 1, -1);
                        if (CheckGridFalse(i - 1, j, unusedTiles))
                            AddTileSprite(i, j, holeWallBorderHorizontalDownSprite.GetRandom(), -1, -1);
                        if (CheckGridFalse(i + 1, j, unusedTiles))
                            AddTileSprite(i, j, holeWallBorderHorizontalDownSprite.GetRandom(), 1, -1);
                    }
                    // Right side outside the grid: a slope piece when the tile above is not a
                    // hole, otherwise a wall piece, plus wall borders toward floor above or below.
                    // The left-side block mirrors this with scale -1.
                    if (!CheckGrid(i + 1, j))
                    {
                        if (!CheckGridTrue(i, j + 1, unusedTiles))
                            AddTileSprite(i, j, holeSlopeVerticalSprite.GetRandom(), 1, 1);
                        else
                            AddTileSprite(i, j, holeWallVerticalSprite.GetRandom(), 1, 1);
                        if (CheckGridFalse(i, j - 1, unusedTiles))
                            AddTileSprite(i, j, holeWallBorderHorizontalUpSprite.GetRandom(), 1, -1);
                        if (CheckGridFalse(i, j + 1, unusedTiles))
                            AddTileSprite(i, j, holeWallBorderHorizontalUpSprite.GetRandom(), 1, 1);
                    }
                    if (!CheckGrid(i - 1, j))
                    {
                        if (!CheckGridTrue(i, j + 1, unusedTiles))
                            AddTileSprite(i, j, holeSlopeVerticalSprite.GetRandom(), -1, 1);
                        else
                            AddTileSprite(i, j, holeWallVerticalSprite.GetRandom(), -1, 1);
                        if (CheckGridFalse(i, j - 1, unusedTiles))
                            AddTileSprite(i, j, holeWallBorderHorizontalUpSprite.GetRandom(), -1, -1);
                        if (CheckGridFalse(i, j + 1, unusedTiles))
                            AddTileSprite(i, j, holeWallBorderHorizontalUpSprite.GetRandom(), -1, 1);
                    }
                    // Outer corners where two neighbouring sides are both outside the grid: slope
                    // corners at the top and wall corners at the bottom.
                    if (!CheckGrid(i, j + 1) && !CheckGrid(i + 1, j))
                        AddTileSprite(i, j, holeSlopeCornerSprite.GetRandom(), 1, 1);
                    if (!CheckGrid(i, j + 1) && !CheckGrid(i - 1, j))
                        AddTileSprite(i, j, holeSlopeCornerSprite.GetRandom(), -1, 1);
                    if (!CheckGrid(i, j - 1) && !CheckGrid(i + 1, j))
                        AddTileSprite(i, j, holeWallCornerSprite.GetRandom(), 1, -1);
                    if (!CheckGrid(i, j - 1) && !CheckGrid(i - 1, j))
                        AddTileSprite(i, j, holeWallCornerSprite.GetRandom(), -1, -1);
                }
            }
        }

        // With no painted tile the texture is dropped, and holesObject gets no renderer from this
        // call.
        if (finalWrittenTiles > 0)
        {
            FillTextureWithSpriteTransforms(width, height, textureOffset);

            texture.SetPixels32(texturePixels);
            texture.filterMode = FilterMode.Point;
            texture.Apply();
            var rend = holesObject.GetOrAddComponent<SpriteRenderer>();
            // The pivot is at the centre with 1 pixel per unit, so a 484-wide texture spans -242
            // to 242 around holesObject, and the 2-pixel border lies outside the grid.
            rend.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.one * 0.5f, 1.0f);
            // With outline generation, the same image becomes a SpriteMask under which the
            // background, set to show outside masks, is hidden. The renderer then moves to order
            // -5 and stays visible only when the hole data has a material.
            if (currentHoleData != null && currentHoleData.generateOutline)
                holesObject.GetOrAddComponent<SpriteMask>().sprite = rend.sprite;
            else
                rend.enabled = true;
            rend.sortingLayerName = "Background";
            rend.sortingOrder = 10;

            if (currentHoleData != null && currentHoleData.generateOutline)
            {
                rend.sortingOrder = -5;

                if (currentHoleData.holeMaterial == null)
                    rend.enabled = false;
                else
                    rend.material = currentHoleData.holeMaterial;
            }
        }
    }

    /// <summary>
    /// Fills a texture with opaque black, then paints outlineSprite on every tile that is neither
    /// hole nor falling floor. It uses a FullRect mesh so the whole quad, border included, is drawn
    /// with the outline material.
    /// </summary>
    private void RasterizeOutlineImage(GameObject outlineObject, Vector2Int textureSize, Vector2Int textureOffset)
    {
        List<int> unusedTiles = new List<int> { (int)DungeonRoomInfo.DungeonTile.Hole, (int)DungeonRoomInfo.DungeonTile.FallingFloor };
        sprites.Clear();
        Texture2D texture = new Texture2D(textureSize.x, textureSize.y);
        texturePixels = texture.GetPixels32();
        texture.filterMode = FilterMode.Point;

        // The fill is opaque black; the outline image covers everything except the painted
        // floor tiles.
        Color32 opaqueBlack = new Color32(0, 0, 0, 255);
        int width = texture.width;
        int height = texture.height;
        for (int i = 0; i < height; i++)
        {
            int lineInit = i * width;
            for (int j = 0; j < width; j++)
            {
                texturePixels[j + lineInit] = opaqueBlack;
            }
        }

        int finalWrittenTiles = 0;

        for (int i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
            {
                if (unusedTiles.IndexOf(currentRoom.obstaclesGrid[i + j * gridSlicesX]) == -1)
                {
                    ++finalWrittenTiles;

                    AddTileSprite(i, j, outlineSprite, 1, 1);
                }
            }
        }

        

        if (finalWrittenTiles > 0)
        {
            // Every placement moves 7 pixels down and left before blending, so each outline sprite
            // sits off-centre from the tile by that amount.
            for (int k = 0; k < sprites.Count; k++)
            {
                sprites[k].position -= Vector3.one * 7.0f;
            }
            // In outline mode, an opaque sprite pixel always replaces the black fill, because it
            // has equal alpha and its RGB sum is never below 0. Any pixel with alpha under 255 is
            // dropped.
            FillTextureWithSpriteTransforms(width, height, textureOffset, true);

            texture.SetPixels32(texturePixels);
            texture.filterMode = FilterMode.Point;
            texture.Apply();

            var rend = outlineObject.GetOrAddComponent<SpriteRenderer>();

            rend.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.one * 0.5f, 1.0f, 0, SpriteMeshType.FullRect);
            rend.sortingLayerName = "Background";
            rend.sortingOrder = -13;
            // currentHoleData is set by GenerateOutlinePrefab before this method runs.
            rend.material = currentHoleData.outlineMaterial;
        }
    }

    /// <summary>
    /// Blends each queued placement into texturePixels in list order, reading pixels from the
    /// sprite's whole texture, cached per sprite. The target x is position + column + borderX +
    /// offset, or position + (width - column) when mirrored. A mirrored sprite therefore lands one
    /// pixel further right, which AddTileSprite and RasterizeSlimeImage cancel with an extra -1.
    /// Pixels that fall outside the texture are clipped.
    /// </summary>
    private void FillTextureWithSpriteTransforms(int texWidth, int texHeight, Vector2Int textureOffset, bool isOutline = false)
    {
        for (int spriteCounter = 0; spriteCounter < sprites.Count; ++spriteCounter)
        {
            var spriteTransform = sprites[spriteCounter];
            var width = spriteTransform.sprite.texture.width;
            var height = spriteTransform.sprite.texture.height;

            Color32[] spritesPixels;
            if (loadedSprites.ContainsKey(spriteTransform.sprite))
                spritesPixels = loadedSprites[spriteTransform.sprite];
            else
            {
                spritesPixels = spriteTransform.sprite.texture.GetPixels32();
                loadedSprites[spriteTransform.sprite] = spritesPixels;
            }

            int currentSpriteIndex = 0;
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    var x2 = (int)spriteTransform.position.x + (spriteTransform.scale.x != -1f ? x : width - x) + borderX + textureOffset.x;
                    var y2 = (int)spriteTransform.position.y + (spriteTransform.scale.y != -1f ? y : height - y) + borderY + textureOffset.y;
                    if (x2 >= 0 && x2 < texWidth && y2 >= 0 && y2 < texHeight)
                    {
                        Color32 spritePixel = spritesPixels[currentSpriteIndex + x];
                        var pixel = texturePixels[y2 * texWidth + x2];
                        // A sprite pixel is written only if its alpha is at least the current one.
                        // On equal alpha, normal mode writes it when CompareDarkerThanPixel finds
                        // it darker, and outline mode writes it when it is not darker. Example: an
                        // opaque (50,50,50) replaces an opaque (100,100,100), since 150 < 300, but
                        // not the other way round.
                        if (spritePixel.a < pixel.a || (spritePixel.a == pixel.a && !(isOutline ? !CompareDarkerThanPixel(spritePixel , pixel , isOutline) : CompareDarkerThanPixel(spritePixel, pixel))))
                            continue;
                        texturePixels[x2 + y2 * texWidth] = spritePixel;
                    }
                }
                currentSpriteIndex += width;
            }
        }
    }

    /// <summary>
    /// True when c's RGB sum is below c2's. Outside outline mode, a colour with zero green and blue
    /// counts as darkest: c wins if it has them, and otherwise c loses if c2 has them. For example,
    /// (255,0,0) beats (10,10,10).
    /// </summary>
    private bool CompareDarkerThanPixel(Color32 c, Color32 c2 , bool _isOutline = false)
    {
        if(!_isOutline)
        {
            if (c.g == 0 && c.b == 0)
                return true;
            if (c2.g == 0 && c2.b == 0)
                return false;
        }
        
        return c.r + c.g + c.b < c2.r + c2.g + c2.b;
    }

    /// <summary>
    /// True for a tile inside the room's slices. The two helpers below return false for any tile
    /// outside, so "not CheckGridTrue" includes off-grid tiles while CheckGridFalse needs an
    /// in-grid tile. A null list makes both return false.
    /// </summary>
    private bool CheckGrid(int i, int j)
    {
        return i > -1 && j > -1 && i < currentRoom.gridSlicesX && j < currentRoom.gridSlicesY;
    }
    private bool CheckGridTrue(int i, int j, List<int> check)
    {
        return CheckGrid(i, j) && check != null && check.IndexOf(currentRoom.obstaclesGrid[i + j * gridSlicesX]) != -1;
    }
    private bool CheckGridFalse(int i, int j, List<int> check)
    {
        return CheckGrid(i, j) && check != null && check.IndexOf(currentRoom.obstaclesGrid[i + j * gridSlicesX]) == -1;
    }
    /// <summary>
    /// Centres the sprite on tile (i,j), using half of holeSprite's width as the anchor, so
    /// holeSprite must be set. Example: with a 24-pixel holeSprite and sprite, an unflipped
    /// placement starts at centre-12 and covers centre-12 to centre+11. A mirrored one starts at
    /// centre-13, and Fill's width-x mapping covers the same span. Null sprites are skipped and
    /// leave a gap.
    /// </summary>
    private void AddTileSprite(int i, int j, Sprite sprite, int scaleX, int scaleY)
    {
        if (sprite != null)
        {
            SpriteTransform spriteTransform = new SpriteTransform();
            spriteTransform.sprite = sprite;
            float posOffset = holeSprite.texture.width / 2f;
            Vector3 additionalOffset = new Vector3((scaleX != 1) ? -(sprite.texture.width - posOffset + 1) : -posOffset, (scaleY != 1) ? -(sprite.texture.height - posOffset + 1) : -posOffset , 0);
            float tileSize = Constants.GetFloat("tileSize");
            spriteTransform.position = new Vector3((i + 0.5f) * tileSize, (j + 0.5f) * tileSize, 0) + additionalOffset;
            spriteTransform.scale = new Vector3(scaleX, scaleY, 1);
            sprites.Add(spriteTransform);
        }
    }

    /// <summary>
    /// Loads the hole sprite set from culture data and resets the rock sprites. When no data is
    /// found, the previous hole sprites stay. holeMaterial is not touched.
    /// </summary>
    void OnCultureChanged(ItemMaster.Culture culture)
    {
        currentRocksSprite = null;
        DungeonRoomGenerationData cultureData = GetGenerationDataByCulture(culture);

        if (cultureData)
        {
            holeSprite = cultureData.holeSprite;
            holeBorderHorizontalUpSprite = cultureData.holeBorderHorizontalUpSprite;
            holeBorderHorizontalDownSprite = cultureData.holeBorderHorizontalDownSprite;
            holeBorderVerticalSprite = cultureData.holeBorderVerticalSprite;
            holeBorderCornerUpSprites = cultureData.holeBorderCornerUpSprites;
            holeBorderCornerDownSprites = cultureData.holeBorderCornerDownSprites;
            holeWallHorizontalSprite = cultureData.holeWallHorizontalSprite;
            holeWallVerticalSprite = cultureData.holeWallVerticalSprite;
            holeWallCornerSprite = cultureData.holeWallCornerSprite;
            holeWallBorderHorizontalUpSprite = cultureData.holeWallBorderHorizontalUpSprite;
            holeWallBorderHorizontalDownSprite = cultureData.holeWallBorderHorizontalDownSprite;
            holeWallBorderVerticalSprite = cultureData.holeWallBorderVerticalSprite;
            holeSlopeSprite = cultureData.holeSlopeSprite;
            holeSlopeVerticalSprite = cultureData.holeWallSlopeVerticalSprite;
            holeSlopeHorizontalSprite = cultureData.holeWallSlopeHorizontalSprite;
            holeSlopeCornerSprite = cultureData.holeSlopeCornerSprite;
        }
    }

    /// <summary>
    /// Returns the cached culture data, loading it from that culture's asset bundle on the first
    /// miss. Cultures not handled in the switch store null and are looked up again on every call.
    /// Indexes of 6 or more return null without touching the cache.
    /// </summary>
    static DungeonRoomGenerationData GetGenerationDataByCulture(ItemMaster.Culture culture)
    {
        DungeonRoomGenerationData data = null;
        BundleHandle bundleHandle = null;

        int index = (int)culture;

        if (index < generationDataByCulture.Length)
        {
            data = generationDataByCulture[index];

            if (data == null)
            {
                switch (culture)
                {
                    case ItemMaster.Culture.Golem:
                        bundleHandle = ResourceController.GetBundle("dungeon_golem");
                        data = bundleHandle.LoadAssetContaining<DungeonRoomGenerationData>("GolemDungeonRoomGenerationData");
                        break;
                    case ItemMaster.Culture.Forest:
                        bundleHandle = ResourceController.GetBundle("dungeon_forest");
                        data = bundleHandle.LoadAssetContaining<DungeonRoomGenerationData>("ForestDungeonRoomGenerationData");
                        break;
                    case ItemMaster.Culture.Desert:
                        bundleHandle = ResourceController.GetBundle("dungeon_desert");
                        data = bundleHandle.LoadAssetContaining<DungeonRoomGenerationData>("DesertDungeonRoomGenerationData");
                        break;
                    case ItemMaster.Culture.Tech:
                        bundleHandle = ResourceController.GetBundle("dungeon_tesla");
                        data = bundleHandle.LoadAssetContaining<DungeonRoomGenerationData>("TeslaDungeonRoomGenerationData");
                        break;
                    case ItemMaster.Culture.Unknown:
                        bundleHandle = ResourceController.GetBundle("dungeon_unknown");
                        data = bundleHandle.LoadAssetContaining<DungeonRoomGenerationData>("UnknownDungeonRoomGenerationData");
                        break;
                }

                generationDataByCulture[index] = data;
            }
        }

        return data;
    }

    private void GenerateRockObjects(GameObject parent)
    {
        // GetObstacle puts the culture and an underscore in front of this name to form its cache
        // key.
        string rockpath = currentRoom.roomInfo.culture.ToString() + "Rock";
        int tileSize = Constants.GetInt("tileSize");

        // Centres the grid on the room. Example: with roomFloorWidth 500 and tileSize 24, 500 % 24
        // = 20 and (500 - 20 - 24) / 2 = 228, so tile 0 sits at -228 and tile 19 at 228.
        int centerOffsetX = -((currentRoom.roomFloorWidth - (currentRoom.roomFloorWidth % tileSize) - tileSize) / 2);
        int centerOffsetY = -((currentRoom.roomFloorHeight - (currentRoom.roomFloorHeight % tileSize) - tileSize) / 2);

        for (int i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
            {
                if (currentRoom.obstaclesGrid[i + j * currentRoom.gridSlicesX] == (int)DungeonRoomInfo.DungeonTile.Rock)
                {
                    GameObject prefab = GetObstacle(rockpath);
                    if (prefab)
                    {
                        GameObject rockObject = Instantiate(prefab);
                        rockObject.transform.parent = parent.transform;
                        rockObject.transform.localPosition = new Vector2(centerOffsetX + i * tileSize, centerOffsetY + j * tileSize);
                        rockObject.transform.localRotation = Quaternion.identity;
                        rockObject.transform.localScale = Vector3.one;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lists the (column, row) coordinates of every cell equal to tileType, column by column.
    /// currentRoom must be set first.
    /// </summary>
    public List<Vector2> GetTilesWithDungeonTile(DungeonRoomInfo.DungeonTile tileType)
    {
        List<Vector2> matchingTiles = new List<Vector2>();
        for (int i = 0; i < currentRoom.gridSlicesX; i++)
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
                if (currentRoom.obstaclesGrid[i + j * currentRoom.gridSlicesX] == (int)tileType)
                    matchingTiles.Add(new Vector2(i, j));
        return matchingTiles;
    }

    /// <summary>
    /// Paints one sprite per tile, chosen by which of its four neighbours share the tile type, into
    /// a new texture on parent. It returns that renderer, or null when the list is empty. Random
    /// flips make the output differ between calls.
    /// </summary>
    private SpriteRenderer RasterizeSlimeImage(List<Vector2> slimeTiles, GameObject parent, DungeonRoomInfo.DungeonTile tileType, List<Sprite> spritesList)
    {
        List<int> unusedTiles = new List<int> { (int)tileType };
        float tileSizeX = Constants.GetFloat("tileSize");
        float tileSizeY = Constants.GetFloat("tileSize");
        sprites.Clear();
        Texture2D texture = new Texture2D(gridX + borderX * 2, gridY + borderY * 2);
        texturePixels = texture.GetPixels32();
        texture.filterMode = FilterMode.Point;

        Color32 transparent = new Color32(255, 255, 255, 0);
        int width = texture.width;
        int height = texture.height;
        for (int i = 0; i < height; i++)
        {
            int lineInit = i * width;
            for (int j = 0; j < width; j++)
            {
                texturePixels[j + lineInit] = transparent;
            }
        }

        int finalWrittenTiles = 0;

        foreach (var point in slimeTiles)
        {
            int x = (int)point.x;
            int y = (int)point.y;
            finalWrittenTiles++;

            int bitmask = 0;
            bool flipX = (UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f);
            // Up adds 4 and down adds 1, while right and left swap between 8 and 2 when the tile
            // is flipped. Example: with right and up neighbours, the mask is 12 unflipped; flipped
            // it is 2 + 4 = 6, and mirroring the left-and-up sprite makes it face right again.
            bitmask += (int)(Mathf.Pow(2.0f, flipX ? 1 : 3) * (CheckGridTrue(x + 1, y, unusedTiles) ? 1 : 0)); //right
            bitmask += (int)(Mathf.Pow(2.0f, 2.0f) * (CheckGridTrue(x, y + 1, unusedTiles) ? 1 : 0)); //up
            bitmask += (int)(Mathf.Pow(2.0f, flipX ? 3 : 1) * (CheckGridTrue(x - 1, y, unusedTiles) ? 1 : 0)); //left
            bitmask += (int)(Mathf.Pow(2.0f, 0.0f) * (CheckGridTrue(x, y - 1, unusedTiles) ? 1 : 0)); //down

            SpriteTransform spriteTransform = new SpriteTransform();
            spriteTransform.sprite = spritesList[bitmask];
            spriteTransform.scale = new Vector3(flipX ? -1 : 1, 1.0f, 1.0f);
            // Centres the sprite on the tile as x * tile + tile/2 - width/2. The -1 when flipped
            // cancels the one-pixel shift that mirrored drawing gets in
            // FillTextureWithSpriteTransforms.
            spriteTransform.position = new Vector3(x * tileSizeX - spriteTransform.sprite.texture.width * 0.5f + tileSizeX * 0.5f + (flipX ? -1 : 0), y * tileSizeY - spriteTransform.sprite.texture.height * 0.5f + tileSizeY * 0.5f);
            sprites.Add(spriteTransform);
        }
        SpriteRenderer res = null;
        if (finalWrittenTiles > 0)
        {
            FillTextureWithSpriteTransforms(width, height, Vector2Int.zero);
            texture.SetPixels32(texturePixels);
            texture.filterMode = FilterMode.Point;
            texture.Apply();
            res = parent.AddComponent<SpriteRenderer>();
            res.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.one * 0.5f, 1.0f);
            res.sortingLayerName = "Background";
            res.sortingOrder = 5;
        }
        return res;
    }

    /// <summary>
    /// Instantiates one particle prefab per tile under parent, placing it with the room's
    /// tile-to-position conversion for index x + y * gridSlicesX. Returns the ParticleSystem
    /// components, which are null for instances without one.
    /// </summary>
    private List<ParticleSystem> GenerateParticleSystemPerTile(List<Vector2> tiles , DungeonRoomInfo.DungeonTile tileType,  GameObject particleSystemPrefab, Transform parent )
    {
        List<int> unusedTiles = new List<int> { (int)tileType };
        List<ParticleSystem> particles = new List<ParticleSystem>();
        foreach (var point in tiles)
        {
            int x = (int)point.x;
            int y = (int)point.y;
            GameObject instantiatedParticlePrefab = Instantiate(particleSystemPrefab, parent);

            instantiatedParticlePrefab.transform.localPosition = currentRoom.TranslateTileToPosition(x + y * currentRoom.gridSlicesX);
            particles.Add(instantiatedParticlePrefab.GetComponent<ParticleSystem>());
        }
        return particles;
    }

    /// <summary>
    /// Builds the prefab name from the culture, with no prefix for cultures outside the switch. It
    /// then instantiates the prefab on every FallingFloor tile, using the same centring as the
    /// rocks.
    /// </summary>
    private void GenerateFallingFloorObjects(GameObject parent)
    {
        string rockpath = "";
        var culture = currentRoom.roomInfo.culture;
        switch (culture)
        {
            case ItemMaster.Culture.Golem:
                rockpath = "Golem";
                break;
            case ItemMaster.Culture.Forest:
                rockpath = "Forest";
                break;
            case ItemMaster.Culture.Desert:
                rockpath = "Desert";
                break;
            case ItemMaster.Culture.Tech:
                rockpath = "Tech";
                break;
            case ItemMaster.Culture.Wanderer:
                rockpath = "Wanderer";
                break;
        }
        rockpath += "FallingFloor";

        int tileSize = Constants.GetInt("tileSize");

        int centerOffsetX = -((currentRoom.roomFloorWidth - (currentRoom.roomFloorWidth % tileSize) - tileSize) / 2);
        int centerOffsetY = -((currentRoom.roomFloorHeight - (currentRoom.roomFloorHeight % tileSize) - tileSize) / 2);

        for (int i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (int j = 0; j < currentRoom.gridSlicesY; j++)
            {
                if (currentRoom.obstaclesGrid[i + j * currentRoom.gridSlicesX] == (int)DungeonRoomInfo.DungeonTile.FallingFloor)
                {     
                    GameObject prefab = GetObstacle(rockpath);
                    if (prefab)
                    {
                        GameObject fallingfloorObject = Instantiate(prefab);
                        fallingfloorObject.transform.parent = parent.transform;
                        fallingfloorObject.transform.localPosition = new Vector2(centerOffsetX + i * tileSize, centerOffsetY + j * tileSize);
                        fallingfloorObject.transform.localRotation = Quaternion.identity;
                        fallingfloorObject.transform.localScale = Vector3.one;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Traces the outline of each connected group of tiles whose value is in check, and turns each
    /// loop into a PolygonCollider2D child of parent. Start tiles are outer bottom-right corners
    /// (right and lower neighbours outside the set or off-grid) and inner corners (right and lower
    /// neighbours in the set, lower-right diagonal not). Loops found from several starts are
    /// dropped as repeats, and a loop inside another becomes an extra path of the outer collider.
    /// </summary>
    private void GenerateCollidersFromGrid(GameObject parent, string layer = "SunkenObstacle", string tag = "Hole", List<int> check = null, bool isTrigger = false, int colliderShrinkAmount = 0)
    {
        List<Vector2> startVertex = new List<Vector2>();
        int i, j;
        for (i = 0; i < currentRoom.gridSlicesX; i++)
        {
            for (j = 0; j < currentRoom.gridSlicesY; j++)
            {
                if (CheckGridTrue(i, j, check))
                {
                    if (!CheckGrid(i + 1, j) || CheckGridFalse(i + 1, j, check))
                    {
                        if (!CheckGrid(i, j - 1) || CheckGridFalse(i, j - 1, check))
                        {
                            if (startVertex.IndexOf(new Vector2(i, j)) == -1)
                                startVertex.Add(new Vector2(i, j));
                        }
                    }
                }
                if (CheckGridTrue(i, j, check) && CheckGridTrue(i + 1, j, check) && CheckGridTrue(i, j - 1, check) && CheckGridFalse(i + 1, j - 1, check))
                {
                    if (startVertex.IndexOf(new Vector2(i, j)) == -1)
                        startVertex.Add(new Vector2(i, j));
                }
            }
        }

        Dictionary<Vector2, bool> usedVertexes = new Dictionary<Vector2, bool>();
        List<List<Vector2>> allVertexes = new List<List<Vector2>>();
        for (i = 0; i < startVertex.Count; i++)
        {
            Vector2 startTile = startVertex[i];

            float nodeStepX = 0.5f;
            float nodeStepY = 0.5f;

            Vector2 nextMove;
            nextMove = startTile;

            // Walks the loop corner by corner in tile units, starting at the start tile's
            // bottom-right corner (+0.5,-0.5). Each step either hops to a tile that shares the
            // current corner or stays and turns counter-clockwise. Example: a lone tile at (3,2)
            // gives (3.5,1.5), (3.5,2.5), (2.5,2.5), (2.5,1.5), then stops because the next point
            // would repeat the first.
            Vector2 lastVertex = new Vector2(nodeStepX, -nodeStepY);
            List<Vector2> vertexes = new List<Vector2>();
            while ((vertexes.Count == 0) || !((lastVertex + nextMove) == vertexes[0]))
            {
                vertexes.Add(nextMove + lastVertex);

                bool foundMovement = false;
                Vector2 newNewNextMove = new Vector2(nodeStepX, -nodeStepY);
                Vector2 newLastVertex = new Vector2(nodeStepX, -nodeStepY);
                int moveRow = int.MaxValue, moveColumn = int.MaxValue, ret1 = int.MaxValue, ret2 = int.MaxValue;
                float vert1X = int.MaxValue, vert1Y = int.MaxValue, vert2X = int.MaxValue, vert2Y = int.MaxValue;
                // Each branch handles one current corner. moveRow/moveColumn is the diagonal tile
                // across that corner and ret1/ret2 the side tile ahead. vert1 and vert2 name the
                // same shared point as a corner of that tile, before GetNextVertex turns it.
                if (lastVertex == new Vector2(nodeStepX, -nodeStepY))
                {
                    moveRow = (int)nextMove.x + 1;
                    moveColumn = (int)nextMove.y - 1;
                    vert1X = -nodeStepX;
                    vert1Y = nodeStepY;
                    ret1 = (int)nextMove.x + 1;
                    ret2 = (int)nextMove.y;
                    vert2X = -nodeStepX;
                    vert2Y = -nodeStepY;
                }
                else if (lastVertex == new Vector2(nodeStepX, nodeStepY))
                {
                    moveRow = (int)nextMove.x + 1;
                    moveColumn = (int)nextMove.y + 1;
                    vert1X = -nodeStepX;
                    vert1Y = -nodeStepY;
                    ret1 = (int)nextMove.x;
                    ret2 = (int)nextMove.y + 1;
                    vert2X = nodeStepX;
                    vert2Y = -nodeStepY;
                }
                else if (lastVertex == new Vector2(-nodeStepX, nodeStepY))
                {
                    moveRow = (int)nextMove.x - 1;
                    moveColumn = (int)nextMove.y + 1;
                    vert1X = nodeStepX;
                    vert1Y = -nodeStepY;
                    ret1 = (int)nextMove.x - 1;
                    ret2 = (int)nextMove.y;
                    vert2X = nodeStepX;
                    vert2Y = nodeStepY;
                }
                else if (lastVertex == new Vector2(-nodeStepX, -nodeStepY))
                {
                    moveRow = (int)nextMove.x - 1;
                    moveColumn = (int)nextMove.y - 1;
                    vert1X = nodeStepX;
                    vert1Y = nodeStepY;
                    ret1 = (int)nextMove.x;
                    ret2 = (int)nextMove.y - 1;
                    vert2X = -nodeStepX;
                    vert2Y = nodeStepY;
                }


                // The diagonal hop needs both the diagonal tile and the side tile in the set. With
                // only the side tile, the walk steps along the edge; with neither, it turns on the
                // same tile.
                if (CheckGridTrue(moveRow, moveColumn, check) && CheckGrid(moveRow, moveColumn) && CheckGrid(ret1, ret2) && CheckGridTrue(ret1, ret2, check))
                {
                    foundMovement = true;
                    newNewNextMove = new Vector2(moveRow, moveColumn);
                    newLastVertex = new Vector2(vert1X, vert1Y);
                }
                else if (CheckGridTrue(ret1, ret2, check) && CheckGrid(ret1, ret2))
                {
                    foundMovement = true;
                    newNewNextMove = new Vector2(ret1, ret2);
                    newLastVertex = new Vector2(vert2X, vert2Y);
                }

                if (foundMovement)
                {
                    nextMove = newNewNextMove;
                    lastVertex = GetNextVertex(newLastVertex);
                    continue;
                }

                lastVertex = GetNextVertex(lastVertex);
            }

            // Example: tiles (3,2) and (4,2) trace six points. CleanVertexes drops the midpoints
            // (3.5,2.5) and (3.5,1.5) and keeps the four corners.
            allVertexes.Add(CleanVertexes(vertexes));
        }

        allVertexes = CleanRepeatedPaths(allVertexes);

        int index = 0;
        usedVertexes.Clear();
        List<PolygonCollider2D> createdPolys = new List<PolygonCollider2D>();
        for (i = 0; i < allVertexes.Count; i++)
        {
            List<Vector2> newColliderVertexes = new List<Vector2>();
            int currentVertex = 0;
            for (j = 0; j < allVertexes[i].Count; j++)
            {
                Vector2 colliderVertex = allVertexes[i][j];
                float tileSize = Constants.GetFloat("tileSize");
                // Converts tile units to local pixels as v * tileSize + tileSize/2 - gridX/2. The
                // corner at -0.5 therefore maps to -240, and colliders share the centre of the
                // centred textures.
                colliderVertex = new Vector2(colliderVertex.x * tileSize + tileSize / 2.0f - gridX / 2.0f, colliderVertex.y * tileSize + tileSize / 2.0f - gridY / 2.0f);

                // poor mans pixel perfect collider, check various errors
                var offsetMax = 10;
                // Only vertices exactly on the room's outer edge, at plus or minus half of slices
                // times tileSize, are pushed 10 pixels further out; inner vertices stay.
                if (colliderVertex.x == currentRoom.gridSlicesX * tileSize * 0.5f)
                    colliderVertex.x += offsetMax;
                if (colliderVertex.x == -currentRoom.gridSlicesX * tileSize * 0.5f)
                    colliderVertex.x -= offsetMax;
                if (colliderVertex.y == currentRoom.gridSlicesY * tileSize * 0.5f)
                    colliderVertex.y += offsetMax;
                if (colliderVertex.y == -currentRoom.gridSlicesY * tileSize * 0.5f)
                    colliderVertex.y -= offsetMax;

                newColliderVertexes.Add(colliderVertex);
            }

            if (newColliderVertexes.Count > 0 && currentVertex < allVertexes[i].Count / 2)
            {
                GameObject colliderObject = new GameObject();
                colliderObject.name = "Collider_" + (index++);
                colliderObject.transform.SetParent(parent.transform);
                var poly = colliderObject.AddComponent<PolygonCollider2D>();
                colliderObject.tag = tag;
                colliderObject.layer = LayerMask.NameToLayer(layer);
                colliderObject.transform.localPosition = Vector2.zero;

                var asArray = newColliderVertexes.ToArray();

                // A shrink of 0 would leave the points unchanged anyway, since the offset is
                // scaled by the width.
                if (colliderShrinkAmount != 0)
                    asArray = InnerPerimeterFromCurrentPerimeter(asArray, colliderShrinkAmount);

                poly.SetPath(0, asArray);
                poly.isTrigger = isTrigger;

                bool isInside = false;

                // A loop that lies inside an earlier collider, or encloses one, is not kept as its
                // own object. It is destroyed at once, and its shrunk points become the next path
                // of that earlier collider. The destruction is immediate because callers count
                // parent's children right after this method returns.
                foreach (var otherPoly in createdPolys)
                {
                    if (PolygonInside(otherPoly, poly) || PolygonInside(poly, otherPoly))
                    {
                        DestroyImmediate(colliderObject);
                        isInside = true;
                        otherPoly.pathCount++;
                        asArray = InnerPerimeterFromCurrentPerimeter(newColliderVertexes.ToArray(), colliderShrinkAmount);
                        otherPoly.SetPath(otherPoly.pathCount - 1, asArray);
                        break;
                    }
                }

                if (!isInside)
                    createdPolys.Add(poly);
            }
        }
    }

    /// <summary>
    /// Keeps a path unless an already kept path of the same length contains every one of its
    /// points. This removes the same loop traced from a different start tile, whatever its starting
    /// point or direction. The cost grows with the number of paths squared times the number of
    /// points.
    /// </summary>
    private List<List<Vector2>> CleanRepeatedPaths(List<List<Vector2>> paths)
    {
        List<List<Vector2>> res = new List<List<Vector2>>();
        for (int counter = 0; counter < paths.Count; ++counter)
        {
            bool isRepeated = false;
            for (int counter2 = 0; counter2 < res.Count; ++counter2)
            {
                int counterOfEqualPoints = 0;
                for (int counter3 = 0; counter3 < paths[counter].Count; ++counter3)
                {
                    if(res[counter2].Count == paths[counter].Count)
                    {
                        int index = res[counter2].IndexOf(paths[counter][counter3]);
                        if (index != -1)
                            ++counterOfEqualPoints;
                    }
                }
                if(counterOfEqualPoints == paths[counter].Count)
                {
                    isRepeated = true;
                    break;
                }
            }
            if (!isRepeated)
                res.Add(paths[counter]);
        }
        return res;
    }

    /// <summary>
    /// Removes points that continue the exact offset of the previous step, keeping only the points
    /// where direction changes. The final wrap-around test against the first point drops the last
    /// point when it is collinear. It needs at least one point, which the tracer always adds.
    /// </summary>
    private static List<Vector2> CleanVertexes(List<Vector2> vertexes)
    {
        Vector2 previousDiff = vertexes[0] - vertexes[vertexes.Count - 1];
        Vector2 vertex = vertexes[0];
        int prev;
        List<Vector2> cleanedVertexes = new List<Vector2>();
        cleanedVertexes.Add(vertexes[0]);
        for (int i = 1; i <= vertexes.Count; i++)
        {
            prev = i % vertexes.Count;
            if ((vertexes[prev] - vertex) == previousDiff)
                cleanedVertexes.RemoveAt(cleanedVertexes.Count - 1);
            if (i < vertexes.Count)
            {
                cleanedVertexes.Add(vertexes[prev]);
                previousDiff = vertexes[prev] - vertex;
                vertex = vertexes[prev];
            }
        }

        return cleanedVertexes;
    }

    /// <summary>
    /// Moves each point along the perpendicular of the difference between the unit directions to
    /// its neighbours, scaled by width. Example: for the counter-clockwise square
    /// (0,0),(10,0),(10,10),(0,10) at (0,0), (0,1) - (1,0) = (-1,1) turns into (-1,-1). With width
    /// -8, the corner moves to about (5.66,5.66), which is inward. A point on a straight run moves
    /// straight sideways.
    /// </summary>
    public static Vector2[] InnerPerimeterFromCurrentPerimeter(Vector2[] currentPerimeter, float width)
    {
        // Initial Perimeter which will be copied
        Vector2[] initPerimeter = new Vector2[currentPerimeter.Length];
     
        for (int i = 0; i < currentPerimeter.Length; ++i)
        {
            // Point Indexes
            int indLeftPoint = i - 1;
            if (indLeftPoint < 0)
            {
                indLeftPoint = currentPerimeter.Length - 1;
            }
            int currentPointInd = i;
            int indRightPoint = (i + 1) % currentPerimeter.Length;

            

            Vector2 _vecBetween = (currentPerimeter[indLeftPoint] - currentPerimeter[currentPointInd]).normalized - (currentPerimeter[indRightPoint] - currentPerimeter[currentPointInd]).normalized;

            initPerimeter[currentPointInd] = currentPerimeter[currentPointInd] + new Vector2(-_vecBetween.y , _vecBetween.x).normalized * width;
        }

        return initPerimeter;
    }

    private static Vector2 ProjectedInnerPointTransformation(Vector2 leftVector, Vector2 rightVector, float width)
    {
        float angle = Vector2.Angle(leftVector, rightVector);
        float mult = 1.0f;

        Vector3 cross = Vector3.Cross(new Vector3(leftVector.x, leftVector.y, 0), new Vector3(rightVector.x, rightVector.y, 0));
        if (cross.z < 0)
        {
            angle = 360 - angle;
            mult = -1.0f;
        }

        float wDivSinBy2 = width / (Mathf.Sin(Mathf.Deg2Rad * (angle * 0.5f)));
        Vector2 dir;
        dir = leftVector.normalized + rightVector.normalized;
        bool hasInvalidDirection = dir.normalized == Vector2.zero;
        if (!hasInvalidDirection)
            dir = (leftVector.normalized + rightVector.normalized).normalized;
        else
        {
            dir = new Vector2(-rightVector.y, rightVector.x).normalized * mult;
        }
        return dir * wDivSinBy2 * mult;
    }

    /// <summary>
    /// True when every point of innerPoly's first path lies inside outerPoly's first path according
    /// to IsPointInPolygon. False when either collider is null.
    /// </summary>
    private bool PolygonInside(PolygonCollider2D innerPoly, PolygonCollider2D outerPoly)
    {
        bool res = false;
        if (outerPoly != null && innerPoly != null)
        {
            res = true;
            for (int i = 0; i < innerPoly.points.Length; ++i)
            {
                if(!IsPointInPolygon(innerPoly.points[i], outerPoly.GetPath(0)))
                {
                    res = false;
                    break;
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Rejects points outside the bounding box, then flips inside for each edge crossed by a ray
    /// from p toward +x (the even-odd rule). The division runs only when the edge spans p.y, so
    /// horizontal edges never divide by zero.
    /// </summary>
    public bool IsPointInPolygon(Vector2 p, Vector2[] polygon)
    {
        var minX = polygon[0].x;
        var maxX = polygon[0].x;
        var minY = polygon[0].y;
        var maxY = polygon[0].y;
        for (var i = 1; i < polygon.Length; i++)
        {
            // Writes to the shared polygonPoint field, so this method stores state on the instance.
            polygonPoint = polygon[i];
            minX = Math.Min(polygonPoint.x, minX);
            maxX = Math.Max(polygonPoint.x, maxX);
            minY = Math.Min(polygonPoint.y, minY);
            maxY = Math.Max(polygonPoint.y, maxY);
        }

        if (p.x < minX || p.x > maxX || p.y < minY || p.y > maxY)
        {
            return false;
        }

        var inside = false;
        for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
        {
            if ((polygon[i].y > p.y) != (polygon[j].y > p.y) &&
                 p.x < (polygon[j].x - polygon[i].x) * (p.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
            {
                inside = !inside;
            }
        }

        return inside;
    }

    /// <summary>
    /// Turns a corner offset counter-clockwise around its tile: bottom-right, top-right, top-left,
    /// bottom-left, then back. Mathf.Sign gives 1 for 0, so the offsets must be nonzero.
    /// </summary>
    private Vector2 GetNextVertex(Vector2 lastVertex)
    {
        if (Mathf.Sign(lastVertex.x) == 1 && Mathf.Sign(lastVertex.y) == -1)
            return new Vector2(lastVertex.x, -lastVertex.y);
        if (Mathf.Sign(lastVertex.x) == 1 && Mathf.Sign(lastVertex.y) == 1)
            return new Vector2(-lastVertex.x, lastVertex.y);
        if (Mathf.Sign(lastVertex.x) == -1 && Mathf.Sign(lastVertex.y) == 1)
            return new Vector2(lastVertex.x, -lastVertex.y);
        return new Vector2(-lastVertex.x, lastVertex.y);
    }

    private Vector2 GetNextMove(SpriteTransform sprite)
    {
        float tileSize = Constants.GetFloat("tileSize");
        Vector2 nextMove = new Vector2(tileSize, tileSize);

        if (sprite.scale == new Vector3(1f, 1f, 1f))
            nextMove = new Vector2(-1, 0);
        if (sprite.scale == new Vector3(-1f, 1f, 1f))
            nextMove = new Vector2(-1, 0);
        if (sprite.scale == new Vector3(1f, -1f, 1f))
            nextMove = new Vector2(-1, 0);
        if (sprite.scale == new Vector3(-1f, -1f, 1f))
            nextMove = new Vector2(-1, 0);
        return nextMove;
    }

    /// <summary>
    /// Finds rectangles of free tiles (cells not valued 1 to 10) that are at least 3 by 3 tiles and
    /// stores them as rects in room pixels. Scanning row by row, each unclaimed free tile grows a
    /// rectangle one column right and one row up in turn until neither can grow. Only accepted
    /// rectangles claim their tiles, so smaller leftovers remain available to later start tiles.
    /// </summary>
    private void CreateMiddleDetailZones()
    {
        currentRoom.roomInfo.detailGenerationInfo.middleDetailZones.Clear();

        Dictionary<KeyValuePair<int, int>, bool> visitedPositions = new Dictionary<KeyValuePair<int, int>, bool>();
        List<int> check = new List<int>
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10
    };

        for (int y = 0; y < currentRoom.gridSlicesY; ++y)
        {
            for (int x = 0; x < currentRoom.gridSlicesX; ++x)
            {
                if (!CheckGridTrue(x, y, check))
                {
                    if (!visitedPositions.ContainsKey(new KeyValuePair<int, int>(x, y)))
                    {
                        int height = 0;
                        int width = 0;
                        bool continueX = false;
                        bool continueY = false;
                        while (!continueX || !continueY)
                        {
                            if (!continueX && CheckMiddleDetailHorizontalIncrease(x, y, height, width, visitedPositions))
                                ++width;
                            else
                                continueX = true;
                            if (!continueY && CheckMiddleDetailVerticalIncrease(x, y, height, width, visitedPositions))
                                ++height;
                            else
                                continueY = true;
                        }
                        // width and height count extra tiles past the start, so 2 means 3 tiles.
                        // Example: a free block 4 wide and 3 tall at (2,1), bounded by occupied
                        // tiles, grows to width 3 and height 2. That gives a rect at ((2 - 10) *
                        // tile, (1 - 5.5) * tile) sized 4 by 3 tiles.
                        if (width >= 2 && height >= 2)
                        {
                            float tileSize = Constants.GetFloat("tileSize");
                            currentRoom.roomInfo.detailGenerationInfo.middleDetailZones.Add(new Rect((x - gridSlicesX * 0.5f)* tileSize, (y - gridSlicesY * 0.5f) * tileSize, (width + 1) * tileSize, (height + 1) * tileSize));
                            for (int j = 0; j <= width; ++j)
                            {
                                for (int k = 0; k <= height; ++k)
                                {
                                    visitedPositions[new KeyValuePair<int, int>(j + x, k + y)] = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when the column just right of the current rectangle is, across every one of its rows,
    /// inside the grid, free and unclaimed.
    /// </summary>
    private bool CheckMiddleDetailHorizontalIncrease(int i, int j, int height, int width, Dictionary<KeyValuePair<int, int>, bool> usedTiles)
    {
        List<int> check = new List<int>
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10
    };
        for (int y = 0; y <= height; ++y)
        {
            if (!CheckGrid(i + width + 1, j + y) || CheckGridTrue(i + width + 1, j + y, check) || usedTiles.ContainsKey(new KeyValuePair<int, int>(i + width + 1, j + y)))
                return false;
        }
        return true;
    }
    /// <summary>
    /// True when the row just above the current rectangle is, across every one of its columns,
    /// inside the grid, free and unclaimed.
    /// </summary>
    private bool CheckMiddleDetailVerticalIncrease(int i, int j, int height, int width, Dictionary<KeyValuePair<int, int>, bool> usedTiles)
    {
        List<int> check = new List<int>
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10
    };
        for (int x = 0; x <= width; ++x)
        {
            if (!CheckGrid(i + x, j + height + 1) || CheckGridTrue(i + x, j + height + 1, check) || usedTiles.ContainsKey(new KeyValuePair<int, int>(i + x, j + height + 1)))
                return false;
        }
        return true;
    }
}
