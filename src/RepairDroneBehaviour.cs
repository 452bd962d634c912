/*
 * Drives a physics-based drone that steers by rewriting its Rigidbody2D velocity. While
 * stolenItems is empty it homes in on the player. Otherwise it drifts toward random reachable
 * points, picking a new one every 0.5 to 1 second. On death it freezes, plays its "Attack" trigger
 * and defers the base death by 1.5 seconds. CreateExplosionToDamageEnemies hurts enemies nearby.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class RepairDroneBehaviour : EnemyBehaviour
{
    [Header("Repair Drone")]
    ItemStack targetItem;

    List<ItemStack> stolenItems;
    Vector2 playerPos;
    Vector2 myPos;
    float patrolLapse = -1;
    Vector3 moveDirection;
    List<ItemStack> itemsDroppedInRoom;
    float movemmentForce = 100;

    Rigidbody2D body;
    float velocityPercent = .85f;

    bool wasHit;

    public override void Init()
    {
        base.Init();

        stolenItems = new List<ItemStack>();

        body = GetComponent<Rigidbody2D>();
    }

    void Start()
    { }

    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(this.gameObject))
        {
            if (!HeroMerchant.Instance.heroMerchantStats.isDead)
            {
                // The effect is only created when the player's health is a variable stat.
                if (effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
                {
                    MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
                }
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }
        }
    }

    protected override void OnDeath()
    {
        ForbidEnemyMovement();
        // Freezing the body and zeroing velocity keeps the drone still during the 1.5-second delay
        // before base.OnDeath runs.
        body.constraints = RigidbodyConstraints2D.FreezeAll;
        enemyAnimator.SetTrigger("Attack");
        DOVirtual.DelayedCall(1.5f, base.OnDeath);
        body.velocity = Vector2.zero;
        HeroStatistics.Instance.RegisterRepairDronesDeath();
    }

    void Explode()
    {
        transform.DOScale(2, 0.5f).SetEase(Ease.OutBack).OnComplete(() => base.OnDeath());
    }

    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {
            MoveEnemy();
        }
    }

    public override void MoveEnemy()
    {
        if (stolenItems.Count == 0)
        {
            if (canMove)
            {
                ChasePlayer();
            }
        }
        else
        {
            MoveRandomly();

            if (patrolLapse > 0)
                patrolLapse = patrolLapse - Time.deltaTime;
            else
            {
                patrolLapse = Random.Range(.5f, 1);
                ChooseRandomPoint();
            }
        }
    }

    public override void EnemyWasHit(float newHealthValue)
    {
        wasHit = true;
        base.EnemyWasHit(newHealthValue);
    }

    void MoveRandomly()
    {
        float randomIntensity = 0.9f;
        // Blends 90% of the current heading with 10% of moveDirection, then scales by speed × 10.
        // From heading right toward a target straight up, the result is about (0.994, 0.110), a
        // turn of roughly 6° per call. With zero velocity, the target direction alone is used.
        body.velocity = (body.velocity.normalized * randomIntensity + (1 - randomIntensity) * (Vector2)moveDirection.normalized).normalized * (enemy.enemyStats.speed) * 10;
    }

    void ChooseRandomPoint()
    {
        enemyState = EnemyState.RunningAway;

        int i = 0;

        Vector2 direction = Random.insideUnitCircle;
        Vector3 point = transform.position + new Vector3(direction.x, direction.y, transform.position.z) * Random.Range(40, 90);

        // Up to seven samples, each 40 to 89 units away. If all fail, the last point is used
        // anyway.
        while (!CheckIfDestinationPointIsReachable(point) && i < 6)
        {
            i++;

            direction = Random.insideUnitCircle;
            point = transform.position + new Vector3(direction.x, direction.y, transform.position.z) * Random.Range(40, 90);
        }

        moveDirection = point - transform.position;
    }
    bool CheckIfDestinationPointIsReachable(Vector3 point)
    {
        return PolyNav2D.current.PointIsValid(point); ;
    }

    void ChasePlayer()
    {
        if (wasHit)
        {
            Vector2 droneVelocity = body.velocity;
            // HealthDecreasedWhenHit zeroes the velocity, so this runs on the first chase after a
            // hit. Pointing away from the player means the 85/15 blend below still heads away, and
            // the drone recoils before curving back.
            if (droneVelocity.magnitude == 0)
            {
                Vector2 direction = Random.insideUnitCircle;
                body.velocity = -(heroMerchantTransform.position - transform.position);

                wasHit = false;
            }
        }
        enemyState = EnemyState.PursuingPlayer;

        playerPos = new Vector2(heroMerchantTransform.position.x, heroMerchantTransform.position.y);
        myPos = new Vector2(transform.position.x, transform.position.y);

        moveDirection = heroMerchantTransform.position - transform.position;
        // Blends 85% of the current heading with 15% toward the player at speed × 1.6. With speed
        // 50 that is 80 units per second.
        body.velocity = (body.velocity.normalized * velocityPercent + (1 - velocityPercent) * (Vector2)moveDirection.normalized).normalized * (enemy.enemyStats.speed) * 1.6f;
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("LevelBoundary"))
        {
            body.velocity = Vector2.zero;

            if (collision.contacts.Length > 0)
            {
                // Turns the contact normal 90° counter-clockwise to slide along the wall: a normal
                // of (0, 1) gives (−1, 0). In chase mode the next ChasePlayer overwrites this.
                moveDirection.x = -collision.contacts[0].normal.y;
                moveDirection.y = collision.contacts[0].normal.x;
            }
        }
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        body.velocity = Vector3.zero;
    }

    public void CreateExplosionToDamageEnemies()
    {
        // Every collider within four tiles whose object carries an EnemyBehaviour takes the
        // drone's strength as damage.
        Collider2D[] coll = Physics2D.OverlapCircleAll(transform.position, Constants.GetFloat("tileSize")*4);
        for (int i = 0; i < coll.Length; i++)
        {
            if (coll[i].GetComponent<EnemyBehaviour>() != null)
            {
                coll[i].GetComponent<Enemy>().DealDamageToEnemy(enemy.enemyStats.strength,null, Enemy.EnemyDamageReceivedType.Normal);
            }
        }
    }
}
