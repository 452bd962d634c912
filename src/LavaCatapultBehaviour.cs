/*
 * Runs an enemy that alternates between throwing a pooled area-effect projectile at the hero and
 * charging at them. From Idle, ChooseAndApplyAction schedules LavaAttack, which triggers the
 * attack animation. SpawnLavaAttack launches the projectile, and EndLavaAttack schedules
 * TryTakeNextMove. That asks PolyNav2D for a path, and TakeNextMove stores a charge direction in
 * runOverDirection. TryRunOverPlayer applies an impulse along it. EndRunOverAttack, on collision
 * or after 5 s, restores mass and returns to Idle. canDamagePlayer decides whether touching the
 * hero deals damage.
 */
using DG.Tweening;
using UnityEngine;

public class LavaCatapultBehaviour : EnemyBehaviour
{
    public GameObject proyectilePrefab;
    public ParticleSystem trailParticles;
    Rigidbody2D enemyRigidbody;
    bool canDamagePlayer = false;
    bool isDirectAttack = false;
    [Header("Lava Catapult")]
    public float speed = 500;
    public float colliderDistace = 20;
    Vector2 projectileDirection = Vector2.zero;
    PolyNav2D polyNavInstance;
    Vector2 runOverDirection;

    public float runOverForce = 9000;

    /// <summary>
    /// Pool key built from the enemy name and prefab name; enemies sharing both names share one
    /// pool, which Init fills with 3 objects.
    /// </summary>
    string projectilePooledName
    {
        get
        {
            return $"{enemy.name}_{proyectilePrefab.name}";
        }
    }

    public override void Init()
    {
        base.Init();
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, proyectilePrefab, 3);

        enemyRigidbody = enemy.GetComponent<Rigidbody2D>();
    }
    /// <summary>
    /// A re-enabled catapult restarts its cycle with a lava attack.
    /// </summary>
    void OnEnable()
    {
        enemyState = EnemyState.Idle;
    }

    public override void ChooseAndApplyAction()
    {
        if (enemyState == EnemyState.Idle)
        {
            // Try lava attack
            enemyState = EnemyState.Attacking;
            // The state changes before the delayed call, so calls made during the 0–0.5 s wait do
            // not schedule a second attack.
            Invoke("LavaAttack", Random.Range(0.0f, 0.5f));
        }
        else if (enemyState == EnemyState.PursuingPlayer)
        {
            // Wait
        }
    }

    /// <summary>
    /// Mass goes to 10 and back to 1 within this one call. The state ends as PursuingPlayer, so any
    /// collision from now on ends the charge. isDirectAttack stays true unless the path callback
    /// finds a detour.
    /// </summary>
    public void TryTakeNextMove()
    {
        enemyAnimator.SetTrigger("spin");
        SetEnemyMass(10.0f);
        enemyState = EnemyState.Attacking;
        isDirectAttack = true;
        if (polyNavInstance == null)
        {
            polyNavInstance = FindObjectOfType<PolyNav2D>();
        }
        polyNavInstance.FindPath(transform.position, heroMerchantTransform.position + playerOffset, TakeNextMove);
        SetEnemyMass(1.0f);
        canDamagePlayer = true;
        enemyState = EnemyState.PursuingPlayer;
    }

    /// <summary>
    /// Defaults to aiming straight at the hero, off by up to 20 units at random. A path of more
    /// than two points aims at path[1], the first waypoint after the start, instead. A path of two
    /// or fewer points keeps the direct aim.
    /// </summary>
    void TakeNextMove(Vector2[] path)
    {
        // A max speed of zero keeps the nav agent from moving the body; the charge is driven by
        // the impulse alone.
        enemy.navAgent.maxSpeed = 0;
        Vector3 direction = heroMerchantTransform.position + playerOffset - this.transform.position;

        direction += (Vector3)Random.insideUnitCircle * 20;
        direction.z = 0;


        if (path != null)
        {
            if (path.Length > 2)
            {
                Vector2 tempDirection =
                    new Vector2(path[1].x - transform.position.x, path[1].y - transform.position.y);
                direction = tempDirection.normalized;
                isDirectAttack = false;
            }

            for (int i = 0; i < path.Length - 1; i++)
            {

                Debug.DrawLine(path[i], path[i + 1], Color.red, 1.0f);

            }
        }
        runOverDirection = direction.normalized;
    }

    /// <summary>
    /// For a direct attack the aim is recomputed at launch time, so it follows where the hero is
    /// now.
    /// </summary>
    public void TryRunOverPlayer()
    {
        SetEnemyMass(10.0f);
        if (isDirectAttack)
        {

            Debug.DrawLine(heroMerchantTransform.position + playerOffset, transform.position, Color.yellow, 1.0f);

            runOverDirection = (heroMerchantTransform.position + playerOffset - this.transform.position);

            runOverDirection += Random.insideUnitCircle * 20;
            runOverDirection = runOverDirection.normalized;
        }



        trailParticles.Play();
        // With the default runOverForce of 9000 the impulse is 80 * 9000 = 720000 along a unit
        // direction. EndRunOverAttack is queued 5 s later in case no collision ends the charge
        // first.
        enemyRigidbody.AddForce(runOverDirection * 80 * runOverForce, ForceMode2D.Impulse);
        Invoke("EndRunOverAttack", 5f);


    }

    public void EndRunOverAttack()
    {
        // Cancels the 5 s fallback when a collision ends the charge first, so it cannot end a
        // later charge.
        CancelInvoke("EndRunOverAttack");
        SetEnemyMass(9999.0f);

        enemyAnimator.SetTrigger("endSpin");
        trailParticles.Stop();
        // Mass ends at the enemy's weight stat; the 9999 set above is overwritten within this
        // call.
        SetEnemyMass(enemy.enemyStats.weight);

        enemyRigidbody.velocity = Vector2.zero;
        enemyState = EnemyState.Idle;
        trailParticles.Stop();
    }

    public void StopDamagingPlayer()
    {
        canDamagePlayer = false;
    }

    // ANIMATIONS

    void LavaAttack()
    {
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("attack");
    }

    public void SpawnLavaAttack()
    {
        // Each projectile comes from the pool and goes back to it through onShouldBeDestroyed. It
        // is placed at the spawn point, reparented to the catapult's parent, and aimed at the hero
        // with up to 10 units of random offset.
        GameObject proyectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);

        proyectile.transform.SetParent(enemy.enemyRoom.transform);
        proyectile.transform.position = GetProyectileSpawnPosition();
        proyectile.transform.rotation = Quaternion.identity;

        AreaEffect proyectileScript = proyectile.GetComponent<AreaEffect>();
        proyectileScript.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;


        proyectileScript.transform.parent = transform.parent;

        proyectileScript.target = heroMerchantTransform.position + (Vector3)Random.insideUnitCircle * 10;
        proyectileScript.enemyToAdvise = this;
        proyectileScript.Spawn();
    }

    public void EndLavaAttack()
    {
        // Waits 0–2 s before planning the charge.
        Invoke("TryTakeNextMove", Random.Range(0.0f, 2.0f));
    }


    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Player"))
        {
            // Damage needs the enemy alive, but the push-back applies either way.
            if (enemy.enemyStats.isAlive) HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            PushPlayerBackwards(attackPushBackwardsForce);
        }



    }


    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterLavaCatapultsDeath();

    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        // Any contact during a charge ends it. canDamagePlayer is not cleared there, so the same
        // collision can still hurt the hero below.
        if (enemyState == EnemyState.PursuingPlayer)
        {
            EndRunOverAttack();
        }

        if (other.gameObject.CompareTag("Player") && canDamagePlayer)
        {
            AttackHit(other.gameObject);
        }
    }
}
