/*
 * Drives a golem head that is invincible except while stunned. StartLookingAtPlayer faces the
 * player for idleTime, then FinishLookingAtPlayer plans a charge through PolyNav2D and fires the
 * Attack trigger. TakeNextMove, the path callback, fixes runOverDirection, and TryRunOverPlayer
 * launches the body with one impulse. A head-on crash into a boundary, shield or rock while
 * attacking stuns it for stunTime and makes it damageable until RecoverFromStun, while
 * EndRunOverAttack returns an unstunned charge to idle. Mass is 10 during a charge and 9999
 * afterwards, which leaves the idle head very hard to shove.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class GolemHeadBehaviour : EnemyBehaviour
{
    private Rigidbody2D enemyRigidbody;
    [HideInInspector] public float runOverRepeatTime = 5;
    [HideInInspector] public float runOverForce = 9000;
    [Header("Golem Head")] 
    
    public Collider2D runOverCollider;
    private float stunTime = 4f;
    private bool lookAtPlayer;
    public ParticleSystem breakParticles;
    private bool isRandomMove;
    public PolyNav2D polyNavInstance;
    private float idleTime = 1.2f;
    private float maxAngleToReceiveDamage = 90;
    private Vector2 runOverDirection = Vector2.zero;
    private bool isDirectAttack = true;
    private float defaultAttackPushBackwardsForce = 400;
    private PlaySoundResult rollResult;

    public override void Init()
    {
        base.Init();
        enemyRigidbody = enemy.GetComponent<Rigidbody2D>();
        enemy.enemyStats.Invencible = true;
        enemyState = EnemyState.Idle;
        attackPushBackwardsForce = defaultAttackPushBackwardsForce;
    }

    public void StartLookingAtPlayer()
    {
        if (!lookAtPlayer)
        {
            lookAtPlayer = true;
            // The guard keeps repeat calls from queueing extra FinishLookingAtPlayer invokes
            // during one look.
            Invoke(nameof(FinishLookingAtPlayer), idleTime);
            enemyAnimator.ResetTrigger("Attack");
        }
    }

    public void FinishLookingAtPlayer()
    {
        TryTakeNextMove();
        enemyAnimator.SetTrigger("Attack");
        lookAtPlayer = false;
    }

    public override void ChooseAndApplyAction()
    {
        if (lookAtPlayer)
        {
            LookToPosition();
        }
    }

    /// <summary>
    /// Only the dominant axis reaches the animator, with ties going to X: (-30, 10) sends DistanceX
    /// -30 and DistanceY 0. While attacking the charge direction is used, so the head faces where
    /// it rolls rather than the player.
    /// </summary>
    public override void LookToPosition()
    {
        distanceX = enemyState == EnemyState.Attacking
            ? runOverDirection.x
            : heroMerchantTransform.position.x + playerOffset.x - transform.position.x;
        distanceY = enemyState == EnemyState.Attacking
            ? runOverDirection.y
            : heroMerchantTransform.position.y + playerOffset.y - transform.position.y;
        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            enemyAnimator.SetFloat("DistanceX", distanceX);
            enemyAnimator.SetFloat("DistanceY", 0f);
        }
        else
        {
            enemyAnimator.SetFloat("DistanceY", distanceY);
            enemyAnimator.SetFloat("DistanceX", 0f);
        }
    }

    public void TryTakeNextMove()
    {
        SetEnemyMass(10);
        enemyState = EnemyState.Attacking;
        isDirectAttack = true;
        if (polyNavInstance == null)
        {
            polyNavInstance = FindObjectOfType<PolyNav2D>();
        }

        // The path is requested now and handled in TakeNextMove when it arrives.
        polyNavInstance.FindPath(transform.position, heroMerchantTransform.position + playerOffset, TakeNextMove);
    }

    private void TakeNextMove(Vector2[] path)
    {
        // Zero speed keeps the nav agent from steering, so the head moves only by impulses.
        enemy.navAgent.maxSpeed = 0;
        Vector3 chargeDirection = heroMerchantTransform.position + playerOffset - transform.position;
        // Adds up to 20 units of jitter, so the aim is not exact.
        chargeDirection += (Vector3) Random.insideUnitCircle * 20f; // Add a random vector inside the unitary circle
        chargeDirection.z = 0;
        if (path != null)
        {
            // More than two points means the route bends, so the head charges at the first
            // intermediate waypoint, and TryRunOverPlayer then keeps that direction instead of
            // re-aiming.
            if (path.Length > 2)
            {
                Vector2 toWaypoint =
                    new Vector2(path[1].x - transform.position.x, path[1].y - transform.position.y);
                chargeDirection = toWaypoint.normalized;
                isDirectAttack = false;
            }

            for (int i = 0; i < path.Length - 1; i++)
            {
                Debug.DrawLine(path[i], path[i + 1], Color.red, 1);
            }
        }

        runOverDirection = chargeDirection.normalized;
    }


    public void TryRunOverPlayer()
    {
        SetEnemyMass(10);
        if (isDirectAttack)
        {
            Debug.DrawLine(heroMerchantTransform.position + playerOffset, transform.position, Color.yellow, 1);
            runOverDirection = heroMerchantTransform.position + playerOffset - transform.position;
            runOverDirection += (Vector2) Random.insideUnitCircle * 20f; // Add a random vector inside the unitary circle
            runOverDirection = runOverDirection.normalized;
        }

        runOverCollider.enabled = true;
        // With a unit direction and the default runOverForce, the impulse size is 80 × 9000 =
        // 720000.
        enemyRigidbody.AddForce(runOverDirection * 80 * runOverForce, ForceMode2D.Impulse);
        // This toggle is not read anywhere in this class.
        isRandomMove = !isRandomMove;
        PlayBreakParticles();
    }

    public void EndRunOverAttack()
    {
        StopRollSound();
        SetEnemyMass(9999);
        runOverCollider.enabled = false;
        enemyState = EnemyState.Idle;
    }

    public override void AttackHit(GameObject other)
    {
        if (enemyState == EnemyState.Attacking)
        {
            if (other.CompareTag("Player"))
            {
                // Turning the run-over collider off right away means one charge hurts the player
                // once.
                runOverCollider.enabled = false;
                if (HeroMerchant.Instance.heroMerchantController.isTrapped)
                {
                    // A trapped player receives no push-back.
                    attackPushBackwardsForce = 0;
                }
                else
                {
                    attackPushBackwardsForce = defaultAttackPushBackwardsForce;
                }

                base.AttackHit(other);
                enemyAnimator.ResetTrigger("StunEnd");
                enemyAnimator.ResetTrigger("AttackClash");
            }
        }
    }

    public override void AttackHit(Collision2D other)
    {
        if (enemyState == EnemyState.Attacking)
            if (other.collider.CompareTag("LevelBoundary") || other.collider.CompareTag("Shield") ||
                other.collider.CompareTag("Rock"))
            {
                StopRollSound();
                MasterAudio.PlaySound("golem_dungeon_golem_crash");
                HeroMerchant.Instance.heroMerchantController.VibrateForTime(
                    Constants.GetFloat("defaultStrongEnemyVibrationIntensity"),
                    Constants.GetFloat("defaultStrongEnemyVibrationDuration"));
                // The stun applies only when the charge direction is within 90 degrees of the
                // negated first contact normal, so a glancing or backward contact makes a sound
                // and shake but causes no stun. A collision with no contacts never stuns.
                if (other.contacts.Length > 0 && Mathf.Abs(Vector3.Angle(runOverDirection, -other.contacts[0].normal)) < maxAngleToReceiveDamage)
                {
                    runOverCollider.enabled = false;
                    enemyState = EnemyState.Stunned;
                    Debug.Log("Enemy Golem Head stunned");

                    enemy.enemyStats.Invencible = false;
                    enemyAnimator.ResetTrigger("AttackClash");
                    enemyAnimator.ResetTrigger("StunEnd");
                    enemyAnimator.SetTrigger("AttackClash");
                    CameraManager.Instance.Rumble(Constants.GetFloat("golemHeadCrashScreenShakeTime"),
                        Constants.GetFloat("golemHeadCrashScreenShakeValue"), Random.insideUnitSphere.normalized,
                        Constants.GetInt("golemKingAttacksShakeVibration"));

                    // Cancelling first makes a new stun restart the full stunTime, not keep an
                    // earlier timer.
                    CancelInvoke(nameof(RecoverFromStun));
                    Invoke(nameof(RecoverFromStun), stunTime);
                }
            }
    }

    public void RecoverFromStun()
    {
        enemyAnimator.ResetTrigger("StunEnd");
        enemyAnimator.SetTrigger("StunEnd");
        enemyState = EnemyState.Idle;
        enemy.enemyStats.Invencible = true;
        enemyAnimator.ResetTrigger("AttackClash");
    }

    public void PlayBreakParticles()
    {
        if (breakParticles != null)
        {
            breakParticles.Play();
        }
    }

    public void StopBreakParticles()
    {
        if (breakParticles != null)
        {
            breakParticles.Stop();
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterGolemHeadDeath();
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        AttackHit(collision);
    }

    public void PlayRollSound()
    {
        // Stopping the previous variation first keeps just one roll loop playing.
        if (rollResult != null)
        {
            rollResult.ActingVariation.Stop();
        }

        rollResult = MasterAudio.PlaySound("golem_dungeon_golem_roll");
    }

    private void OnDestroy()
    {
        StopRollSound();
    }


    public void StopRollSound()
    {
        if (rollResult != null)
        {
            rollResult.ActingVariation.FadeOutNow(0.5f);
            // Fades over 0.5 seconds, then stops the variation once the fade has finished.
            DG.Tweening.DOVirtual.DelayedCall(0.5f, delegate { rollResult.ActingVariation.Stop(); });
        }
    }
}
