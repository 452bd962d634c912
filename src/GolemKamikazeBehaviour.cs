/*
 * Drives a golem kamikaze that wanders until the player comes close and then jumps and dashes at
 * them. Entering the room restores full health and starts MoveEnemy every 0.65 seconds, and
 * MoveEnemy wanders only while the player is more than distanceToPlayerToStartChasing away.
 * ChooseAndApplyAction dashes and attacks near the nav stopping distance and jumps toward a player
 * within range. SelfDestroy detaches the room and death handlers before killing the enemy, and
 * CreateExplosionToDamageEnemies hurts enemies within 3.5 tiles.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class GolemKamikazeBehaviour : EnemyBehaviour
{
    [Header("Golem Kamikaze")] 
    
    private float dashForce = 1000;
    private float distanceToPlayerToStartChasing = 80;


    public override void Init()
    {
        base.Init();
        if (HeroMerchant.Instance)
        {
            HeroMerchant.Instance.EnteredInCombat += HeroMerchantEnteredInCombat;
        }

        // The handler is removed again in OnDeath or SelfDestroy, so the room keeps no link to a
        // dead enemy.
        enemy.enemyRoom.OnRoomExit += OnExitRoom;
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterGolemKamikazeDeath();
        enemy.enemyRoom.OnRoomExit -= OnExitRoom;
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        base.EnemyRoom_OnRoomEnter();
        enemy.enemyStats.Invencible = false;
        // Each room entry resets health to the maximum and makes it vulnerable again.
        enemy.enemyStats.CurrentHealth = enemy.enemyStats.maxHealth;
        canMove = true;
        enemyState = EnemyState.PursuingPlayer;


        gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
        // Repeats every 0.65 seconds until OnExitRoom or SelfDestroy cancels it.
        InvokeRepeating(nameof(MoveEnemy), 0.65f, 0.65f);
    }

    private void OnExitRoom()
    {
        CancelInvoke(nameof(MoveEnemy));
    }

    public void HeroMerchantEnteredInCombat()
    {
        if (enemyAnimator != null)
        {
            enemyAnimator.SetTrigger("Awake");
        }
    }

    public override void ChooseAndApplyAction()
    {
        float distanceToPlayer = Vector2.Distance(transform.position, heroMerchantTransform.position);

        // With a stopping distance of 10, the dash starts once the player is within 30 units,
        // unless the kamikaze is already attacking.
        if (enemyState != EnemyState.Attacking && distanceToPlayer <= enemy.navAgent.stoppingDistance + 20)
        {
            EnemyDashTowardsThePlayer(dashForce);
            AttackPlayer();
        }

        if (canMove)
        {
            if (distanceToPlayer <= distanceToPlayerToStartChasing)
            {
                // This sets canMove false, so later frames skip both branches until something sets
                // canMove back.
                JumpTowardsPlayer();
            }
            else
            {
                LookToPosition();
            }
        }
    }

    public override void MoveEnemy()
    {
        float distanceToPlayer = Vector2.Distance(transform.position, heroMerchantTransform.position);
        if (canMove)
        {
            enemyAnimator.ResetTrigger("Attacking");
            if (distanceToPlayer > distanceToPlayerToStartChasing)
            {
                MoveRandomly();
            }
        }
    }

    public void StopOnExplode()
    {
        // Kills tweens that use this component or its transform as their target, then zeroes
        // velocity so the body stays put.
        DOTween.Kill(this);
        DOTween.Kill(transform);
        gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        ForbidEnemyMovement();
        enemy.navAgent.Stop();
    }

    private void MoveRandomly()
    {
        var randomCircle = Random.insideUnitCircle;
        // Random.Range with int arguments returns 60 to 89, so the target lies up to 89 units
        // away. Points not valid on the PolyNav2D map are ignored until the next tick.
        Vector3 wanderDestination = transform.position + new Vector3(randomCircle.x, randomCircle.y, transform.position.z) * Random.Range(60, 90);
        if (CheckIfDestinationPointIsReachable(wanderDestination))
        {
            enemy.navAgent.SetDestination(wanderDestination);
        }
    }

    private void JumpTowardsPlayer()
    {
        canMove = false;
        enemy.navAgent.Stop();
        float jumpDuration = 0.3f;
        float randomPositionRadius = 10f;
        float jumpHeight = 0;

        // The first two terms add up to the player's position, so the target is the player plus up
        // to 10 units of jitter.
        Vector3 aroundPlayerPos = transform.position + (heroMerchantTransform.position - transform.position) + (Vector3) Random.insideUnitCircle * randomPositionRadius; // Add a random vector inside the unitary circle
        enemyAnimator.SetTrigger("Jump");
        enemy.enemyStats.Invencible = true;
        // Uses the flying layer during the jump and switches back to ground when it completes.
        gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
        MakeJump(aroundPlayerPos, jumpHeight, jumpDuration, () =>
        {
            gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
        }, Ease.Linear);
    }

    private void MoveTowardsPlayer()
    {
        enemy.navAgent.Stop();
        enemy.navAgent.SetDestination(heroMerchantTransform.position);
    }

    private bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point);
    }

    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Player") &&
            !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject))
        {
            if (enemy.enemyStats && enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }

            // The push-back happens only when the player is hit without shield protection.
            PushPlayerBackwards(attackPushBackwardsForce);
        }

        if (other.CompareTag("Enemy"))
        {
            other.GetComponent<Enemy>().DealDamageToEnemy(enemy.enemyStats.strength);
        }
        else if (other.CompareTag("EnemyDamageReceiver"))
        {
            other.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy(enemy.enemyStats.strength);
        }
    }

    public void SelfDestroy()
    {
        CancelInvoke(nameof(MoveEnemy));
        enemy.enemyRoom.OnRoomExit -= OnExitRoom;
        // Detaching the drop handler before Die means a self-destruct drops no items through it.
        enemy.enemyStats.OnDeath -= enemy.DropItemsOnDeath;
        enemy.enemyRoom.OnRoomEnter -= EnemyRoom_OnRoomEnter;
        enemy.enemyStats.Invencible = false;
        enemy.enemyStats.Die();
        Destroy(gameObject);
    }

    public void VibrateOnExplosion()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(
            Constants.GetFloat("defaultStrongEnemyVibrationIntensity"),
            Constants.GetFloat("defaultStrongEnemyVibrationDuration"));
    }

    public void CreateExplosionToDamageEnemies()
    {
        // The radius is 3.5 times the tileSize constant. Colliders without an EnemyBehaviour are
        // skipped.
        Collider2D[] overlap = Physics2D.OverlapCircleAll(transform.position, Constants.GetFloat("tileSize") * 3.5f);
        for (int i = 0; i < overlap.Length; i++)
        {
            if (overlap[i].GetComponent<EnemyBehaviour>() != null)
            {
                overlap[i].GetComponent<Enemy>()
                    .DealDamageToEnemy(enemy.enemyStats.strength);
            }
        }
    }
}
