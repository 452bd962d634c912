/*
 * Runs the first phase of a 2D boss fight in Unity. StartTargetingPlayer wires up the health bar,
 * the obstacle pool, the wave objects and the room bounds, then starts a loop. In that loop
 * FinishAttack schedules StartAttack, and StartAttack picks a jump, teleport or tentacle attack.
 * Meanwhile ChooseAndApplyAction smashes, jumps or chases depending on the hero's distance.
 * Several public methods with no callers here are called from outside this class to advance each
 * attack step. The smashing and jumpingOutsideAttack flags hold back new actions until the
 * matching finish method clears them.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class WandererBossPhaseOneBehaviour : BossBehaviour
{
    [Header("General Attack")]
    public float timeBetweenAttacks;
    /// <summary>
    /// Room rectangle used to clamp teleport, jump and obstacle targets; it is replaced by the
    /// current room's bounds in StartTargetingPlayer.
    /// </summary>
    public Rect bounds;

    [Header("Ground Smash")]
    public int maxSuccessiveTeleportAttacks = 3;
    public float groundSmashRadius;
    public ParticleSystem groundSmashEffect;

    [Header("Disappear/Appear")]
    public float teleportRepetitions;
    public float timeToAppear;
    public float minDistanceFromWill;
    public float maxDistanceFromWill;
    /// <summary>
    /// Counts disappearances within the current teleport attack; StartTeleportAttack resets it to 0
    /// once it reaches teleportRepetitions.
    /// </summary>
    float teleportsDone;

    [Header("Tentacles")]
    public WandererTentaclesController wandererTentaclesController;
    public int tentacleRepetitions = 4;
    public float timeBetweenRepetitions = 1.3f;
    public float timeTentaclesAttacking;
    public float tentaclesDistance;
    public int maxSuccessiveTentacleAttacks = 3;

    [Header("Jump")]
    public float jumpRadius = 20f;
    public float verticalJumpReduction;
    public float jumpMaxDistance = 100f;
    public float jumpPositionOffset = 1f;
    public float backPushForce;
    public int maxSuccessiveJumpAttacks = 3;
    public float jumpingTime;
    /// <summary>
    /// Fractions of the bounds trimmed from the clamp area. The x offset trims both sides, the y
    /// offset only the bottom. For example, width 1000 with xBoundOffset 0.1 limits x to between
    /// bounds.x+100 and bounds.x+900.
    /// </summary>
    [Range(0f, 1f)]
    public float yBoundOffset;
    [Range(0f, 1f)] public float xBoundOffset;
    public Transform jumpEffectPosition;
    public GameObject jumpEffect;

    /// <summary>
    /// Set by StartJump and cleared via FinishJump or NotJumpingOutsideAttack; while true,
    /// ChooseAndApplyAction does nothing and StartAttack returns without choosing.
    /// </summary>
    bool jumpingOutsideAttack;

    [Header("Wave Attack")]
    public GameObject startWave;
    public GameObject endWave;
    public Transform waveCenterTransform;

    Rigidbody2D body;
    Vector2 jumpPosition;

    bool smashing;
    /// <summary>
    /// Loaded in StartTargetingPlayer; the radii and distances above are in tiles and are
    /// multiplied by this before being compared with world units.
    /// </summary>
    [HideInInspector] public float tileSize;
    bool tentacleAttack;

    int tentacleRepetitionsDone;
    int successiveTeleportAttacks;
    int successiveTentacleAttacks;
    int successiveJumpAttacks;
    
    [Header("Shoot")]
    public WandererObstacle pool;
    public int numberOfProjectiles;
    public float distanceToSpawnPools;

    /// <summary>
    /// Pool key built from the enemy and obstacle names, so this boss draws from its own pool.
    /// </summary>
    private string spawnedPooledName => enemy.name + "_" + pool.name;

    [Header("Dialog")]
    public WandererBossFightDialog dialogContainer;

    public override void StartWakeAnimation()
    {
        transform.localPosition = Vector3.zero;

        dialogContainer.gameObject.SetActive(true);
        dialogContainer.StartDialogFlow();
    }

    public void ShowHUD()
    {
        HUDManager.Instance.ShowAll(false);
    }

    public override void EndedBossStartAnimation()
    {
        PlaylistManager.Instance.StartDLCBossPlaylist(true);
        base.EndedBossStartAnimation();
    }

    public override void StartMovingEnemy()
    {
        StartTargetingPlayer();
    }

    /// <summary>
    /// The order matters: tileSize, the pool, body and bounds must all be set before FinishAttack
    /// starts the loop that uses them.
    /// </summary>
    public override void StartTargetingPlayer()
    {
        base.StartTargetingPlayer();

        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.canOpenPause = true;

        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, 1, true);

        tileSize = Constants.GetFloat("tileSize");

        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(spawnedPooledName, pool.gameObject, 3);

        // Detaching these from the boss keeps them in place when it moves and unaffected when
        // LookAtWill mirrors its localScale.
        startWave.transform.parent = transform.parent;
        endWave.transform.parent = transform.parent;
        jumpEffect.transform.parent = transform.parent;

        body = this.GetComponent<Rigidbody2D>();

        bounds = GetCurrentRoomBounds();

        // Enters PursuingPlayer and schedules the first StartAttack after timeBetweenAttacks.
        FinishAttack();
        wandererTentaclesController.SetTentaclesPosition();
    }

    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    void OnEnable()
    {
        enemyState = EnemyState.Idle;
    }

    void OnDisable()
    {
        HUDManager.Instance.DisableBossHealthBar();
    }

    public override void ChooseAndApplyAction()
    {
        // Example with groundSmashRadius 2, jumpRadius 20 and tileSize 16: the hero closer than 32
        // units triggers a smash, farther than 320 a jump, and anything between is chased.
        if(enemyState != EnemyState.Attacking && smashing == false && jumpingOutsideAttack == false) {
            if(Vector2.Distance(heroMerchantTransform.position, transform.position) < groundSmashRadius * tileSize) {
                LookAtWill();
                GroundSmash();
            } else if(Vector2.Distance(heroMerchantTransform.position, transform.position) > jumpRadius * tileSize)
            {
                LookAtWill();
                StartJump();
            } else
            {
                MoveEnemy();
            }
        }else if(smashing && Vector2.Distance(heroMerchantTransform.position, transform.position) > 4f * groundSmashRadius * tileSize) {
            enemyAnimator.SetBool("Smashing", false);
            Debug.Log("Finish ground smash from update");
            InvokeFinishSmash(1.0f);
        }
    }

    #region Attack Starters

    /// <summary>
    /// Cancelling first prevents a second pending StartAttack from firing. The state becomes
    /// Attacking even on the early return, which lets FinishSmash or FinishJump see it and
    /// reschedule.
    /// </summary>
    public void StartAttack()
    {
        CancelInvoke("StartAttack");
        enemyState = EnemyState.Attacking;

        if (smashing == true || jumpingOutsideAttack == true)
        {
            return;
        }
        SelectAttackType();
    } 

    void SelectAttackType()
    {
        // n below 0.33 means a jump, below 0.66 a teleport, otherwise tentacles, each only while
        // its streak is under its cap. A capped pick falls through to the next branch: n=0.2 with
        // the jump streak at max gives a teleport. Choosing one attack resets the other two
        // streaks.
        float n = UnityEngine.Random.Range(0.0f, 1.0f);

        if(n < 0.33f && successiveJumpAttacks < maxSuccessiveJumpAttacks)
        {
            successiveJumpAttacks++;
            successiveTeleportAttacks = 0;
            successiveTentacleAttacks = 0;
            StartJump();
        } else if (n < 0.66f && successiveTeleportAttacks < maxSuccessiveTeleportAttacks)
        {
            successiveJumpAttacks = 0;
            successiveTeleportAttacks++;
            successiveTentacleAttacks = 0;
            StartTeleportAttack();
        } else if(successiveTentacleAttacks < maxSuccessiveTentacleAttacks)
        {
            successiveJumpAttacks = 0;
            successiveTeleportAttacks = 0;
            successiveTentacleAttacks++;
            StartTentacleAttack();
        } else
        {
            successiveJumpAttacks++;
            successiveTeleportAttacks = 0;
            successiveTentacleAttacks = 0;
            StartJump();
        }
    }

    /// <summary>
    /// Clears the repetition counter; the animator trigger leads on to TentacleAttack.
    /// </summary>
    void StartTentacleAttack()
    {
        this.body.velocity = Vector2.zero;
        this.tentacleAttack = true;
        this.tentacleRepetitionsDone = 0;

        this.enemyAnimator.SetTrigger("StartTentacleAttack");
    }

    public void TentacleAttack()
    {
        // Kinematic so physics forces don't move the boss while tentacles are out;
        // FinishTentacleAttack restores it.
        this.body.isKinematic = true;
        this.body.velocity = Vector2.zero;

        this.wandererTentaclesController.SetTentaclesPositionRandomly();
        this.wandererTentaclesController.EmergeTentacles();

    }

    public void TentaclesHidden()
    {
        // Waits timeBetweenRepetitions before counting this emergence.
        Invoke("CheckTentacleRepetitions", timeBetweenRepetitions);
    }

    public void CheckTentacleRepetitions()
    {
        // Cancelling guards against a second pending check if this is called directly while one is
        // queued.
        CancelInvoke("CheckTentacleRepetitions");

        this.body.velocity = Vector2.zero;

        Debug.Log("CheckTentacleRepetitions");
        this.tentacleRepetitionsDone++;

        // With tentacleRepetitions 4, the counter reaches 1, 2 and 3 after successive hides and
        // the tentacles re-emerge; at 4 the attack finishes.
        if (this.tentacleRepetitionsDone >= this.tentacleRepetitions)
        {
            FinishTentacleAttack();
        } else
        {
            TentacleAttack();
        }
    }

    /// <summary>
    /// Does not restart the attack loop itself, and tentacleAttack stays true until FinishAttack
    /// runs.
    /// </summary>
    void FinishTentacleAttack()
    {
        this.body.isKinematic = false;
        this.enemyAnimator.SetTrigger("FinishTentacleAttack");
    }

    public void StartTeleportAttack()
    {
        this.body.velocity = Vector2.zero;

        // Each call below the limit disappears once. With teleportRepetitions 3, calls one to
        // three vanish, and the fourth resets the count and ends the attack after 0.2 seconds.
        if (this.teleportsDone < this.teleportRepetitions)
        {
            this.enemyAnimator.SetBool("Teleport", true);
            this.teleportsDone++;
            Disappear();
        } else
        {
            this.enemyAnimator.SetBool("Teleport", false);
            this.teleportsDone = 0;
            Invoke("FinishAttack", 0.2f);
        }
    }

    #endregion

    #region Teleport Attack

    void Disappear()
    {
        this.enemyAnimator.SetTrigger("Disappear");
    }

    public void InvokeAppear()
    {
        Invoke("Appear", this.timeToAppear);
    }

    void Appear()
    {
        // Picks a random angle and a distance between the min and max tile radii around the hero;
        // min 3, max 5 and tileSize 16 give 48 to 80 units.
        int angle = UnityEngine.Random.Range(0, 360);
        var direction = Extensions.GetVectorFromAngle(angle).normalized;

        float d = UnityEngine.Random.Range(minDistanceFromWill * tileSize, maxDistanceFromWill * tileSize);
        Vector2 targetPosition = this.heroMerchantTransform.position + direction * d;

        float x = Mathf.Clamp(targetPosition.x, bounds.position.x + (bounds.width * xBoundOffset), bounds.width + bounds.position.x - (bounds.width * xBoundOffset));
        // The lower y limit is raised by yBoundOffset times the height, while the upper limit is
        // the room's top edge with no margin.
        float y = Mathf.Clamp(targetPosition.y, bounds.position.y + this.yBoundOffset * bounds.height, bounds.height + bounds.position.y);

        this.transform.position = new Vector2(x, y);

        this.enemyAnimator.SetTrigger("Appear");
    }


    public void ShootProjectile() {

        var direccion = (heroMerchantTransform.position - transform.position).normalized;
        // numberOfProjectiles must be above zero; with 4, step is 90 degrees.
        float step = 360 / numberOfProjectiles;
        for (int i = 0; i < numberOfProjectiles; i++)
        {
            var clone = DungeonManager.Instance.poolManager.GetObject(spawnedPooledName);
            clone.transform.position = GetProyectileSpawnPosition();
            clone.transform.rotation = Quaternion.identity;
            clone.transform.parent = DungeonManager.Instance.currentDungeonRoom.transform;

            var pool = clone.GetComponent<WandererObstacle>();
            // The obstacle hands itself back to the pool manager through this callback.
            pool.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
            pool.render.flipX = UnityEngine.Random.value > 0.5;
            // The target lies distanceToSpawnPools tiles from the boss along the current
            // direction, then is clamped 48 units inside the room bounds.
            pool.target = transform.position + direccion * distanceToSpawnPools * tileSize;
            const float PoolSizeMargin = 48f;
            pool.target = new Vector3(Mathf.Clamp(pool.target.x, bounds.position.x + PoolSizeMargin, bounds.width + bounds.position.x - PoolSizeMargin), Mathf.Clamp(pool.target.y, bounds.position.y + PoolSizeMargin, bounds.height + bounds.position.y - PoolSizeMargin), 0);
            pool.enemyToAdvise = this;
            pool.transform.parent = enemy.enemyRoom.transform;

            pool.Spawn();

            // Adds step to the current direction's angle so that successive obstacles fan out
            // around the boss.
            float angle = Extensions.GetAngleFromVector(this.transform.right, direccion);
            angle += step;
            direccion = Extensions.GetVectorFromAngle(angle);
        }
    }

    #endregion

    #region Wave Attack

    public void TeleportWave()
    {
        Wave(this.startWave);
    }

    #endregion

    #region Ground Smash

    public void GroundSmash()
    {
        // Blocks both ChooseAndApplyAction and StartAttack until FinishSmash clears it.
        this.smashing = true;

        this.body.velocity = Vector2.zero;
        this.enemyAnimator.SetTrigger("Attack");
        this.enemyAnimator.SetBool("Smashing", true);

    }

    public void GroundSmashEffect()
    {
        this.groundSmashEffect.Play();
    }

    public void InvokeFinishSmash(float time)
    {
        this.enemyAnimator.SetBool("Smashing", false);
        Invoke("FinishSmash", time);
    }
    
    /// <summary>
    /// If StartAttack ran during the smash, the state is Attacking, so a fresh attack choice is
    /// scheduled 0.5 seconds later.
    /// </summary>
    void FinishSmash()
    {
        this.smashing = false;
        if(this.enemyState == EnemyState.Attacking) {
            CancelInvoke("StartAttack");
            Invoke("StartAttack", 0.5f);
        }
    }

    #endregion

    #region Jump
    public void StartJump()
    {
        LookAtWill();
        enemyAnimator.SetTrigger("Jump");
        jumpingOutsideAttack = true;
    }

    /// <summary>
    /// The offset to the hero is capped at jumpMaxDistance; a hero 150 units away with a cap of 100
    /// gives a 100-unit vector. It is then jittered by up to jumpPositionOffset per axis and
    /// clamped to the bounds. The height passed to MakeJump is the vertical distance only.
    /// </summary>
    public void DoJumpAttack()
    {
        JumpEffect();
        Wave(startWave);
        Vector3 vec = HeroMerchant.Instance.transform.position - transform.position;
        if(vec.magnitude > jumpMaxDistance) {
            vec = vec.normalized * jumpMaxDistance;
        }
        vec = new Vector2(UnityEngine.Random.Range(vec.x - jumpPositionOffset, vec.x + jumpPositionOffset), UnityEngine.Random.Range(vec.y - jumpPositionOffset, vec.y + jumpPositionOffset));
        Vector3 jumpPositionPreClamped = transform.position + vec;
        
        Vector3 jumpPosition = new Vector3(Mathf.Clamp(jumpPositionPreClamped.x, bounds.position.x + (bounds.width * xBoundOffset), bounds.width + bounds.position.x - (bounds.width * xBoundOffset)),
        Mathf.Clamp(jumpPositionPreClamped.y, bounds.position.y + this.yBoundOffset * bounds.height, bounds.height + bounds.position.y));
        float jumpHeight = Mathf.Abs(jumpPosition.y - transform.position.y);
        MakeJump(jumpPosition, jumpHeight, jumpingTime, OnJumpFinished, Ease.OutCubic);
        // The local variable shadows the field, so this stores the landing point.
        this.jumpPosition = jumpPosition;
    }

    void OnJumpFinished() 
    {
        Wave(endWave);
    }

    public void JumpEffect() 
    {
        jumpEffect.transform.position = jumpEffectPosition.transform.position;
        jumpEffect.GetComponent<Animator>().SetTrigger("jump");
    }

    void Wave(GameObject slimeWave) 
    {
        slimeWave.transform.position = waveCenterTransform.position;
        // No wave starts once the boss is dead, which matters because its death handling is
        // delayed.
        if (enemy.enemyStats.isAlive)
            slimeWave.GetComponent<SlimeWaveController>().DoWave();
    }

    public void EndJumpMotion()
    {
        body.velocity = Vector2.zero;
        // Kills the transform's tweens without completing them, so the boss stops where it is
        // rather than snapping to the landing point.
        transform.DOKill(false);
    }

    /// <summary>
    /// There are three cases. If the flag is already clear, the attack ends normally. If an attack
    /// request arrived mid-jump, a new choice is scheduled. Otherwise the flag is cleared after 0.5
    /// seconds.
    /// </summary>
    public void FinishJump()
    {
        this.body.velocity = Vector2.zero;

        if (jumpingOutsideAttack == false)
        {
            Invoke("FinishAttack", 0.5f);
        }
        else if(this.enemyState == EnemyState.Attacking)
        {
            CancelInvoke("StartAttack");
            jumpingOutsideAttack = false;
            Invoke("StartAttack", 0.5f);
        }
        else
        {
            Invoke("NotJumpingOutsideAttack", 0.5f);
        }

    }

    void NotJumpingOutsideAttack()
    {
        jumpingOutsideAttack = false;
    }
    #endregion

    /// <summary>
    /// Closes the cycle: chase the hero, then choose again after timeBetweenAttacks.
    /// </summary>
    void FinishAttack()
    {
        this.tentacleAttack = false;
        this.enemyState = EnemyState.PursuingPlayer;
        Invoke("StartAttack", this.timeBetweenAttacks);
    }

    #region Screen Shake

    public void GroundSmashScreenShake()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"), Constants.GetFloat("defaultEnemyVibrationDuration"));
        CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultAttackScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized, Constants.GetInt("enemyDefaultScreenShakeVibration"));
    }

    
    public void AppearDisAppearScreenShake()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyWeakVibrationIntensity"), Constants.GetFloat("defaultEnemyWeakVibrationDuration"));
        CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultWeakAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultWeakAttackScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized, Constants.GetInt("enemyDefaultScreenShakeVibration"));
    }

    public void TentaclesScreenShake()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyWeakVibrationIntensity"), Constants.GetFloat("defaultEnemyWeakVibrationDuration"));
        CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultWeakAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultWeakAttackScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized, Constants.GetInt("enemyDefaultScreenShakeVibration"));
    }

    public void JumpAttackScreenShake()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"), Constants.GetFloat("defaultEnemyVibrationDuration"));
        CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultAttackScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized, Constants.GetInt("enemyDefaultScreenShakeVibration"));
    }

    #endregion

    #region Helpers

    public override void MoveEnemy()
    {
        // The base speed is scaled by 10 toward the hero each call.
        body.velocity = (heroMerchantTransform.position - transform.position).normalized * enemy.enemyStats.speed * 10;
        LookAtWill();
    }

    public void LookAtWill()
    {
        var velocity = body.velocity;

        velocity = heroMerchantTransform.position - transform.position;

        var dir = velocity.normalized;

        // Mirrors the boss by the sign of the hero's x offset; Mathf.Sign returns 1 for 0, so a
        // hero straight above counts as facing right.
        this.transform.localScale = new Vector3(Mathf.Sign(velocity.x), 1f, 1f);

        bool isUp = dir.y > 0;
        this.enemyAnimator.SetBool("IsUp", isUp);
    }

    public override void AttackHit(GameObject other)
    {
        if (this.targetPlayer)
        {
            base.AttackHit(other);

            // Knockback applies only within 15 units and not during a tentacle attack.
            if (Vector3.Distance(this.transform.position, this.heroMerchantTransform.position) < 15
                && this.tentacleAttack == false)
            {
                PushPlayerBack();
            }
        }
    }
    
    public override void OnEnemyDestroyed()
    {
        base.OnEnemyDestroyed();
        enemy.enemyRoom.OnRoomExit -= OnPlayerLeaveRoom;
    }
  
    protected override void OnDeath()
    {
        GUIManager.Instance.canOpenPanels = false;
        GUIManager.Instance.canOpenPause = false;
        PlaylistManager.Instance.StopAllPlaylists();
        // Tentacles are destroyed at once, while the die animation end and the base death handling
        // follow 1 and 1.5 seconds later.
        Destroy(wandererTentaclesController.upTentacle.gameObject);
        Destroy(wandererTentaclesController.downTentacle.gameObject);
        HUDManager.Instance.DisableBossHealthBar();

        DOVirtual.DelayedCall(1, EndedBossDieAnimation);
        DOVirtual.DelayedCall(1.5f, base.OnDeath);
    }

    public void DoScreenShake()
    {
        // Shakes along the boss's facing, taken from the localScale sign set by LookAtWill.
        CameraManager.Instance.Rumble(Constants.GetFloat("wandererShakeTime"), Constants.GetFloat("wandererShakeForce"), Vector3.right * this.transform.localScale.x, 0);
    }

    public void PushPlayerBack()
    {
        HeroMerchant.Instance.heroMerchantController.AddForce((heroMerchantTransform.position - transform.position).normalized * this.backPushForce);
    }

    private bool CheckIfInsideRoom()
    {
        var roomBounds = enemy.enemyRoom.GetRoomBounds();
        var pos = transform.position;
        if (pos.x + xBoundOffset > roomBounds.xMax)
            return false;
        if (pos.x - xBoundOffset < roomBounds.xMin)
            return false;
        if (pos.y + yBoundOffset > roomBounds.yMax)
            return false;
        if (pos.y - yBoundOffset < roomBounds.yMin)
            return false;
        return true;
    }

    /// <summary>
    /// Reads bounds from the room that is current when targeting starts.
    /// </summary>
    Rect GetCurrentRoomBounds()
    {
        var room = DungeonManager.Instance.currentDungeonRoom;
        var pos = room.transform.position;
        return room.GetRoomBounds();
    }

    #endregion
}
