/*
 * Runs a mini-boss tree that switches between two attacks. The shake attack fires pooled
 * FruitTreeProjectile objects in timed waves. In the root attack the tree hides while its
 * FruitTreeRoot rolls across the room. ChooseAndApplyAction is the per-tick driver: it waits out
 * attacklapse, starts an attack, then either advances the shake waves or hides and regrows the
 * tree as the root moves away and back. The flags hidden, growing, shaking and executingRootAttack
 * are shared with the callback methods and with FruitTreeRoot, which ends its attack by calling
 * QuitRootAttack.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Platforms;
using JetBrains.Annotations;
using UnityEngine;

public class FruitTreeBehaviour : EnemyBehaviour
{
    private const string GROWING_TRIG_KEY = "Growing";
    private const string HIDE_TRIG_KEY = "Hide";
    private const string SHAKING_BOOL_KEY = "Shaking";
    private const string ROOT_ATTACK_INITIALIZED_TRIGG_KEY = "RootAttackInitialized";

    [Header("leaf particle system")]
    public ParticleSystem leafParticleSystem;

    public ParticleSystem initialBurstParticleSystem_1;
    public ParticleSystem initialBurstParticleSystem_2;
    
    [Header("FruitTree")]
    public float baseAttackLapse = 2f;

    /// <summary>
    /// Init adds this to the spawn height, so the tree sits 30 units below where it was placed.
    /// InitializeRootAttack cancels the drop for the root.
    /// </summary>
    private int positionYOffset = -30;
    public float distanceToHideOrShow = 25;

    private Rect dungeonRoomFloor;

    private float attacklapse;

    private bool hidden;
    private bool growing;

    private int rootAttackCounter;
    private int shakeAttackCounter;

    #region ProjectileSettings

    [Header("Projectile thingies")]
    public GameObject projectilePrefab;

    public int projectileYSpawnOffset;
    public int projectileYRandomOffset;
    public float projectileXRandomSpawnOffset;
    public float maxTimeBetweenShots;
    public float minTimeBetweenShots;
    public int maxShots;

    /// <summary>
    /// The pool key joins the enemy's name with the prefab's name, so trees with different names
    /// fill separate pools. The same string creates the pool and draws from it.
    /// </summary>
    private string projectilePooledName => enemy.name + "_" + projectilePrefab.name;

    #endregion

    #region WavesSettings

    [Header("Waves variables")]
    public float maxTimeBetweenWaves;

    public float minTimeBetweenWaves;
    public int maxWaves;

    private float timeUntilNextShot;

    private int shotsCount;

    private float timeUntilNextWave;

    private int currentWaves;

    private bool shaking;

    #endregion

    #region RootAttackVariables

    public FruitTreeRoot myRoot;

    private bool executingRootAttack;

    private bool lastAttackWasRootAttack;

    /// <summary>
    /// Starts true in Init and is cleared by the first hero-damage event. OnDeath unlocks the
    /// achievement only while it is still true.
    /// </summary>
    private bool perfectMiniBoss;

    #endregion

    #region Sounds

    private PlaySoundResult growSoundResult;
    private PlaySoundResult attackSoundResult;

    #endregion

    #region Callbacks

    /// <summary>
    /// Unsubscribes itself, so only the first hit the hero takes after Init is handled.
    /// </summary>
    private void OnHeroDamaged(float damage, Enemy enemy)
    {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        perfectMiniBoss = false;
    }

    /// <summary>
    /// Handles hero death once: it unsubscribes and hides the boss health bar.
    /// </summary>
    private void OnHeroDie()
    {
        HeroMerchant.OnDie -= OnHeroDie;
        HUDManager.Instance.DisableBossHealthBar();
    }

    #endregion

    public override void Init()
    {
        base.Init();
        attackPushBackwardsForce = 50f;
        dungeonRoomFloor = enemy.enemyRoom.GetRoomBounds();
        hidden = false;
        growing = true;
        attacklapse = baseAttackLapse;
        executingRootAttack = false;
        shaking = false;
        transform.position = new Vector2(transform.position.x, transform.position.y + positionYOffset);
        enemy.IsMiniBoss = true;
        perfectMiniBoss = true;
        // These subscriptions are removed by the handlers themselves; the damage one is also
        // removed in OnDeath.
        HeroMerchant.OnDealedDamage += OnHeroDamaged;
        HeroMerchant.OnDie += OnHeroDie;
    }

    public override void StartTargetingPlayer()
    {
        base.StartTargetingPlayer();

        // The pool must exist before the first shake attack, because ShootProjectile draws every
        // projectile from it by projectilePooledName.
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab);
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, 2);
    }

    /// <summary>
    /// Does nothing while growing. Otherwise, while the tree is visible, attacklapse counts down
    /// between attacks. Each time it reaches zero one attack starts and the timer resets to
    /// baseAttackLapse. Whether or not the tree is hidden, the running attack is advanced each
    /// tick.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        if (!growing)
        {
            if (!hidden)
            {
                if (attacklapse <= 0)
                {
                    attacklapse = baseAttackLapse;
                    AttackPlayer();
                    // About 30% of picks favour the root attack and 70% the shake attack.
                    if (Random.value > 0.7f)
                    {
                        shakeAttackCounter = 0;
                        rootAttackCounter++;
                        // The counters cap streaks. After two root picks in a row, each further
                        // root pick becomes a shake attack until a shake pick resets
                        // rootAttackCounter, and the same holds the other way round. Example:
                        // three root picks give counter values 1, 2, 3, so the third runs
                        // InitializeShakeAttack.
                        if (rootAttackCounter < 3)
                        {
                            InitializeRootAttack();
                        }
                        else
                        {
                            InitializeShakeAttack();
                        }
                    }
                    else
                    {
                        rootAttackCounter = 0;
                        shakeAttackCounter++;
                        if (shakeAttackCounter < 3)
                        {
                            InitializeShakeAttack();
                        }
                        else
                        {
                            InitializeRootAttack();
                        }
                    }
                }
                else
                {
                    // The cooldown is frozen while an attack runs. It resumes only after
                    // QuitAttackState sets the state back to Idle.
                    if (enemyState != EnemyState.Attacking)
                    {
                        attacklapse -= Time.deltaTime;
                    }
                }
            }

            if (shaking)
            {
                ExecuteShakeAttack();
            }
            else if (executingRootAttack)
            {
                // During the root attack the tree reappears once the root is more than
                // distanceToHideOrShow away, and hides again when the root rolls back within that
                // distance. Regrowing sets growing, which blocks this whole method until
                // GrowingFinished clears it.
                if (Vector2.Distance(myRoot.gameObject.transform.position, transform.position) >
                    distanceToHideOrShow && hidden)
                {
                    hidden = false;
                    growing = true;
                    enemyAnimator.SetTrigger(GROWING_TRIG_KEY);
                }
                else if (Vector2.Distance(myRoot.gameObject.transform.position, transform.position) <
                         distanceToHideOrShow && !hidden)
                {
                    hidden = true;
                    enemyAnimator.SetTrigger(HIDE_TRIG_KEY);
                }
            }
        }
    }

    /// <summary>
    /// Cancels whichever attack is running and leaves the tree in the growing state, so on the next
    /// visit it must regrow before any attack can be chosen.
    /// </summary>
    public override void OnPlayerLeaveRoom()
    {
        if (shaking)
        {
            QuitShakeAttack();
        }
        else if (executingRootAttack)
        {
            myRoot.StopAttack();
            QuitAttackState();
            myRoot.gameObject.SetActive(false);
            executingRootAttack = false;
        }

        hidden = false;
        growing = true;

        base.OnPlayerLeaveRoom();
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        // Idle is set before the base call and the cooldown is reset after it, so every new visit
        // begins with a full baseAttackLapse wait.
        enemyState = EnemyState.Idle;
        base.EnemyRoom_OnRoomEnter();
        attacklapse = baseAttackLapse;
    }

    /// <summary>
    /// Only marks the attacking state. The actual attack is started by InitializeRootAttack or
    /// InitializeShakeAttack right after this call.
    /// </summary>
    public override void AttackPlayer()
    {
        enemyState = EnemyState.Attacking;
    }

    /// <summary>
    /// Called by projectiles and by the root on contact with a Player or Shield tag. Damage is
    /// dealt only while this enemy is alive, but the force call runs for any Player-tagged
    /// collider.
    /// </summary>
    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Player"))
        {
            if (enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name,
                    HeroMerchant.DamageType.Normal, enemy);
            }

            other.gameObject.GetComponent<HeroMerchantController>().AddForce(Vector2.zero);
        }
    }

    #region RootAttack

    public void SetAttackState()
    {
        enemyState = EnemyState.Attacking;
    }
    
    /// <summary>
    /// Ends any attack by resetting the cooldown and returning to Idle, so ChooseAndApplyAction can
    /// count down again.
    /// </summary>
    public void QuitAttackState()
    {
        attacklapse = baseAttackLapse;
        enemyState = EnemyState.Idle;
        attacklapse = baseAttackLapse;
    }

    /// <summary>
    /// Unity calls this on destruction. It hides the boss HUD, stops the "miniboss" audio bus and
    /// hides the welcome scroll.
    /// </summary>
    public void OnDestroy()
    {
        HUDManager.Instance.DisableBossHealthBar();
        MasterAudio.StopBus("miniboss");
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0);
        HUDManager.Instance.DisableBossHealthBarAndName();
    }

    private void InitializeRootAttack()
    {
        // Places the root at local y +30, cancelling the 30-unit drop from Init so the root starts
        // at the tree's placed height (for an unscaled tree). The root becomes active later, in
        // TimeToSpawnRootIfRootAttack.
        myRoot.transform.localPosition = new Vector3(0, -positionYOffset, myRoot.transform.localPosition.z);
        hidden = true;
        executingRootAttack = true;
        enemyAnimator.SetTrigger(HIDE_TRIG_KEY);
    }

    /// <summary>
    /// Called by FruitTreeRoot.HideComplete once the root has hidden. It regrows the tree only if
    /// it is still hidden, then re-enables its box collider.
    /// </summary>
    public void QuitRootAttack()
    {
        if (hidden)
        {
            enemyAnimator.SetTrigger(GROWING_TRIG_KEY);
        }

        hidden = false;
        executingRootAttack = false;
        GetComponent<BoxCollider2D>().enabled = true;
        QuitAttackState();
    }

    #endregion

    #region ShakeAttack

    private void InitializeShakeAttack()
    {
        MasterAudio.PlaySound("fruittree_shake_idle");
        leafParticleSystem.Play();
        timeUntilNextWave = GetTimeUntilNextWave();
        shaking = true;
        // The extra 0.5 s delays the first shot of the attack. shotsCount and the wave timer are
        // reset here; currentWaves is reset in QuitShakeAttack.
        timeUntilNextShot = GetTimeUntilNextShot() + 0.5f;
        shotsCount = 0;
        enemyAnimator.SetBool(SHAKING_BOOL_KEY, true);
    }

    /// <summary>
    /// Fires up to maxShots per wave. When shotsCount reaches maxShots - 1 the wave timer starts
    /// counting. When it runs out, shotsCount is reset for a new wave, and the attack ends once
    /// currentWaves exceeds maxWaves. Example: maxWaves = 2 gives three waves, since currentWaves
    /// goes 1, 2, then 3 &gt; 2 quits.
    /// </summary>
    private void ExecuteShakeAttack()
    {
        if (shotsCount >= maxShots - 1)
        {
            timeUntilNextWave -= Time.deltaTime;
            if (timeUntilNextWave <= 0)
            {
                currentWaves++;
                if (currentWaves > maxWaves)
                {
                    QuitShakeAttack();
                    return;
                }

                timeUntilNextWave = GetTimeUntilNextWave();
                shotsCount = 0;
            }
        }

        timeUntilNextShot -= Time.deltaTime;
        if (timeUntilNextShot <= 0 && shotsCount < maxShots)
        {
            timeUntilNextShot = GetTimeUntilNextShot();
            shotsCount++;
            ShootProjectile();
        }
    }

    private void QuitShakeAttack()
    {
        leafParticleSystem.Stop();
        shaking = false;
        enemyAnimator.SetBool(SHAKING_BOOL_KEY, false);
        currentWaves = 0;
        QuitAttackState();
    }

    private void ShootProjectile()
    {
        GameObject obj = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
        obj.transform.SetParent(null);
        GameManager.Instance.MoveGameObjectToDungeon(obj);
        // The X offset has a random size up to projectileXRandomSpawnOffset and a random sign. The
        // Y offset is projectileYSpawnOffset plus up to projectileYRandomOffset. Example: with an
        // X offset of 20, spawn x lies within 20 units either side of the tree.
        obj.transform.position = new Vector3(transform.position.x + Random.value * projectileXRandomSpawnOffset * (
                Random.value > 0.5f
                    ? -1
                    : 1),
            transform.position.y + projectileYSpawnOffset + projectileYRandomOffset * Random.value,
            transform.position.z);
        obj.transform.rotation = Quaternion.identity;
        obj.transform.localScale = transform.localScale;
        FruitTreeProjectile rock = obj.GetComponent<FruitTreeProjectile>();
        // The projectile calls this callback after its crash delay to return itself to the pool.
        rock.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        rock.projectileOwner = gameObject;
        // shotsCount was already incremented, so only the last shot of a wave (shotsCount ==
        // maxShots) tries to aim at the hero. With maxShots = 3, shots one and two go in random
        // directions and shot three is aimed.
        rock.SetDirection(shotsCount != maxShots);
        rock.StartMove();
    }

    private float GetTimeUntilNextShot()
    {
        return Random.Range(minTimeBetweenShots, maxTimeBetweenShots);
    }

    private float GetTimeUntilNextWave()
    {
        return Random.Range(minTimeBetweenWaves, maxTimeBetweenWaves);
    }

    #endregion

    #region Animationa

    /// <summary>
    /// On the first call after growing was set, it calls SetVencible and clears growing. Any other
    /// call runs SetInvencible. Both burst particle systems stop in either case.
    /// </summary>
    public void GrowingFinished()
    {
        initialBurstParticleSystem_1.Stop();
        initialBurstParticleSystem_2.Stop();
        
        if (growing)
        {
            SetVencible();
            growing = false;
        }
        else
        {
            SetInvencible();
        }
    }

    public void TimeToSpawnRootIfRootAttack()
    {
        // The root is activated only during a root attack. Activation runs FruitTreeRoot.OnEnable,
        // which resets its attack timer.
        if (executingRootAttack)
        {
            myRoot.gameObject.SetActive(true);
        }
    }

    public void InitialParticleShake()
    {
        initialBurstParticleSystem_1.Play();
        initialBurstParticleSystem_2.Play();
    }

    public void PlayGrowSound()
    {
    }

    public void PlayAttackSound()
    {
    }

    #endregion

    #region HUD

    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    #endregion

    /// <summary>
    /// Ends any running attack before base.OnDeath. The health-bar unsubscription and the
    /// achievement check run after it.
    /// </summary>
    protected override void OnDeath()
    {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;

        if (executingRootAttack)
        {
            myRoot.StopAttack();
            QuitAttackState();
        }
        else if (shaking)
        {
            QuitShakeAttack();
        }

        if (growSoundResult != null)
        {
            growSoundResult.ActingVariation.Stop();
        }

        if (attackSoundResult != null)
        {
            attackSoundResult.ActingVariation.Stop();
        }

        base.OnDeath();
        enemy.enemyStats.OnHealthChanged -= UpdateBossHealthBar;
        
        // Still true only if the hero took no damage since Init.
        if (perfectMiniBoss)
        {
            Platform.Achievements.UnlockAchievement("MAVU_TREE_PERFECT");
        }
        
        HeroStatistics.Instance.RegisterFruitTreeDeath();
        HUDManager.Instance.DisableBossHealthBar();
    }

    #region Vibrations

    public void DoFruitThrowAttackVibrationFromAnimation()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(
            Constants.GetFloat("fruitShakeAttackVibrationIntensity"),
            Constants.GetFloat("fruitShakeAttackVibrationDuration"));
    }

    #endregion
}
