/*
 * Runs a forest boss fight: after a wake animation the boss roams around the player, steps through
 * four attack moves by handing an index to its animator, and shuts everything down on death. Init
 * fills object pools for spores, spawn projectiles and the projectiles of spawned Cutting enemies.
 * It also hooks the nav agent so each reached destination picks a new random point 100 units
 * around the player. Public methods start spores, spawn projectiles, roots, jumps, tentacles and
 * damage windows, while spawned helpers are kept in spawnedEnemies and capped by
 * maxSpawnedEnemies. isJumping and isStunned gate confusion, damage dealt and retargeting, and
 * OnDeath stops movement and attacks and destroys the tracked helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using EvsaLin;
using EvsaLin.Platforms;
using System.Linq;

public class CarnivorousMutaeBossBehaviour : BossBehaviour
{
    /// <summary>
    /// Order matters: OnMovemmentEnded advances the value modulo the member count and sends it to
    /// the animator as "curentMovemment", so 0 is spores, 1 spawn, 2 roots and 3 smash.
    /// </summary>
    private enum CarnivorousMutaeBossMovemment
    {
        SporeAttack, SpawnAttack, Roots, Smash
    }

    public List<CarnivorousMutaeBossTentacle> tentacles;

    /// <summary>
    /// Current roaming destination, refreshed by OnPositionReached and compared with the boss
    /// position in ChooseAndApplyAction.
    /// </summary>
    private Vector3 target;

    public SpriteDepthOrderRender baseRenderOrderer;

    /// <summary>
    /// Set by SetDamage and cleared by EndDamage; touching the player deals damage only while it is
    /// true.
    /// </summary>
    bool isDamageEnabled;

    /// <summary>
    /// Each of these is told to disappear when OnEndedBossDieAnimation runs.
    /// </summary>
    public List<CarnivorousMutaeBossRoots> chestRoots;

    #region Spore attack variables
    [Header("Spore attack")]
    public GameObject CarnivorousMutaeSporeProjectile;

    /// <summary>
    /// Start angle in degrees of the next spore burst; reset to 0 when the attack starts and
    /// advanced after every burst.
    /// </summary>
    float sporeSpreadAngle;
    #endregion

    #region Spawn attack variables
    [Header("Spawn attack")]
    public float ySpawnpointOffset;
    /// <summary>
    /// Once spawnedEnemies reaches this count, OnMovemmentEnded skips the SpawnAttack move.
    /// </summary>
    public int maxSpawnedEnemies;
    public ParticleSystem spawnEffect;

    public GameObject CarnivorousMutaeSpawnProjectile;
    #endregion

    #region  Roots attack varibales
    [Header("Roots attack")]
    public GameObject CarnivorousMutaeRoots;

    public GameObject CarnivorousMutaeRootHoles;

    /// <summary>
    /// Largest distance from the player at which a root can appear, before it is clamped into
    /// bossRect.
    /// </summary>
    public float rootsRadius;

    Rect bounds;
    #endregion

    #region Jump attack variables
    [Header("Jump attack")]
    float jumpMaxDistance = 200f;
    Vector3 jumpDirection;
    /// <summary>
    /// True from DoJumpAttack until OnJumpFinished or EndJump; while set, it blocks confusion,
    /// attack hits and contact damage to other enemies.
    /// </summary>
    bool isJumping;
    #endregion

    /// <summary>
    /// Joining both names makes the pool key distinct per enemy name and prefab.
    /// </summary>
    private string sporeProjectilePooledName
    {
        get
        {
            return enemy.name + "_" + CarnivorousMutaeSporeProjectile.name;
        }
    }

    private string spawnProjectilePooledName
    {
        get
        {
            return enemy.name + "_" + CarnivorousMutaeSpawnProjectile.name;
        }
    }

    /// <summary>
    /// Fixed key, so every Cutting spawned by this boss shares one projectile pool, which Init
    /// fills and CuttingBehaviour reads.
    /// </summary>
    public string cuttingProjectilePooledName
    {
        get
        {
            return "SpawnedByBossCutting_Projectile";
        }
    }

    public const string cuttingPrefabName = "Enemies/Forest/Cutting";

    GameObject _cuttingPrefab;
    /// <summary>
    /// Loads the Cutting prefab from the "enemies_forest" bundle on first use and caches it for
    /// later calls.
    /// </summary>
    public GameObject cuttingPrefab
    {
        get
        {
            if (_cuttingPrefab == null)
            {
                Debug.Log("ForestBoss - Loading cuttingPrefab from bundle");
                _cuttingPrefab = EvsaLin.Resources.ResourceController.GetBundle("enemies_forest").LoadAssetContaining<GameObject>(cuttingPrefabName);
            }
            return _cuttingPrefab;
        }
    }

    /// <summary>
    /// Set while the confusion effect lasts; OnPositionReached keeps rescheduling itself but picks
    /// no new destination.
    /// </summary>
    bool isStunned;

    /// <summary>
    /// Pools must exist before any attack pulls from them: 80 spores, 10 spawn projectiles and 20
    /// Cutting projectiles, the last taken from the projectile prefab of the Cutting's own
    /// behaviour. The nav callback makes every arrival choose the next roaming point.
    /// </summary>
    public override void Init()
    {
        base.Init();

        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(sporeProjectilePooledName, CarnivorousMutaeSporeProjectile, 80, false);
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(spawnProjectilePooledName, CarnivorousMutaeSpawnProjectile, 10, false);
        CuttingBehaviour cuttingBehaviour = cuttingPrefab.GetComponent<CuttingBehaviour>();
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(cuttingProjectilePooledName, cuttingBehaviour.projectilePrefab, 20, true);

        enemy.navAgent.OnDestinationReached += OnPositionReached;
    }
    //Confusion...
    int layerOffsetAfterWakeUp = -60;
    /// <summary>
    /// A jumping boss can't be confused, so the jump is never interrupted by that effect.
    /// </summary>
    public override bool CanGetConfused()
    {
        return !isJumping;
    }

    public override void OnAppliedConfusedEffect()
    {
        isStunned = true;
    }

    /// <summary>
    /// Restores the walking animation; roaming resumes on the next scheduled OnPositionReached.
    /// </summary>
    public override void OnCancelConfusedEffect()
    {
        isStunned = false;
        enemyAnimator.SetBool("isMoving", true);
    }

    int curentMovemment = (int)CarnivorousMutaeBossMovemment.SpawnAttack;
    /// <summary>
    /// Advances to the next move and tells the animator. If that move is SpawnAttack and the helper
    /// cap is already reached, it recurses once more; for example, from SporeAttack (0) with a full
    /// cap it lands on Roots (2).
    /// </summary>
    public void OnMovemmentEnded()
    {
        curentMovemment = (curentMovemment + 1) % (System.Enum.GetValues(typeof(CarnivorousMutaeBossMovemment)).Length);
        enemyAnimator.SetInteger("curentMovemment", curentMovemment);
        if (curentMovemment == (int)CarnivorousMutaeBossMovemment.SpawnAttack && spawnedEnemies.Count >= maxSpawnedEnemies)
        {
            OnMovemmentEnded();
        }
    }

    /// <summary>
    /// Covers arrival when the nav agent's event has not fired: within stopping distance plus 1
    /// unit of the target, it retargets at once.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        if (canMove && enemyState == EnemyState.PursuingPlayer && Vector2.Distance(transform.position, target) <= enemy.navAgent.stoppingDistance + 1f)
        {
            OnPositionReached();
        }
    }

    /// <summary>
    /// Unless stunned, picks a point on a 100-unit circle around the player, then schedules itself
    /// again after 1 to 4 whole seconds (Random.Range with ints excludes 5). CancelInvoke first
    /// drops any pending call, so only one timer stays alive when an arrival triggers it early.
    /// </summary>
    void OnPositionReached()
    {
        if (!isStunned)
        {
            CancelInvoke("OnPositionReached");
            target = GetRandomCircleBorderPoint(100f) + heroMerchantTransform.position;
            enemy.navAgent.SetDestination(target);
        }
        Invoke("OnPositionReached", Random.Range(1, 5));
    }

    /// <summary>
    /// Sets the pursuing state before OnPositionReached, so ChooseAndApplyAction's arrival check
    /// can act.
    /// </summary>
    public void StartEnemyMovemment()
    {
        Debug.Log("START ENEMY MOVEMMENT ");
        enemyAnimator.SetBool("isMoving", true);
        enemyState = EnemyState.PursuingPlayer;
        StartTargetingPlayer();

        OnPositionReached();
    }

    /// <summary>
    /// Cancelling the invoke ends the retarget loop; without it, the boss would start walking
    /// again.
    /// </summary>
    public void StopEnemyMovemmen()
    {
        CancelInvoke("OnPositionReached");
        enemyAnimator.SetBool("isMoving", false);
        enemy.navAgent.Stop();
        enemyState = EnemyState.Idle;
    }

    #region Start attack logic

    /// <summary>
    /// Pause and panels stay locked until OnEndedBossStartAnimation unlocks them.
    /// </summary>
    public override void StartWakeAnimation()
    {
        GUIManager.Instance.canOpenPanels = false;
        GUIManager.Instance.canOpenPause = false;

        enemyAnimator.SetTrigger("StartWakeAnimation");
        SetBossHealthBar();
    }

    Rect bossRect;
    /// <summary>
    /// Builds bossRect as 80% of the room, centred on the room position shifted up by
    /// roomCenterYOffset. Rect takes a corner, so it is moved back by half its size: a 1000 by 600
    /// room at the origin gives 800 by 480, spanning x -400 to 400 and y -240 to 240. Spawn targets
    /// and roots read this rect, so it must be built before attacks start.
    /// </summary>
    private void StartAttackingPlayer()
    {
        bossRect = new Rect((Vector2)DungeonManager.Instance.bossRoom.transform.position + new Vector2(0, DungeonManager.Instance.bossRoom.roomCenterYOffset), new Vector2(DungeonManager.Instance.bossRoom.size.x, DungeonManager.Instance.bossRoom.size.y) * 0.8f);

        bossRect.position += -bossRect.size * 0.5f;

        enemyState = EnemyState.PursuingPlayer;

        AllowEnemyMovement();
        StartEnemyMovemment();
    }


    #endregion

    #region Enemy movemment

    /// <summary>
    /// Movement comes from the nav agent through OnPositionReached, so these base hooks do nothing
    /// here.
    /// </summary>
    public override void MoveEnemy()
    {
        
    }

    public override void StopEnemy()
    {
        
    }

    public override void StartMovingEnemy()
    {
        
    }

    #endregion

    #region Attack Hit logic
    /// <summary>
    /// Hits reported during a jump are ignored.
    /// </summary>
    public override void AttackHit(GameObject other)
    {
        if (!isJumping)
        {
            base.AttackHit(other);
        }
        else
        {
            Debug.Log("Couldn't damage " + other.name + " baceuse I'm jumping");
        }
    }
    #endregion

    #region Spore attack 

    /// <summary>
    /// Fires a burst every 0.2 seconds until EndSporeAttacK or OnDeath cancels it.
    /// </summary>
    public void StartSporeAttack()
    {
        InvokeRepeating("ThrowSpores", 0f, 0.2f);
        sporeSpreadAngle = 0;

    }
    /// <summary>
    /// Each burst sends sporeAttackNumberOfRows spores at even steps around the full circle,
    /// spawned 100 units out from the boss along their direction. With 4 rows and a start angle of
    /// 8, spores go at 8, 98, 188 and 278 degrees; the next burst starts 4 degrees later, wrapping
    /// at 360, so the pattern spins.
    /// </summary>
    void ThrowSpores()
    {
        Vector2 sporeDirection = Extensions.GetVectorFromAngle(sporeSpreadAngle);

        float angleStep = 360f / sporeAttackNumberOfRows;
        float angle = sporeSpreadAngle;
        for (int i = 0; i < sporeAttackNumberOfRows; i++)
        {

            GameObject go =  DungeonManager.Instance.poolManager.GetObject(sporeProjectilePooledName);
            go.transform.SetParent(enemy.enemyRoom.transform);
            go.transform.position = transform.position + (Vector3)sporeDirection.normalized * 100f;
            go.transform.rotation = Quaternion.identity;
            CarnivorousMutaeBossSporeProjectile sporeScript = go.GetComponent<CarnivorousMutaeBossSporeProjectile>();
            // Spores hand themselves back to the pool rather than being destroyed.
            sporeScript.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
            sporeScript.projectileDirection = sporeDirection;
            sporeScript.projectileOwner = this;
            sporeScript.StartMove();
            angle += angleStep;
            sporeDirection = Extensions.GetVectorFromAngle(angle);
        }
        sporeSpreadAngle = (sporeSpreadAngle + sporeAttackAngleIncreaseByShot)%(360);
    }

    public int sporeAttackNumberOfRows = 4;
    public float sporeAttackAngleIncreaseByShot = 4f;

    public void EndSporeAttacK()
    {
        CancelInvoke("ThrowSpores");
    }
    #endregion

    #region Spawn attack logic
    List<EnemyBehaviour> spawnedEnemies = new List<EnemyBehaviour>();

    /// <summary>
    /// Launches one pooled spawn projectile from ySpawnpointOffset above the boss toward a random
    /// point inside bossRect, then plays the effect if set and vibrates.
    /// </summary>
    public void DoSpawnAttack()
    {
        GameObject spawnProjectileWorker = DungeonManager.Instance.poolManager.GetObject(spawnProjectilePooledName);
        spawnProjectileWorker.transform.SetParent(enemy.enemyRoom.transform);
        spawnProjectileWorker.transform.position = transform.position + Vector3.up * ySpawnpointOffset;
        spawnProjectileWorker.transform.rotation = Quaternion.identity;
        CarnivorousMutaeBossSpawnProjectile spawnScript = spawnProjectileWorker.GetComponent<CarnivorousMutaeBossSpawnProjectile>();
        spawnScript.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;

        spawnScript.projectileTargetPosition = new Vector2(Random.Range(bossRect.xMin, bossRect.xMax), Random.Range(bossRect.yMin, bossRect.yMax));
        spawnScript.projectileOwner = this;
        spawnScript.StartMove();

        if (spawnEffect != null)
        {
            spawnEffect.Play();
        }
        VibrateOnCarnivorousMutaeAttack();
    }
    #endregion 

    #region Roots attack logic
    /// <summary>
    /// The loop compares an int with this float, so 5 gives five roots and 2.5 would give three.
    /// </summary>
    public float numberOfRootsPerShot = 5;
    /// <summary>
    /// Each root lands at a random point within rootsRadius of the player, clamped to bossRect, and
    /// its collision detector, if present, is pointed at the boss's GameObject.
    /// </summary>
    public void DoRootsAttack()
    {
        RumbleCamera();

        VibrateOnCarnivorousMutaeAttack();

        for (int i = 0; i < numberOfRootsPerShot; i++)
        {
            Vector2 spawnPositon = (Vector2)(HeroMerchant.Instance.transform.position + GetRandomCirclePoint(rootsRadius));
            spawnPositon.x = Mathf.Clamp(spawnPositon.x, bossRect.xMin, bossRect.xMax);
            spawnPositon.y = Mathf.Clamp(spawnPositon.y, bossRect.yMin, bossRect.yMax);
            GameObject roots = Instantiate(CarnivorousMutaeRoots, spawnPositon, Quaternion.identity);
            CarnivorousMutaeBossRoots rootsScript = roots.GetComponent<CarnivorousMutaeBossRoots>();
            EnemyAttackCollisionDetection detection = roots.GetComponent<EnemyAttackCollisionDetection>();
            if (detection)
            {
                detection.gameObjectToAdvise = gameObject;
            }
            rootsScript.Attack();
        }


    }

    public void SpawnRootHoles()
    {
        Instantiate(CarnivorousMutaeRootHoles, transform.position, Quaternion.identity);
    }

    #endregion

    #region Smash attack logic
    /// <summary>
    /// Jumps toward the player, but at most jumpMaxDistance: a player 300 units away gives a
    /// 200-unit jump along that line. The landing point is clamped to the full room rectangle, not
    /// to the 80% bossRect. The vertical gap plus 10 and a 0.6 duration go to MakeJump, with
    /// OnJumpFinished as its callback.
    /// </summary>
    public void DoJumpAttack()
    {
        DungeonBossRoom bossRoom = DungeonManager.Instance.bossRoom;
        Vector3 center = bossRoom.transform.position;
        Rect bounds = new Rect(center.x - bossRoom.size.x / 2f, center.y - bossRoom.size.y / 2f, bossRoom.size.x, bossRoom.size.y);

        Vector3 jumpDirection = HeroMerchant.Instance.transform.position - transform.position;
        if (jumpDirection.magnitude > jumpMaxDistance)
        {
            jumpDirection = jumpDirection.normalized * jumpMaxDistance;
        }
        Vector3 jumpDestination = transform.position + jumpDirection;
        jumpDestination = new Vector3(Mathf.Clamp(jumpDestination.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(jumpDestination.y, bounds.y, bounds.y + bounds.height));

        MakeJump(jumpDestination, Mathf.Abs(jumpDestination.y - transform.position.y) + 10, 0.6f, OnJumpFinished, Ease.OutCubic);
        isJumping = true;
    }
    void OnJumpFinished()
    {
        isJumping = false;
        RumbleCamera();

        VibrateOnCarnivorousMutaeAttack();
    }
    #endregion

    #region Boss start animation
    /// <summary>
    /// Unlocks the UI, applies the post-wake render offset, starts roaming and pushes the current
    /// move, SpawnAttack at first, to the animator.
    /// </summary>
    public void OnEndedBossStartAnimation()
    {
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.canOpenPause = true;
        baseRenderOrderer.offset = layerOffsetAfterWakeUp;

        GUIManager.Instance.canOpenPause = true;

        base.EndedBossStartAnimation();
        StartAttackingPlayer();
        enemyAnimator.SetInteger("curentMovemment", curentMovemment);

        GUIManager.Instance.AllowPanelChange();
    }
    #endregion

    #region Boss death animation
    public void OnEndedBossDieAnimation()
    {
        GUIManager.Instance.canOpenPause = true;
        foreach (var roots in chestRoots)
        {
            roots.DisappearAfterTime();
        }
    }
    #endregion

    #region Boss logic helpers
    public void StartTentaclesAttack()
    {
        foreach (var tentacle in tentacles)
        {
            tentacle.StartTentacleAttack();
        }
    }
    public void StopTentaclesAttack()
    {
        foreach (var tentacle in tentacles)
        {
            tentacle.StopTentacleAttack();
        }
    }
    public void StartTentaclesDeath()
    {
        foreach (var tentacle in tentacles)
        {
            tentacle.StartTentacleDeath();
        }
    }

    /// <summary>
    /// Instantiates a Cutting in the boss room and points it at the player and at this boss, so its
    /// death report and projectile pool key resolve through this instance, then registers it.
    /// </summary>
    public void SpawnCutting(Vector3 position)
    {
        GameObject cutting = Instantiate(cuttingPrefab, position, Quaternion.identity);
        cutting.transform.parent = DungeonManager.Instance.bossRoom.transform;
        cutting.GetComponent<Enemy>().Init(cuttingPrefab.name);
        CuttingBehaviour cuttingBehaviour = cutting.GetComponent<CuttingBehaviour>();
        cuttingBehaviour.enemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
        cuttingBehaviour.StartTargetingPlayer();
        cuttingBehaviour.boss = this;

        OnEnemySpawned(cuttingBehaviour);
    }
    #endregion

    #region Death
    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
        if (newValue <= 0)
        {
        }
    }

    /// <summary>
    /// Slow motion, sound, flash and removal of helpers come first. The animator speed is then
    /// reset before the death trigger, and the camera, player input, roaming, spores and jump are
    /// all stopped.
    /// </summary>
    protected override void OnDeath()
    {
        VibrateOnCarnivorousMutaeDeath();

        GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("bossKilledEffectTimeScale"), Constants.GetFloat("bossKilledEffectDuration"));

        MasterAudio.PlaySound("boss_kill_stinger");
        GUIManager.Instance.Flash(Color.white, 0.25f);
        DestroyAllEnemies();

        enemyAnimator.speed = Constants.GetFloat("enemyAnimatorDefaultSpeed");
        GUIManager.Instance.PreventPanelChange();
        enemyAnimator.SetTrigger("Death");

        HeroMerchant.Instance.canUsePendant = false;
        GUIManager.Instance.canOpenPause = false;
        CameraManager.Instance.SetFollowTarget(transform);
        canMove = false;
        CancelInvoke("OnPositionReached");
        enemy.navAgent.Stop();
        CancelInvoke("ThrowSpores");
        EndJump();
        HeroStatistics.Instance.RegisterCarnivorousMutaeDeath();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();

    GUIManager.Instance.PreventPanelChange();

        float bossDelayAfterDeathTime = 0.25f;


        FadeWhite(0.6f);
        // Half of bossDelayAfterDeathTime later, a boss closer than 150 units to the room centre
        // is pushed out to exactly 150 units along the same line, and items drop from there.
        DOVirtual.DelayedCall(bossDelayAfterDeathTime * 0.5f, () =>
        {
            Vector3 roomCenter = DungeonManager.Instance.bossRoom.transform.position + DungeonManager.Instance.bossRoom.roomCenterYOffset * Vector3.up;
            Vector3 bossPosition = transform.position;
            if (Vector2.Distance(roomCenter, bossPosition) < 150f)
            {
                transform.position = (bossPosition - roomCenter).normalized * 150f + roomCenter;
            }

            enemy.DropItemsOnDeath();


        }, true).SetUpdate(false);


        PlaylistManager.Instance.FadeOutAllMusic(0.5f);

        Platform.Achievements.UnlockAchievement("DEFEAT_FOREST_BOSS");
        // The broom stat is added to only when the equipped weapon set's weapon is named "Broom
        // Spear" and the stat currently equals 1.
        if (HeroMerchant.Instance.heroMerchantInventory.GetWeaponSetWeapon(HeroMerchant.Instance.heroMerchantInventory.GetEquippedWeaponSet()).weaponMaster.name == "Broom Spear" && Platform.Achievements.GetStatValue("BOSSES_KILLED_BROOM") == 1)
        {
            Platform.Achievements.AddToStatValue("BOSSES_KILLED_BROOM", 1);
        }
    }

    /// <summary>
    /// Destroyed helpers compare equal to null in Unity, so entries already killed are skipped.
    /// </summary>
    private void DestroyAllEnemies()
    {
        //To avoid any enemies moving.
        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            EnemyBehaviour enemy = spawnedEnemies[i];
            if (enemy != null)
            {
                Destroy(enemy.gameObject);
            }
        }
    }
    #endregion

    #region Boss StateObserver
    public void SetDamage()
    {
        isDamageEnabled = true;
    }

    public void EndDamage()
    {
        isDamageEnabled = false;
    }
    #endregion

    #region Boss tentacles logic
    public void ActivateAlltentacles()
    {
        foreach (var tentacle in tentacles)
        {
            tentacle.gameObject.SetActive(true);
        }
    }
    #endregion

    #region Support enemies
    /// <summary>
    /// Helpers that arrive after the boss died are destroyed at once; live ones are tracked both
    /// for the spawn cap and as room enemies.
    /// </summary>
    public void OnEnemySpawned(EnemyBehaviour enemyBehabiour)
    {
        if (enemy.enemyStats.isAlive)
        {
            spawnedEnemies.Add(enemyBehabiour);
            DungeonManager.Instance.currentDungeonRoom.roomEnemies.Add(enemyBehabiour.enemy);
        }
        else
        {
            Destroy(enemyBehabiour.gameObject);
        }
    }

    /// <summary>
    /// Removal frees a slot under maxSpawnedEnemies, letting SpawnAttack come back into the cycle.
    /// </summary>
    public void OnEnemyDead(EnemyBehaviour enemy)
    {
       bool removed = spawnedEnemies.Remove(enemy);
    }
    #endregion

    #region Math helpers
    /// <summary>
    /// Returns an offset of length radius in a random direction; callers add the centre.
    /// </summary>
    Vector3 GetRandomCircleBorderPoint(float radius)
    {
        Vector3 pos = Vector3.zero;
        float angle = Random.Range(0, 360);
        pos = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
        pos *= radius;
        return pos;
    }

    /// <summary>
    /// Same random direction, but scaled by a random length from 0 to radius.
    /// </summary>
    Vector3 GetRandomCirclePoint(float radius)
    {
        Vector3 pos = Vector3.zero;
        float angle = Random.Range(0, 360);
        pos = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
        pos *= Random.Range(0f, radius);
        return pos;
    }
    #endregion

    #region Collider 
    /// <summary>
    /// Player contact hurts only inside a damage window while the boss is alive; enemies touched
    /// take the boss's strength unless it is jumping; damage receivers are always hit.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("Player"))
        {
            if (isDamageEnabled)
            {
                if (enemy.enemyStats.isAlive)
                {
                    HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
                }
            }
        }
        else if (collision.collider.CompareTag("HardEnemy") || collision.collider.CompareTag("SoftEnemy"))
        {
            if (!isJumping)
            {
            Enemy enemyScript = collision.collider.GetComponent<Enemy>();
            enemyScript.DealDamageToEnemy(enemy.enemyStats.strength, null, Enemy.EnemyDamageReceivedType.Normal);
            }
        }
        else if (collision.collider.CompareTag("EnemyDamageReceiver"))
        {
            EnemyDamageReceiver enemyDamageReceiver = collision.collider.GetComponent<EnemyDamageReceiver>();
            enemyDamageReceiver.DealDamageToEnemy(enemy.enemyStats.strength, Enemy.EnemyDamageReceivedType.Normal);
        }
    }
    #endregion

    #region Vibrations
    /// <summary>
    /// Each vibration reads its intensity and duration from Constants by name.
    /// </summary>
    public void VibrateOnCarnivorousMutaeAwake()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeAppearVibrationIntensity"), Constants.GetFloat("carnivorousMutaeAppearVibrationDuration"));
    }
    public void VibrateOnCarnivorousMutaeAwakeHit()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeAppearHitVibrationIntensity"), Constants.GetFloat("carnivorousMutaeAppearHitVibrationDuration"));
    }

    public void VibrateOnCarnivorousMutaeDeath()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeDeathVibrationIntensity"), Constants.GetFloat("carnivorousMutaeDeathVibrationDuration"));
    }

    public void VibrateOnCarnivorousMutaeAttack()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeAttackVibrationIntensity"), Constants.GetFloat("carnivorousMutaeAttackVibrationDuration"));
    }
    #endregion

}
