/*
 * Drives a mini-boss enemy that alternates between pursuing the hero and one of two attacks: a
 * turbo charge that ends in a crash and an expanding ring-shaped shockwave, or several volleys of
 * fanned projectiles. Timing runs on Unity Invoke calls and DOTween tweens. AttackFinished
 * schedules StartAttack after timeToAttack, and StartAttack picks an attack at random; the
 * shooting path, and a charge that hits the player, schedule AttackFinished again. Movement comes
 * from ChooseAndApplyAction, which scales steps by Time.deltaTime and either swings toward the
 * hero or, while boostChase is set, runs the charge. The shared finalPosition field is written by
 * WaveMovement and BoostMovement and read by the move methods and Brake, so their call order
 * decides where the boss heads.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public class CorruptDimensionalPoliceBehaviour : EnemyBehaviour
{
    /// <summary>
    /// Pool key shared by Init, which fills the pool, and ShootAttack, which draws from it; joining
    /// the enemy name and prefab name gives enemies with different names separate pools.
    /// </summary>
    private string projectilePooledName
    {
        get
        {
            return enemy.name + "_" + proyectilePrefab.name;
        }
    }

    public ParticleSystem idleParticlesRight;

    public ParticleSystem idleParticlesLeft;

    /// <summary>
    /// When true, LookToPosition returns at once, freezing facing, muzzle offset and shot
    /// direction; MoveTowardsWillBoost clears it on every boost frame.
    /// </summary>
    public bool isDirectionLocked;

    public AnimationCurve brakeCurve;

    public GameObject attackCollider;

    public float size = 16;

    [Header("Movement")]
    public float zigzagMaxDistanceTile = 15;

    public float zigzagMinDistanceTile = 5;

    public float zigzagAngle = 30;

    public float zigzagDistanceTile = 2;

    public float brakeDistance = 15;

    public float brakeTime = 1;

    [Header("General Attack")]
    public float timeToAttack = 4;

    public float pauseTimeBeforeStartingAttack = 1;

    public float timeToAttackFromClose = 1;

    public float crashDuration = 3;

    public float backPushForce = 800;

    public float reboundDistance = 3;

    public float reboundDuration = 0.5f;

    public int maxSuccessiveTurboAttacks = 3;

    [Header("Turbo Attack")]
    public float turboSpeed;

    private bool crashed = true;

    public float enemyWidth = 16;

    public ParticleSystem explosionParticle;

    public ParticleSystem turboParticlesRight;

    public ParticleSystem turboParticlesLeft;

    public float movementSpeedToReachShootWillDistance = 20;

    public float movementSpeedAfterRecoil = 20;

    /// <summary>
    /// Shoot range in tiles, multiplied by tileSize before comparing with the hero distance; for
    /// example a tile size of 16 makes the default 3 tiles 48 units.
    /// </summary>
    public float distanceTilesToShoot = 3;

    public int bulletWaves = 3;

    public int bulletsInEachWave = 5;

    public float timeBetweenWaves = 1.0f;

    public float timeBetweenBullets = 0.2f;

    [Header("Shoot Attack")]
    public GameObject proyectilePrefab;

    public int angleBetweenLines;

    public float recoilForce = 300;

    public int maxSuccessiveShootAttacks = 3;

    public Transform spawnProjectile;

    [Header("Wave Attack")]
    public int numberOfWaves;

    /// <summary>
    /// Its points are rebuilt on every update of the SlimeWave tween into a ring polygon and set to
    /// null when the wave ends.
    /// </summary>
    public PolygonCollider2D waveCircle;

    public List<ParticleSystem> waveEffects;

    public float waveDelay;

    public float waveTime = 1;

    public float torusSize = 64;

    /// <summary>
    /// Outer radius the ring reaches at the end; the tween drives the middle radius to finalLenght
    /// minus half of torusSize so the outer edge lands here.
    /// </summary>
    public float finalLenght = 550;

    /// <summary>
    /// Point count on each of the ring's inner and outer circles, so the polygon has twice this
    /// many vertices.
    /// </summary>
    public int definition = 20;

    [Range(0, 1)]
    public float turboAttackProbablity;

    /// <summary>
    /// Heading the boost actually moves along; it follows originalBoostDirection during the
    /// straight burst and is recomputed with noise each frame afterwards.
    /// </summary>
    private Vector3 boostLerpedDir = new Vector3();

    /// <summary>
    /// Room corner picked when the straight burst ends; the boost circles in on it and crashes once
    /// within boostStopDistance.
    /// </summary>
    private Vector3 crashPosition = new Vector3();

    private bool boostChase;

    public bool debugBoost;

    /// <summary>
    /// Seconds since StartTurboChase, compared with boostDuration to split the straight burst from
    /// the steering phase.
    /// </summary>
    private float timeSpentInBoost;

    public float waveDistanceLerp = 512;

    public float varianceSpeed = 3;

    public float varianceAmmount = 220;

    /// <summary>
    /// Guards the one-time trip effects and corner choice at the end of the burst; StartTurboChase
    /// resets it.
    /// </summary>
    public bool boostParticleTrigger;

    public float boostStopDistance = 25;

    public float afterBoostSped = 400;

    public float boostSpeed = 500;

    public float boostDuration = 0.5f;

    public float stopTime = 1.0f;

    private Vector3 originalBoostDirection = new Vector3();

    private bool useFarPoint;

    /// <summary>
    /// Weight of the direction to the hero in StartTurbo_OLD's blend; 0.83 mixes 83 percent hero
    /// direction with 17 percent original heading.
    /// </summary>
    public float directionLerp = 0.83f;

    /// <summary>
    /// Seconds for WaveMovement's target to sweep once from one side of the hero to the other.
    /// </summary>
    public float cycleTime = 1;

    /// <summary>
    /// Half-width of that sweep on each side of the hero; BoostMovement uses a third of it.
    /// </summary>
    public float amplitude = 600;

    private Vector3 topPosition = new Vector3();

    private Vector3 botPosition = new Vector3();

    /// <summary>
    /// Shared steering target; see the overview for who writes and reads it.
    /// </summary>
    private Vector3 finalPosition = new Vector3();

    [Header("Animation")]
    public HeroMerchantController.Direction enemyDirection;

    public float explosionDistance = 64.0f;

    public float explosionDuration = 0.8f;

    public float pointMargin = 70.0f;

    private float tileSize;

    private bool isAttacking;

    private bool positiveAngleInZigzag;

    private bool doingZigZag;

    /// <summary>
    /// Volleys fired in the current shoot attack; ShootAttack increments it, FinishRecoil compares
    /// it with bulletWaves and AttackFinished resets it.
    /// </summary>
    private int shootWavesDone;

    /// <summary>
    /// Total fan width, computed once after targeting starts, so later edits to angleBetweenLines
    /// or bulletsInEachWave do not reach it.
    /// </summary>
    private int coneAngle;

    private float speed;

    private Rigidbody2D body;

    private LayerMask mask;

    private Tweener turboTween;

    /// <summary>
    /// While set outside the pursuit state, ChooseAndApplyAction keeps calling MoveTowardsWill,
    /// which clears it and triggers the first shot once in range.
    /// </summary>
    private bool shootChaseWill;

    /// <summary>
    /// Set by an Invoke from AttackFinished and cleared by StartAttack; gates the early close-range
    /// attack in SelectMovementType.
    /// </summary>
    private bool canAttackFromClose;

    private Vector2 turboDirection;

    private int successiveTurboAttacksDone;

    private int successiveShootAttacksDone;

    /// <summary>
    /// Blocks repeat ShootAttack calls until FinishRecoil clears it.
    /// </summary>
    private bool shot;

    /// <summary>
    /// Axis-aligned unit vector chosen by LookToPosition; ShootAttack centres the bullet fan on it.
    /// </summary>
    private Vector3 shootDirection;

    private float angleToWill;
    public SoundsDimensionalPolice soundsDimensionalPolice;

    private float waveTimeLerp;
    public Ease explosionEase;
    /// <summary>
    /// Pools 150 projectiles up front, so ShootAttack only takes pooled objects and returns them,
    /// and subscribes OnHeroDie, which removes itself on its first call.
    /// </summary>
    public override void Init()
    {
        base.Init();
        body = GetComponent<Rigidbody2D>();
        tileSize = Constants.GetFloat("tileSize");
        enemy.IsMiniBoss = true;
        // Start repeats this lookup; whichever runs while the field is still null fills it.
        if (soundsDimensionalPolice == null)
        {
            soundsDimensionalPolice = GetComponent<SoundsDimensionalPolice>();
        }
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, proyectilePrefab, 150, false);
        HeroMerchant.OnDie += OnHeroDie;
    }

    private void OnHeroDie()
    {
        HeroMerchant.OnDie -= OnHeroDie;
        HUDManager.Instance.DisableBossHealthBar();
    }

    void Start()
    {
        if (soundsDimensionalPolice == null)
        {
            soundsDimensionalPolice = GetComponent<SoundsDimensionalPolice>();
        }
    }

    /// <summary>
    /// The boss bar and intro scroll appear at once, but the AI loop waits 2 seconds: the delayed
    /// call computes the cone, runs AttackFinished to schedule the first attack and the close-range
    /// permission, then hands over to base targeting and subscribes the health bar update.
    /// </summary>
    public override void StartTargetingPlayer()
    {
        soundsDimensionalPolice.PlayDimensionalPoliceIdle();
        PlaylistManager.Instance.StartMinibossFightPlaylist();
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(
         DungeonManager.Instance.culture,
         "WANDERER_DLC/CORRUPT_POLICE_MINI_BOSS_SCROLL");
        DOVirtual.DelayedCall(2, delegate
        {
            coneAngle = GetBulletConeAngle();
            AttackFinished();
            base.StartTargetingPlayer();
            enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        });
    }

    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    /// <summary>
    /// The boost is checked apart from the state, so a turbo charge keeps advancing while the state
    /// is Attacking.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        if (!canMove)
        {
            return;
        }
        if (enemyState == EnemyState.PursuingPlayer)
        {
            SelectMovementType();
        }
        else if (shootChaseWill)
        {
            MoveTowardsWill(movementSpeedToReachShootWillDistance);
        }

        if (boostChase)
        {
            timeSpentInBoost += Time.deltaTime;
            BoostMovement();
        }
    }

    public override void AttackHit(GameObject other)
    {
        base.AttackHit(other.gameObject);
    }

    public override void EnemyWasHit(float newHealthValue)
    {
        base.EnemyWasHit(newHealthValue);
    }

    protected override void OnDeath()
    {
        PlaylistManager.Instance.PlayMinibossStingerDLC();
        base.OnDeath();
    }

    #region Actions
    public override void EnemyRoom_OnRoomEnter()
    {
        PlaylistManager.Instance.FadeOutAllMusic(0.5f);
        enemy.enemyRoom.OnMustPlayMusic = null;
        soundsDimensionalPolice.PlayDimensionalPoliceIdle();
        base.EnemyRoom_OnRoomEnter();
    }

    /// <summary>
    /// Either branch leaves the boss in the Attacking state that StartAttack set.
    /// </summary>
    public void SelectAttackType()
    {
        print("Select attack!");
        float randomPossibility = UnityEngine.Random.Range(0.0f, 1.0f);

        if (randomPossibility < turboAttackProbablity)
        {
            PrepareTurboAttack();
        }
        else
        {
            StartShootAttackChasing();
        }
    }

    /// <summary>
    /// Cancels the close-range permission and its pending Invoke so SelectMovementType cannot start
    /// a second attack during this one, and kills running move tweens before choosing.
    /// </summary>
    private void StartAttack()
    {
        enemyState = EnemyState.Attacking;
        isAttacking = true;
        CancelInvoke("SetCanAttackFromClose");
        canAttackFromClose = false;
        StopMoving();
        SelectAttackType();
    }

    /// <summary>
    /// Resets to pursuit and re-arms both timers; with the defaults the boss may attack early
    /// within close range after 1 second, and attacks anyway after 4 seconds.
    /// </summary>
    public void AttackFinished()
    {
        attackCollider.SetActive(false);
        speed = enemy.enemyStats.speed;
        SelectMovementType();
        enemyState = EnemyState.PursuingPlayer;
        isAttacking = false;
        shootWavesDone = 0;
        enemyAnimator.SetBool("Crash", false);
        Invoke("StartAttack", timeToAttack);
        Invoke("SetCanAttackFromClose", timeToAttackFromClose);
    }

    private void SetCanAttackFromClose()
    {
        canAttackFromClose = true;
    }

    /// <summary>
    /// Only flags the animator; the charge itself begins when StartTurboChase is called.
    /// </summary>
    private void PrepareTurboAttack()
    {
        print("TURBO!");
        enemyAnimator.SetBool("TurboMode", true);
    }

    /// <summary>
    /// Fixes the burst heading toward the hero's position at this moment and resets the phase flags
    /// BoostMovement reads, so each charge starts with a burst and a fresh corner choice.
    /// </summary>
    public void StartTurboChase()
    {
        boostChase = true;
        originalBoostDirection = (heroMerchantTransform.position - transform.position).normalized;
        timeSpentInBoost = 0;
        boostParticleTrigger = false;
        useFarPoint = false;

    }

    /// <summary>
    /// An endlessly looping tween serves only as a per-update callback. Each tick blends the
    /// original heading with the direction to the hero by directionLerp. Inside the room the blend
    /// is applied only while the angle between them is below 90 or above 270, otherwise the last
    /// blended velocity is kept; outside the room it always blends.
    /// </summary>
    private void StartTurbo_OLD()
    {
        Vector2 velocityToWill = new Vector2();
        float angle;
        Transform merchantTransform = HeroMerchant.Instance.transform;
        float animationPercent = 0;
        float distance = 1;
        if (body == null)
        {
            body = GetComponent<Rigidbody2D>();
        }
        // The starting heading comes from the current facing, so a boss facing left charges left
        // at turboSpeed before any steering.
        Vector2 originalVelocity = GetVectorFromDirection() * turboSpeed;
        Vector3 lastVelocity = originalVelocity;
        body.velocity = Vector2.zero;
        turboTween =
            DOTween.To(() => animationPercent,
                    (value) => { animationPercent = value; },
                    1,
                    distance)
               .SetUpdate(false)
               .OnUpdate(() =>
               {
                   velocityToWill = (merchantTransform.position - transform.position).normalized * turboSpeed;
                   angle = originalVelocity.GetAngleFromVector(velocityToWill);
                   // The velocity was just zeroed, so the first tick sets the straight heading and
                   // steering begins on the next tick.
                   if (body.velocity == Vector2.zero)
                   {
                       body.velocity = originalVelocity;
                   }
                   else
                   {
                       if (CheckIfInsideRoom())
                       {
                           if (originalVelocity == Vector2.zero || angle < 90 || angle > 270)
                           {
                               body.velocity = (1 - directionLerp) * originalVelocity + velocityToWill * directionLerp;
                               lastVelocity = body.velocity;
                           }
                           else
                           {
                               body.velocity = lastVelocity;
                           }
                       }
                       else
                       {
                           body.velocity = (1 - directionLerp) * originalVelocity + velocityToWill * directionLerp;
                       }
                       LookToPosition(transform.position + (Vector3)body.velocity.normalized);
                       turboDirection = body.velocity.normalized;
                   }
               }).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        crashed = false;
    }

    /// <summary>
    /// Treats the boss as a square of half-size enemyWidth: with xMax 500 and enemyWidth 16, x at
    /// 490 gives 506, past the edge, so it returns false.
    /// </summary>
    private bool CheckIfInsideRoom()
    {
        Rect room = enemy.enemyRoom.GetRoomBounds();
        Vector3 position = transform.position;
        if (position.x + enemyWidth > room.xMax)
        {
            return false;
        }
        if (position.x - enemyWidth < room.xMin)
        {
            return false;
        }
        if (position.y + enemyWidth > room.yMax)
        {
            return false;
        }
        if (position.y - enemyWidth < room.yMin)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stops every motion source (transform and body tweens, velocity, the turbo tween) before
    /// braking, and cancels any pending AttackFinished. Crash is cleared 0.05 seconds later by
    /// FinishCrash, so the animator sees a short pulse; the slime wave follows after waveDelay.
    /// </summary>
    private void Crash()
    {
        crashed = true;
        transform.DOKill(false);
        body.DOKill(false);
        body.velocity = Vector2.zero;
        turboTween.Kill();
        attackCollider.SetActive(false);
        CancelInvoke("AttackFinished");
        enemyAnimator.SetBool("Crash", true);
        Brake();
        Invoke("SlimeWave", waveDelay);
        Invoke("FinishCrash", 0.05f);
    }

    private void FinishCrash()
    {
        enemyAnimator.SetBool("Crash", false);
    }

    /// <summary>
    /// Moves back against turboDirection by reboundDistance tiles; 3 tiles at a tile size of 16 is
    /// 48 units over reboundDuration.
    /// </summary>
    private void Rebound()
    {
        transform.DOMove((Vector2)transform.position - turboDirection.normalized * reboundDistance * tileSize, reboundDuration).SetEase(Ease.InSine);
    }

    /// <summary>
    /// Same shutdown as Crash, then slides explosionDistance units toward the room's centre and
    /// calls Crash when that tween completes.
    /// </summary>
    private void ApproachRoomCenter()
    {
        crashed = true;
        transform.DOKill(false);
        body.DOKill(false);
        body.velocity = Vector2.zero;
        turboTween.Kill();
        attackCollider.SetActive(false);
        CancelInvoke("AttackFinished");
        Vector3 enemyToCenter = (enemy.enemyRoom.transform.position - transform.position).normalized;
        transform.DOMove(transform.position + enemyToCenter * explosionDistance, explosionDuration).SetEase(explosionEase).OnComplete(Crash);
    }

    /// <summary>
    /// TurboMode is cleared regardless; the sounds, particles and ring collider run only while the
    /// boss is alive.
    /// </summary>
    private void SlimeWave()
    {
        enemyAnimator.SetBool("TurboMode", false);
        if (enemy.enemyStats.isAlive)
        {
            soundsDimensionalPolice.StopDimensionalPoliceIdle();
            soundsDimensionalPolice.StopDimensionalPoliceShutDown();
            soundsDimensionalPolice.PlayDimensionalPoliceWave();

            foreach (var p in waveEffects)
            {
                var ps = p.shape;
                p.Stop();
                p.Play();
            }


            // Radius of the ring's middle line, grown linearly over waveTime.
            float currentRadius = 0;


            // With finalLenght 550 and torusSize 64 the middle radius ends at 518, so the final
            // ring spans radii 486 to 550.
            DOTween.To(() => currentRadius,
                       (value) => { currentRadius = value; },
                       finalLenght - torusSize * 0.5f,
                       waveTime)
                   .OnUpdate(() =>
                   {
                       List<Vector2> outerVectors = new List<Vector2>();
                       List<Vector2> innerVectors = new List<Vector2>();
                       float currentAngle = 0;
                       // Integer division: a definition of 20 gives 18-degree steps.
                       float step = 360 / definition;
                       // Inner points are appended in order and outer points inserted at the
                       // front, so after AddRange the polygon runs round the inner circle and back
                       // round the outer one in reverse, forming a closed band.
                       for (int i = 0; i < definition; i++)
                       {
                           innerVectors.Add(currentAngle.GetVectorFromAngle() * (currentRadius - torusSize * 0.5f));
                           outerVectors.Insert(0, currentAngle.GetVectorFromAngle() * (currentRadius + torusSize * 0.5f));
                           currentAngle = currentAngle + step;
                       }
                       innerVectors.AddRange(outerVectors);
                       waveCircle.points = innerVectors.ToArray();
                   })
                   .SetEase(Ease.Linear)
                   .OnComplete(() =>
                   {
                       // Clearing the points removes the ring's collision shape, and each particle
                       // shape radius goes back to 1.
                       waveCircle.points = null;
                       foreach (var p in waveEffects)
                       {
                           var ps = p.shape;
                           p.Stop();
                           ps.radius = 1;
                       }
                   });
        }
    }

    /// <summary>
    /// Within shoot range it brakes and triggers PreShoot; otherwise it takes one zigzag step, and
    /// ZigzagStop calls back here while isAttacking holds, so the boss zigzags step by step until
    /// in range.
    /// </summary>
    private void StartShootAttackChasing()
    {
        LookToPosition(heroMerchantTransform.position);
        speed = movementSpeedToReachShootWillDistance;
        float distanceToWill = GetDistanceToWill();
        if (distanceToWill < tileSize * distanceTilesToShoot)
        {
            LookToPosition(heroMerchantTransform.position);
            print("Real first shot!");
            // Brake reads finalPosition before WaveMovement refreshes it below, so it brakes
            // toward the last computed target.
            Brake();
            enemyAnimator.SetTrigger("PreShoot");
            WaveMovement();
        }
        else
        {
            ZigZagMovement();
        }
    }

    /// <summary>
    /// The shot flag makes further calls return until FinishRecoil clears it, so each volley fires
    /// once.
    /// </summary>
    public void ShootAttack()
    {
        print("animation event");
        if (shot)
        {
            print("wtf");
            return;
        }
        enemyAnimator.ResetTrigger("Shoot");
        shot = true;
        // Starts half a cone before shootDirection: with angleBetweenLines 15 and five bullets the
        // cone is 60, so the bullets go at minus 30, minus 15, 0, 15 and 30 relative to the shot
        // direction.
        float centerAngle = Vector2.right.GetAngleFromVector(shootDirection) - coneAngle * 0.5f;
        Vector2 currentDirection = centerAngle.GetVectorFromAngle();
        float currentAngle = centerAngle;
        for (int i = 0; i < bulletsInEachWave; i++)
        {
            GameObject bullet = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);
            // Each bullet is parented to the room, then re-parented to spawnProjectile at local
            // zero, so it starts from the muzzle offset LookToPosition set.
            bullet.transform.SetParent(enemy.enemyRoom.transform);
            bullet.transform.position = GetProyectileSpawnPosition();
            bullet.transform.rotation = Quaternion.identity;
            CorruptDimensionalPoliceProjectile proyectile = bullet.GetComponent<CorruptDimensionalPoliceProjectile>();
            // Bullets hand themselves back to the pool through this callback.
            proyectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
            proyectile.projectileDirection = currentDirection.normalized;
            proyectile.projectileOwner = gameObject;
            proyectile.transform.parent = spawnProjectile;
            proyectile.transform.localPosition = Vector3.zero;
            ShootBullet(proyectile);
            currentAngle += angleBetweenLines;
            currentDirection = currentAngle.GetVectorFromAngle();
        }
        // Counting the volley and then recoiling drives the next volley through FinishRecoil.
        shootWavesDone++;
        Recoil();
    }

    private void ShootBullet(CorruptDimensionalPoliceProjectile bullet)
    {
        bullet.StartMove();
    }



    /// <summary>
    /// Impulse pushes the boss directly away from the hero; the next volley check waits
    /// timeBetweenWaves seconds.
    /// </summary>
    private void Recoil()
    {
        body.AddForce(recoilForce * (transform.position - heroMerchantTransform.position).normalized, ForceMode2D.Impulse);
        Invoke("FinishRecoil", timeBetweenWaves);
    }

    /// <summary>
    /// With bulletWaves 3, ShootAttack has raised the count to 1 and 2 on earlier passes, which
    /// re-trigger Shoot; at 3 the attack ends with AttackFinished a second later.
    /// </summary>
    private void FinishRecoil()
    {
        shot = false;
        if (shootWavesDone < bulletWaves)
        {
            LookToPosition(heroMerchantTransform.position);
            print("Shot number: " + shootWavesDone);
            enemyAnimator.SetTrigger("Shoot");
        }
        else
        {
            Invoke("AttackFinished", 1.0f);
        }
    }

    /// <summary>
    /// n bullets leave n minus 1 gaps: five bullets 15 apart span 60.
    /// </summary>
    private int GetBulletConeAngle()
    {
        return angleBetweenLines * (bulletsInEachWave - 1);
    }

    /// <summary>
    /// Inside close range it does not move; it starts an early attack only when not already
    /// attacking and permission is set, cancelling the scheduled StartAttack so it does not run
    /// twice. Outside, it clears the attack flags and swings toward the hero at base speed.
    /// </summary>
    public void SelectMovementType()
    {
        LookToPosition(heroMerchantTransform.position);
        enemyState = EnemyState.PursuingPlayer;
        float distanceToWill = GetDistanceToWill();
        if (distanceToWill < tileSize * zigzagMinDistanceTile)
        {
            if (!isAttacking && canAttackFromClose)
            {
                CancelInvoke("StartAttack");
                StartAttack();
            }

        }
        else
        {
            isAttacking = false;
            doingZigZag = false;
            MoveTowardsWill(enemy.enemyStats.speed);
        }
    }

    private float GetDistanceToWill()
    {
        return Vector3.Distance(heroMerchantTransform.position, transform.position);
    }

    /// <summary>
    /// The doingZigZag guard allows one step at a time; StopMoving clears it because DOKill without
    /// completion skips ZigzagStop.
    /// </summary>
    public void ZigZagMovement()
    {
        if (doingZigZag)
        {
            return;
        }

        doingZigZag = true;
        Vector2 zigZagTarget = GetNextZigZagPosition();
        positiveAngleInZigzag = !positiveAngleInZigzag;
        // Duration is step length over speed: with a tile size of 16, 2 tiles and speed 20 the
        // step takes 32 / 20 = 1.6 seconds.
        transform.DOMove(zigZagTarget, tileSize * zigzagDistanceTile / speed)
            .SetEase(Ease.Linear)
            .SetUpdate(false)
            .Play()
            .OnComplete(ZigzagStop);
        LookToPosition(heroMerchantTransform.position);

    }

    private void ZigzagStop()
    {
        doingZigZag = false;
        if (isAttacking)
        {
            StartShootAttackChasing();
        }
    }

    /// <summary>
    /// Turns the hero direction by zigzagAngle to the side chosen by positiveAngleInZigzag, which
    /// ZigZagMovement flips after each call, steps zigzagDistanceTile tiles, then clamps into the
    /// current dungeon room bounds.
    /// </summary>
    private Vector2 GetNextZigZagPosition()
    {
        Rect room = GetCurrentRoomBounds();
        Vector2 enemyPosition = (Vector2)transform.position;
        Vector2 willerDirection = (Vector2)heroMerchantTransform.position - enemyPosition;
        angleToWill = ((Vector2)transform.right).GetAngleFromVector(willerDirection);
        float nextAngle = (!positiveAngleInZigzag) ? angleToWill - zigzagAngle : angleToWill + zigzagAngle;
        Vector2 nextDirection = nextAngle.GetVectorFromAngle();
        Vector2 nextPosition = (Vector2)transform.position + nextDirection.normalized * tileSize * zigzagDistanceTile;
        nextPosition = new Vector2(Mathf.Clamp(nextPosition.x, room.position.x, room.width + room.position.x),
                                   Mathf.Clamp(nextPosition.y, room.position.y, room.height + room.position.y));
        return nextPosition;
    }

    /// <summary>
    /// Makes finalPosition ping-pong along a line through the hero, perpendicular to the
    /// boss-to-hero line. Time over cycleTime is split into whole cycles; odd cycles are negated so
    /// the lerp below runs the other way. With cycleTime 1, time 2.25 lies in even cycle 2 and sits
    /// a quarter of the way from top to bottom; time 3.25 gives minus 3.25 and a quarter of the way
    /// from bottom to top.
    /// </summary>
    private void WaveMovement()
    {
        waveTimeLerp = Time.realtimeSinceStartup / cycleTime;
        float flooredWaveTimeLerp = Mathf.Floor(waveTimeLerp);
        waveTimeLerp = ((flooredWaveTimeLerp % 2) != 0) ? -waveTimeLerp : waveTimeLerp;

        Vector3 willerPosition = heroMerchantTransform.position;
        Vector3 enemyPosition = transform.position;
        Vector3 direction;
        Vector3 willerToEnemy = willerPosition - enemyPosition;
        direction = willerToEnemy.normalized;
        // Direction turned a quarter turn clockwise, perpendicular to the line to the hero.
        Vector3 rightDirectionToEnemy = new Vector3(direction.y, -direction.x);
        Vector3 topPosition = willerPosition + rightDirectionToEnemy * amplitude;
        Vector3 botPosition = willerPosition + rightDirectionToEnemy * -amplitude;
        if (waveTimeLerp > 0)
        {
            finalPosition = Vector3.Lerp(topPosition, botPosition, waveTimeLerp - flooredWaveTimeLerp);
        }
        else
        {
            // Here waveTimeLerp is negative, so adding the floor and negating recovers the
            // fractional part.
            finalPosition = Vector3.Lerp(botPosition, topPosition, (waveTimeLerp + flooredWaveTimeLerp) * -1);
        }

    }

    public void MoveTowardsWill(float speed)
    {
        WaveMovement();
        LookToPosition(heroMerchantTransform.position);
        Vector2 enemyPosition = transform.position;
        Vector2 enemyDirection = ((Vector2)finalPosition - enemyPosition);
        // Steps straight at finalPosition, which sweeps across the hero, so the path weaves; speed
        // is in units per second.
        enemyPosition += speed * enemyDirection.normalized * Time.deltaTime;
        transform.position = enemyPosition;
        if (GetDistanceToWill() < distanceTilesToShoot * tileSize && shootChaseWill)
        {
            shootChaseWill = false;
            print("first shot");
            enemyAnimator.SetTrigger("Shoot");
            Brake();
        }
    }

    #endregion

    /// <summary>
    /// For the first boostDuration seconds it runs straight along the burst heading at boostSpeed.
    /// After that it fires the trip effects once, picks the farthest room corner, and steers at
    /// afterBoostSped toward a point beside that corner. The first frame after the burst still uses
    /// the hero's position, because useFarPoint is set only after willerPosition was read.
    /// </summary>
    private void BoostMovement()
    {
        Vector3 willerPosition = heroMerchantTransform.position;
        Vector3 enemyPosition = transform.position;

        if (useFarPoint)
        {
            willerPosition = crashPosition;
        }

        Vector3 direction;
        direction = (willerPosition - enemyPosition).normalized;
        Vector3 rightDirectionToEnemy = new Vector3(direction.y, -direction.x);
        Vector3 topPosition = willerPosition + rightDirectionToEnemy * amplitude / 3.0f;
        Vector3 botPosition = willerPosition + rightDirectionToEnemy * -amplitude / 3.0f;

        // Maps distance from 16 up to waveDistanceLerp onto 0 to 1: with 512, a distance of 264
        // gives 0.5, the midpoint between top and bottom, which is the target itself.
        float lerpedDistanceCurve = Mathf.InverseLerp(16.0f, waveDistanceLerp, Vector3.Distance(willerPosition, enemyPosition));
        float currentSpeed = afterBoostSped;

        if (timeSpentInBoost < boostDuration)
        {
            currentSpeed = boostSpeed;
            // A point 10 units ahead along the fixed heading keeps the burst straight.
            finalPosition = enemyPosition + originalBoostDirection * 10;
            boostLerpedDir = (finalPosition - transform.position).normalized;
        }
        else
        {
            if (!boostParticleTrigger)
            {
                soundsDimensionalPolice.PlayDimensionalPoliceCrash();
                soundsDimensionalPolice.PlayDimensionalPoliceShutDown();
                explosionParticle.Play();
                enemyAnimator.SetTrigger("Trip");
                crashPosition = FarthestPointInRoom();
                useFarPoint = true;
            }
            boostParticleTrigger = true;
            finalPosition = Vector3.Lerp(topPosition, botPosition, lerpedDistanceCurve);
        }

        if (debugBoost)
        {
            Debug.DrawLine(willerPosition, topPosition);
            Debug.DrawLine(willerPosition, botPosition);
            Debug.DrawLine(willerPosition, enemyPosition);
            Debug.DrawLine(enemyPosition, finalPosition, Color.red);
        }

        MoveTowardsWillBoost(currentSpeed);
    }

    public void MoveTowardsWillBoost(float speed)
    {
        isDirectionLocked = false;
        LookToPosition(transform.position + boostLerpedDir);
        // Only checked once a corner is chosen; TurboMode is set before Crash so it stays on until
        // SlimeWave clears it.
        if (Vector3.Distance(transform.position, crashPosition) < boostStopDistance && useFarPoint)
        {
            explosionParticle.Stop();
            boostChase = false;
            enemyAnimator.SetBool("TurboMode", true);
            Crash();
            return;
        }
        Vector3 enemyPosition = transform.position;
        Vector3 enemyDirection = (finalPosition - enemyPosition);
        if (timeSpentInBoost > boostDuration)
        {
            // Noise sampled over time moves the heading off the direct line; PerlinNoise minus 0.5
            // times varianceAmmount 220 gives roughly plus or minus 110.
            boostLerpedDir = (Vector2.right.GetAngleFromVector(enemyDirection) +
                              varianceAmmount * (Mathf.PerlinNoise(Time.realtimeSinceStartup * varianceSpeed, 0) - 0.5f)).GetVectorFromAngle();
        }
        enemyPosition += speed * boostLerpedDir.normalized * Time.deltaTime;
        transform.position = enemyPosition;
    }

    /// <summary>
    /// Candidate points are the room's four corners inset by margin; the one farthest from the boss
    /// wins.
    /// </summary>
    public Vector3 FarthestPointInRoom()
    {
        // Integer Range excludes its maximum, so offsets run from -10 to 9 and the default margin
        // varies from 60 to 79.
        float margin = pointMargin + UnityEngine.Random.Range(-10, 10);
        Rect room = enemy.enemyRoom.GetRoomBounds();
        List<Vector3> points = new List<Vector3> {
            new Vector3(room.xMin + margin, room.yMin + margin),
            new Vector3(room.xMax - margin, room.yMin + margin),
            new Vector3(room.xMax - margin, room.yMax - margin),
            new Vector3(room.xMin + margin, room.yMax - margin)
        };
        Vector3 farthest = points[0];
        // Starting at 0 lets the first corner win unless the boss sits exactly on it.
        float farthestMagnitude = 0;
        foreach (var point in points)
        {
            if (Vector3.Distance(transform.position, point) > farthestMagnitude)
            {
                farthestMagnitude = Vector3.Distance(transform.position, point);
                farthest = point;
            }
            if (debugBoost)
            {
                Debug.DrawLine(transform.position, point, Color.blue);
            }
        }
        return farthest;
    }

    /// <summary>
    /// Slides brakeDistance further toward finalPosition over brakeTime, shaped by brakeCurve; if
    /// finalPosition equals the current position the direction is zero and the boss stays put.
    /// </summary>
    private void Brake()
    {
        Vector3 brakeDirection = (finalPosition - transform.position).normalized;
        Vector3 goalPosition = transform.position + brakeDirection * brakeDistance;
        transform.DOMove(goalPosition, brakeTime).SetEase(brakeCurve);
    }

    private void StopMoving()
    {
        doingZigZag = false;
        // Kills zigzag and brake tweens on the transform without completing them, which is why
        // doingZigZag is cleared by hand.
        transform.DOKill();
    }

    public void LookToWillBeforeShooting()
    {
        LookToPosition(heroMerchantTransform.position);
        angleToWill = ((Vector2)transform.right).GetAngleFromVector(heroMerchantTransform.position - transform.position);
    }

    /// <summary>
    /// Feeds the animator only the dominant axis, zeroing the other, and sets facing, muzzle offset
    /// and shot direction from the same choice; a tie between axes counts as horizontal, and zero
    /// counts as Right or Back.
    /// </summary>
    public void LookToPosition(Vector3 position)
    {
        if (isDirectionLocked)
        {
            return;
        }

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
                spawnProjectile.localPosition = new Vector3(20, -2.8f, 0);
                shootDirection = Vector3.right;
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Left;
                spawnProjectile.localPosition = new Vector3(-20, -2.8f, 0);
                shootDirection = Vector3.left;
            }
        }
        else
        {
            if (distanceY >= 0)
            {
                enemyDirection = HeroMerchantController.Direction.Back;
                spawnProjectile.localPosition = new Vector3(0, 25, 0);
                shootDirection = Vector3.up;
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Front;
                spawnProjectile.localPosition = new Vector3(-2.8f, -13, 0);
                shootDirection = Vector3.down;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Hitting the player or a shield pushes the player away, and during turbo ends the charge
        // before the base hit handling.
        if (collision.gameObject.CompareTag("Player") || collision.gameObject.CompareTag("Shield"))
        {
            PushPlayerBack();
            if (enemyAnimator.GetBool("TurboMode"))
            {
                StopTurboTween();
            }
            AttackHit(collision.gameObject);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {

    }

    /// <summary>
    /// Replaces any pending AttackFinished with one 1.5 seconds out, so a charge that hits the
    /// player recovers after a fixed pause.
    /// </summary>
    private void StopTurboTween()
    {
        DisableTurboParticles();
        boostChase = false;
        turboTween.Kill();
        transform.DOKill();
        body.DOKill();
        body.velocity = Vector2.zero;
        enemyAnimator.SetBool("TurboMode", false);
        Debug.Log("AttackFinished from StopTurboTween");
        CancelInvoke("AttackFinished");
        Invoke("AttackFinished", 1.5f);
    }

    public void PushPlayerBack()
    {
        HeroMerchant.Instance.heroMerchantController.AddForce((heroMerchantTransform.position - transform.position).normalized * backPushForce);
    }

    /// <summary>
    /// Uses the dungeon's current room, while CheckIfInsideRoom uses enemy.enemyRoom.
    /// </summary>
    private Rect GetCurrentRoomBounds()
    {
        DungeonRoom room = DungeonManager.Instance.currentDungeonRoom;
        Vector3 roomPosition = room.transform.position;
        return room.GetRoomBounds();
    }

    public void EnableTurboParticles()
    {
        turboParticlesLeft.Play();
        turboParticlesRight.Play();
    }

    public void DisableTurboParticles()
    {
        turboParticlesLeft.Stop();
        turboParticlesRight.Stop();
    }

    public void EnableIdleParticles()
    {
        idleParticlesLeft.Play();
        idleParticlesRight.Play();
    }

    public void DisableIdleParticles()
    {
        idleParticlesLeft.Stop();
        idleParticlesRight.Stop();
    }

    /// <summary>
    /// Unit vector of the current facing; an unlisted direction falls back to up.
    /// </summary>
    private Vector2 GetVectorFromDirection()
    {
        Vector2 dir = Vector2.zero;
        switch (enemyDirection)
        {
            case HeroMerchantController.Direction.Back:
                dir = Vector2.up;
                break;
            case HeroMerchantController.Direction.Front:
                dir = Vector2.down;
                break;
            case HeroMerchantController.Direction.Right:
                dir = Vector2.right;
                break;
            case HeroMerchantController.Direction.Left:
                dir = Vector2.left;
                break;
            default:
                dir = Vector2.up;
                break;
        }
        return dir;
    }

    public void LockLookDirection()
    {
        isDirectionLocked = true;
    }

    public void UnLockLookDirection()
    {
        isDirectionLocked = false;
    }

    public override bool CanGetConfused()
    {
        // The boss cannot be confused while TurboMode is on.
        return base.CanGetConfused() && !enemyAnimator.GetBool("TurboMode");
    }

    /// <summary>
    /// Blue circles show the min and max zigzag ranges around the hero; the red line joins boss and
    /// hero.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (heroMerchantTransform)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(heroMerchantTransform.position, zigzagMinDistanceTile * tileSize);
            Gizmos.DrawWireSphere(heroMerchantTransform.position, zigzagMaxDistanceTile * tileSize);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, heroMerchantTransform.position);
        }
    }

    /// <summary>
    /// Cleans up boss sounds, the intro scroll and the health bar whenever the object is disabled,
    /// including on death.
    /// </summary>
    private void OnDisable()
    {
        soundsDimensionalPolice.StopAllDimensionalPoliceSounds();
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0f);
        HUDManager.Instance.DisableBossHealthBarAndName();
    }
}
