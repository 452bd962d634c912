/*
 * Runs one enemy's base behaviour. Init links it to its Enemy, Animator, the hero's transform and
 * the stat and room events. After that, Update (once targeting is on) attacks inside stopping
 * distance or walks toward the hero through the nav agent, and also sets health to zero for ground
 * enemies standing over a sunken obstacle. Health drops arrive through EnemyWasHit and start a
 * timed red and white shader flash that freezes movement. Death, raised by the stats, greys the
 * materials, pushes the body away from the hero and destroys the object. Init must run first,
 * since later code reads enemy and heroMerchantTransform without null checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;

public class EnemyBehaviour : MonoBehaviour {
    /// <summary>
    /// Only Idle (set in Init) and Attacking (set in AttackPlayer) are assigned in this class.
    /// </summary>
    public EnemyState enemyState;
    [HideInInspector] public Enemy enemy;
    [HideInInspector] public Transform heroMerchantTransform;
    [HideInInspector] public Animator enemyAnimator;
    /// <summary>
    /// Magnitude used by the parameterless PushPlayerBackwards.
    /// </summary>
    [HideInInspector] public float attackPushBackwardsForce = 200.0f;
    /// <summary>
    /// Gates the move branch of ChooseAndApplyAction and MoveEnemy; ForbidEnemyMovement clears it
    /// and AllowEnemyMovement sets it.
    /// </summary>
    public bool canMove = true;
    /// <summary>
    /// When true, AllowEnemyMovement leaves the rigidbody's isKinematic flag alone.
    /// </summary>
    public bool isRigidbodyStatic;
    /// <summary>
    /// When false, Update skips the sunken-obstacle test entirely.
    /// </summary>
    public bool fallInHoles = true;
    public ParticleSystem deathParticles;
    public bool pauseAnimationsWhenDamaged = true;
    public float heroMerchantWidth = 16.0f;
    [Header("Audio")] public string soundWhenHit = string.Empty;
    /// <summary>
    /// Seconds left before MoveEnemy next calls SetPlayerDestination; reset to 0.1 after each call.
    /// </summary>
    protected float _lapse;
    /// <summary>
    /// Side length of the square box Update tests for sunken obstacles.
    /// </summary>
    private float checkHoles = 1f; //magic value to try to cover the size of most enemies
    /// <summary>
    /// While true, Update calls ChooseAndApplyAction every frame.
    /// </summary>
    protected bool targetPlayer;
    /// <summary>
    /// Impulse magnitude applied away from the hero in OnDeath; reloaded from constants in Init and
    /// zeroed on a hole fall, so the falling body is not shoved.
    /// </summary>
    protected int deadForce = 100;

    // Enemy Damaged WhiteOut
    private bool playingDamagedEffect;
    /// <summary>
    /// Extra renderers that receive the same _FlashAmount and _Color values as the main sprite.
    /// </summary>
    public List<SpriteRenderer> aditionalSpriteRenderer;
    public List<MeshRenderer> aditionalMeshRenderer;

    /// <summary>
    /// Offsets from the enemy's position; read by direction to the hero or by index in
    /// GetProyectileSpawnPosition.
    /// </summary>
    public List<Vector2> spawnProyectilePositions;

    /// <summary>
    /// When set, AttackHit creates this effect on the hero before dealing damage.
    /// </summary>
    public MoonlighterEffect effectOnAttack;

    /// <summary>
    /// Vertical offset added to the hero's position when choosing the nav destination.
    /// </summary>
    protected Vector3 playerOffset;
    protected LayerMask raycastObstaclesLayer;

    // Stop checking holes after pushed out
    public float stopCheckingHolesDelay;
    /// <summary>
    /// Holds the collider offset, so the hole box is centred on the collider rather than the pivot;
    /// stays zero without a Collider2D.
    /// </summary>
    private Vector3 checkHolesOnColliderCenter;
    /// <summary>
    /// Last hero-minus-enemy offsets written by LookToPosition; GetProyectileSpawnPosition reads
    /// them, so they are stale until LookToPosition has run.
    /// </summary>
    protected float distanceX;
    protected float distanceY;
    /// <summary>
    /// Stored by MakeJump for ContinueJump and EndJump; a new jump overwrites them.
    /// </summary>
    private Vector3 jumpEndPosition;
    private float jumpTime;
    private Action jumpCallback;

    /// <summary>
    /// Requires an Enemy component on the same object, because enemy is dereferenced without a
    /// check.
    /// </summary>
    public virtual void Init() {
        var collider = GetComponent<Collider2D>();
        if (collider)
            checkHolesOnColliderCenter = collider.offset;

        raycastObstaclesLayer =
            (1 << LayerMask.NameToLayer("LevelBoundary")) |
            (1 << LayerMask.NameToLayer("EnemyBoundary")) |
            (1 << LayerMask.NameToLayer("RisenObstacle")) |
            (1 << LayerMask.NameToLayer("SunkenObstacle"));

        targetPlayer = false;
        enemy = GetComponent<Enemy>();
        enemyAnimator = GetComponent<Animator>();
        // Stays null when no hero instance exists, and the targeting code would then fail.
        heroMerchantTransform = !HeroMerchant.Instance ? null : HeroMerchant.Instance.transform;
        playingDamagedEffect = false;
        playerOffset = Constants.GetFloat("merchantColliderYOffset") * Vector2.up;
        // Keeps nav speed equal to the stat speed.
        if (enemy.navAgent) {
            enemy.navAgent.maxSpeed = enemy.enemyStats.speed;
        }

        enemyState = EnemyState.Idle;
        // EnemyStats_OnDeath unsubscribes the room handler; OnEnemyDestroyed also does so.
        enemy.enemyStats.OnHealthDecreased += EnemyWasHit;
        enemy.enemyStats.OnDeath += EnemyStats_OnDeath;
        if (enemy.enemyRoom != null) {
            enemy.enemyRoom.OnRoomEnter += EnemyRoom_OnRoomEnter;
        }

        // Starts with the resting colour and zero flash, so a flash left on a shared material does
        // not carry over.
        SetEnemyShaderToDefault();
        deadForce = (int) Constants.GetFloat("deadEnemyPushForce");
    }

    /// <summary>
    /// Unhooks the room event first, so a dying enemy is not reset on a later room entry, then logs
    /// the kill and runs OnDeath.
    /// </summary>
    void EnemyStats_OnDeath() {
        if (enemy.enemyRoom) {
            enemy.enemyRoom.OnRoomEnter -= EnemyRoom_OnRoomEnter;
        }

        MoonlighterAnalytics.EnemyKilledLogEvent(enemy.name);
        OnDeath();
    }

    /// <summary>
    /// Entering the room moves the enemy back to its parent's origin and restores full health.
    /// </summary>
    public virtual void EnemyRoom_OnRoomEnter() {
        transform.localPosition = Vector3.zero;
        enemy.enemyStats.CurrentHealth = enemy.enemyStats.maxHealth;
    }

    /// <summary>
    /// Uses string-based Invoke, so renaming StartTargetingPlayer silently breaks it;
    /// CancelPlayerTargetingAfterTime only drops pending calls and leaves targetPlayer as it is.
    /// </summary>
    public virtual void StartTargetingPlayerAfterTime(float time) {
        Invoke("StartTargetingPlayer", time);
    }

    public virtual void CancelPlayerTargetingAfterTime() {
        CancelInvoke("StartTargetingPlayer");
    }

    public virtual bool CanGetConfused() {
        return true;
    }

    public virtual void OnAppliedConfusedEffect() {}
    public virtual void OnCancelConfusedEffect() {}

    [ContextMenu("StartTargetingPlayer")]
    public virtual void StartTargetingPlayer() {
        targetPlayer = true;
    }

    [ContextMenu("StopTargetingPlayer")]
    public virtual void StopTargetingPlayer() {
        targetPlayer = false;
    }

    public virtual void Update() {
        if (targetPlayer) {
            ChooseAndApplyAction();
        }

        // Only living ground-layer enemies with fallInHoles set are tested; bosses are excluded.
        if (enemy && enemy.enemyStats != null && fallInHoles && enemy.enemyStats.isAlive && gameObject.layer == LayerMask.NameToLayer("GroundEnemy") && !(this is BossBehaviour)) {
            var detectedCollider = Physics2D.OverlapBox(transform.position + checkHolesOnColliderCenter, Vector2.one * checkHoles, 0.0f, 1 << LayerMask.NameToLayer("SunkenObstacle"));
            if (detectedCollider != null) {
                // With deadForce at zero, OnDeath adds no impulse. The body shrinks over 0.4 s
                // while the sprite spins 180 degrees in a random direction over 0.8 s.
                deadForce = 0;
                enemy.enemyStats.Invencible = false;
                enemy.enemyStats.CurrentHealth = 0f;
                int dir = UnityEngine.Random.Range(0.0f, 1f) > 0.5f ? 1 : -1;
                float duration = 0.8f;
                enemy.transform.DOScale(0f, duration * 0.5f).SetEase(Ease.InCirc).SetUpdate(false);
                enemy.enemySprite.transform.DORotate(new Vector3(0f, 0f, dir < 0f ? 180 : -180), duration, RotateMode.FastBeyond360);
            }
        }
    }

    public virtual void ChooseAndApplyAction() {
        // Without a nav agent the enemy never attacks here and only moves. With stoppingDistance
        // 2, it attacks at distance 3 or less.
        if (enemy.navAgent && Vector2.Distance(transform.position, heroMerchantTransform.position) <= (enemy.navAgent.stoppingDistance + 1f)) {
            AttackPlayer();
        } else if(canMove) {
            MoveEnemy();
            LookToPosition();
        }
    }

    /// <summary>
    /// Destination updates are throttled to one every 0.1 s through _lapse.
    /// </summary>
    public virtual void MoveEnemy() {
        //for some reason when we set the stopping distance to something smaller we stop whatever we were doing to attack, so reset the trigger for now. 
        enemyAnimator.ResetTrigger("Attacking");

        if (canMove) {
            if (_lapse > 0) {
                _lapse -= Time.deltaTime;
            } else {
                SetPlayerDestination();
                _lapse = 0.1f;
            }
        }
    }

    /// <summary>
    /// Sets the nav destination. Inside a diamond-distance band of 1.5 to 3 tiles, it aims for a
    /// point 1.2 tiles from the hero on the axis opposite the non-zero component of
    /// NormalizeOneDimensional's result, on the enemy's side. With a tile size of 16, the band is
    /// 24 to 48 and the offset is 19.2.
    /// </summary>
    public void SetPlayerDestination() {
        if (!enemy.navAgent)
            return;

        Vector3 playerTarget = heroMerchantTransform.position + playerOffset;
        float dist = Extensions.DiamondDistance(playerTarget, transform.position);
        if (dist > Constants.GetFloat("tileSize") * 1.5f && dist < Constants.GetFloat("tileSize") * 3f) {
            Vector2 dirVector = transform.position - playerTarget;
            Vector2 targetDir = Extensions.NormalizeOneDimensional(dirVector);

            if (targetDir.x != 0f)
                targetDir = Mathf.Sign(dirVector.y) * Vector2.up;
            else
                targetDir = Mathf.Sign(dirVector.x) * Vector2.right;


            targetDir *= Constants.GetFloat("tileSize") * 1.2f;
            targetDir += (Vector2) playerTarget;
            // Fallbacks in order: the side point, then the hero target itself, then up to 20
            // random points within 24 units; if none is valid, the hero target is used anyway.
            if (PolyNav2D.current.PointIsValid(targetDir))
            {
                enemy.navAgent.SetDestination(targetDir);
            }
            else
            {
                if (PolyNav2D.current.PointIsValid(playerTarget))
                {
                    enemy.navAgent.SetDestination(playerTarget);
                }
                else
                {
                    var cnt = 20;
                    while (!PolyNav2D.current.PointIsValid(targetDir) && cnt > 0)
                    {
                        cnt--;
                        targetDir = (Vector2) playerTarget + UnityEngine.Random.insideUnitCircle * 24f;
                    }

                    if (cnt > 0)
                        enemy.navAgent.SetDestination(targetDir);
                    else
                        enemy.navAgent.SetDestination(playerTarget);
                }
            }
        } else {
            // Outside the band it heads straight for the hero target.
            enemy.navAgent.SetDestination(playerTarget);
        }
    }

    public virtual void StopEnemy() {
        if(!enemy.navAgent)
            return;

        enemy.navAgent.Stop();
    }

    /// <summary>
    /// The Y path has two halves. It rises to the midpoint height plus height in half the time
    /// (OutCubic), then ContinueJump drops to the end Y (InCubic) and EndJump runs the callback. X
    /// moves over the full time with xEase. From y 0 to y 10 with height 5, the peak is 10.
    /// SetUpdate(false) keeps the tweens on scaled time.
    /// </summary>
    public virtual void MakeJump(Vector3 endPosition, float height, float time, Action callback, Ease xEase = Ease.Linear) {
        jumpTime = time;
        jumpEndPosition = endPosition;
        jumpCallback = callback;

        transform.DOMoveY((endPosition.y + transform.position.y) / 2f + height, time * 0.5f).SetEase(Ease.OutCubic).OnComplete(ContinueJump).SetUpdate(false);
        transform.DOMoveX(endPosition.x, time).SetEase(xEase).SetUpdate(false);
    }

    protected virtual void ContinueJump() {
        transform.DOMoveY(jumpEndPosition.y, jumpTime * 0.5f).SetEase(Ease.InCubic).OnComplete(EndJump).SetUpdate(false);
    }

    protected virtual void EndJump() {
        jumpCallback?.Invoke();
    }

    /// <summary>
    /// One impulse toward the hero with magnitude dashPushForce.
    /// </summary>
    public virtual void EnemyDashTowardsThePlayer(float dashPushForce) {
        Vector2 direction = HeroMerchant.Instance.gameObject.transform.position - transform.position;
        direction.Normalize();
        enemy.GetComponent<Rigidbody2D>().AddForce(direction * dashPushForce, ForceMode2D.Impulse);
    }

    /// <summary>
    /// The direction is normalized, so the impulse is dashPushForce times the enemy's
    /// shieldPushForce stat.
    /// </summary>
    public virtual void ShieldPushEnemy(Vector2 direction, float dashPushForce) {
        Vector2 dashingWay = direction;
        dashingWay.Normalize();
        enemy.GetComponent<Rigidbody2D>().AddForce(dashingWay * dashPushForce * enemy.enemyStats.shieldPushForce, ForceMode2D.Impulse);
    }

    public virtual void AttackPlayer() {
        enemyState = EnemyState.Attacking;
        enemyAnimator.SetTrigger("Attacking");
    }

    /// <summary>
    /// Only the dominant axis is sent to the animator and the other is zeroed; ties favour X. For
    /// dx -3 and dy 5, DistanceY is 5 and DistanceX is 0.
    /// </summary>
    public virtual void LookToPosition() {
        distanceX = heroMerchantTransform.position.x - transform.position.x;
        distanceY = heroMerchantTransform.position.y - transform.position.y;
        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY)) {
            enemyAnimator.SetFloat("DistanceX", distanceX);
            enemyAnimator.SetFloat("DistanceY", 0f);
        } else {
            enemyAnimator.SetFloat("DistanceY", distanceY);
            enemyAnimator.SetFloat("DistanceX", 0f);
        }
    }

    /// <summary>
    /// Maps the angle to the hero onto evenly spaced entries. With 4 entries, 90 rounds to 1 and
    /// 350 rounds to 4, which wraps to 0. With an empty list, the enemy's own position is returned.
    /// </summary>
    public Vector2 GetProyectileSpawnPosition() {
        if (spawnProyectilePositions.Count > 0) {
            float angle = Extensions.GetAngleFromVector(Vector2.right, new Vector2(distanceX, distanceY));
            int angleValue = (int) Mathf.Round(angle / 360.0f * spawnProyectilePositions.Count);
            if (angleValue >= spawnProyectilePositions.Count) {
                angleValue = 0;
            }

            return (Vector2) transform.position + spawnProyectilePositions[angleValue];
        } else {
            return transform.position;
        }
    }

    /// <summary>
    /// An index at or past Count falls back to the enemy's position.
    /// </summary>
    public Vector2 GetProyectileSpawnPosition(int index) {
        if (spawnProyectilePositions.Count > 0 && index < spawnProyectilePositions.Count) {
            return (Vector2) transform.position + spawnProyectilePositions[index];
        } else {
            return transform.position;
        }
    }

    /// <summary>
    /// Only objects tagged Player are hit. A shield block stops everything, and damage needs both
    /// the hero and this enemy alive.
    /// </summary>
    public virtual void AttackHit(GameObject other) {
        if (other.CompareTag("Player")) {
            var isProtected = HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject);
            if (isProtected) return;

            if (!HeroMerchant.Instance.heroMerchantStats.isDead && enemy.enemyStats.isAlive) {
                if (effectOnAttack) {
                    MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
                }

                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }
        }
    }

    public virtual void AttackHit(Collision2D other) {
        AttackHit(other.gameObject);
    }

    public void PushPlayerBackwards() {
        Vector2 direction = HeroMerchant.Instance.transform.position - transform.position;
        direction.Normalize();
        HeroMerchant.Instance.gameObject.GetComponent<HeroMerchantController>().AddForce(direction * attackPushBackwardsForce);
    }

    /// <summary>
    /// After the push, also checks every fixed update whether the hero fell into a hole. The check
    /// stops on the first hit or after stopCheckingHolesDelay seconds, counted in unscaled time.
    /// </summary>
    public void PushPlayerBackwards(float attackPushForce) {
        Vector2 direction = HeroMerchant.Instance.transform.position - transform.position;
        direction.Normalize();
        HeroMerchant.Instance.gameObject.GetComponent<HeroMerchantController>().AddForce(direction * attackPushForce);

        var co = StartCoroutine("WaitAndCheckForHoles");
        DOVirtual.DelayedCall(stopCheckingHolesDelay, () => StopCoroutine(co), true);
    }

    private IEnumerator WaitAndCheckForHoles()
    {
        while (true)
        {
            yield return new WaitForFixedUpdate();
            if (HeroMerchant.Instance.heroMerchantController.CheckForHolesAfterPush())
                yield break;
        }
    }

    /// <summary>
    /// Needs both a Rigidbody2D and a PolyNavAgent on this object.
    /// </summary>
    public void SetEnemyMass(float newMass) {
        gameObject.GetComponent<Rigidbody2D>().mass = newMass;
        gameObject.GetComponent<PolyNavAgent>().mass = newMass;
    }

    public void ForbidEnemyMovement() {
        if (enemy.navAgent) {
            enemy.navAgent.Stop();
        }

        canMove = false;
    }

    /// <summary>
    /// Makes the rigidbody dynamic again unless isRigidbodyStatic is set.
    /// </summary>
    public void AllowEnemyMovement() {
        if (!isRigidbodyStatic) {
            var rigidbody = gameObject.GetComponent<Rigidbody2D>();
            if (rigidbody) {
                rigidbody.isKinematic = false;
            }
        }

        canMove = true;
    }

    /// <summary>
    /// Compares stored CurrentHealth with the incoming value. A lower value plays the flash, an
    /// equal value fires NotDamagedWhenHit, and a higher value does nothing.
    /// </summary>
    public virtual void EnemyWasHit(float newHealthValue) {
        if (enemy.enemyStats.CurrentHealth > newHealthValue) {
            HealthDecreasedWhenHit(newHealthValue);
        } else if (enemy.enemyStats.CurrentHealth == newHealthValue) {
            HealthNotChangedWhenHit(newHealthValue);
        }
    }

    // Changes sprite color and substract fade
    [ContextMenu("PlayDamagedEffect")]
    public void PlayDamagedEffect() {
        // Cancelling the pending invokes first lets a new hit restart the timeline. With red 0.1
        // and white 0.05, the sequence is red at 0, white at 0.1, red at 0.15 and default at 0.25.
        SetPlayingDamagedEffectToTrue();

        CancelInvoke("SetEnemyShaderColorToWhite");
        CancelInvoke("SetEnemyShaderColorToRed");
        CancelInvoke("SetEnemyShaderToDefault");

        SetEnemyShaderFlashAmount(1f);
        SetEnemyShaderColorToRed();

        float colorTimeRed = Constants.GetFloat("enemyDamagedRedTime");
        float colorTimeWhite = Constants.GetFloat("enemyDamagedWhiteTime");

        Invoke("SetEnemyShaderColorToWhite", colorTimeRed);
        Invoke("SetEnemyShaderColorToRed", colorTimeRed + colorTimeWhite);
        Invoke("SetEnemyShaderToDefault", (colorTimeRed * 2f) + colorTimeWhite);
        // The damage type is captured now, so the later unlock matches the earlier lock.
        StartCoroutine(SetPlayingDamagedEffectToFalse(enemy.LastDamageReceived, (colorTimeRed * 2f) + colorTimeWhite));
    }

    public void SetPlayingDamagedEffectToTrue() {
        // Effect damage does not grant invincibility during the flash.
        if (enemy.LastDamageReceived != Enemy.EnemyDamageReceivedType.Effect) {
            enemy.enemyStats.Invencible = true;
        }

        playingDamagedEffect = true;
        ForbidEnemyMovement();
    }

    public IEnumerator SetPlayingDamagedEffectToFalse(Enemy.EnemyDamageReceivedType type, float timeToWait) {
        yield return new WaitForSeconds(timeToWait);
        if (type != Enemy.EnemyDamageReceivedType.Effect) {
            enemy.enemyStats.Invencible = false;
        }

        playingDamagedEffect = false;
        // A ConfusedEffect child keeps movement forbidden after the flash.
        if(!enemy.GetComponentInChildren<ConfusedEffect>()) {
            AllowEnemyMovement();
        }
    }

    public bool IsEnemyPlayingDamagedEffect() {
        return playingDamagedEffect;
    }

    public void SetEnemyShaderFlashAmount(float newValue) {
        enemy.enemySprite.material.SetFloat("_FlashAmount", newValue);
        foreach (var aditionalRenderer in aditionalMeshRenderer) {
            aditionalRenderer.material.SetFloat("_FlashAmount", newValue);
        }

        foreach (var aditionalRenderer in aditionalSpriteRenderer) {
            aditionalRenderer.material.SetFloat("_FlashAmount", newValue);
        }
    }

    private void SetEnemyShaderColorToRed() {
        SetEnemyShaderColor(Color.red);
    }

    private void SetEnemyShaderColorToWhite() {
        SetEnemyShaderColor(Color.white);
    }

    /// <summary>
    /// Champions go back to their stat tint, others to white, and the flash goes to zero.
    /// </summary>
    private void SetEnemyShaderToDefault() {
        if (enemy.enemyStats.isChampion) {
            SetEnemyShaderColor(enemy.enemyStats.tint);
        } else {
            SetEnemyShaderColorToWhite();
        }

        SetEnemyShaderFlashAmount(0f);
    }

    public void SetEnemyShaderColor(Color newColor) {
        enemy.enemySprite.material.SetColor("_Color", newColor);
        foreach (var aditionalRenderer in aditionalMeshRenderer) {
            aditionalRenderer.material.SetColor("_Color", newColor);
        }

        foreach (var aditionalRenderer in aditionalSpriteRenderer) {
            aditionalRenderer.material.SetColor("_Color", newColor);
        }
    }

    /// <summary>
    /// The particle copy destroys itself after 5 s.
    /// </summary>
    public virtual void SpawnDeathParticles() {
        enemy.PlayDeathSound();
        if (deathParticles != null && deathParticles.gameObject != null) {
            GameObject deathParticle = Instantiate(deathParticles, transform.position, Quaternion.identity).gameObject;
            Destroy(deathParticle, 5f);
        }
    }

    public virtual void HealthDecreasedWhenHit(float newValue) {
        if (!IsEnemyPlayingDamagedEffect()) {
            PlayDamagedEffect();
        }
    }

    public virtual void HealthNotChangedWhenHit(float newHealth) {
        enemyAnimator.SetTrigger("NotDamagedWhenHit");
    }

    public virtual void SetInvencible() {
        enemy.enemyStats.Invencible = true;
    }

    public virtual void SetVencible() {
        enemy.enemyStats.Invencible = false;
    }

    /// <summary>
    /// Empty here; OnEnemyDestroyed calls it.
    /// </summary>
    public virtual void PlayDeathSound() {
        return;
    }

    public void DoScreenShakeFromEnemyAnimation() {
        CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultAttackScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized, Constants.GetInt("golemKingAttacksShakeVibration"));
    }

    public void DoKillEnemyTimePause() {
        GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("enemyKilledEffectTimeScale"), Constants.GetFloat("killedEnemyEffectDuration"), false);
    }

    public enum CommonEnemyCulture {
        Golem,
        Forest,
        Desert,
        Tech
    }

    public enum EnemyState {
        Idle,
        PursuingPlayer,
        Attacking,
        RunningAway,
        Stunned,
    }

    /// <summary>
    /// Unhooks the room event if the enemy and room still exist.
    /// </summary>
    public virtual void OnEnemyDestroyed() {
        PlayDeathSound();
        if (enemy && enemy.enemyRoom) {
            enemy.enemyRoom.OnRoomEnter -= EnemyRoom_OnRoomEnter;
        }
    }

    public virtual void OnPlayerLeaveRoom() {
    }

    /// <summary>
    /// Over 0.6 s it moves to the TransparentFX layer and tweens every material to full flash and
    /// grey. Particles spawn at 0.48 s and the object is destroyed at 0.6 s. The animator is frozen
    /// and the component is disabled, which stops Update.
    /// </summary>
    protected virtual void OnDeath() {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("EnemyBehaviour.OnDeath()\n");
        sb.AppendFormat("  name: {0}\n", enemy.name);

        float duration = 0.6f;
        if (gameObject) {
            gameObject.layer = LayerMask.NameToLayer("TransparentFX");
            
            DOTween.To(() => enemy.enemySprite.material.GetFloat("_FlashAmount"), (value) => enemy.enemySprite.material.SetFloat("_FlashAmount", value), 1f, duration);
            enemy.enemySprite.material.DOColor(new Color(0.6f, 0.6f, 0.6f, 1f), duration);
            
            foreach (var renderer in aditionalMeshRenderer)
            {
                DOTween.To(() => renderer.material.GetFloat("_FlashAmount"),
                    (value) => renderer.material.SetFloat("_FlashAmount", value), 1f, duration);
                renderer.material.DOColor(new Color(0.6f, 0.6f, 0.6f, 1f), duration);
            }

            foreach (var renderer in aditionalSpriteRenderer)
            {
                DOTween.To(() => renderer.material.GetFloat("_FlashAmount"),
                    (value) => renderer.material.SetFloat("_FlashAmount", value), 1f, duration);
                renderer.material.DOColor(new Color(0.6f, 0.6f, 0.6f, 1f), duration);
            }

            Invoke(nameof(SpawnDeathParticles), duration * 0.8f);
            Destroy(gameObject, duration);

            if (enemyAnimator) {
                enemyAnimator.speed = 0;
                enemyAnimator.enabled = false;
            }

            var enemyRigidbody = enemy.GetComponent<Rigidbody2D>();
            if (enemyRigidbody) {
                // The impulse points away from the hero with magnitude deadForce, so
                // heroMerchantTransform must be set.
                enemyRigidbody.AddForce(((transform.position - heroMerchantTransform.position).normalized) * deadForce, ForceMode2D.Impulse);
            }

            enabled = false;
        }
    }
}
