/*
 * Enemy that chases the hero and shoots a pooled projectile when it lines up with the hero on
 * either axis or reaches stopping distance. Init fills a pool of two projectiles under a name that
 * combines the enemy and prefab names. ShootProjectile takes one from the pool, places it, and
 * passes the four-way enemyDirection that LookToPosition last computed, along with the pool's
 * ReturnObject as its disposal callback. No new decision is made while enemyState is Attacking.
 * AttackFinished sets Idle and allows movement again.
 */
using UnityEngine;

public class WindTreeSproutBehaviour : EnemyBehaviour
{
    #region PoolInfo

    string projectilePooledName
    {
        get
        {
            // Pool key per enemy name, e.g. enemy "SproutA" with prefab "Wind" uses
            // "SproutA_Wind", so differently named sprouts fill separate pools.
            return enemy.name + "_" + projectilePrefab.name;
        }
    }

    #endregion

    #region Variables

    [Header(" Wind Tree Sprout")]
    public GameObject projectilePrefab;

    public HeroMerchantController.Direction enemyDirection;

    /// <summary>
    /// Axis tolerance in world units for counting as lined up with the hero.
    /// </summary>
    float attackThreshold = 32;

    #endregion

    #region Init

    public override void Init()
    {
        base.Init();

        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 2);
    }

    #endregion

    #region Enemy Room Methods

    public override void EnemyRoom_OnRoomEnter()
    {
        // Idle is set before the base room-enter handling runs.
        enemyState = EnemyState.Idle;
        base.EnemyRoom_OnRoomEnter();
    }

    #endregion

    #region Implementation Of Virtual Methods

    public override void ChooseAndApplyAction()
    {
        if (enemyState != EnemyState.Attacking)
        {
            // The +1 lets the attack start at stopping distance even when the agent halts just
            // short of it.
            if (AreEnemyCordsAlineatedToTarget(transform.position.x, transform.position.y) || Vector2.Distance(transform.position, heroMerchantTransform.position) <= enemy.navAgent.stoppingDistance + 1)
            {
                LookToPosition();
                AttackPlayer();
            }
            else
            {
                MoveEnemy();
                LookToPosition();
            }
        }
    }

    public override void MoveEnemy()
    {
        if (canMove)
        {
            // The path to the hero is recomputed at most once every 0.1 s.
            if (_lapse > 0)
                _lapse -= Time.deltaTime;
            else
            {
                SetPlayerDestination();
                _lapse = .1f;
            }
        }
        else
            enemy.navAgent.Stop();
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterWindTreeSproutDeath();
    }

    #endregion

    #region Internal Attack Logic

    public bool AreEnemyCordsAlineatedToTarget(float xCord, float yCord)
    {
        // A match on either axis is enough. For example, dx = 20 and dy = 200 counts as lined up,
        // because 20 is below 32.
        if (Mathf.Abs(xCord - heroMerchantTransform.position.x) < attackThreshold || Mathf.Abs(yCord - heroMerchantTransform.position.y) < attackThreshold)
        {
            return true;
        }

        return false;
    }

    public void AttackFinished()
    {
        enemyState = EnemyState.Idle;
        AllowEnemyMovement();
    }

    #endregion

    #region Override Look To Target

    public override void LookToPosition()
    {
        base.LookToPosition();

        float xDistance = heroMerchantTransform.position.x - transform.position.x;
        float yDistance = heroMerchantTransform.position.y - transform.position.y;

        // Ties go to the horizontal direction. A positive y offset maps to Back, which the
        // projectile turns into Vector2.up.
        if (Mathf.Abs(xDistance) >= Mathf.Abs(yDistance))
        {
            if (xDistance >= 0)
                enemyDirection = HeroMerchantController.Direction.Right;
            else
                enemyDirection = HeroMerchantController.Direction.Left;
        }
        else
        {
            if (yDistance >= 0)
                enemyDirection = HeroMerchantController.Direction.Back;
            else
                enemyDirection = HeroMerchantController.Direction.Front;
        }
    }

    #endregion

    #region Projectile Logic

    public void ShootProjectile()
    {
        var projectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);

        // The projectile is parented to the enemy's room, not to the sprout.
        projectile.transform.SetParent(enemy.enemyRoom.transform);
        projectile.transform.position = GetProyectileSpawnPosition();
        projectile.transform.rotation = Quaternion.identity;
        projectile.transform.localScale = transform.localScale;

        WindTreeSproutProjectile windTreeSproutProyectile = projectile.GetComponent<WindTreeSproutProjectile>();
        // The projectile hands itself back to the pool instead of being destroyed.
        windTreeSproutProyectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        windTreeSproutProyectile.projectileDirection = enemyDirection;
        windTreeSproutProyectile.projectileOwner = gameObject;
        windTreeSproutProyectile.StartMove();
    }

    #endregion
}
