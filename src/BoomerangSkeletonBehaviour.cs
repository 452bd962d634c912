/*
 * Runs a skeleton enemy that throws a boomerang bone at the hero and wanders its room between
 * throws. Each frame ChooseAndApplyAction advances attackTimer. Once the timer passes
 * timeBetweenAttacks while the skeleton holds its bone, Attack checks line of sight and triggers
 * the attack animation. Otherwise MakeMove periodically starts ChooseNewDestination, which picks a
 * reachable random point far enough from the hero. AnimEventAttack launches a pooled projectile;
 * when the projectile comes back it calls StopMovement, and AnimEventRecover or a timeout restores
 * the bone. The flags hasBone, isAttacking, canMove and enemyCanNavigate gate these phases and are
 * shared with the projectile.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BoomerangSkeletonBehaviour : EnemyBehaviour
{
    /// <summary>
    /// Seconds without the bone after which ChooseAndApplyAction forces AnimEventRecover, even if
    /// no recovery event arrives.
    /// </summary>
    private const float MAX_TIME_WITHOUT_BONE = 5f;
    [Header("Boomerang Skeleton")]
    private List<Vector2> posibleMoves;
    /// <summary>
    /// StartTargetingPlayer adds a random 0 to randomInitialAttackTimeMax seconds to this value.
    /// </summary>
    public float timeBetweenAttacks = 8f;
    public float randomInitialAttackTimeMax = 0.5f;
    public float timeWithoutBone;
    /// <summary>
    /// Counts up by Time.deltaTime in ChooseAndApplyAction. It is reset to 0 when shooting,
    /// recovering or stopping, and set to 80% of timeBetweenAttacks after a blocked attack.
    /// </summary>
    public float attackTimer;
    public float boomerangTime = 1f;
    public bool isAttacking;

    public GameObject projectilePrefab;

    private static readonly int StartMove = Animator.StringToHash("StartMove");
    private static readonly int Attack1 = Animator.StringToHash("Attack");
    private static readonly int Recover = Animator.StringToHash("Recover");
    private static readonly int DistanceX = Animator.StringToHash("DistanceX");
    private static readonly int DistanceY = Animator.StringToHash("DistanceY");
    private static readonly int ResetAnimations = Animator.StringToHash("ResetAnimations");

    /// <summary>
    /// Pool key made from the enemy name and the prefab name, so an enemy "A" with prefab "B" uses
    /// "A_B". Init fills the pool and ShootProjectile takes from it under this same key.
    /// </summary>
    private string projectilePooledName
    {
        get
        {
            string projectileName = !projectilePrefab ? "projectile_object_is_missing" : projectilePrefab.name;

            return enemy.name + "_" + projectileName;
        }
    }

    public HeroMerchantController.Direction enemyDirection;

    private Rect dungeonRoomFloor;
    public float minimumDistanceToPlayer = 100;
    private float currentMinimumDistanceToPlayer;

    /// <summary>
    /// Countdown in seconds until MakeMove picks a new destination. Zero or a negative value makes
    /// the next MakeMove choose one at once.
    /// </summary>
    private float patrollLapse = -1;
    private ItemStack lastItemStolen;
    /// <summary>
    /// False while the bone is away, from StopMovement until a recovery. Attack only runs while
    /// this is true.
    /// </summary>
    private bool hasBone = true;

	/// <summary>
	/// Set to the pooled object on each shot; the projectile sets it back to null when it returns.
	/// </summary>
	[HideInInspector]
	public GameObject proyectileObject;
	/// <summary>
	/// Cleared by the projectile's onShouldBeDestroyed callback. OnDeath uses it to return a
	/// projectile that is still in flight.
	/// </summary>
	public GameObject proyectileSpawned;

	private BoomerangSkeletonProjectile _boomerangSkeletonProjectile;
	private Vector2 _currentDestination;

	public bool canAttack = false;

	/// <summary>
	/// Facing captured when the attack starts, so the projectile launched later flies that way even
	/// if enemyDirection changes in the meantime.
	/// </summary>
	private HeroMerchantController.Direction storedDirection;

    private bool enemyCanNavigate;
    private SoundBoomerangSkelleton sounds_BoomerangSkeleton;

    public BoomerangSkeletonBehaviour()
    {
        posibleMoves = new List<Vector2>();
        posibleMoves.Add(Vector2.up);
        posibleMoves.Add(Vector2.right);
        posibleMoves.Add(-Vector2.right);
        posibleMoves.Add(-Vector2.up);
    }

    /// <summary>
    /// Clears the attack state before base.Init, then makes sure the pool holds projectiles. The
    /// skeleton stays still until StartTargetingPlayer enables movement. The cached room bounds
    /// feed ChooseNewDestination.
    /// </summary>
    public override void Init()
    {
        hasBone = true;
        isAttacking = false;
        canAttack = false;
        lastItemStolen = null;
        base.Init();

        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab);
        canMove = false;
        enemyCanNavigate = false;

        dungeonRoomFloor = enemy.enemyRoom.GetRoomBounds();
        sounds_BoomerangSkeleton = GetComponent<SoundBoomerangSkelleton>();
    }

    public override void OnEnemyDestroyed()
    {
        base.OnEnemyDestroyed();
    }

    /// <summary>
    /// Enables navigation and the move animation, and offsets the attack interval at random.
    /// </summary>
    public override void StartTargetingPlayer()
    {
        enemyCanNavigate = true;
        canMove = true;
        enemyAnimator.SetTrigger(StartMove);
        timeBetweenAttacks += Random.Range(0, randomInitialAttackTimeMax);
        base.StartTargetingPlayer();
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        base.EnemyRoom_OnRoomEnter();
        isAttacking = false;

        enemyState = EnemyState.PursuingPlayer;
        // Snaps the skeleton to the position of the tile it stands on by converting to a tile and
        // back. The room's position is added because the tile position is treated as relative to
        // the room.
        Vector2 newPosition = enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(transform.position)) + (Vector2) enemy.enemyRoom.transform.position;
        transform.position = newPosition;
    }

    public override void OnPlayerLeaveRoom()
    {
        // Kills any DOTween tweens on this transform before the base handling runs.
        transform.DOKill();
        base.OnPlayerLeaveRoom();
    }

    /// <summary>
    /// While movement is allowed, updates the facing from the navigation direction every 0.2 s;
    /// otherwise it just waits one frame.
    /// </summary>
    IEnumerator LookWhileMovingCoroutine()
    {
        while (true)
        {
            if (!canMove || enemyCanNavigate == false) yield return null;
            else
            {
                yield return new WaitForSeconds(0.2f);
                LootToDirection();
            }
        }

    }

    /// <summary>
    /// Per-frame decision between attacking and wandering.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        attackTimer += Time.deltaTime;

        if (hasBone == false)
        {
            timeWithoutBone += Time.deltaTime;

            if (timeWithoutBone > MAX_TIME_WITHOUT_BONE)
            {
                AnimEventRecover();
            }
        }

        // The attack branch takes priority. While it holds, even an attack already in progress,
        // the skeleton does not move.
        if (attackTimer > timeBetweenAttacks && hasBone)
        {
            if(isAttacking == false){
                Attack();
            }
        }
        else
        {
            if (canMove == true && enemyCanNavigate == true)
            {
                MakeMove();
            }
        }
    }

    /// <summary>
    /// Throws only when nothing on these layers lies between the skeleton and the hero.
    /// SunkenObstacle is not in this mask, so it does not block the throw.
    /// </summary>
    public void Attack()
    {
        int layerMask = 1 << LayerMask.NameToLayer("LevelBoundary") |
                        1 << LayerMask.NameToLayer("RisenObstacle") |
                        1 << LayerMask.NameToLayer("EnemyBoundary");

        Vector3 selfPosition = transform.position;
        Vector3 targetPosition = HeroMerchant.Instance.gameObject.transform.position;

        RaycastHit2D collisionRaycast = Physics2D.Raycast(selfPosition, targetPosition - selfPosition,
            Vector2.Distance(targetPosition, selfPosition), layerMask);

        if (collisionRaycast)
        {
            // On a blocked attack, the next try comes after the remaining 20% of the interval:
            // with an interval of 8, the timer becomes 6.4 and the retry happens 1.6 s later.
            attackTimer = timeBetweenAttacks - timeBetweenAttacks * 0.2f;
            canMove = true;
            enemyCanNavigate = true;
        }
        else
        {
            isAttacking = true;
            canAttack = true;
            LookToPosition(HeroMerchant.Instance.transform.position);
            storedDirection = enemyDirection;
            enemyAnimator.SetTrigger(Attack1);
        }

    }

    /// <summary>
    /// Re-enables navigation; patrollLapse = 0 makes the next MakeMove pick a destination at once.
    /// </summary>
    public void EndAttack()
    {
        enemyCanNavigate = true;
        canMove = true;
        patrollLapse = 0;
    }

    /// <summary>
    /// Restarts the interval and launches the projectile.
    /// </summary>
    public void AnimEventAttack()
    {
        attackTimer = 0;
        ShootProjectile();
    }

    /// <summary>
    /// Restores the bone and attack state, then starts looking for a new destination.
    /// ChooseAndApplyAction also calls this after the no-bone timeout.
    /// </summary>
    public void AnimEventRecover()
    {
		if (enemyAnimator != null) {
			enemyAnimator.SetTrigger (ResetAnimations);
		}

        patrollLapse = 0;
        attackTimer = 0;
        timeWithoutBone = 0;
        hasBone = true;
        isAttacking = false;

        StartCoroutine(ChooseNewDestination());
        DOVirtual.DelayedCall(0.5f, () => hasBone = true);
    }


    /// <summary>
    /// Same resets as AnimEventRecover but without choosing a new destination; OnDisable uses it.
    /// </summary>
    public void ResetEnemyAnim()
    {
        if (enemyAnimator != null)
        {
            enemyAnimator.SetTrigger(ResetAnimations);
        }

        patrollLapse = 0;
        attackTimer = 0;
        timeWithoutBone = 0;
        hasBone = true;
        isAttacking = false;
    }

    public void MakeMove()
    {
        // Room bounds are read again on every call, so ChooseNewDestination always samples the
        // current room rectangle.
        dungeonRoomFloor = enemy.enemyRoom.GetRoomBounds();
        LayerMask enemyBoundaryMask = 1 << LayerMask.NameToLayer("LevelBoundary") |
                                        1 << LayerMask.NameToLayer("RisenObstacle") |
                                        1 << LayerMask.NameToLayer("SunkenObstacle") |
                                        1 << LayerMask.NameToLayer("EnemyBoundary");
        if (patrollLapse > 0)
        {
            patrollLapse -= Time.deltaTime;   
        }else
        {
            // The int overload of Random.Range excludes its maximum, so the wait is 1 or 2
            // seconds.
            patrollLapse = Random.Range(1, 3);
            StartCoroutine(ChooseNewDestination());
        }
    }

    /// <summary>
    /// Tries one candidate point per frame until it lies on valid PolyNav2D ground and is more than
    /// minimumDistanceToPlayer from the hero. It then sends the nav agent there and faces it.
    /// </summary>
    IEnumerator ChooseNewDestination()
    {
        bool ok = false;
        Vector2 destinyPosition = Vector2.zero;
        while (ok == false)
        {
            // The offsets are integers with an exclusive maximum: a floor 10.7 wide gives x
            // offsets 0 to 9 from the rectangle's corner.
            destinyPosition = new Vector2(Random.Range(0, (int)dungeonRoomFloor.width), Random.Range(0, (int)dungeonRoomFloor.height)) + dungeonRoomFloor.position;
            if (CheckIfDestinationPointIsReachable(destinyPosition))
            {
                if (Vector2.Distance(new Vector2(HeroMerchant.Instance.transform.position.x,HeroMerchant.Instance.transform.position.y), destinyPosition) > minimumDistanceToPlayer)
                {
                    ok = true;
                    // With ok set to true, continue leaves the loop without waiting another frame.
                    continue;
                }
            }
            yield return null;
        }

        print(Vector2.Distance(new Vector2(HeroMerchant.Instance.transform.position.x, HeroMerchant.Instance.transform.position.y), destinyPosition));
        enemy.navAgent.SetDestination(destinyPosition);
        LookToPosition(destinyPosition);

        yield return null;
    }

    void OnDestionationReached()
    {
        StartCoroutine(ChooseNewDestination());
    }

    /// <summary>
    /// Called by the returning projectile. Clearing hasBone starts the timeWithoutBone count, and
    /// movement stays off until a recovery.
    /// </summary>
    public void StopMovement()
    {
        hasBone = false;
        attackTimer = 0;
        enemyAnimator.ResetTrigger(Attack1);
        enemyAnimator.ResetTrigger(Recover);
        enemy.navAgent.Stop();
        StopCoroutine(ChooseNewDestination());
        enemyCanNavigate = false;
        canMove = false;
    }

    bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }


    /// <summary>
    /// Sets the facing from the nav agent's moving direction, with the same rules as
    /// LookToPosition.
    /// </summary>
    public void LootToDirection()
    {
        Vector2 velocity = enemy.navAgent.movingDirection;

        distanceX = velocity.x;
        distanceY = velocity.y;

        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            enemyAnimator.SetFloat(DistanceX, distanceX);
            enemyAnimator.SetFloat(DistanceY, 0);
        }
        else
        {
            enemyAnimator.SetFloat(DistanceY, distanceY);
            enemyAnimator.SetFloat(DistanceX, 0);
        }

        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            if (distanceX >= 0) enemyDirection = HeroMerchantController.Direction.Right;
            else enemyDirection = HeroMerchantController.Direction.Left;
        }
        else
        {
            if (distanceY >= 0) enemyDirection = HeroMerchantController.Direction.Back;
            else enemyDirection = HeroMerchantController.Direction.Front;
        }
    }

    /// <summary>
    /// Feeds the animator only the dominant axis and sets enemyDirection from it; ties go to the
    /// horizontal axis. For a target offset of (3, -5), DistanceY is -5, DistanceX is 0 and the
    /// facing is Front. A positive y gives Back.
    /// </summary>
    public void LookToPosition(Vector3 position)
    {
        Vector3 enemyPosition = transform.position;


        distanceX = position.x - enemyPosition.x;
        distanceY = position.y - enemyPosition.y;


        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            enemyAnimator.SetFloat(DistanceX, distanceX);
            enemyAnimator.SetFloat(DistanceY, 0);
        }
        else
        {
            enemyAnimator.SetFloat(DistanceY, distanceY);
            enemyAnimator.SetFloat(DistanceX, 0);
        }

        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            if (distanceX >= 0) enemyDirection = HeroMerchantController.Direction.Right;
            else enemyDirection = HeroMerchantController.Direction.Left;
        }
        else
        {
            if (distanceY >= 0) enemyDirection = HeroMerchantController.Direction.Back;
            else enemyDirection = HeroMerchantController.Direction.Front;
        }
    }

    public override void AttackHit(GameObject other)
    {
        base.AttackHit(other);
    }

    public void SetIsAttacking(bool isAttacking)
    {
        this.isAttacking = isAttacking;
    }

    public void SetLastItemStoled(ItemStack item)
    {
        lastItemStolen = item;
    }

    /// <summary>
    /// Drops any stolen item at the death spot and makes it collidable again. Any projectile still
    /// out goes through its callback so the pool gets it back. Then the skeleton's sounds stop.
    /// </summary>
    protected override void OnDeath()
    {
        Vector2 enemyPosition = (Vector2) transform.position;
        if (enemyPosition != (Vector2) transform.position)
        {
            Vector2 deltaPositions = enemyPosition - (Vector2) transform.position;
            deltaPositions *= 2;
            GetComponent<Enemy>().dropOffset = deltaPositions;
        }
        transform.DOKill();
        HeroStatistics.Instance.RegisterBoomerangSkeleton();
        base.OnDeath();
        if (lastItemStolen != null)
        {
            lastItemStolen.transform.position = transform.position;
            lastItemStolen.SetParent(null, false);
            lastItemStolen.Show();
            lastItemStolen.EnableCollision();
        }

        if (proyectileSpawned && proyectileSpawned.GetComponent<BoomerangSkeletonProjectile>().onShouldBeDestroyed != null)
        {
            proyectileSpawned.GetComponent<BoomerangSkeletonProjectile>().onShouldBeDestroyed(proyectileSpawned);
        }

        sounds_BoomerangSkeleton.StopBoomerangSkeletonAllSounds();
    }

    /// <summary>
    /// Takes a projectile from the pool, places it at the spawn point with this skeleton's scale
    /// and ends up parented to the skeleton. It then launches the projectile in the stored
    /// direction.
    /// </summary>
    public void ShootProjectile()
    {
        proyectileObject = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
        proyectileObject.transform.SetParent(enemy.enemyRoom.transform);

        proyectileObject.transform.position = GetProyectileSpawnPosition();

        proyectileObject.transform.rotation = Quaternion.identity;

        proyectileObject.transform.localScale = transform.localScale;
        proyectileSpawned = proyectileObject;
        _boomerangSkeletonProjectile = proyectileObject.GetComponent<BoomerangSkeletonProjectile>();
		_boomerangSkeletonProjectile.transform.SetParent (transform);

        // Runs when the projectile finishes. It clears each reference only if it still points at
        // this object, calls SetPlayerDestination and hands the object back to the pool.
        _boomerangSkeletonProjectile.onShouldBeDestroyed = (x) =>
        {
            if (proyectileSpawned == x) proyectileSpawned = null;
            if (_boomerangSkeletonProjectile != null && _boomerangSkeletonProjectile.gameObject == x) _boomerangSkeletonProjectile = null;
            SetPlayerDestination();
            DungeonManager.Instance.poolManager.ReturnObject(x);
        };
        _boomerangSkeletonProjectile.projectileDirection = storedDirection;
        _boomerangSkeletonProjectile.projectileOwner = gameObject;
        _boomerangSkeletonProjectile.StartMove();
    }

    /// <summary>
    /// Stops navigation and movement. A live projectile is destroyed here rather than returned to
    /// the pool.
    /// </summary>
    private void OnDisable()
    {
        ResetEnemyAnim();
        StopCoroutine(LookWhileMovingCoroutine());
        StopCoroutine(ChooseNewDestination());
        enemy.navAgent.Stop();
        canMove = false;
        if(_boomerangSkeletonProjectile != null)
        {
            Destroy(_boomerangSkeletonProjectile.gameObject);
            _boomerangSkeletonProjectile = null;
        }
        _boomerangSkeletonProjectile = null;
        proyectileSpawned = null;
    }
}
