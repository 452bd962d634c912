/*
 * Runs a corrupted fruit-tree mini-boss that rises out of the ground and then alternates between
 * two attacks. In the shake attack, the tree fires waves of leaf projectiles with the odd acid
 * puddle. In the root attack, the tree hides while the flowers of a separate root object lob acid
 * puddles. ChooseAndApplyAction runs each tick and does nothing while growing is set. Otherwise,
 * while not hidden, it counts attacklapse down and picks an attack, then advances whichever attack
 * flag is set. The flags hidden, growing, shaking and executingRootAttack are the shared state
 * between the per-tick logic and the public methods such as GrowingFinished, QuitRootAttack and
 * ShootProjectileFromRootFlowers, which nothing in this class calls. Hero damage and death events
 * drive a perfect-run achievement and the boss health bar.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;

public class FruitTreeBehaviour_Corrupted : EnemyBehaviour {
    [Header ("leaf particle system")]
	public ParticleSystem leafParticleSystem;
	public ParticleSystem initialBurstParticleSystem_1;
	public ParticleSystem initialBurstParticleSystem_2;

    /// <summary>
    /// Animator parameter names, which must match the parameters on the tree's Animator controller.
    /// </summary>
    const string GROWING_TRIG_KEY = "Growing";
    const string HIDE_TRIG_KEY = "Hide";
    const string SHAKING_BOOL_KEY = "Shaking";
    const string ROOT_ATTACK_INITIALIZED_TRIGG_KEY = "RootAttackInitialized";

    [Header ("FruitTree")]

	public float baseAttackLapse = 2f;
	/// <summary>
	/// Init moves the tree down by this much, and InitializeRootAttack uses its negation (+30) as
	/// the root's local Y.
	/// </summary>
	private int positionYOffset = -30;
	public float acidPuddleLifeTime = 5f;
    /// <summary>
    /// During a root attack the tree hides when the root is closer than this (25 by default) and
    /// grows back when it is farther.
    /// </summary>
    public float distanceToHideOrShow = 25;

    /// <summary>
    /// Room bounds, read once in Init, that random puddle targets are drawn from.
    /// </summary>
    private Rect dungeonRoomFloor;
    /// <summary>
    /// Countdown to the next attack, reset to baseAttackLapse; it only decreases while the enemy
    /// state is not Attacking.
    /// </summary>
    private float attacklapse;

    /// <summary>
    /// hidden is set while the tree is underground for a root attack; growing blocks all attack
    /// logic until GrowingFinished clears it.
    /// </summary>
    private bool hidden;
    private bool growing;

    [Header ("Projectile thingies")]

	public GameObject projectilePrefab;
	public GameObject acidProjectilePrefab;

	/// <summary>
	/// Pool key; the same string must be used to create and fetch, e.g. enemy "TreeA" and prefab
	/// "Leaf" give "TreeA_Leaf".
	/// </summary>
	private string projectilePooledName
	{
		get
		{
			return (enemy.name + "_" + projectilePrefab.name);
		}
	}
	private string acidProjectilePooledName
	{
		get
		{
			return (enemy.name + "_" + acidProjectilePrefab.name);
		}
	}

	// Normal attack variables
	public float maxTimeBetweenShots;                   // Time between shots
	public float minTimeBetweenShots;                   // Time between shots	
	/// <summary>
	/// Added to the tree's Y for leaf spawns and for random puddle spawn points.
	/// </summary>
	public float projectileYSpawnOffset;                // We have to take into account the polar perspective
	public int projectileYRandomOffset;                 // The start spawn point can be random on the Y axis
	public float projectileXRandomSpawnOffset;          // The start spawn point can be random on the X axis
	/// <summary>
	/// Each wave fires up to this many shots, and only the shot that brings shotsCount to maxShots
	/// is aimed at the player.
	/// </summary>
	public int maxShots;                                // Shots per wave

    private bool shaking;
    private float timeUntilNextShot;
    /// <summary>
    /// Shots fired in the current wave, set back to 0 at each new wave.
    /// </summary>
    private int shotsCount;


    // Wave attack variables
    [Header ("Waves variables")]

    public float maxTimeBetweenWaves; // Time between waves
    public float minTimeBetweenWaves;
    /// <summary>
    /// Quitting needs currentWaves to exceed this, so maxWaves 2 gives three waves.
    /// </summary>
    public int maxWaves;  // Number of waves

    /// <summary>
    /// Cleared by the first hero damage after Init; OnDeath unlocks the achievement only if it is
    /// still true.
    /// </summary>
    private bool perfectMiniBoss = true;

    private float timeUntilNextWave;
   
   
    private int currentWaves;  // Current wave


    /// <summary>
    /// Root object shown during a root attack; its growing and hiding flags pause the flower shot
    /// timer.
    /// </summary>
    public FruitTreeRoot_Corrupted myRoot;

   

    /// <summary>
    /// Delay range between flower shots, rolled again at root attack start and after each flower
    /// shot.
    /// </summary>
    public float minTimeBetweenRootShots;
    public float maxTimeBetweenRootShots;

    /// <summary>
    /// Inset from the room edges for random puddle targets, e.g. x bounds 0..200 with offset 20
    /// give 20..180.
    /// </summary>
    public int projectileWallOffset;

    private float timeUntilNextRootShot;
    private bool executingRootAttack;
    private bool lastAttackWasRootAttack;

    /// <summary>
    /// After two shake attacks in a row the next attack is always a root attack.
    /// </summary>
    int shakeAttacksInARow = 0;

    /// <summary>
    /// rootShooting blocks a new flower shot until ShootProjectileFromRootFlowers clears it;
    /// flowerThatIsShooting is the flower SpawnAreaAttack(fromRoot) spawns at.
    /// </summary>
    bool rootShooting = false;
    int flowerThatIsShooting = 0;

    [Header ("Root shoot positions")]

    public FruitTreeRootFlower[] flowers;

    /// <summary>
    /// Kept so OnDeath can stop the sound if it is still playing.
    /// </summary>
    DarkTonic.MasterAudio.PlaySoundResult growSoundResult;
    DarkTonic.MasterAudio.PlaySoundResult attackSoundResult;

    /// <summary>
    /// Any damage to the hero ends the perfect run, whichever enemy dealt it, so one call is enough
    /// and it unsubscribes.
    /// </summary>
    private void OnHeroDamaged(float damage, Enemy enemy)
    {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        perfectMiniBoss = false;
    }

    private void OnHeroDie()
    {
        HeroMerchant.OnDie -= OnHeroDie;
        HUDManager.Instance.DisableBossHealthBar();
    }

    /// <summary>
    /// Resets all attack state and starts in growing, so no attack happens until GrowingFinished
    /// runs.
    /// </summary>
    public override void Init()
	{
        base.Init();
        shakeAttacksInARow = 0;
		attackPushBackwardsForce = 50;
        dungeonRoomFloor = enemy.enemyRoom.GetRoomBounds();
        hidden = false;
        growing = true;
        attacklapse = baseAttackLapse;
        executingRootAttack = false;
        shaking = false;
        // Sinks the tree by positionYOffset; repeated calls shift it again each time.
        this.transform.position = new Vector2(transform.position.x, transform.position.y + positionYOffset);
        rootShooting = false;
        flowerThatIsShooting = 0;
        enemy.IsMiniBoss = true;
        perfectMiniBoss = true;

        HeroMerchant.OnDealedDamage += OnHeroDamaged;
        HeroMerchant.OnDie += OnHeroDie;

    }

    /// <summary>
    /// Creates the pools (5 leaves, 3 acid puddles) that ShootProjectile and SpawnAreaAttack fetch
    /// from, then shows and fills the boss health bar.
    /// </summary>
    public override void StartTargetingPlayer()
    {
        base.StartTargetingPlayer();
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 5, false);
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(acidProjectilePooledName, acidProjectilePrefab.gameObject, 3, false);

        // Removed again in OnDeath.
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar; ;

        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);

        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture,2,true,true,true);
       
    }

	public override void ChooseAndApplyAction()
	{
        if (!growing)
        {

            if (!hidden)
            {
                // AttackPlayer switches to Attacking, which freezes this countdown until
                // QuitAttackState restores Idle.
                if (attacklapse <= 0)
                {
                    attacklapse = baseAttackLapse;
                    AttackPlayer();
                    // Random.value above 0.7 gives about a 30% chance of a root attack, and it is
                    // forced once two shakes ran in a row.
                    if (UnityEngine.Random.value > 0.7f || shakeAttacksInARow >= 2)
                    {
                        InitializeRootAttack();
                        shakeAttacksInARow = 0;
                    }
                    else
                    {
                        InitializeShakeAttack();
                        shakeAttacksInARow++;
                    }
                }
                else if (enemyState != EnemyState.Attacking)
                    attacklapse -= Time.deltaTime;
            }


            // Runs every tick, even while hidden, so an attack keeps advancing underground.
            if (shaking)
                ExecuteShakeAttack();

            else if (executingRootAttack)
            { 
                ExecuteRootAttack();
                // The tree regrows once the root is farther than distanceToHideOrShow and hides
                // again when it comes back within range.
                if (Vector2.Distance(myRoot.gameObject.transform.position, this.transform.position) > distanceToHideOrShow && hidden)
                {
                    hidden = false;
                    growing = true;
                    enemyAnimator.SetTrigger(GROWING_TRIG_KEY);
                }
                else if (Vector2.Distance(myRoot.gameObject.transform.position, this.transform.position) < distanceToHideOrShow && !hidden)
                {
                    hidden = true;
                    enemyAnimator.SetTrigger(HIDE_TRIG_KEY);
                }
            }
        }
           
    }

    /// <summary>
    /// Cancels whichever attack is running and sets growing, so ChooseAndApplyAction stays idle
    /// until GrowingFinished runs again.
    /// </summary>
    public override void OnPlayerLeaveRoom()
    {
        if (shaking)
            QuitShakeAttack();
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

    /// <summary>
    /// Entering the room resets to Idle with a full attack delay and no pending flower shot.
    /// </summary>
    public override void EnemyRoom_OnRoomEnter()
    {
        enemyState = EnemyState.Idle;
        base.EnemyRoom_OnRoomEnter();
        attacklapse = baseAttackLapse;
        rootShooting = false;
    }

    /// <summary>
    /// Only marks the state; the attack itself is chosen and started in ChooseAndApplyAction.
    /// </summary>
    public override void AttackPlayer()
	{
        enemyState = EnemyState.Attacking;
    }

    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Player"))
        {
            // Damage is dealt only while the tree is alive, but the zero push force is applied
            // either way.
            if (enemy.enemyStats.isAlive)
				HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            other.gameObject.GetComponent<HeroMerchantController>().AddForce(Vector2.zero);
        }

    }

    public void SetAttackState()
    {
        enemyState = EnemyState.Attacking;
    }

    /// <summary>
    /// Returns to Idle so the attack countdown restarts from baseAttackLapse.
    /// </summary>
    public void QuitAttackState()
    {
        attacklapse = baseAttackLapse;
        enemyState = EnemyState.Idle;
        attacklapse = baseAttackLapse;
    }
    /// <summary>
    /// Hides the welcome scroll and the boss bar whenever the tree object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0f);
        HUDManager.Instance.DisableBossHealthBarAndName();
    }
    /// <summary>
    /// Places the root, rolls the first flower shot delay and hides the tree; the root is only
    /// activated later by TimeToSpawnRootIfRootAttack.
    /// </summary>
    private void InitializeRootAttack()
    {
        myRoot.transform.localPosition = new Vector3(0, -positionYOffset, myRoot.transform.localPosition.z);
        timeUntilNextRootShot = UnityEngine.Random.Range(minTimeBetweenRootShots, maxTimeBetweenRootShots);
        hidden = true;
        executingRootAttack = true;
        enemyAnimator.SetTrigger(HIDE_TRIG_KEY);
    }
    private void ExecuteRootAttack()
    {
        // The shot timer runs only while the root is neither growing nor hiding.
        if (executingRootAttack && !myRoot.growing && !myRoot.hiding) { 

            timeUntilNextRootShot -= Time.deltaTime;
            if (timeUntilNextRootShot < 0 && !rootShooting)
            {
                rootShooting = true;
                // The integer Random.Range excludes its max, so 3 flowers give 0, 1 or 2; flowers
                // must not be empty.
                flowerThatIsShooting = Mathf.FloorToInt(UnityEngine.Random.Range(0, flowers.Length));
                flowers[flowerThatIsShooting].Shoot();
            }
        }
    }
    /// <summary>
    /// Ends the root attack: the tree regrows if hidden, its BoxCollider2D is enabled again and the
    /// attack countdown restarts.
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
        rootShooting = false;
        QuitAttackState();
    }
    /// <summary>
    /// Starts leaf particles and the shake animation and rolls the first shot and wave delays.
    /// </summary>
    private void InitializeShakeAttack()
    {
        MasterAudio.PlaySound("fruittree_shake_idle");

        leafParticleSystem.Play();
        timeUntilNextWave = GetTimeUntilNextWave();
        shaking = true;
        timeUntilNextShot = GetTimeUntilNextShot();      
        shotsCount = 0;
        enemyAnimator.SetBool(SHAKING_BOOL_KEY, true);
    }

    private void ExecuteShakeAttack()
    {
        // The wave timer starts once shotsCount reaches maxShots - 1, e.g. after shot 4 of 5,
        // while the last shot may still fire.
        if (shotsCount >= maxShots - 1) // La wave ha aconseguit el número de trets màxim. Resetegem el shotsCount.
        {
            timeUntilNextWave -= Time.deltaTime;
            if (timeUntilNextWave <= 0)
            {
                currentWaves += 1;
                // With maxWaves 2, counts 1 and 2 start new waves and count 3 quits.
                if (currentWaves > maxWaves)  // Hem completat el número de waves
                {
                    QuitShakeAttack();
                    return;
                }
                timeUntilNextWave = GetTimeUntilNextWave(); // Automatically starts the new wave after timeToNextWave (in secondsd passed)
                // If the wave timer ran out before the last shot, that wave's last (aimed) shot is
                // skipped.
                shotsCount = 0;
            }
        }

        timeUntilNextShot -= Time.deltaTime;
        // No arribem als shots màxims per wave i ja estem llestos per el següent shot.
        if (timeUntilNextShot <= 0 && shotsCount < maxShots)
        {
            timeUntilNextShot = GetTimeUntilNextShot();

            // Counted before shooting, so the final shot sees shotsCount == maxShots in
            // ShootProjectile.
            shotsCount += 1;

            // Shoot

            // 10% of the time it will drop an area effect at a random position in the room
            if (UnityEngine.Random.value > 0.9f)
                SpawnAreaAttack();
            else
                ShootProjectile();
        }
    }

    /// <summary>
    /// Resets currentWaves so the next shake attack starts from wave 0.
    /// </summary>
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
        GameObject spawnedWindProjectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);
        spawnedWindProjectile.transform.SetParent(null);
		GameManager.Instance.MoveGameObjectToDungeon (spawnedWindProjectile);
        // Tree at (100,50) with X offset 20, Y offset 10 and Y random 8 spawns at x in 80..120 and
        // y in 60..68.
        spawnedWindProjectile.transform.position = new Vector3(transform.position.x + ((UnityEngine.Random.value * (projectileXRandomSpawnOffset))) * (UnityEngine.Random.value > 0.5f ? 1 : -1), transform.position.y + projectileYSpawnOffset + (projectileYRandomOffset * UnityEngine.Random.value), transform.position.z);
        spawnedWindProjectile.transform.rotation = Quaternion.identity;
        spawnedWindProjectile.transform.localScale = transform.localScale;
        var projectileScript = spawnedWindProjectile.GetComponent<FruitTreeProjectile>();

        projectileScript.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        projectileScript.projectileOwner = this.gameObject;
        // Passing false aims at the player, which happens only when this is the wave's last shot.
        projectileScript.SetDirection (shotsCount != maxShots); //FALSE if it's the final shot and therefore pointed directly towards the player
        projectileScript.StartMove();
    }

    private float GetTimeUntilNextShot()
    {
        return UnityEngine.Random.Range(minTimeBetweenShots, maxTimeBetweenShots);
    }

    private float GetTimeUntilNextWave()
    {
        return UnityEngine.Random.Range(minTimeBetweenWaves, maxTimeBetweenWaves);
    }

    /// <summary>
    /// fromRoot spawns at the active flower, otherwise near the tree. random chooses a target
    /// anywhere in the inset room, otherwise within 10 units of the hero.
    /// </summary>
    public void SpawnAreaAttack(bool fromRoot = false, bool random = true)
    {
        GameObject spawnedGameObject = DungeonManager.Instance.poolManager.GetObject(acidProjectilePooledName, true);
        DarkTonic.MasterAudio.MasterAudio.PlaySound("fruittree_shoot_corrupted");
        if (UnityEngine.Random.value > 0.5f)
            spawnedGameObject.GetComponentInChildren<SpriteRenderer>().flipX = true;
        else
            spawnedGameObject.GetComponentInChildren<SpriteRenderer>().flipX = false;
        if (fromRoot)
            spawnedGameObject.transform.position = flowers[flowerThatIsShooting].transform.position;
        else
        {
            Vector2 point = GetProyectileSpawnPosition();
            point.y = point.y + projectileYSpawnOffset;
            spawnedGameObject.transform.position = point;
        }
        spawnedGameObject.transform.parent = null;
        spawnedGameObject.transform.rotation = Quaternion.identity;
		GameManager.Instance.MoveGameObjectToDungeon (spawnedGameObject);

        AreaEffect areaEffectScript = spawnedGameObject.GetComponent<AreaEffect>();
        areaEffectScript.lifetime = acidPuddleLifeTime;
        areaEffectScript.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        if (!random)
            areaEffectScript.target = heroMerchantTransform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 10;
        else
            areaEffectScript.target = new Vector2(UnityEngine.Random.Range(dungeonRoomFloor.xMin + projectileWallOffset, dungeonRoomFloor.xMax - projectileWallOffset), UnityEngine.Random.Range(dungeonRoomFloor.yMin + projectileWallOffset, dungeonRoomFloor.yMax - projectileWallOffset));
        areaEffectScript.enemyToAdvise = this;
        // Ends parented to the room after being moved to the dungeon.
        areaEffectScript.transform.parent = enemy.enemyRoom.transform;
        areaEffectScript.Spawn();
	}

	/// <summary>
	/// Makes the tree vulnerable when called while growing, and invincible when called in any other
	/// state, e.g. after a hide.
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

    /// <summary>
    /// Activates the root only if a root attack is in progress.
    /// </summary>
    public void TimeToSpawnRootIfRootAttack()
    {
        if (executingRootAttack)
            myRoot.gameObject.SetActive(true);
    }

    public void InitialParticleShake()
    {
        initialBurstParticleSystem_1.Play();
        initialBurstParticleSystem_2.Play();
    }
    public void ShootProjectileFromRootFlowers()
    {
        // 80% of flower puddles go to a random room point, 20% near the hero. Clearing
        // rootShooting lets ExecuteRootAttack fire again after the new delay.
        SpawnAreaAttack(true, UnityEngine.Random.value < 0.8f);
        timeUntilNextRootShot = UnityEngine.Random.Range(minTimeBetweenRootShots, maxTimeBetweenRootShots);
        rootShooting = false;
    }


    public void PlayGrowSound()
    {
        growSoundResult = MasterAudio.PlaySound ("forest_dungeon_bladetreesprout_grow");
	}

	public void PlayAttackSound()
    {
    }

    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    /// <summary>
    /// Ends any running attack, drops the health bar hook, stops a playing grow sound, records the
    /// kill and unlocks the achievement if the hero took no damage.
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
        enemy.enemyStats.OnHealthChanged -= UpdateBossHealthBar;
        if (growSoundResult != null) growSoundResult.ActingVariation.Stop(stopAllSoundsOfTransform: false, okIfNotPlaying: false);
        if (attackSoundResult != null) attackSoundResult.ActingVariation.Stop(stopAllSoundsOfTransform: false, okIfNotPlaying: false);


        base.OnDeath();
        HeroStatistics.Instance.RegisterCorruptedFruitTreeDeath();
        if(perfectMiniBoss) EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("MAVU_TREE_PERFECT");
        HUDManager.Instance.DisableBossHealthBar();
    }
}
