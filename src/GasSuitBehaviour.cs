/*
 * An enemy that alternates between a patrol phase and a gas attack phase. StartTargetingPlayer
 * starts a random phase timer, and StateTimmer switches the state to Attacking when it expires.
 * ChooseAndApplyAction then either keeps choosing random reachable patrol points in the room or,
 * once a second, aims the gas cone. The cone aims at the hero when the hero is in range and
 * otherwise in a random axis direction. SpawnAreaAttack plays the cone and spawns a GasAreaEffect
 * that drifts along the cone's facing, and EndAttack returns the enemy to patrolling and restarts
 * the timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GasSuitBehaviour : EnemyBehaviour
{
    [Header("Attack Parameters")]
    public float attackPlayerTilesDistance;
    public List<Vector2> attackDirections;
    public HeroMerchantController.Direction enemyDirection;
    private float attackLapse;

    public float attackDelay = 0.5f;
    public ParticleSystem gasCone;
    public GameObject gasAreaPrefab;
    public Transform gasAreaSpawner;
    public float gasAreaDistanceTileMultiplier;
    [Range(0f, 1f)]
    public float areaOffset;

    [Header("Movement Parameters")]
    public float minTimeMoving;
    public float maxTimeMoving;

    private float minimumDistanceToPlayer = 100f;
    private float currentMinimumDistanceToPlayer;
    private float patrollLapse = -1f;
    private Rect dungeonRoomFloor;

    public float health;
    public float healthBefore;
    public float difference;

    void Start()
    {
        // Places the spawn point gasAreaDistanceTileMultiplier tiles along the enemy's local up
        // axis; a multiplier of 2 puts it two tile sizes away.
        gasAreaSpawner.localPosition = new Vector3(0,gasAreaDistanceTileMultiplier * Constants.GetFloat("tileSize"),0); 
    }
    /// <summary>
    /// Starts the phase timer, picks a first patrol point and subscribes ChooseNewDestination so
    /// that a new point is chosen each time the nav agent arrives.
    /// </summary>
    public override void StartTargetingPlayer()
    {
        StartMovingTimmer();
        MoveEnemy();
        enemyState = EnemyState.PursuingPlayer;
        enemy.navAgent.OnDestinationReached += ChooseNewDestination;
        base.StartTargetingPlayer();
    }

    public override void ChooseAndApplyAction()
    {
        // Compares current health with the value from the previous call and logs any drop as
        // damage taken.
        health = enemy.enemyStats.CurrentHealth;
        if (healthBefore != health)
        {
            difference = healthBefore - health;
            Debug.Log(gameObject.name + " was hit and received " + difference);
        }
        healthBefore = health;
        if (enemyState == EnemyState.PursuingPlayer)
        {
            MoveEnemy();
        }
        else if(enemyState == EnemyState.Attacking)
        {
            CheckAttack();
        }
    }


    private void CheckAttack()
    {
        // attackLapse starts at 0, so the first Attacking call attacks at once; after that it
        // counts down one second between attacks using the per-call delta time.
        if(attackLapse <= 0f)
        {
            attackLapse = 1f;
            PrepareAttack();
        }
        else
        {
            attackLapse -= Time.deltaTime;
        }
        
    }

    public void PrepareAttack()
    {
        bool isWillNearby = IsWillNearby();
        if (isWillNearby)
        {
            AttackWill();
        }
        else
        {
            AttackRandom();
        }
        
    }

    public void AttackRandom()
    {
        Vector2 direction = SelectGasDirection();
        // Faces the rolled direction, starts the attack animation, halts movement and points the
        // cone's up axis along that direction.
        LookToPosition(transform.position + (Vector3)direction);
        enemyAnimator.SetTrigger("Attacking");
        StopEnemy();
        gasCone.transform.up = direction;
    }

    public void AttackWill()
    {
        
        LookToPosition(heroMerchantTransform.position);
        enemyAnimator.SetTrigger("Attacking");
        StopEnemy();
        gasCone.transform.up = GetWillDirection();
        
    }
    public void SpawnAreaAttack()
    {

        gasCone.Play();
        SpawnArea();
    }

    public void SpawnArea()
    {
        // Parenting to the enemy's parent, not the enemy, keeps the cloud from following the enemy
        // once spawned.
        GameObject gasArea = Instantiate(gasAreaPrefab, transform.parent);
        gasArea.transform.position = gasAreaSpawner.position;
        GasAreaEffect gasEffect = gasArea.GetComponent<GasAreaEffect>();
        gasEffect.InitEnemy(this);
        // The cloud drifts along the cone's current facing, as set by AttackWill or AttackRandom.
        gasEffect.movementDirection = gasCone.transform.up;
        // Shifts the trigger behind the drift direction: a direction of (1, 0) gives an offset of
        // (-10, 0). The vector is not normalized, so its length scales both this offset and the
        // cloud's drift speed.
        gasArea.GetComponent<Collider2D>().offset = -gasEffect.movementDirection * 10f;
    }

    public bool IsWillNearby()
    {
        // True when the hero is within attackPlayerTilesDistance tiles, with the boundary distance
        // counting as nearby.
        return Vector3.Distance(heroMerchantTransform.position, transform.position) > attackPlayerTilesDistance * Constants.GetFloat("tileSize") ? false : true;
    }

    /// <summary>
    /// The integer Random.Range returns 0 to 3, which picks right, left, down or up. The other
    /// component is jittered within areaOffset; for example, case 2 with offset 0.3 gives (0.3, -1,
    /// 0).
    /// </summary>
    public Vector3 SelectGasDirection()
    {
        Vector3 result = new Vector3(1,0,0);
        int random = Random.Range(0, 4);
        float offset = Random.Range(-areaOffset,areaOffset);
        switch (random)
        {
            case 0:
                result = new Vector3(1, offset, 0);
                break;
            case 1:
                result = new Vector3(-1, offset, 0);
                break;
            case 2:
                result = new Vector3(offset, -1,0);
                break;
            case 3:
                result = new Vector3(offset, 1,0);
                break;
        }
        return result;
    }

    public Vector3 GetWillDirection()
    {
        // Unnormalized vector from this enemy to the hero.
        return heroMerchantTransform.position -transform.position;
    }


    public override void MoveEnemy()
    {
        // The room bounds are fetched lazily the first time, while the stored rect still has zero
        // height.
        if (dungeonRoomFloor.height == 0)
        {
            dungeonRoomFloor = enemy.enemyRoom.GetRoomBounds();
        }
        LayerMask layerMask = 1 << LayerMask.NameToLayer("LevelBoundary")
                              | 1 << LayerMask.NameToLayer("RisenObstacle")
                              | 1 << LayerMask.NameToLayer("SunkenObstacle")
                              | 1 << LayerMask.NameToLayer("EnemyBoundary");
        currentMinimumDistanceToPlayer = minimumDistanceToPlayer;
        float distanceX = transform.position.x - heroMerchantTransform.position.x;
        float distanceY = transform.position.y - heroMerchantTransform.position.y;
        RaycastHit2D objectDetected = Physics2D.Raycast(transform.position, transform.position - heroMerchantTransform.position, currentMinimumDistanceToPlayer, layerMask);
        Vector2 directionToPlayer = new Vector2(distanceX, distanceY);
        currentMinimumDistanceToPlayer -= directionToPlayer.magnitude;

        directionToPlayer.Normalize();


        // patrollLapse starts at -1, so the first call picks a destination immediately. After that
        // the integer Random.Range(1,3) gives a new pick every 1 or 2 seconds.
        if (patrollLapse > 0f)
        {
            patrollLapse -= Time.deltaTime;
        }
        else
        {
            patrollLapse = Random.Range(1,3);
            ChooseNewDestination();
        }
    }

    private void ChooseNewDestination()
    {
        // Setting the state back to PursuingPlayer and stopping the cone ends any attack. The
        // point is an integer offset inside the room rect, and it is only used when PolyNav2D
        // reports it valid; otherwise the previous destination stays until the next pick.
        enemyState = EnemyState.PursuingPlayer;
        gasCone.Stop();
        Vector2 destination = new Vector2(Random.Range(0, (int)dungeonRoomFloor.width), Random.Range(0, (int)dungeonRoomFloor.height)) + dungeonRoomFloor.position;
        if (CheckIfDestinationPointIsReachable(destination))
        {
            enemy.navAgent.SetDestination(destination);
            LookToPosition(destination);
        }

    }

    private bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }
    /// <summary>
    /// The dominant axis drives the animator, and a tie goes to the horizontal axis. For example, a
    /// delta of (3, -5) sets DistanceY to -5 and DistanceX to 0, with direction Front.
    /// </summary>
    public void LookToPosition(Vector3 position)
    {
        distanceX = position.x - transform.position.x;
        distanceY = position.y - transform.position.y;

        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            enemyAnimator.SetFloat("DistanceX", distanceX);
            enemyAnimator.SetFloat("DistanceY", 0);
        }
        else
        {
            enemyAnimator.SetFloat("DistanceY", distanceY);
            enemyAnimator.SetFloat("DistanceX", 0);
        }
        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            if (distanceX >= 0)
            {
                enemyDirection = HeroMerchantController.Direction.Right;
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Left;
            }
        }
        else
        {
            if (distanceY >= 0)
            {
                enemyDirection = HeroMerchantController.Direction.Back;
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Front;
            }
        }
    }

    public void SetParticlesToLowerDefaultLayer()
    {
        // Moves the cone particles to the "LowerDefault" sorting layer so they draw lower.
        gasCone.GetComponent<Renderer>().sortingLayerName = "LowerDefault";
    }

    public void SetParticlesToEffectsLayer()
    {
        // Moves the cone particles to the "Effects" sorting layer.
        gasCone.GetComponent<Renderer>().sortingLayerName = "Effects";
    }

    public void StartMovingTimmer()
    {
        // Stopping the named coroutine first keeps a single phase timer running, so a restart
        // replaces rather than stacks the switch to Attacking.
        float timeInThisState = Random.Range(minTimeMoving, maxTimeMoving);
        StopCoroutine("StateTimmer");
        StartCoroutine("StateTimmer", timeInThisState);
    }
    IEnumerator StateTimmer(float timeInThisState)
    {
        yield return new WaitForSeconds(timeInThisState);
        enemyState = EnemyState.Attacking;
    }
    public void EndAttack()
    {
        // A zero patrollLapse makes the next MoveEnemy pick a destination again. The Idle state is
        // replaced almost at once, because ChooseNewDestination sets PursuingPlayer.
        patrollLapse = 0f;
        enemyState = EnemyState.Idle;
        ChooseNewDestination();
        StartMovingTimmer();
    }

    protected override void OnDeath()
    {
        // After the base death handling, the kill is recorded in HeroStatistics.
        base.OnDeath();
        HeroStatistics.Instance.RegisterGasSuitDeath();
    }
}
