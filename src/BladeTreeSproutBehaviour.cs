/*
 * Drives a blade tree sprout enemy that keeps a minimum distance from the hero, wanders the room
 * when far enough, and fires pooled leaf projectiles. ChooseAndApplyAction runs the cycle. While
 * the attack timer is positive it moves and counts down, and at zero it enters the attacking state
 * and triggers the shoot animation. ShootProjectile takes a leaf from the pool keyed by
 * projectilePooledName, and the leaf reports hits back through AttackHit. QuitAttackState ends the
 * attack and sets the next delay.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

#pragma warning disable 0649

public class BladeTreeSproutBehaviour : EnemyBehaviour
{
    [Header("Blade Tree Sprout")]
    public GameObject projectilePrefab;   
    /// <summary>
    /// Distance the sprout tries to keep between itself and the hero.
    /// </summary>
    private float minimumDistanceToPlayer = 200f;
    private float currentMinimumDistanceToPlayer;
    private Rect dungeonRoomFloor;
    private float attacklapse;
    /// <summary>
    /// Starts negative so the first patrol decision picks a destination at once.
    /// </summary>
    private float patrollLapse = -1;
    private PlaySoundResult growSoundResult;
    private PlaySoundResult attackSoundResult;

    /// <summary>
    /// Pool key shared by Init and ShootProjectile, so both must build it the same way.
    /// </summary>
    private string projectilePooledName { get { return enemy.name + "_" + projectilePrefab.name; } }

    public override void Init()
    {
        base.Init();
        // Prepares the leaf pool before any shot and caches the room bounds used to clamp movement
        // targets.
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, poolSize: 1);
        attackPushBackwardsForce = 50;
        dungeonRoomFloor = enemy.enemyRoom.GetRoomBounds();
    }

    public override void ChooseAndApplyAction()
    {
		if(!canMove)
			return;
		
        // The timer counts down only while not attacking, so a shot in progress holds it.
        // QuitAttackState later replaces the 1 set here with a random 3 to 5 seconds.
        if (attacklapse <= 0)
        {
            attacklapse = 1;
            AttackPlayer();
        }
        else
        {
            if (enemyState != EnemyState.Attacking)
            {
                MoveEnemy();
                attacklapse -= Time.deltaTime;
            }
        }
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        enemyState = EnemyState.PursuingPlayer;
        AllowEnemyMovement();
        base.EnemyRoom_OnRoomEnter();
    }

    public override void MoveEnemy()
    {
        enemyAnimator.SetTrigger("Walk");
        enemyState = EnemyState.PursuingPlayer;
        currentMinimumDistanceToPlayer = minimumDistanceToPlayer;
        // Vector from the hero to the sprout, so after normalising it points away from the hero.
        Vector2 positionDiff = new Vector2(transform.position.x - heroMerchantTransform.position.x, transform.position.y - heroMerchantTransform.position.y);
        currentMinimumDistanceToPlayer -= positionDiff.magnitude;
        positionDiff.Normalize();
        // A positive value means the hero is inside the minimum distance. At 150 units away, 200 -
        // 150 = 50, so the target lies 50 units further away, clamped into the room rectangle.
        if (currentMinimumDistanceToPlayer > 0)
        {
            Vector2 destinationPoint = (Vector2)transform.position + positionDiff * currentMinimumDistanceToPlayer;
            Vector2 clampedPoint = new Vector2(Mathf.Clamp(destinationPoint.x, dungeonRoomFloor.x, dungeonRoomFloor.max.x), Mathf.Clamp(destinationPoint.y, dungeonRoomFloor.y, dungeonRoomFloor.max.y));
            enemy.navAgent.SetDestination(clampedPoint);
        }
        else if (patrollLapse > 0)
        {
            // The patrol timer is decremented by frame time, so it assumes one call per frame.
            patrollLapse -= Time.deltaTime;
        }
        else
        {
            // The integer Range excludes its upper bound, giving 2 to 5 seconds until the next
            // random destination.
            patrollLapse = UnityEngine.Random.Range(2, 6);
            ChooseNewDestination();
        }
    }

    void ChooseNewDestination()
    {
        // Picks a random whole-number offset inside the room rectangle. If the nav mesh rejects
        // the point, the sprout keeps its old destination until the patrol timer runs out again.
        Vector2 newDestination = new Vector2(UnityEngine.Random.Range(0, (int)dungeonRoomFloor.width), UnityEngine.Random.Range(0, (int)dungeonRoomFloor.height)) + dungeonRoomFloor.position;
        if (CheckIfDestinationPointIsReachable(newDestination))
        {
            enemy.navAgent.SetDestination(newDestination);
        }
    }

    bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }

    public override void AttackPlayer()
    {
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("Shoot");
    }

    public override void AttackHit(GameObject other)
    {
        // The leaf also reports shield hits, but only the player tag is handled here, and damage
        // is dealt only while the sprout is alive.
        if (other.CompareTag("Player"))
        {
            if (enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }
            Vector2 forceToApply = Vector2.zero;
            other.gameObject.GetComponent<HeroMerchantController>().AddForce(forceToApply);
        }
    }

    public void SetAttackState()
    {
        enemyState = EnemyState.Attacking;
    }

    public void QuitAttackState()
    {
        enemyState = EnemyState.Idle;
        attacklapse = Random.Range(3f, 5f);
    }

    public void ShootProjectile()
    {
        // Owner and destroy callback are set before StartMove, so the leaf can report hits and
        // return to the pool under projectilePooledName. Position, rotation and scale are reset
        // because the object is reused.
        GameObject projectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
        projectile.transform.SetParent(enemy.enemyRoom.transform);
        projectile.transform.position = transform.position;
        projectile.transform.rotation = Quaternion.identity;
        projectile.transform.localScale = transform.localScale;
        BladeTreeLeafProjectile leafProjectile = projectile.GetComponent<BladeTreeLeafProjectile>();
        leafProjectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        leafProjectile.projectileOwner = gameObject;
        leafProjectile.StartMove();
    }

    public void PlayGrowSound()
    {
        growSoundResult = MasterAudio.PlaySound("forest_dungeon_bladetreesprout_grow");
    }

    public void PlayAttackSound()
    {
        attackSoundResult = MasterAudio.PlaySound("forest_dungeon_bladetreesprout_attack");
    }

    /// <summary>
    /// Stops the grow and attack sounds if either was ever played, then runs the base death
    /// handling and records the kill statistic.
    /// </summary>
    protected override void OnDeath()
    {
        if(growSoundResult != null)
        {
            growSoundResult.ActingVariation.Stop();
        }
        if(attackSoundResult != null)
        {
            attackSoundResult.ActingVariation.Stop();
        }
        base.OnDeath();
        HeroStatistics.Instance.RegisterBladeTreeSproutDeath();
    }
}
#pragma warning restore 0649
