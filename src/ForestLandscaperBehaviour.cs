/*
 * Runs an enemy that keeps its distance from the hero and throws area effects. On each action
 * step, unless it is attacking, MoveEnemy either flees until it is 100 units from the hero or
 * wanders to random reachable room points, then CheckAttack counts down to an attack. The attack
 * animation leads to SpawnAreaAttack, which takes an acid or boost effect from the pools made in
 * Init, and EndAttack resumes wandering. Spawned effects are tracked so ClearProyectiles can end
 * them when the player leaves.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForestLandscaperBehaviour : EnemyBehaviour
{
    [Header("Forest Landscaper")]
    public HeroMerchantController.Direction enemyDirection;

    public AreaEffect acidPool;
    public AreaEffect boostPool;
    int _numberOfBoosts = 0;
    public int maxNumberOfBoosts = 2;

    float minimumDistanceToPlayer = 100;
    float currentMinimumDistanceToPlayer;

    Rect dungeonRoomFloor;

    List<AreaEffect> spawnedProyectiles;

    float patrollLapse = -1;
    float attackLapse;
    bool isAttacking;

    /// <summary>
    /// Pool keys join the enemy name and the prefab name, so each pair gets its own pool.
    /// </summary>
    private string spawnedAcidPooledName
    {
        get
        {
            return this.enemy.name + "_" + this.acidPool.name;
        }
    }
    private string spawnedBoostPooledName
    {
        get
        {
            return this.enemy.name + "_" + this.boostPool.name;
        }
    }

    public override void Init()
    {
        base.Init();
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(spawnedAcidPooledName, acidPool.gameObject, 3);
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(spawnedBoostPooledName, boostPool.gameObject, 3);
        // A new random destination is chosen whenever the nav agent reaches its current one.
        enemy.navAgent.OnDestinationReached += ChooseNewDestination;
        spawnedProyectiles = new List<AreaEffect>();
    }

    public override void ChooseAndApplyAction()
    {
        // Nothing moves while attacking; EndAttack sets Idle so this branch runs again.
        if (enemyState != EnemyState.Attacking)
        {
            MoveEnemy();
            enemyState = EnemyState.PursuingPlayer;
            CheckAttack();
        }
    }

    public override void OnPlayerLeaveRoom()
    {
        ClearProyectiles();
        base.OnPlayerLeaveRoom();
    }

    void ClearProyectiles()
    {
        // Loops over a copy so iteration stays valid even if a Death call changes
        // spawnedProyectiles, and skips null entries.
        List<AreaEffect> removeList = new List<AreaEffect>(spawnedProyectiles);
        foreach (var proy in removeList)
        {
            if (proy != null)
            {
                proy.Death();
            }
        }
        spawnedProyectiles.Clear();
    }

    public override void MoveEnemy()
    {
        // A height of zero means the room bounds have not been fetched yet, so they are read once
        // here and cached.
        if (dungeonRoomFloor.height == 0) dungeonRoomFloor = enemy.enemyRoom.GetRoomBounds();
        LayerMask layerMask = 1 << LayerMask.NameToLayer("LevelBoundary") 
                                | 1 << LayerMask.NameToLayer("RisenObstacle") 
                                | 1 << LayerMask.NameToLayer("SunkenObstacle") 
                                | 1 << LayerMask.NameToLayer("EnemyBoundary");

        currentMinimumDistanceToPlayer = minimumDistanceToPlayer;
        var enemyToTargetDistance = (this.transform.position - this.heroMerchantTransform.position);
        // Casts from the enemy directly away from the hero, up to 100 units, to check whether a
        // wall or obstacle blocks the retreat.
        var raycastHit = Physics2D.Raycast(this.transform.position, (this.transform.position - this.heroMerchantTransform.position), currentMinimumDistanceToPlayer, layerMask);
        var enemyToTargetDistanceNormalized = new Vector2(enemyToTargetDistance.x, enemyToTargetDistance.y);
        // This leaves how far the enemy must still go to be 100 units away; for example, a hero 40
        // units off leaves 60.
        currentMinimumDistanceToPlayer -= enemyToTargetDistanceNormalized.magnitude;
        enemyToTargetDistanceNormalized.Normalize();
        if (raycastHit.collider == null && Vector2.Distance(heroMerchantTransform.position, this.transform.position) < minimumDistanceToPlayer)
        {
            // The target lies that remaining distance straight away from the hero, clamped into
            // the room floor.
            Vector2 targetPoint = (Vector2)this.transform.position + enemyToTargetDistanceNormalized * currentMinimumDistanceToPlayer;
            Vector2 correctedTargetPoint = new Vector2(Mathf.Clamp(targetPoint.x, dungeonRoomFloor.x, dungeonRoomFloor.max.x), Mathf.Clamp(targetPoint.y, dungeonRoomFloor.y, dungeonRoomFloor.max.y));
            enemy.navAgent.SetDestination(correctedTargetPoint);
            LookToPosition(correctedTargetPoint);
            enemyState = EnemyState.RunningAway;
            return;
        }
        else
        {
            // Leaving a retreat zeroes the patrol timer, so a fresh wander point is picked right
            // away.
            if (enemyState == EnemyState.RunningAway)
            {
                this.patrollLapse = 0;
            }
            enemyState = EnemyState.PursuingPlayer;
            if(this.patrollLapse > 0)
            {
                this.patrollLapse -= Time.deltaTime;
            }
            else
            {
                // The int overload excludes the max, so the timer is 1 or 2 seconds.
                this.patrollLapse = UnityEngine.Random.Range(1, 3);
                ChooseNewDestination();
            }
        }
    }

    private void ChooseNewDestination()
    {
        // Adds integer offsets, from 0 up to width or height minus one, to the room corner. An
        // unreachable point is dropped and the current destination is kept.
        Vector2 centerPoint = new Vector2(UnityEngine.Random.Range(0, (int)dungeonRoomFloor.width), UnityEngine.Random.Range(0, (int)dungeonRoomFloor.height)) + dungeonRoomFloor.position;
        if (CheckIfDestinationPointIsReachable(centerPoint))
        {
            enemy.navAgent.SetDestination(centerPoint);
            LookToPosition(centerPoint);
        }
    }

    private bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }

    private void CheckAttack()
    {
        // attackLapse starts at 0, so the first check attacks at once; later waits are 3, 4 or 5
        // seconds.
        if (this.attackLapse <= 0)
        {
            this.attackLapse = UnityEngine.Random.Range(3, 6);
            StartAttack();
        }
        else
        {
            this.attackLapse -= Time.deltaTime;
        }
    }

    void StartAttack()
    {
        PlayAttackSound();
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("Attacking");
        this.StopEnemy();
    }

    public void SpawnAreaAttack()
    {
        float boostChance = UnityEngine.Random.Range(0f, 1f);
        GameObject spawnedObject;
        // A boost needs a roll above 0.5, fewer than maxNumberOfBoosts so far, and more than one
        // entry in roomEnemies. The counter only increases here, so this enemy spawns at most
        // maxNumberOfBoosts boosts in its life.
        if (boostChance > 0.5f && this._numberOfBoosts < this.maxNumberOfBoosts && enemy.enemyRoom.roomEnemies.Count > 1)
        {
            spawnedObject = DungeonManager.Instance.poolManager.GetObject(spawnedBoostPooledName, true);
            this._numberOfBoosts += 1;
        }
        else
        {
            spawnedObject = DungeonManager.Instance.poolManager.GetObject(spawnedAcidPooledName, true);
        }
        var areaEffectObject = spawnedObject;
        areaEffectObject.transform.position = GetProyectileSpawnPosition();
        areaEffectObject.transform.rotation = Quaternion.identity;
        areaEffectObject.transform.parent = DungeonManager.Instance.currentDungeonRoom.transform;

        AreaEffect projectile = areaEffectObject.GetComponent<AreaEffect>();

        // Gives the effect the pool's ReturnObject as its destroy callback.
        projectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;

        // Aims at the hero's position, offset by up to 10 units in a random direction.
        projectile.target = this.heroMerchantTransform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 10;
        projectile.enemyToAdvise = this;
        projectile.transform.parent = this.enemy.enemyRoom.transform;
        projectile.Spawn();
        this.spawnedProyectiles.Add(projectile);
    }

    public void EndAttack()
    {
        this.patrollLapse = 0;
        enemyState = EnemyState.Idle;
        ChooseNewDestination();
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterWindTreeSproutDeath();
    }

    public void LookToPosition(Vector3 position)
    {
        distanceX = position.x - this.transform.position.x;
        distanceY = position.y - this.transform.position.y;
        // The larger axis wins, ties go horizontal, and the other animator float is zeroed. For
        // example, an offset of (30, -50) sets DistanceY to -50 and the direction to Front.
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

    public void PlayAttackSound()
    {
       DarkTonic.MasterAudio.MasterAudio.PlaySound("forest_dungeon_gardener_attack");
    }
}
