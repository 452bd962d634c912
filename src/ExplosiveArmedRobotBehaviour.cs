/*
 * Drives a wheeled robot enemy that keeps its distance from the hero, lobs pooled bombs at it, and
 * can then drive toward where a bomb lands. Each frame ChooseAndApplyAction advances two timers.
 * Once attackTimer passes timeBetweenAttacks it fires the Shoot animator trigger; otherwise, every
 * timeBetweenMoves seconds, it calls MakeMove. ShootProjectile starts SpawnBomb coroutines, which
 * take bombs from the pool and write bombPosition; ShootProjectile also sets goToBombPosition, and
 * MakeMove reads both to choose between fleeing, heading to the bomb, or patrolling. Init must run
 * first so the pool keyed by projectilePooledName exists, and OnPlayerLeaveRoom hands live bombs
 * back to it.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using DG.Tweening;

public class ExplosiveArmedRobotBehaviour : EnemyBehaviour
{
    [HeaderAttribute("Explosive Armed Robot")]
    public bool canAttack;
    public GameObject projectilePrefab;
    public HeroMerchantController.Direction enemyDirection;
    public int bombYSpawnOffset;
    public SpriteDepthOrderRender bodyDepthOrderRenderer;
    public Transform projectileSpawnTransform;
    /// <summary>
    /// Seconds of allowed movement between Shoot triggers, since attackTimer only advances while
    /// canMove is true.
    /// </summary>
    public float timeBetweenAttacks = 8;
    public float timeBetweenMoves = 1;
    /// <summary>
    /// Set when the hero was in close range at shoot time. While set, MakeMove heads for
    /// bombPosition instead of fleeing, and it is cleared within 8 units of that target.
    /// </summary>
    private bool goToBombPosition;
    /// <summary>
    /// Written on Init, on room entry, and by each bomb through SetIsAttacking when it explodes.
    /// </summary>
    private bool isAttacking;
    private float attackTimer;
    private float moveTimer;
    public float closeCombatTileArea = 5f;
    /// <summary>
    /// Radius in world units: a hero closer than this, with no blocking collider in the way, makes
    /// MakeMove flee.
    /// </summary>
    private float minimumDistanceToPlayer = 100;
    /// <summary>
    /// Seconds left before the next patrol point is picked. It starts negative so the first patrol
    /// tick picks a point at once, and it is reset to zero after fleeing so the next tick does too.
    /// </summary>
    private float patrollLapse = -1;
    /// <summary>
    /// Flee distance for the current move. It is reset to minimumDistanceToPlayer on each MakeMove,
    /// reduced by the hero's offset, and drawn as a gizmo.
    /// </summary>
    private float currentMinimumDistanceToPlayer;
    private int currentDirectionIndex;
    /// <summary>
    /// Room bounds, fetched lazily on the first MakeMove (zero height means not yet loaded). They
    /// clamp destinations and are passed to each bomb.
    /// </summary>
    private Rect dungeonRoomFloor;
    /// <summary>
    /// Landing point of the last hero-aimed bomb. Vector2.zero doubles as "none", so a target
    /// exactly at the origin is ignored.
    /// </summary>
    protected Vector2 bombPosition;

    private const string SHOOT_TRIGG_KEY = "Shoot";
    private const string SIDE_BOOL_KEY = "Side";
    private const string UP_BOOL_KEY = "Up";

    [HeaderAttribute("Sprite thingies")]
    public SpriteRenderer bodyRenderer;
    public SpriteRenderer wheelsRenderer;
    public Animator wheelsAnimator;

    // Sounds
    public Transform soundExplosiveArmedRobot;

    /// <summary>
    /// Pool key per enemy object and prefab: an enemy named Robot with prefab Bomb gives
    /// Robot_Bomb, so each robot fills and draws from its own pool.
    /// </summary>
    private string projectilePooledName
    {
        get
        {
            return enemy.name + "_" + projectilePrefab.name;
        }
    }

    public void Start()
    {
        // Subscribed here and removed in OnDestroy so the static event stops calling into a
        // destroyed robot.
        GameManager.OnGamePaused += PauseUnpauseSounds;
    }

    private void OnDestroy()
    {
        GameManager.OnGamePaused -= PauseUnpauseSounds;
    }

    public override void Init()
    {
        base.Init();
        // Movement stays off until StartTargetingPlayer. The pool is pre-filled with two bombs,
        // the number every ShootProjectile call spawns.
        ForbidEnemyMovement();
        isAttacking = false;
        canAttack = false;
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 2);
    }

    public override void StartTargetingPlayer()
    {
        AllowEnemyMovement();
        base.StartTargetingPlayer();
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        base.EnemyRoom_OnRoomEnter();
        isAttacking = false;
        enemyState = EnemyState.PursuingPlayer;

        Vector2 newPosition;
        // Snaps the robot to the tile grid: world position to tile, tile back to a position, then
        // offset by the room's position, since that position is treated as room-relative.
        newPosition = enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(this.transform.position));
        newPosition += (Vector2)enemy.enemyRoom.transform.position;
        this.transform.position = newPosition;
    }

    public override void OnPlayerLeaveRoom()
    {
        // SpawnBomb parents bombs to the room, so searching the room's children finds every live
        // bomb to return to the pool. Killing tweens on the transform stops any move in progress.
        ExplosiveArmedRobotProjectile[] bombs = enemy.enemyRoom.transform.GetComponentsInChildren<ExplosiveArmedRobotProjectile>();
        foreach (ExplosiveArmedRobotProjectile bomb in bombs)
        {
            DungeonManager.Instance.poolManager.ReturnObject(bomb.gameObject);
        }
        DOTween.Kill(transform);
        base.OnPlayerLeaveRoom();
    }

    public override void ChooseAndApplyAction()
    {
        // Timers don't advance while movement is forbidden, so a robot that cannot move never
        // attacks either.
        if (!canMove)
        {
            return;
        }
        attackTimer += Time.deltaTime;
        moveTimer += Time.deltaTime;
        // Attacking takes priority: on a frame where the attack fires, no move happens and
        // moveTimer keeps accumulating.
        if (attackTimer > timeBetweenAttacks)
        {
            enemyAnimator.SetTrigger(SHOOT_TRIGG_KEY);
            attackTimer = 0;
        }
        else if (moveTimer > timeBetweenMoves)
        {
            LookToPosition();
            MakeMove();
            moveTimer = 0;
        }
    }

    public void MakeMove()
    {
        if (dungeonRoomFloor.height == 0)  
        {
            dungeonRoomFloor = enemy.enemyRoom.GetRoomBounds();
        }
        // Only these four layers count as line-of-sight blockers for the flee check below.
        LayerMask layerMask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("SunkenObstacle")) | (1 << LayerMask.NameToLayer("EnemyBoundary"));
        // se randomiza si la coordenada se guarda en distanceX o en distanceY
        currentMinimumDistanceToPlayer = minimumDistanceToPlayer;
        float distanceX, distanceY;
        distanceX = distanceY = 0;
        // Only one axis of the away-from-hero offset is kept, so a flee move is purely horizontal
        // or vertical. For example, robot at (100,50) and hero at (40,80) gives either (60,0) or
        // (0,-30).
        if (Random.value > 0.5f)
        {
            distanceX = transform.position.x - heroMerchantTransform.position.x;
        }
        else
        {
            distanceY = transform.position.y - heroMerchantTransform.position.y;
        }

        // Flee only when a ray cast away from the hero hits no blocker within the flee distance,
        // the hero is within minimumDistanceToPlayer, and no bomb chase is pending.
        if (Physics2D.Raycast(transform.position, transform.position - heroMerchantTransform.position, currentMinimumDistanceToPlayer, layerMask).collider == null && Vector2.Distance(heroMerchantTransform.position, transform.position) < minimumDistanceToPlayer && !goToBombPosition)
        {
            // aca quiero que la bomba intente escaparse en el dir contrario al heroe
            Vector2 direction = new Vector2(distanceX, distanceY);
            // The flee distance shrinks by how far away the hero already is on the chosen axis.
            // With the default 100 and an offset of 60, the robot heads 40 units further off, then
            // the point is clamped to the room floor.
            currentMinimumDistanceToPlayer -= direction.magnitude;
            direction.Normalize();
            Vector2 fleeDestination = (Vector2)transform.position + direction * currentMinimumDistanceToPlayer;
            Vector2 clampedDestination = new Vector2(Mathf.Clamp(fleeDestination.x, dungeonRoomFloor.x, dungeonRoomFloor.max.x), Mathf.Clamp(fleeDestination.y, dungeonRoomFloor.y, dungeonRoomFloor.max.y));
            enemy.navAgent.SetDestination(clampedDestination);

            LookToPosition(clampedDestination);
            enemyState = EnemyState.RunningAway;
        }
        else if (goToBombPosition && bombPosition != Vector2.zero)
        {
            Vector2 realBombPosition = Vector2.zero;
            // The bomb target is reduced to whichever axis separates robot and bomb most, so the
            // robot drives in a straight line. For example, robot (0,0) and bomb (30,-10) gives
            // target (30,0).
            if (Mathf.Abs(bombPosition.x - transform.position.x) > Mathf.Abs(bombPosition.y - transform.position.y))
            {
                realBombPosition.x = bombPosition.x - transform.position.x;
            }
            else
            {
                realBombPosition.y = bombPosition.y - transform.position.y;
            }
            realBombPosition += (Vector2)transform.position;
            Vector2 clampedDestination = new Vector2(Mathf.Clamp(realBombPosition.x, dungeonRoomFloor.x, dungeonRoomFloor.max.x), Mathf.Clamp(realBombPosition.y, dungeonRoomFloor.y, dungeonRoomFloor.max.y));
            enemyState = EnemyState.PursuingPlayer;

            enemy.navAgent.SetDestination(clampedDestination);
            LookToPosition(realBombPosition);
            // Measured before the robot moves. Once within 8 units, the chase ends and the next
            // move falls through to flee or patrol.
            if (Vector2.Distance(transform.position, realBombPosition) < 8)
            {
                goToBombPosition = false;
                bombPosition = Vector2.zero;
            }
        }
        else
        {
            if (enemyState == EnemyState.RunningAway)  
            {
                // Coming out of a flee forces a new patrol point on this same tick.
                patrollLapse = 0;
            }
            enemyState = EnemyState.PursuingPlayer;
            // estaba muy lejos del heroe
            // si he estado en este estado despues de pasar XX tiempo me movere al siguiente punto
            if (patrollLapse > 0)
            {
                // Counts down by the seconds between move ticks, so the 1 to 2 second lapse lasts
                // about that long.
                patrollLapse -= timeBetweenMoves;
            }
            else
            {
                // The int overload of Random.Range excludes 3, so the value is exactly 1 or 2.
                patrollLapse = Random.Range(1,3);
                ChooseNewDestination();
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, minimumDistanceToPlayer);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, currentMinimumDistanceToPlayer);
    }

    /// <summary>
    /// Picks a point on a vertical or horizontal line through the room's position, up to half the
    /// floor height or width either way. The point is only applied if the PolyNav map accepts it;
    /// otherwise the current path stays until the next patrol tick.
    /// </summary>
    private void ChooseNewDestination()
    {
        Vector2 translationOffset = (Vector2)(enemy.enemyRoom.transform.position);
        if (Random.value > 0.5f)
        {
            translationOffset += new Vector2(0, Random.Range(enemy.enemyRoom.roomFloorHeight * -0.5f, 0.5f * enemy.enemyRoom.roomFloorHeight));
        }
        else
        {
            translationOffset += new Vector2(Random.Range(enemy.enemyRoom.roomFloorWidth * -0.5f, 0.5f * enemy.enemyRoom.roomFloorWidth), 0);
        }

        if (CheckIfDestinationPointIsReachable(translationOffset))
        {
            enemy.navAgent.SetDestination(translationOffset);
            LookToPosition(translationOffset);
        }
    }

    private bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }

    public void LookToPosition(Vector3 position)
    {
        distanceX = position.x - transform.position.x;
        distanceY = position.y - transform.position.y;
        // Facing follows the dominant axis of the offset, and ties go to the side view. Facing
        // left reuses the side clip by flipping both sprites; for example, offset (-20,10) gives
        // Side with flipX true.
        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            enemyAnimator.SetBool(SIDE_BOOL_KEY, true);
            wheelsAnimator.SetBool(SIDE_BOOL_KEY, true);
            if (distanceX >= 0)
            {
                wheelsRenderer.flipX = false;
                bodyRenderer.flipX = false;
            }
            else
            {
                wheelsRenderer.flipX = true;
                bodyRenderer.flipX = true;
            }
        }
        else
        {
            enemyAnimator.SetBool(SIDE_BOOL_KEY, false);
            wheelsAnimator.SetBool(SIDE_BOOL_KEY, false);
            wheelsRenderer.flipX = false;
            bodyRenderer.flipX = false;

            if (distanceY >= 0)
            {
                enemyAnimator.SetBool(UP_BOOL_KEY, true);
                wheelsAnimator.SetBool(UP_BOOL_KEY, true);
            }
            else
            {
                enemyAnimator.SetBool(UP_BOOL_KEY, false);
                wheelsAnimator.SetBool(UP_BOOL_KEY, false);
            }
        }
    }

    public void SetIsAttacking(bool isAttacking)
    {
        this.isAttacking = isAttacking;
    }

    protected override void OnDeath()
    {
        Vector2 previousEnemyPosition = this.transform.position;
        if (previousEnemyPosition != (Vector2)this.transform.position)
        {
            Vector2 offset = previousEnemyPosition - (Vector2)this.transform.position;
            offset *= 2f;
            GetComponent<Enemy>().dropOffset = offset;
        }
        // Stops any running tween on the robot and records the kill in hero statistics before base
        // death handling.
        DOTween.Kill(transform);
        HeroStatistics.Instance.RegisterExplosiveArmedRobot();
        base.OnDeath();
    }

    #region Attack Methods
    /// <summary>
    /// Turns to face the hero, then spawns two bombs 0.25 s apart. Within closeCombatTileArea
    /// tiles, both are aimed near the hero and the robot will chase the landing spot. Farther out,
    /// only the first is aimed and the second lands anywhere on the floor.
    /// </summary>
    public void ShootProjectile()
    {
        LookToPosition(heroMerchantTransform.position);
        int numberOfShoot = 1;
        bool attackHero = false;
        // The range in tiles is converted to world units through the tileSize constant.
        if (Vector2.Distance(heroMerchantTransform.position, transform.position) < Constants.GetFloat("tileSize") * closeCombatTileArea)
        {
            numberOfShoot++;
            attackHero = true;
            for (int i = 0; i < numberOfShoot; i++)
            {
                StartCoroutine(SpawnBomb(i * 0.25f, attackHero));
            }
            goToBombPosition = true;
        }
        else
        {
            numberOfShoot++;
            attackHero = true;
            for (int i = 0; i < numberOfShoot; i++)
            {
                StartCoroutine(SpawnBomb(i * 0.25f, attackHero));
                attackHero = false;
            }
        }
    }

    /// <summary>
    /// After the delay, takes a pooled bomb and parents it to the room so OnPlayerLeaveRoom can
    /// find it. It places the bomb at the spawn point and wires its pool callback, owner, depth
    /// order and floor bounds before StartMove picks a landing point. Each bomb overwrites
    /// bombPosition, so the last one spawned decides, and MakeMove reacts at once.
    /// </summary>
    IEnumerator SpawnBomb(float delay, bool attackHero)
    {
        yield return new WaitForSeconds(delay);
        GameObject proyectileObject = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
        proyectileObject.transform.SetParent(enemy.enemyRoom.transform);
        proyectileObject.transform.position = projectileSpawnTransform.position;
        proyectileObject.transform.rotation = Quaternion.identity;
        proyectileObject.transform.localScale = transform.localScale;
        ExplosiveArmedRobotProjectile projectile = proyectileObject.GetComponent<ExplosiveArmedRobotProjectile>();
        projectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        projectile.projectileOwner = gameObject;
        projectile.projectileDirection = enemyDirection;
        // Draws the bomb over the robot body while it flies; SetLayerBckground clears this on
        // landing.
        projectile.projectileDepthOrderRenderer.over = bodyDepthOrderRenderer;
        projectile.randomDirection = attackHero;
        projectile.dungeonRoomFloor = dungeonRoomFloor;
        projectile.StartMove();

        if (attackHero)
        {
            bombPosition = projectile.destPos;
        }
        else
        {
            bombPosition = Vector2.zero;
        }
        MakeMove();
    }

    #endregion
    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
    }

    #region Sounds

    /// <summary>
    /// Pauses and resumes a whole MasterAudio bus together with the game pause event.
    /// </summary>
    private void PauseUnpauseSounds(bool isGamePaused)
    {
        if (isGamePaused)
        {
            DarkTonic.MasterAudio.MasterAudio.PauseBus("desert_dungeon_boss");
        }
        else
        {
            DarkTonic.MasterAudio.MasterAudio.UnpauseBus("desert_dungeon_boss");
        }
    }

    public void PlayExplosiveArmedRobotIdle()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("tank_idle");
    }

    public void FadeToVolume(float newVolume, float time)
    {
        DarkTonic.MasterAudio.MasterAudio.FadeSoundGroupToVolume("tank_idle", newVolume, time);
    }

    public void ChangePitch(float newPitch)
    {
        DarkTonic.MasterAudio.MasterAudio.ChangeVariationPitch("tank_idle", true, string.Empty, newPitch);
    }

    #endregion

}
