/*
 * Drives a ghost enemy that drifts between random spots in its room while invincible, dashes at
 * the hero when he comes near, and becomes hittable for a while after the hero rolls through it.
 * Each frame ChooseAndApplyAction bobs the flames, counts down the dash and vulnerability timers,
 * and either waits out vulnerability or starts a patrol tween. OnTriggerStay2D decides between
 * being rolled, hurting the hero and starting a dash. Animation and tween callbacks
 * (PreDashAnimationFinished, FinishDash, PostDashAnimationFinished, RecoverAnimationFinished) then
 * step through the dash and recovery states and reset the flags the other methods check.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine.Rendering;

public class GhostBehaviour: EnemyBehaviour
{
    [Header("Ghost")]
    public LayerMask mask;

    [Header("Idle break prob")]
    public float idleBreakClipProbability = 0.2f;

    public float minTimeBetweenMovements;

    public float maxTimeBetweenMovements;

    public float timeBetweenDashes;

    /// <summary>
    /// True from StartDash until PostDashAnimationFinished, RecoverAnimationFinished or a roll
    /// clears it; it blocks patrol moves and confusion.
    /// </summary>
    private bool isDashing;

    /// <summary>
    /// Cleared when the ghost is rolled so a second roll cannot retrigger vulnerability; restored
    /// by the post-dash and recover callbacks.
    /// </summary>
    private bool canAttack;

    public float baseVencibleTime;

    public float damageZoneDistance;

    public float dashAttackMaxDistance;

    /// <summary>
    /// Makes sure the Recover trigger is set only once per vulnerable period; it is reset whenever
    /// a new period starts.
    /// </summary>
    private bool recoverTriggerSet;

    public float patrolSpeed;

    public float dashAttackSpeed;

    public float dashShrinkScale;

    public Transform[] flames;

    public ParticleSystem ghostDashParticles;

    public ParticleSystem ghostTangibleParticles;

    public Animator flamesAnimator;

    public AnimationClip idleClipDown, idleBreakClipDown;

    #region Animator

    private const string MOVING_UP_BOOL_KEY = "MovingUp";

    private const string START_DASH_UP_TRIGG_KEY = "StartDash";

    private const string GHOST_WAS_ROLLED_TRIGG_KEY = "GhostWasRolled";

    private const string RECOVER_TRIGG_kKEY = "Recover";

    private const string FINISH_DASH_TRIGG_KEY = "FinishDash";

    private const string IDLE_UP_STATE_NAME = "IdleUp";

    private const string IDLE_DOWN_STATE_NAME = "IdleDown";

    private const string FLAMES_HIDE = "Hide";

    #endregion

    /// <summary>
    /// Counts down every frame; a roll sets it to baseVencibleTime, and damage to the hero is
    /// allowed only once it is at or below zero.
    /// </summary>
    private float remainingVencibleTime;

    private float timeUntilNextMove;

    private float timeUntilNextDash;

    private SpriteRenderer ghostSpriteRenderer;

    private bool isMoving;

    private Tweener move;

    /// <summary>
    /// Margin kept from each room edge when clamping targets, in world units.
    /// </summary>
    private float objectOffset = 20f;

    /// <summary>
    /// Filled lazily by ClampPosition the first time its height is zero.
    /// </summary>
    private Rect bounds;

    private AnimatorOverrideController mAnimatorOverride;

    /// <summary>
    /// Holds the configured hit sound while invincibility blanks soundWhenHit.
    /// </summary>
    private string originalSoundwhenHit;

    private PlaySoundResult rollSound;

    public override void Init()
    {
        base.Init();
        // Cached before SetInvencible below clears soundWhenHit, so SetVencible can restore it.
        originalSoundwhenHit = soundWhenHit;
        isDashing = false;

        canAttack = true;
        canMove = true;

        timeUntilNextMove = UnityEngine.Random.Range(minTimeBetweenMovements, maxTimeBetweenMovements);
        ghostSpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        timeUntilNextDash = timeBetweenDashes;
        SetInvencible();
        recoverTriggerSet = false;
    }

    public override bool CanGetConfused()
    {
        // A dashing ghost cannot be confused; at any other time it can.
        return !isDashing;
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        timeUntilNextDash = timeBetweenDashes;
        timeUntilNextMove = UnityEngine.Random.Range(minTimeBetweenMovements, maxTimeBetweenMovements);
        canAttack = true;
        canMove = true;
        isDashing = false;
        // Overrides the assignment above, so a dash can start as soon as the hero is in range
        // after entering.
        timeUntilNextDash = 0f;
        recoverTriggerSet = false;
        SetInvencible();
    }

    public override void SetInvencible()
    {
        // Invincible hits stay silent; SetVencible restores the sound.
        soundWhenHit = string.Empty;
        base.SetInvencible();
    }

    public override void SetVencible()
    {
        soundWhenHit = originalSoundwhenHit;
        base.SetVencible();
    }

    public override void OnPlayerLeaveRoom()
    {
        // Stops any patrol, dash or scale tween so the ghost does not keep moving after the hero
        // has left.
        transform.DOKill();
        base.OnPlayerLeaveRoom();
    }

    public override void ChooseAndApplyAction()
    {
        MoveFlames();
        timeUntilNextDash -= Time.deltaTime;
        remainingVencibleTime -= Time.deltaTime;

        // While vulnerable nothing else runs: the ghost waits for the timer, then fires Recover
        // once and leaves restoring invincibility to RecoverAnimationFinished.
        if (!enemy.enemyStats.Invencible)
        {
            if (remainingVencibleTime <= 0f  && !recoverTriggerSet)
            {
                enemyAnimator.SetTrigger(RECOVER_TRIGG_kKEY);
                flamesAnimator.SetBool(FLAMES_HIDE, false);
                recoverTriggerSet = true;
                ghostTangibleParticles.Stop();
            }
            return;
        }

        // The patrol timer only runs while the ghost is idle, so the wait starts again after each
        // move.
        if (canMove && !isMoving && !isDashing)
        {
            timeUntilNextMove -= Time.deltaTime;
            if (timeUntilNextMove <= 0f)
            {
                MakeMove();
                timeUntilNextMove = UnityEngine.Random.Range(minTimeBetweenMovements, maxTimeBetweenMovements);
            }
        }
    }

    private void MoveFlames()
    {
        // Skipped while paused, because the offset is added to the current position and would
        // otherwise keep drifting with Time.time frozen.
        if (Time.timeScale <= 0f)
        {
            return;
        }

        for (int i = 0; i < flames.Length; i++)
        {
            // Each flame bobs at its own rate: flame 0 uses angular speed 3, flame 2 uses 3.5. The
            // offset is added to the current y every frame and z is forced to 0.
            flames[i].position = new Vector3(flames[i].position.x, flames[i].position.y + 0.2f * Mathf.Sin(Time.time * (3f + i * .25f)), 0f);
        }
    }

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterGhostDeath();
        base.OnDeath();
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
    }

    public void MakeMove()
    {
        isMoving = true;
        Vector2 nextPosition = new Vector2();
        GetAndClampNewPosition(ref nextPosition);
        LookToDirection(nextPosition);

        // Duration is distance over patrolSpeed, so a 100-unit move at speed 50 takes 2 s, after
        // the 0.8 s delay.
        float duration = Vector2.Distance(transform.position, nextPosition) / patrolSpeed;
        // Kills any running tween on the transform so two moves never fight over position.
        transform.DOKill();

        move = transform.DOMove(nextPosition, duration)
            .SetEase(Ease.InOutSine).
            SetDelay(.8f).OnComplete(FinishMove).SetUpdate(false);
    }

    private void GetAndClampNewPosition(ref Vector2 pos)
    {
        // Bit mask built from the three named layers, so the check finds any collider on them.
        LayerMask layersToCheck = 1 << LayerMask.NameToLayer("RisenObstacle") |
        1 << LayerMask.NameToLayer("SunkenObstacle") | 1 << LayerMask.NameToLayer("LevelBoundary");

        bool positionAvailable = false;
        int maxAttempts = 5;

        while (!positionAvailable && maxAttempts > 0)
        {
            pos.x = UnityEngine.Random.Range(bounds.xMin, bounds.xMax);
            pos.y = UnityEngine.Random.Range(bounds.yMin, bounds.yMax);

            // A 9x9 box cast with zero distance works as an overlap test at the candidate point.
            RaycastHit2D hit = Physics2D.BoxCast(pos, Vector2.one * 9f, 0f, Vector2.zero, 0f, layersToCheck);
            if (hit.collider == null)
            {
                positionAvailable = true;
            }

            // After five blocked tries the last sampled point is kept anyway and is still clamped
            // below.
            maxAttempts--;
        }

        ClampPosition(ref pos);
        
    }

    private void ClampPosition(ref Vector2 pos)
    {
        if(bounds.height == 0f)
        {
            bounds = enemy.enemyRoom.GetRoomBounds();
        }
        // With bounds xMin 0 and xMax 300 and the 20 offset, x ends up in [20, 280].
        pos.x = Mathf.Clamp(pos.x, bounds.xMin + objectOffset, bounds.xMax - objectOffset);
        pos.y = Mathf.Clamp(pos.y, bounds.yMin + objectOffset, bounds.yMax - objectOffset);
    }

    public void FinishMove()
    {
        timeUntilNextMove = UnityEngine.Random.Range(minTimeBetweenMovements, maxTimeBetweenMovements);
        isMoving = false;
    }

    private void LookToDirection(Vector2 newPosition)
    {
        // Sprite faces left when the target is left of the ghost; the MovingUp flag is true when
        // the target is level or higher.
        if (newPosition.x < transform.position.x)
        {
            ghostSpriteRenderer.flipX = true;
        }
        else
        {
            ghostSpriteRenderer.flipX = false;
        }

        if (newPosition.y < transform.position.y)
        {
            enemyAnimator.SetBool(MOVING_UP_BOOL_KEY, false);
        }
        else
        {
            enemyAnimator.SetBool(MOVING_UP_BOOL_KEY, true);
        }
    }

    private void StartDash()
    {
        isDashing = true;
        // Cancels a patrol tween in progress; the actual dash tween starts later in
        // PreDashAnimationFinished.
        transform.DOKill();
        // check look left or right

        LookToDirection(heroMerchantTransform.position);
        enemyAnimator.SetTrigger(START_DASH_UP_TRIGG_KEY);
        flamesAnimator.SetBool(FLAMES_HIDE, true);
    }

    public void FinishDash()
    {
        enemyAnimator.SetTrigger(FINISH_DASH_TRIGG_KEY);
        flamesAnimator.SetBool(FLAMES_HIDE, false);
        ghostDashParticles.Stop();
    }

    public void RecoverAnimationFinished()
    {
        SetInvencible();
        canMove = true;
        canAttack = true;
        isMoving = false;
        isDashing = false;
        timeUntilNextMove = UnityEngine.Random.Range(minTimeBetweenMovements, maxTimeBetweenMovements);
    }

    public void PreDashAnimationFinished()
    {
        LookToDirection(heroMerchantTransform.position);
        Vector2 moveToPosition;
        // Unit direction to the hero taken at this moment, so the dash aims where the hero is when
        // the wind-up ends, not where he was when it started.
        moveToPosition = (heroMerchantTransform.position - transform.position).normalized;
        moveToPosition *= dashAttackMaxDistance;
        Vector2 dashTo = (Vector2)transform.position + moveToPosition;
        // Duration is measured before clamping, so a clamped, shorter dash takes the same time as
        // the full one and moves more slowly.
        float duration = Vector2.Distance(transform.position, dashTo) / dashAttackSpeed;
        ClampPosition(ref dashTo);
        transform.DOKill();
        move = transform.DOMove(dashTo, duration)
            .SetEase(Ease.InOutQuad).SetDelay(0f).OnComplete(FinishDash).SetUpdate(false);
        // Shrink takes the first eighth of the dash and regrowth the last quarter: for a 1 s dash
        // the ghost shrinks over 0.125 s and grows back from 0.75 s to 1 s.
        transform.DOScale(dashShrinkScale, move.Duration() / 8f);
        transform.DOScale(1f, move.Duration() / 4f).SetDelay((move.Duration() / 4f) * 3f);
        ghostDashParticles.Play();
    }

    public void PostDashAnimationFinished()
    {
        canAttack = true;
        isDashing = false;
        isMoving = false;
        timeUntilNextMove = UnityEngine.Random.Range(minTimeBetweenMovements, maxTimeBetweenMovements);
        timeUntilNextDash = timeBetweenDashes;
    }

    public void IdleAnimFinished()
    {
        if (mAnimatorOverride == null)
        {
            // The override controller is created once and installed on the Animator, so later
            // calls only swap the clip.
            mAnimatorOverride = new AnimatorOverrideController(GetComponent<Animator>().runtimeAnimatorController);
            GetComponent<Animator>().runtimeAnimatorController = mAnimatorOverride;
        }

        if (UnityEngine.Random.value < idleBreakClipProbability)
        {
            // Each time the idle clip ends, the next idle plays the break variant with probability
            // idleBreakClipProbability, else the plain clip.
            mAnimatorOverride["GhostIdleDown"] = idleBreakClipDown;
        }
        else
        {
            mAnimatorOverride["GhostIdleDown"] = idleClipDown;
        }
    }

    private bool _startedNoDamageTime = false;

    private IEnumerator StartHeroNoDamageSpanTime(float noDamageTime)
    {
        // Guard so only one cooldown runs at a time; while it is set, OnTriggerStay2D skips shield
        // and damage checks.
        if (_startedNoDamageTime) yield break;
        _startedNoDamageTime = true;
        yield return new WaitForSeconds(noDamageTime);
        _startedNoDamageTime = false;
    }

    public virtual void OnTriggerStay2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("ActionArea"))
        {
            if (Vector2.Distance(heroMerchantTransform.position, transform.position) <= damageZoneDistance)
            {
                // A roll through the ghost while canAttack holds makes it vulnerable for
                // baseVencibleTime, halts all motion and shows tangible particles.
                if (HeroMerchant.Instance.IsMerchantRolling() && canAttack)
                {
                    if(isDashing)
                    {
                        isDashing = false;
                    }
                    transform.DOKill();
                    remainingVencibleTime = baseVencibleTime;
                    SetVencible();
                    enemyAnimator.SetTrigger(GHOST_WAS_ROLLED_TRIGG_KEY);
                    flamesAnimator.SetBool(FLAMES_HIDE, true);
                    ghostDashParticles.Stop();
                    ghostTangibleParticles.Play();
                    canMove = false;
                    isMoving = false;
                    canAttack = false;
                    recoverTriggerSet = false;
                    // Restores full size in case the roll interrupted a dash while the ghost was
                    // shrunk.
                    transform.DOScale(1f, 0.5f);
                }
                else
                {
                    if(!_startedNoDamageTime)
                    {
                        if (HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject))
                        {
                            // A shielded contact is counted as a shield hit and then starts a
                            // 2-second window without further shield or damage checks.
                            HeroMerchant.Instance.heroMerchantController.weapon.transform.parent.GetComponentInChildren<ShortSword>().AddShieldHit(gameObject);
                            StartCoroutine("StartHeroNoDamageSpanTime", 2);
                        }
                        else
                        {
                            // Contact damage needs all of: the hero's health flag set, hero not
                            // intangible, ghost able to move, not vulnerable, and mid-dash.
                            if (HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat && !HeroMerchant.Instance.heroMerchantController.GetIntangibleMode() && canMove && remainingVencibleTime <= 0 && isDashing)
                            {
                                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
                            }
                        }
                    }
                }
            }
            else if (!isDashing && canAttack && timeUntilNextDash <= 0f)
            {
                // The hero is in the trigger but beyond damageZoneDistance, so the ghost starts a
                // dash once its cooldown has run out.
                StartDash();
            }
        }
    }   
}
