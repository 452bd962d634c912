/*
 * Runs a flying enemy that steers toward the hero with inertia and periodically spawns a cutting
 * enemy. A looping DOTween call every timeBetweenSpawns fires the attack animation. Spawn places
 * one enemy from spawnPrefab when the spot is clear and tracks it until OnEnemyDead removes it. A
 * hit zeroes velocity and sets wasHit, so the next ChasePlayer pushes the seeder away from the
 * hero.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ForestSeederBehaviour : EnemyBehaviour
{
    [Header("Forest Seeder")]
    public ParticleSystem spawnParticles;
    Tween _spawnerTween;
    Vector2 playerPos;
    Vector2 myPos;
    Vector3 moveDirection;
    public GameObject spawnPrefab;
    List<ItemStack> itemsDroppedInRoom;
    Rigidbody2D body;
    bool wasHit;

    float patrolLapse = -1;
    float movemmentForce = 100;
    float spawnEnemyTime = 2;

    List<EnemyBehaviour> spawnedEnemies = new List<EnemyBehaviour>();
    [SerializeField]
    private float timeBetweenSpawns = 5;
    private float velocityPercent = 0.95f;

    private float velocityMultiplier = 1.6f;

    private float currentVelocityMultiplier = 1.6f;

    public override void Init()
    {
        base.Init();
        this.body = this.GetComponent<Rigidbody2D>();
    }

    void Start()
    {
        // SetLoops(-1) repeats the call without end; OnDeath kills it.
        _spawnerTween = DOVirtual.DelayedCall(timeBetweenSpawns, SpawnTurret).SetLoops(-1);
    }



    protected override void OnDeath()
    {
        base.OnDeath();
        _spawnerTween.Kill();
        HeroStatistics.Instance.RegisterForestSeederDeath();
        CancelInvoke();
    }

    public override void ChooseAndApplyAction()
    {
        if (canMove)
            this.MoveEnemy();
    }

    public override void MoveEnemy()
    {
        if (canMove)
            this.ChasePlayer();
    }

    public override void EnemyWasHit(float newHealthValue)
    {
        wasHit = true;
        base.EnemyWasHit(newHealthValue);
    }

    void SpawnTurret()
    {
        this.enemyAnimator.SetTrigger("Attack");
    }
    
    public void FlyFlap()
    {
        // 1.6 times 1.5 gives 2.4 for half a second, then EndFlyFlap restores 1.6.
        currentVelocityMultiplier = velocityMultiplier * 1.5f;
        Invoke("EndFlyFlap", 0.5f);
    }

    void EndFlyFlap()
    {
        currentVelocityMultiplier = velocityMultiplier;
    }
    
    public void SpawnParticles()
    {
        if(this.spawnParticles)
            this.spawnParticles.Play();
    }
    
    public void Spawn()
    {
        LayerMask layerMask = LayerMask.GetMask("LevelBoundary", "EnemyBoundary", "RisenObstacle", "SunkenObstacle");
        // Spawns only when no boundary or obstacle collider overlaps a 10 by 10 box centred on the
        // seeder.
        Collider2D overlapCollider = Physics2D.OverlapBox(this.transform.position, Vector3.one * 10, 0, layerMask);
        if (overlapCollider == null)
        {
            DungeonRoom room = enemy.enemyRoom;
            Vector3 spawnPosition = this.transform.position;
            var spawnInfo = new DungeonRoomInfo.EnemySpawn();
            spawnInfo.enemy = new PrefabSpawnInfo();
            spawnInfo.enemy.name = spawnPrefab.name;
            spawnInfo.enemy.quantity = 1;
            int tileX = 0;
            int tileY = 0;
            room.TranslatePositionToTile((spawnPosition - room.transform.position), ref tileX, ref tileY);
            // The tile coordinates are taken relative to the room origin, and their sum plus
            // roomTileCountX is passed as SpawnEnemy's second argument.
            Enemy spawnedEnemy = room.SpawnEnemy(spawnInfo, tileX + tileY + (int) Constants.GetFloat("roomTileCountX"));
            spawnedEnemy.transform.position = spawnPosition;

            spawnedEnemy.enemyBehaviour.StartTargetingPlayer();
            (spawnedEnemy.enemyBehaviour as SeederCuttingBehaviour).parentEnemy = this;
            this.spawnedEnemies.Add(spawnedEnemy.enemyBehaviour);
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"), Constants.GetFloat("defaultEnemyVibrationDuration"));
        }
    }

    public void OnEnemyDead(EnemyBehaviour enemy)
    {
        if (enemy == this)
        {
            HeroStatistics.Instance.RegisterForestSeedersDeath();
            base.OnDeath();
        }
        else
        {
            this.spawnedEnemies.Remove(enemy);
        }
    }

    void DestroyAllEnemies()
    {
        for (int i = 0; i < this.spawnedEnemies.Count; i++)
        {
            EnemyBehaviour spawnedEnemy = this.spawnedEnemies[i];
            if (spawnedEnemy != null)
            {
                Destroy(spawnedEnemy.gameObject);
            }
        }
    }

    void ChasePlayer()
    {

        if (wasHit)
        {
            var currentVelocity = this.body.velocity;
            // Acts only once the hit has stopped the body. The new velocity points from the hero
            // through the seeder, and the blend below rescales it to speed.
            if (currentVelocity.magnitude == 0)
            {
                var rndPosition = UnityEngine.Random.insideUnitCircle;
                this.body.velocity = -(heroMerchantTransform.position - transform.position);
                wasHit = false;
            }

        }

        enemyState = EnemyBehaviour.EnemyState.PursuingPlayer;
        this.playerPos = new Vector2(heroMerchantTransform.position.x, heroMerchantTransform.position.y);
        this.myPos = new Vector2(transform.position.x, transform.position.y);
        this.moveDirection = heroMerchantTransform.position - transform.position;

        // Blends 95% of the current heading with 5% toward the hero, then scales the result to
        // speed times the multiplier. For example, heading (1,0) with the hero straight up gives
        // (0.95, 0.05), a slight turn. A zero velocity leaves only the hero term, so the seeder
        // heads straight at the hero.
        body.velocity = (body.velocity.normalized * velocityPercent + ((1f - velocityPercent) * (Vector2) moveDirection.normalized)).normalized * enemy.enemyStats.speed * currentVelocityMultiplier;
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("LevelBoundary"))
        {
            // Stops at the wall and sets moveDirection to the contact normal turned 90 degrees
            // counterclockwise; for example, normal (1,0) gives (0,1).
            this.body.velocity = Vector2.zero;
            if (collision.contacts.Length > 0)
            {
                this.moveDirection.x = -collision.contacts[0].normal.y;
                this.moveDirection.y = collision.contacts[0].normal.x;
            }
        }
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        // This zero velocity is what the wasHit branch in ChasePlayer waits for.
        this.body.velocity = Vector2.zero;
    }

    public override void AttackHit(Collision2D other)
    {
    }
}
