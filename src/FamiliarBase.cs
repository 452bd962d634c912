/*
 * Drives a companion that follows the HeroMerchant and fights enemies inside dungeon rooms, as a
 * base class whose subclasses fill in Decide, Attack and FollowWill. Each Update caches the
 * position and refreshes snapshots of the current room's enemies and drops. It then runs the state
 * delegate set through SetState and ticks an attack cooldown kept in a string-keyed blackboard
 * shared with subclasses. Static DungeonManager room events set CurrentDungeonRoom; entering a
 * room pauses the state, then after a delay teleports near the hero, floods the reachable tile
 * zone and resumes Decide. Movement goes through one of two IFamiliarMovement components, swapped
 * between town and dungeon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class FamiliarBase : MonoBehaviour {
    public enum Familiars{
        GOLEM_TURRET=0,
        GOLEM_FLYING_REPAIR=1,
        FOREST_BLADE_TREE=2,
        FOREST_WIND_TREE=3,
        DESERT_DANCER_PUPPET=4,
        DESERT_MOTHER_GOLEM=5,
        TESLA_RECHARGER=6,
        TESLA_GRAAF_GENERATOR=7,
        WOOD_MIMIC=8,
        BABY_SLIME_GOLEM=9,
        BABY_SLIME_FOREST=10,
        BABY_SLIME_DESERT=11,
        BABY_SLIME_TESLA=12,
        SPIKED_CHAIN=13,
        GAS_SUIT=14,
    }

    public Familiars familiar;
    public Rigidbody2D body;
    public Animator animator;


    public ParticleSystem teleportParticles;
    public GameObject teleportFirstParticles;

    [Header("Attack Colliders")]
    public Collider2D attackCollider;
    public Collider2D attackCheckCollider;
    public Transform collidersPivot;


    [Header("Attack variables")]
    public float attackModifier;
    public float attackCooldown;

    [Header("Movement variables")]

    public float regularAcceleration;
    public float teleportDistance;
    public float stoppingDistance_followWill;
    public float stoppingDistance_attack;
    public float followWillSpeed;
    [Header("Debug state")]
    public string debugState;
    public float debugCooldown;

    public DungeonRoom CurrentDungeonRoom { get; protected set; }

    protected Vector2 position2D;

    /// <summary>
    /// Hero strength times attackModifier, floored at 1. Example: strength 10 with modifier 0.5
    /// gives 5, while modifier 0.05 gives 0.5 and is raised to 1. It is read fresh on each access,
    /// so stat changes apply at once.
    /// </summary>
    protected float AttackValue
    {
        get
        {
            Stat statVar = HeroMerchant.Instance.heroMerchantStats.strength;
            return Math.Max(1, statVar.Value * attackModifier);
        }
    }

    /// <summary>
    /// Set of tile indices (x + y * gridSlicesX) reachable from the familiar's tile, rebuilt by
    /// ReCalculateBounds on each room entry; only true values are ever stored.
    /// </summary>
    protected Dictionary<int, bool> adjacentTiles = new Dictionary<int, bool>();

    protected const string TARGET_KEY = "target";
    /// <summary>
    /// Blackboard key for the remaining attack cooldown in seconds; Update counts it down and
    /// IsCooldown reads it.
    /// </summary>
    protected readonly string ATTACK_COOLDOWN_KEY = "attackCooldown";


    [Header("Movement components")]
    public Component familiarMovementTown;
    public Component familiarMovementDungeon;
    /// <summary>
    /// The active movement component, chosen by SetTownMovement or SetDungeonMovement; every
    /// movement helper below delegates to it.
    /// </summary>
    public IFamiliarMovement FamiliarMovement { get; private set; }

    protected Rigidbody2D _body;
    protected LayerMask enemiesLayerMask;

    /// <summary>
    /// Per-familiar key/value store for state data such as the target and cooldown; values are
    /// boxed objects, so readers must ask for the type that was stored.
    /// </summary>
    private Dictionary<string, object> _blackboard = new Dictionary<string, object>();

    /// <summary>
    /// Enemies whose colliders currently overlap this familiar's triggers, kept by OnTriggerEnter2D
    /// and OnTriggerExit2D.
    /// </summary>
    protected List<Enemy> enemiesInMeleeRange = new List<Enemy>();
    protected List<Enemy> enemies;
    protected List<ItemStack> drops;

    /// <summary>
    /// Current behaviour, called every frame with the frame delta; null means the familiar does
    /// nothing until a state is set again.
    /// </summary>
    private Action<float> _state;

    private string[] _enemiesLayers = new string[] { "GroundEnemy", "FlyingEnemy" };

    /// <summary>
    /// Starts in town movement and subscribes to the static DungeonManager events and the
    /// GameManager instance event; OnDestroy must remove the same handlers, or the static events
    /// keep this destroyed object referenced.
    /// </summary>
    private void Awake()
    {
        enemiesLayerMask = LayerMask.GetMask(_enemiesLayers);
        _body = GetComponent<Rigidbody2D>();
        SetTownMovement();
        DungeonManager.OnEnterRoom += DungeonManager_OnEnterRoom;
        DungeonManager.OnExitRoom += DungeonManager_OnExitRoom;
        GameManager.Instance.OnTownLoaded += GameManager_OnTownLoaded;
    }

    protected virtual void Start()
    {
       
    }

    protected virtual void OnDestroy(){
        DungeonManager.OnEnterRoom -= DungeonManager_OnEnterRoom;
        DungeonManager.OnExitRoom -= DungeonManager_OnExitRoom;
        // GameManager may already be torn down when this object is destroyed (for example on
        // shutdown), so the unsubscribe is guarded.
        if (GameManager.Instance != null){
            GameManager.Instance.OnTownLoaded -= GameManager_OnTownLoaded;
        }
    }

    protected virtual void Update()
    {
        
        // Order matters: position and the enemy/drop snapshots are refreshed before the state
        // runs, so the state sees this frame's data.
        position2D = transform.position;
        float delta = Time.deltaTime;
        
        CheckEnemies();
        CheckDrops();
        if (_state != null) {
            _state(delta);
        }
        debugState = (_state != null) ? _state.Method.Name : "null";

        // The cooldown stops once it is no longer positive, so it can end slightly below zero.
        // Example: 0.01 left with a 0.016 delta becomes -0.006 and is then left alone.
        // debugCooldown shows the value before this frame's decrement.
        float cooldown = GetData(ATTACK_COOLDOWN_KEY, 0.0f);
        if (cooldown > 0) {
            SetData(ATTACK_COOLDOWN_KEY, cooldown - delta);
        }
        debugCooldown = cooldown;
    }

    

    /// <summary>
    /// Puts the familiar into Decide; until this or ForceDecide runs, _state is null and Update
    /// does nothing beyond bookkeeping.
    /// </summary>
    public virtual void Init()
    {
        SetState(Decide);
        
    }

    /// <summary>
    /// Switching to town movement before StopMoving and the teleport makes both act on the town
    /// component rather than the dungeon one.
    /// </summary>
    public virtual void OnChangeToTownArea() {
        SetTownMovement();
        FamiliarMovement.StopMoving();
        TeleportInFrontOfWill(true, true);
        MoveFollowWill();
    }

    public virtual void OnChangeToDungeonEntranceArea()
    {
        SetTownMovement();
        FamiliarMovement.StopMoving();
        TeleportInFrontOfWill(true, true);
        MoveFollowWill();
    }

	/// <summary>
	/// Only swaps the movement component; positioning in the dungeon happens later in OnRoomEnter.
	/// </summary>
	public virtual void OnChangeToDungeonArea() {
        SetDungeonMovement();
    }

    public virtual void OnAmuletSpawn() {
    }

    protected void SetState(Action<float> state) {
        _state = state;
    }

    /// <summary>
    /// Null entries are removed from the list GetDropList returned before the optional filter
    /// builds a new list; outside a room an empty list is returned.
    /// </summary>
    protected List<ItemStack> GetItemsStacksInRoom(Predicate<ItemStack> filter = null)
    {
        if (CurrentDungeonRoom == null)
        {
            return new List<ItemStack>();
        }

        List<ItemStack> itemStacks = CurrentDungeonRoom.GetDropList();

        itemStacks.RemoveAll(x => x == null);

        if (filter != null)
        {
            itemStacks = itemStacks.FindAll(filter);
        }

        return itemStacks;
    }

    protected ItemStack GetRandomItemInRoom(Predicate<ItemStack> filter = null)
    {
        return GetItemsStacksInRoom(filter).GetRandom();
    }

    /// <summary>
    /// Gathers the room's enemies without breakable objects, plus the living non-null parts of
    /// each. It then drops every invincible entry from the combined list, including parts, before
    /// applying the filter. FindAll gives a new list, so roomEnemies itself is not changed by the
    /// removals.
    /// </summary>
    public List<Enemy> GetRoomEnemies(Predicate<Enemy> filter = null)
    {
        if (CurrentDungeonRoom == null)
        {
            return new List<Enemy>();
        }

        List<Enemy> enemies = CurrentDungeonRoom.roomEnemies.FindAll(x => !(x.enemyBehaviour is BreakableObjectBehaviour)); ;
        List <Enemy> innerEnemies;
        List <Enemy> additionalEnemies = new List<Enemy>();

        foreach(Enemy enemy in enemies){
            innerEnemies = enemy.enemyParts;

            if (innerEnemies.Count > 0){
                innerEnemies = innerEnemies.FindAll(x => x != null && x.enemyStats.isAlive);
                additionalEnemies.AddRange(innerEnemies);
            }
        }

        enemies.AddRange(additionalEnemies);

        enemies.RemoveAll(x => x.enemyStats.Invencible);

        if (filter != null)
        {
            enemies = enemies.FindAll(filter);
        }

       

        return enemies;
    }

    /// <summary>
    /// Returns null outside a room; otherwise picks at random from GetRoomEnemies with the same
    /// filter.
    /// </summary>
    protected Enemy GetRandomEnemyInRoom(Predicate<Enemy> filter = null)
    {
        if (CurrentDungeonRoom == null) { 
            return null;
        }
        List<Enemy> enemies = GetRoomEnemies(filter);
        return enemies.GetRandom();
    }

    /// <summary>
    /// Without a filter this returns the room's own deadEnemies list, not a copy, so callers that
    /// modify it change the room's data; with a filter FindAll returns a new list.
    /// </summary>
    protected List<DungeonRoomInfo.EnemySpawn> GetDeadEnemies(Predicate<DungeonRoomInfo.EnemySpawn> filter = null)
    {
        if (CurrentDungeonRoom == null)
        {
            return new List<DungeonRoomInfo.EnemySpawn>();
        }

        List<DungeonRoomInfo.EnemySpawn> enemySpawns = CurrentDungeonRoom.deadEnemies;

        if (filter != null)
        {
            enemySpawns = CurrentDungeonRoom.deadEnemies.FindAll(filter);
        }

        return enemySpawns;
    }

    /// <summary>
    /// Reuses one list across frames, clearing it instead of allocating. The Unity bool conversion
    /// treats a destroyed room as absent.
    /// </summary>
    private void CheckDrops()
    {
        if (drops == null)
        {
            drops = new List<ItemStack>();
        }
        else
        {
            drops.Clear();
        }
        if (CurrentDungeonRoom)
        {
            drops.AddRange(CurrentDungeonRoom.GetDropList());
        }
    }

    /// <summary>
    /// Same reuse pattern as CheckDrops, but takes roomEnemies unfiltered, so breakables and
    /// invincible enemies are included here, unlike GetRoomEnemies.
    /// </summary>
    private void CheckEnemies()
    {
        if (enemies == null)
        {
            enemies = new List<Enemy>();
        }
        else
        {
            enemies.Clear();
        }
        if (CurrentDungeonRoom)
        {
            enemies.AddRange(CurrentDungeonRoom.roomEnemies);
        }
    }
    /// <summary>
    /// Breadth-first flood fill from the familiar's tile over tiles accepted by CheckPos, using the
    /// list as a queue and dict to avoid queuing a tile twice. Every tile dequeued is marked in
    /// adjacentTiles. Example: with gridSlicesX 10, the start tile (3,2) is stored as 23. The start
    /// tile is always marked, but its neighbours are expanded only if it passes CheckPos itself.
    /// </summary>
    private void ReCalculateBounds() {
        if (CurrentDungeonRoom == null) {
            return;
        }
        adjacentTiles.Clear();
        int x = 0;
        int y = 0;
        CurrentDungeonRoom.TranslatePositionToTile(transform.position, ref x, ref y);
        List<UnityEngine.Vector2> pointsToRecalculate = new List<Vector2>() { new Vector2(x, y) };
        List<UnityEngine.Vector2> directions = new List<Vector2>() { Vector2.right, Vector2.up, Vector2.left, Vector2.down };

        Dictionary<UnityEngine.Vector2, bool> dict = new Dictionary<Vector2, bool>();
        dict[new UnityEngine.Vector2(x, y)] = true;

        while (pointsToRecalculate.Count > 0) {

            UnityEngine.Vector2 posToCheck = pointsToRecalculate[0];
            UnityEngine.Vector2 neighbour = pointsToRecalculate[0];

            adjacentTiles[(int)posToCheck.x + (int)posToCheck.y * CurrentDungeonRoom.gridSlicesX] = true;

            pointsToRecalculate.RemoveAt(0);

            if (CheckPos((int)posToCheck.x, (int)posToCheck.y)) {

                for (int i = 0; i < directions.Count; i++) {

                    neighbour = posToCheck + directions[i];

                    // A neighbour is queued only if it passes CheckPos and has not been seen, so
                    // tiles that fail CheckPos are never marked and act as the zone's border.
                    if (CheckPos((int)neighbour.x, (int)neighbour.y) && !dict.ContainsKey(neighbour)) {
                        pointsToRecalculate.Add(neighbour);
                        dict[neighbour] = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Outside the grid returns false. An index past the end of obstaclesGrid counts as passable.
    /// Otherwise only free tiles (0 or None) and rocks pass; holes and the other tiles end the zone.
    /// </summary>
    private bool CheckPos(int x, int y) {


        if (x < 0 || x >= CurrentDungeonRoom.gridSlicesX || y < 0 || y >= CurrentDungeonRoom.gridSlicesY) {
            return false;
        }
        if (x + y * CurrentDungeonRoom.gridSlicesX >= CurrentDungeonRoom.obstaclesGrid.Length) {
            return true;
        }

        
        int tileValue = CurrentDungeonRoom.obstaclesGrid[x + y * CurrentDungeonRoom.gridSlicesX];
        return tileValue == 0 || tileValue == (int)DungeonRoomInfo.DungeonTile.None || tileValue == (int)DungeonRoomInfo.DungeonTile.Rocks;
    }

    /// <summary>
    /// Finds a point on a PolyNav2D polygon edge near the given point that is valid and in the
    /// familiar's tile zone. Candidates are projections onto inflated edges, plus the nearest valid
    /// inflated vertex; the closest candidate wins. If no vertex is valid, Vector2.zero stays in
    /// the candidate list and can be chosen.
    /// </summary>
    public Vector2 GetCloserEdgePointForMyZone(Vector2 point) {
        List<Vector2> closestPolygonEdgePoints = new List<Vector2>();
        Vector2 closestPolyPoint = Vector2.zero;
        float closestPolyPointDistance = float.PositiveInfinity;

        PolyNav2D.PolyMap map = PolyNav2D.current.map;
        for (int i = 0; i < map.allPolygons.Length; i++) {
            PolyNav2D.Polygon poly = map.allPolygons[i];

            // Polygons are inflated by 0.01 so that candidates lie just outside the obstacle; the
            // inflated points and the original points are paired by the same index j.
            Vector2[] polyPoints = PolyNav2D.InflatePolygon(poly.points, 0.01f);
            for (int j = 0; j < polyPoints.Length; j++) {
                Vector2 p1 = polyPoints[j];
                Vector2 p2 = polyPoints[(j + 1) % polyPoints.Length];

                Vector2 p3 = poly.points[j];
                Vector2 p4 = poly.points[(j + 1) % poly.points.Length];

                // Vector3.Project projects onto the infinite line through p1 and p2, so the result
                // is not clamped to the segment. The later SegmentsCross test keeps it only if the
                // path from point to it crosses the original edge p3–p4.
                Vector2 closestEdgePoint = (Vector2)Vector3.Project(point - p1, p2 - p1) + p1;
                if (PolyNav2D.SegmentsCross(point, closestEdgePoint, p3, p4)
                    && PolyNav2D.current.PointIsValid(closestEdgePoint) && this.IsSameTileZoneThanMineAndValid(closestEdgePoint)) {
                    closestPolygonEdgePoints.Add(closestEdgePoint);
                }

                Vector2 ray = point - polyPoints[j];
                float sqrPointMagnitude = ray.sqrMagnitude;
                // Tracks, across all polygons, the inflated vertex with the smallest squared
                // distance that PolyNav2D also accepts as valid.
                if (sqrPointMagnitude < closestPolyPointDistance && PolyNav2D.current.PointIsValid(polyPoints[j])) {
                    closestPolyPointDistance = sqrPointMagnitude;
                    closestPolyPoint = polyPoints[j];
                }
            }
        }

        closestPolygonEdgePoints.Add(closestPolyPoint);
        float closestPolyEdgePointDistance = float.PositiveInfinity;
        int closestIndex = 0;
        for (int i = 0; i < closestPolygonEdgePoints.Count; i++) {
            float distance = (point - closestPolygonEdgePoints[i]).sqrMagnitude;
            if (distance < closestPolyEdgePointDistance) {
                closestPolyEdgePointDistance = distance;
                closestIndex = i;
            }
        }

        Debug.DrawLine(point, closestPolygonEdgePoints[closestIndex]);
        return closestPolygonEdgePoints[closestIndex];
    }

    /// <summary>
    /// Keeps an enemy only if a ray toward it first hits that same enemy, either directly or
    /// through an EnemyDamageReceiver. The mask includes boundaries, obstacles and both enemy
    /// layers, so enemies behind walls or behind other enemies are excluded.
    /// </summary>
    protected virtual List<Enemy> GetEnemiesOnSight()
    {
        LayerMask mask = LayerMask.GetMask("LevelBoundary", "RisenObstacle", "EnemyBoundary", "FlyingEnemy", "GroundEnemy");
        List<Enemy> enemiesOnSight = GetRoomEnemies();
        List<Enemy> ret = new List<Enemy>();
        for (int i = 0; i < enemiesOnSight.Count; i++)
        {
            Collider2D collider = Physics2D.Raycast(transform.position, (enemiesOnSight[i].transform.position - transform.position).normalized, 1000.0f, mask).collider;
            if (collider != null)
            {
                Enemy enemy = collider.GetComponent<Enemy>();
                if (enemy == null)
                {
                    EnemyDamageReceiver edr = collider.GetComponent<EnemyDamageReceiver>();
                    if (edr != null)
                    {
                        enemy = edr.gameObjectToAdvise.enemy;
                    }
                }
                if (enemy != null && enemy == enemiesOnSight[i])
                {
                    ret.Add(enemy);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Outside a room this returns Rect.zero.
    /// </summary>
    public Rect GetRoomBounds() {
        if (CurrentDungeonRoom != null) {
            return CurrentDungeonRoom.GetRoomBounds();
        }
        else {
            return Rect.zero;
        }
    }

    /// <summary>
    /// Returns default(T) both when the key is missing and when the stored value is not a T, so an
    /// int stored under a key reads back as null if asked for as a string.
    /// </summary>
    protected T GetData<T>(string name) {

        object data;

        if (_blackboard.TryGetValue(name, out data)) {
            if (data is T) {
                return (T) data;
            }
        }

        return default(T);
    }

    /// <summary>
    /// Same lookup as above, but a missing or wrongly typed value yields the caller's defaultValue;
    /// Update relies on this to read the cooldown as 0 before it is ever set.
    /// </summary>
    protected T GetData<T>(string name, T defaultValue)
    {
        object data;

        if (_blackboard.TryGetValue(name, out data))
        {
            if (data is T)
            {
                return (T)data;
            }
        }

        return defaultValue;
    }

    protected void SetData<T>(string name, T data) {
        _blackboard[name] = data;
    }

    protected bool ExistsData(string name) {
        return _blackboard.ContainsKey(name);
    }

    /// <summary>
    /// A stored null counts as existing for any type, so callers such as
    /// ExistsEnemyTargetAndIsAlive still check the value for null.
    /// </summary>
    protected bool ExistsData(string name, Type type) {
        return _blackboard.ContainsKey(name) && (_blackboard[name] == null || type.IsAssignableFrom(_blackboard[name].GetType()));
    }

    protected void DeleteData(string name) {
        _blackboard.Remove(name);
    }

    protected void DeleteAllData() {
        _blackboard.Clear();
    }

    /// <summary>
    /// Copies the keys first, because removing from a Dictionary while enumerating it throws.
    /// </summary>
    protected void DeleteAllDataExcept(params string[] exceptions) {
        List<string> keys = new List<string>(_blackboard.Keys);
        List<string> exs = new List<string>(exceptions);
        foreach(string key in keys) {
            if (!exs.Contains(key)) {
                _blackboard.Remove(key);
            }
        }
    }

    /// <summary>
    /// Outside a dungeon room, the familiar is placed teleportDistance from the hero along one axis
    /// picked by the hero's facing. Inside a room, it takes a random entry from the movement
    /// component's valid positions near the hero and returns false without moving when there are
    /// none. Pre-teleport particles spawn at the old position because they are played before the
    /// move.
    /// </summary>
    public virtual bool TeleportInFrontOfWill(bool showPreTeleportParticles = true, bool showPostTeleportParticles = true) {

        Vector2 pos;
        if(CurrentDungeonRoom == null) {
            pos = HeroMerchant.Instance.transform.position;

            switch (HeroMerchant.Instance.heroMerchantController.heroDirection) {
                case HeroMerchantController.Direction.Left:
                    pos += new Vector2(0, -teleportDistance);
                    break;
                case HeroMerchantController.Direction.Right:
                    pos += new Vector2(0, teleportDistance);
                    break;
                case HeroMerchantController.Direction.Back:
                    pos += new Vector2(-teleportDistance, 0);
                    break;
                case HeroMerchantController.Direction.Front:
                    pos += new Vector2(teleportDistance, 0);
                    break;
            }

        }
        else {
            List<UnityEngine.Vector2> positions = this.FamiliarMovement.GetValidDungeonRoomPositionsNearWill();
            if(positions.Count == 0) {
                return false;
            }
            else {
                pos = positions.GetRandom();

            }
        }

        if (showPreTeleportParticles) {
            this.PlayTeleportParticles();
        }
        transform.position = pos;
        // position2D is refreshed here as well as in Update, so the rest of this frame sees the
        // new position.
        position2D = pos;

        FamiliarMovement.StopMoving();
        if (showPostTeleportParticles) {
            teleportParticles.Play();
        }
        return true;
    }

    public virtual void TeleportTo(Vector3 position, bool showPreTeleportParticles = true, bool showPostTeleportParticles = true)
    {

        if (showPreTeleportParticles)
        {
            this.PlayTeleportParticles();
        }
        transform.position = position;
        position2D = position;
        FamiliarMovement.StopMoving();
        if (showPostTeleportParticles)
        {
            teleportParticles.Play();
        }
    }

    /// <summary>
    /// Candidates are the hero's tile and its four neighbours, each only if walkable. The chosen
    /// tile's position is relative to the room, so the room's transform position is added to get
    /// world space.
    /// </summary>
    private Vector2 GetValidDungeonTeleportPosition() {
        List<int> validIndexes = new List<int>();
        int index = CurrentDungeonRoom.TranslatePositionToTile(HeroMerchant.Instance.transform.position);
        if (CurrentDungeonRoom.IsWalkable(index)) { validIndexes.Add(index); }
        int tempIndex = CurrentDungeonRoom.GetUpTileIndex(index);
        if(CurrentDungeonRoom.IsWalkable(tempIndex)) { validIndexes.Add(tempIndex); }
        tempIndex = CurrentDungeonRoom.GetRightTileIndex(index);
        if (CurrentDungeonRoom.IsWalkable(tempIndex)) { validIndexes.Add(tempIndex); }
        tempIndex = CurrentDungeonRoom.GetDownTileIndex(index);
        if (CurrentDungeonRoom.IsWalkable(tempIndex)) { validIndexes.Add(tempIndex); }
        tempIndex = CurrentDungeonRoom.GetLeftTileIndex(index);
        if (CurrentDungeonRoom.IsWalkable(tempIndex)) { validIndexes.Add(tempIndex); }
        return CurrentDungeonRoom.TranslateTileToPosition(validIndexes.GetRandom()) + (Vector2)CurrentDungeonRoom.transform.position;
    }

    /// <summary>
    /// Hands the hero's transform to the movement component, which keeps tracking it until another
    /// move replaces it.
    /// </summary>
    protected void MoveFollowWill()
    {
        FamiliarMovement.SetFollowTarget(HeroMerchant.Instance.transform);
    }

    protected void MoveTo(Vector2 destination)
    {
        FamiliarMovement.MoveTo(destination);
    }

    protected void MoveRandomlyAround(Vector2 targetPoint, float minMovement, float maxMovement) {
        MoveTo(GetRandomPositionNear(targetPoint, minMovement, maxMovement));
    }

    protected void MoveRandomly(float minMovement, float maxMovement)
    {
        MoveTo(GetRandomPositionNear(position2D, minMovement, maxMovement));
    }

    protected void MoveRandomlyFourDirections(float minMovement, float maxMovement)
    {
        MoveTo(GetRandomPositionNearFourDirections(position2D, minMovement, maxMovement));
    }

    /// <summary>
    /// Keeps a point that PolyNav2D accepts, or that cannot be checked because no navigator exists;
    /// otherwise it snaps the point to the navigator's closest edge point.
    /// </summary>
    private Vector2 Restrict(Vector2 position)
    {
        PolyNav2D nav = PolyNav2D.current;
        if (nav == null || nav.PointIsValid(position))
        {
            return position;
        }

        return nav.GetCloserEdgePoint(position);
    }

    /// <summary>
    /// Scans from the last waypoint backwards for the first one reachable in a straight line from
    /// the current position, and drops every waypoint before it. Example: for p0–p4, if p4 is
    /// blocked but p3 is clear, the result is [p3, p4]. Index 0 is never tested, so the path is
    /// returned unchanged when no later point is visible.
    /// </summary>
    protected List<Vector2> OptimizePath(List<Vector2> path)
    {
        List<Vector2> optimized = new List<Vector2>(path);
        LayerMask mask = LayerMask.GetMask("LevelBoundary", "RisenObstacle", "SunkenObstacle");
        for (int i = path.Count - 1; i > 0; i--)
        {
            Vector2 point = path[i];

            Collider2D obstacle = Physics2D.Raycast(transform.position, point - (Vector2)transform.position, Vector2.Distance(transform.position, point), mask).collider;
            if (obstacle == null)
            {
                optimized.RemoveRange(0, i);
                break;
            }
        }

        return optimized;
    }

    /// <summary>
    /// The offset length is the planar part of a random unit-sphere point times innerRadius times a
    /// random multiplier up to outerRadius/innerRadius, so it never exceeds outerRadius. Example:
    /// inner 2 and outer 6 give a multiplier up to 3 on a vector of length up to 2, so at most 6.
    /// Unreachable points are snapped to a navigation edge, then clamped into the room bounds.
    /// </summary>
    protected Vector2 GetRandomPositionNear(Vector3 position, float innerRadius, float outerRadius, bool checkPathfindingReachability = true)
    {
        if (outerRadius < innerRadius)
        {
            outerRadius = innerRadius;
        }

        Vector2 direction = UnityEngine.Random.onUnitSphere;
        direction = direction * innerRadius;

        float multiplier = UnityEngine.Random.value * (outerRadius / innerRadius);

        Vector3 randomPosition = position + new Vector3(direction.x, direction.y, 0) * multiplier;

        if (checkPathfindingReachability && !CheckIfPointIsReachable(randomPosition))
        {
            randomPosition = PolyNav2D.current.GetCloserEdgePoint(randomPosition);
        }

        if (CurrentDungeonRoom != null)
        {
            Rect roomBounds = CurrentDungeonRoom.GetRoomBounds();
            float x = Mathf.Clamp(randomPosition.x, roomBounds.x, roomBounds.x + roomBounds.width);
            float y = Mathf.Clamp(randomPosition.y, roomBounds.y, roomBounds.y + roomBounds.height);

            randomPosition = new Vector2(x, y);
        }

        return randomPosition;
    }

    /// <summary>
    /// Walks straight lines of walkable tiles up, right, down and left from the tile under
    /// position, keeps those whose distance from that tile is between minDistance and maxDistance,
    /// and picks one at random. It then jitters the result by up to 0.4 tiles along one axis.
    /// Example: with tileSize 1 the jitter is within [-0.4, 0.4]. It reads CurrentDungeonRoom
    /// without a null check, so it needs an active room.
    /// </summary>
    protected Vector2 GetRandomPositionNearFourDirections(Vector3 position, float minDistance, float maxDistance)
    {
        if (maxDistance < minDistance)
        {
            maxDistance = minDistance;
        }

        int index = CurrentDungeonRoom.TranslatePositionToTile(position);
        Vector2 currentTilePos = CurrentDungeonRoom.TranslateTileToPosition(index);



        List<int> validTiles = new List<int>();

        // Adding gridSlicesX moves one row in the grid and adding 1 moves one column, which is how
        // the four directions are encoded as index offsets.
        GetNextTile(index + CurrentDungeonRoom.gridSlicesX, CurrentDungeonRoom.gridSlicesX, true, validTiles);

        GetNextTile(index + 1, 1, true, validTiles);

        GetNextTile(index - CurrentDungeonRoom.gridSlicesX, -CurrentDungeonRoom.gridSlicesX, true, validTiles);

        GetNextTile(index - 1, -1, true, validTiles);


        validTiles = validTiles.FindAll(tile => {
            float currentTileDistance = Vector2.Distance(CurrentDungeonRoom.TranslateTileToPosition(tile), currentTilePos);
            return minDistance <= currentTileDistance && maxDistance >= currentTileDistance;
        });


        int randomIndex = validTiles.GetRandom();

        Vector2 randomPosition = CurrentDungeonRoom.TranslateTileToPosition(randomIndex) + (Vector2)CurrentDungeonRoom.transform.position;

        float tileSize = Constants.GetFloat("tileSize");

        Vector2 offset;
        // The jitter axis is the one with the larger difference between the start tile and the
        // picked position, so the offset runs along the line that was walked.
        if (Mathf.Abs(currentTilePos.x - randomPosition.x) > Mathf.Abs(currentTilePos.y - randomPosition.y))
        {

            offset = Vector2.right * UnityEngine.Random.Range(tileSize * -0.4f, tileSize * 0.4f);
        }
        else
        {
            offset = Vector2.up * UnityEngine.Random.Range(tileSize * -0.4f, tileSize * 0.4f);
        }

        randomPosition += offset;


        return randomPosition;
    }

    /// <summary>
    /// Recursively appends tiles by repeatedly adding offset, and stops at the first tile that does
    /// not exist or, when checkWalkable is set, is not walkable; the blocking tile is not added.
    /// </summary>
    private void GetNextTile(int tile, int offset, bool checkWalkable, List<int> validTiles)
    {
        if (!CurrentDungeonRoom.ExistsTile(tile))
        {
            return;
        }

        if (!checkWalkable || CurrentDungeonRoom.IsWalkable(tile))
        {
            validTiles.Add(tile);
            GetNextTile(tile + offset, offset, checkWalkable, validTiles);
        }
    }

    /// <summary>
    /// Outside a dungeon room the hero's position is treated as walkable.
    /// </summary>
    protected bool CheckIfWillPositionIsWalkable() {
        if (CurrentDungeonRoom == null) {
            return true;
        }
        int index = CurrentDungeonRoom.TranslatePositionToTile(HeroMerchant.Instance.transform.position);
        return CurrentDungeonRoom.IsWalkable(index);
    }

    protected bool CheckIfWillDestinationIsReachable()
    {
        return CheckIfPointIsReachable(HeroMerchant.Instance.transform.position);
    }

    protected bool CheckIfPointIsReachable(Vector3 point)
    {
        return FamiliarMovement.IsPointReachable(point);
    }

    protected bool CheckIfWillDestinationIsValidForMovement()
    {
        return CheckIfPointIsValidForMovement(HeroMerchant.Instance.transform.position);
    }

    /// <summary>
    /// Only PolyNav-based movement has a navigation mesh to test against; for any other movement
    /// type every point is accepted.
    /// </summary>
    protected bool CheckIfPointIsValidForMovement(Vector2 point)
    {
        if(FamiliarMovement is PolyNavFamiliarMovement)
        {
            PolyNavFamiliarMovement movement = (PolyNavFamiliarMovement)FamiliarMovement;
            return PolyNav2D.current.PointIsValid(point);
        }

        return true;
    }

    /// <summary>
    /// Outside a room this always returns true. Inside, both tiles must have a zone above -1, the
    /// zones must match, and the point's tile must be walkable.
    /// </summary>
    public bool IsSameTileZoneThanMineAndValid(Vector3 point) {
        if(CurrentDungeonRoom == null) {
            return true;
        }
        int pointIndex = CurrentDungeonRoom.TranslatePositionToTile(point);
        int myZone = CurrentDungeonRoom.GetTileZone(CurrentDungeonRoom.TranslatePositionToTile(position2D));
        int pointZone = CurrentDungeonRoom.GetTileZone(pointIndex);
        bool ret = myZone > -1 && pointZone > -1;
        return ret && myZone == pointZone && CurrentDungeonRoom.IsWalkable(pointIndex);
    }

    protected void SetMaxSpeed(float speed)
    {
        FamiliarMovement.SetMaxSpeed(speed);
    }

    protected void SetAcceleration(float acceleration)
    {
        FamiliarMovement.SetAcceleration(acceleration);
    }

    protected void SetStoppingDistance(float stoppingDistance)
    {
        FamiliarMovement.SetStoppingDistance(stoppingDistance);
    }

    /// <summary>
    /// The serialized Component fields are cast to IFamiliarMovement, so each must implement that
    /// interface or the cast throws. The other component is disabled first so only one moves the
    /// body at a time.
    /// </summary>
    private void SetTownMovement()
    {
        ((IFamiliarMovement)familiarMovementDungeon).Disable();
        ((IFamiliarMovement)familiarMovementTown).Enable();
        FamiliarMovement = (IFamiliarMovement)familiarMovementTown;
    }

    private void SetDungeonMovement()
    {
        ((IFamiliarMovement)familiarMovementTown).Disable();
        ((IFamiliarMovement)familiarMovementDungeon).Enable();
        FamiliarMovement = (IFamiliarMovement)familiarMovementDungeon;
    }

    /// <summary>
    /// An Enemy is added directly only when it is not breakable and has no damageable part; enemies
    /// with damageable parts are expected to come through an EnemyDamageReceiver instead. AddUnique
    /// keeps a single entry when several colliders of one enemy enter.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D col)
    {
        Enemy enemy = col.gameObject.GetComponent<Enemy>();
        if (enemy && !(enemy.enemyBehaviour is BreakableObjectBehaviour) && enemy.GetEnemyDamageablePart() == null){
            enemiesInMeleeRange.AddUnique(enemy);
        }

        EnemyDamageReceiver edr = col.gameObject.GetComponent<EnemyDamageReceiver>();
        if (edr != null && !(edr.gameObjectToAdvise is BreakableObjectBehaviour))
        {
            enemiesInMeleeRange.AddUnique(edr.gameObjectToAdvise.enemy);
        }
    }

    /// <summary>
    /// Removal applies no breakable or part filters, so anything that could have been added is
    /// removed; a single exit removes the enemy even if another of its colliders is still touching.
    /// </summary>
    protected virtual void OnTriggerExit2D(Collider2D col)
    {
        Enemy enemy = col.gameObject.GetComponent<Enemy>();
        if (enemy)
        {
            enemiesInMeleeRange.Remove(enemy);
        }

        EnemyDamageReceiver edr = col.gameObject.GetComponent<EnemyDamageReceiver>();
        if (edr != null)
        {
            enemiesInMeleeRange.Remove(edr.gameObjectToAdvise.enemy);
        }
    }

    /// <summary>
    /// Tests contact once with default settings and once with a filter that includes triggers, so
    /// trigger colliders on the enemy also count.
    /// </summary>
    protected bool IsInMeleeRange(Enemy enemy) {
        Collider2D enemyCollider = enemy.GetEnemyDamageableCollider();
        ContactFilter2D filter = new ContactFilter2D();
        filter.useTriggers = true;
        return attackCheckCollider.IsTouching(enemyCollider) || attackCheckCollider.IsTouching(enemyCollider, filter);
    }

    /// <summary>
    /// Uses the attack collider's world bounds size and z rotation as an overlap box, then maps
    /// each hit collider to its Enemy, directly or through an EnemyDamageReceiver, without
    /// duplicates.
    /// </summary>
    protected List<Enemy> GetEnemiesInAttackRange()
    {
        Vector2 position = attackCollider.transform.position;
        Vector2 boxSize = attackCollider.bounds.size;
        float degreeRotation = attackCollider.transform.rotation.eulerAngles.z;
        Collider2D[] colliders = Physics2D.OverlapBoxAll(position, boxSize, degreeRotation);

        List<Collider2D> colliderList = new List<Collider2D>(colliders);
        List<Enemy> enemies = new List<Enemy>();
        for (int i = 0; i < colliderList.Count; i++)
        {
            Collider2D collider = colliderList[i];
            Enemy enemy = collider.GetComponent<Enemy>();
            if (enemy == null && collider.GetComponent<EnemyDamageReceiver>() != null)
            {
                enemy = collider.GetComponent<EnemyDamageReceiver>().gameObjectToAdvise.enemy;
            }
            if (enemy != null)
            {
                enemies.AddUnique(enemy);
            }
        }

        return enemies;
    }

    /// <summary>
    /// Each IModifyFamiliarDamage effect adds an extra amount computed from the base AttackValue,
    /// not from the running total. Example: base 5 with two modifiers each returning 1 deals 7.
    /// Dead or null enemies are skipped entirely.
    /// </summary>
    protected void DealDamageToEnemy(Enemy enemy) {
        if (enemy != null && enemy.enemyStats.isAlive)
        {
            float totalDamage = AttackValue;
            List<MoonlighterEffect> allFamiliarDamageModifiers =
                MoonlighterEffectRegistry.GetEffects<IModifyFamiliarDamage>(MoonlighterEffect.EffectDamageTarget.Player);
            allFamiliarDamageModifiers.ForEach(x =>
            {
                if (x is IModifyFamiliarDamage damageModifier)
                {
                    totalDamage += damageModifier.GetFamiliarExtraDamageValue(AttackValue);
                }
            });
            enemy.DealDamageToEnemy(totalDamage);

            // The achievement check runs after the damage, so it fires when this hit leaves a boss
            // dead.
            if (enemy.enemyBehaviour is BossBehaviour && !enemy.enemyStats.isAlive) {
                EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("COMPANION_BOSS_DEFEAT");
            }
        }
    }

    public bool IsCooldown()
    {
        return GetData(ATTACK_COOLDOWN_KEY, 0.0f) > 0.0f;
    }

    private void GameManager_OnTownLoaded()
    {
    }

    /// <summary>
    /// Entering any room makes it current and starts the OnRoomEnter sequence immediately, without
    /// waiting for the state loop.
    /// </summary>
    public void DungeonManager_OnEnterRoom(DungeonRoom room)
    {
        CurrentDungeonRoom = room;
        OnRoomEnter(0.0f);
    }

    /// <summary>
    /// Reacts only when the room being left is the current one; it stops all behaviour and turns
    /// off the PolyNav agent's restriction while the familiar is between rooms.
    /// </summary>
    public void DungeonManager_OnExitRoom(DungeonRoom room)
    {
        if (room == CurrentDungeonRoom)
        {
            SetState(null);
            this.FamiliarMovement.StopMoving();
            if(this.FamiliarMovement is PolyNavFamiliarMovement) {
                ((PolyNavFamiliarMovement)this.FamiliarMovement).MyPolyNavAgent.restrict = false;
            }
        }
    }

    /// <summary>
    /// Used as a state, OnRoomEnter runs only for one frame, because its first action sets the
    /// state to null.
    /// </summary>
    private void OnDungeonLoaded(bool b)
    {
        CurrentDungeonRoom = DungeonManager.Instance.currentDungeonRoom;
        SetState(OnRoomEnter);
    }

    /// <summary>
    /// Also clears a stored target that is gone or dead, so later reads of TARGET_KEY return null.
    /// </summary>
    protected virtual Enemy GetTargetedEnemy()
    {
        if (ExistsEnemyTargetAndIsAlive())
        {
            return GetData<Enemy>(TARGET_KEY);
        }
        else
        {
            SetData<Enemy>(TARGET_KEY, null);
            return null;
        }
    }

    /// <summary>
    /// Keeps the current target unless it is missing or a boss. Otherwise it picks a random
    /// non-boss, falls back to any room enemy, and stores the result, which may be null. While a
    /// boss is the target, each call picks again, so bosses stay targeted only when no other enemy
    /// is available.
    /// </summary>
    protected virtual Enemy GetPreferredEnemy()
    {
        Enemy result = GetTargetedEnemy();

        if (result == null || result.IsBoss())
        {
            result = GetRandomEnemyInRoom((enemy) => enemy != null && !enemy.IsBoss());

            if (result == null)
            {
                result = GetRandomEnemyInRoom();
            }

            SetData<Enemy>(TARGET_KEY, result);
        }

        return result;
    }

    protected bool ExistsEnemyTargetAndIsAlive()
    {
        // The ExistsData type check alone accepts a stored null, so the value is also checked for
        // null, for being active in the hierarchy and for being alive.
        return ExistsData(TARGET_KEY, typeof(Enemy)) && GetData<Enemy>(TARGET_KEY) != null && GetData<Enemy>(TARGET_KEY).gameObject.activeInHierarchy && GetData<Enemy>(TARGET_KEY).enemyStats.isAlive;
    }
    

	/// <summary>
	/// Stops and idles, then after 0.65 seconds of scaled time (the false argument) teleports near
	/// the hero, rebuilds adjacentTiles and returns to Decide. The teleport must come first because
	/// ReCalculateBounds floods from the familiar's new tile.
	/// </summary>
	protected virtual void OnRoomEnter(float delta) {
        FamiliarMovement.StopMoving();
        SetState(null);
        DOVirtual.DelayedCall(0.65f, () => {
            TeleportInFrontOfWill();
            ReCalculateBounds();
            SetState(Decide);
        }, false);
    }

    protected virtual void Decide(float delta)
    {
       
    }

    protected virtual void Attack(float delta)
    {
       
    }

    protected virtual void FollowWill(float delta)
    {
        
    }

    protected virtual bool ShouldAttack()
    {
        return GetRoomEnemies().Count > 0;
    }

    protected virtual bool ShouldFollowWill()
    {
        return GetRoomEnemies().Count == 0;
    }

    /// <summary>
    /// With the base ShouldAttack and ShouldFollowWill being exact opposites, this is always false
    /// unless a subclass overrides one of them.
    /// </summary>
    protected virtual bool ShouldDecide()
    {
        return !ShouldAttack() && !ShouldFollowWill();
    }

    /// <summary>
    /// Back maps to up and Front to down on screen; any other value gives Vector2.zero.
    /// </summary>
    public Vector2 TranslateDirectionEnumToVector(HeroMerchantController.Direction direction) {
        switch (direction) {
            case HeroMerchantController.Direction.Left:
                return Vector2.left;
            case HeroMerchantController.Direction.Right:
                return Vector2.right;
            case HeroMerchantController.Direction.Back:
                return Vector2.up;
            case HeroMerchantController.Direction.Front:
                return Vector2.down;
            default:
                return Vector2.zero;
        }
    }

    /// <summary>
    /// Spawns a separate particle object at the current position, so it stays behind when the
    /// familiar teleports or is destroyed.
    /// </summary>
    public void PlayTeleportParticles() {
        GameObject go = Instantiate<GameObject>(teleportFirstParticles);
        go.transform.position = transform.position;
        go.GetComponent<ParticleSystem>().Play();
    }

    /// <summary>
    /// The particles are spawned before Destroy so they outlive the familiar; OnDestroy then
    /// removes the event handlers.
    /// </summary>
    public virtual void DespawnNow(bool showTeleportParticles)
    {
        if (showTeleportParticles)
        {
            this.PlayTeleportParticles();
        }
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Clears the state so Update skips behaviour; the cooldown and snapshots keep updating, and
    /// ForceDecide restores normal behaviour.
    /// </summary>
    public void ForceStatic() {
        SetState(null);
    }

    public void ForceDecide() {
        SetState(Decide);
    }

}
