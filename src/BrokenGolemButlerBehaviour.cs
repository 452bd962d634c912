/*
 * Enemy whose Start forbids movement and whose facing is refreshed on a repeating 2.5-second timer
 * and on each hit. Each ChooseAndApplyAction call checks the hero's distance: when the hero is
 * close it stops and pushes the next turn back by waitWhileWillIsNearTime, and when the hero is
 * farther away it turns at once. Invencible is set again on every call from IsPlayerInBack, which
 * reads the facing from the current animator state name. Blocked hits play a shield sound and push
 * the hero back. DisarmEnemy and RearmEnemy switch between the stunned state and pursuit.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class BrokenGolemButlerBehaviour : EnemyBehaviour
{
    [Header("Golem Butler")]
    public GameObject projectilePrefab;

    float previousEnemyHealth;
    /// <summary>
    /// True while the hero stays inside rangeAttackMinDistance, so the delayed turn is scheduled
    /// once per close stretch instead of being rescheduled on every call.
    /// </summary>
    bool isWaiting;
    /// <summary>
    /// Half-angle of the view cone in degrees: the hero counts as seen within 60 degrees either
    /// side of the facing.
    /// </summary>
    float fieldOfVisionAngle = 60;
    float distanceToRearm = 80;
    float waitWhileWillIsNearTime = 4;
    bool shotEnabled = true;
    /// <summary>
    /// Distance in world units below which the golem stops and waits, e.g. a hero 120 units away
    /// triggers the wait and one 200 away does not.
    /// </summary>
    private float rangeAttackMinDistance = 150;
    private float shootAttackRecoverTime = 1.6f;

    public void Start()
    {
        ForbidEnemyMovement();
    }

    void OnEnable()
    {
        // The first turn comes 2.5 s after enabling, then one every 2.5 s. OnDisable cancels it,
        // so each enable starts a single fresh timer.
        InvokeRepeating("LookToPosition", 2.5f, 2.5f);
    }

    void OnDisable()
    {
        CancelInvoke("LookToPosition");
    }

    #region Overrides

    public override void Init()
    {
        base.Init();
        previousEnemyHealth = enemy.enemyStats.CurrentHealth;
    }

    public override void ChooseAndApplyAction()
    {
        // Vector2.Distance compares x and y only and ignores any z difference.
        if (Vector2.Distance(transform.position, heroMerchantTransform.position) < rangeAttackMinDistance)
        {
            if (!isWaiting)
            {
                isWaiting = true;
                // CancelInvoke drops both the pending call and the repeating timer from OnEnable.
                // Until the next enable, turns come only from this delayed call, the else branch
                // or a hit.
                CancelInvoke("LookToPosition");
                Invoke("LookToPosition", waitWhileWillIsNearTime);

            }
            // The golem is stopped on every close call, not only on the first one.
            StopEnemy();
        }
        else
        {
            isWaiting = false;
            LookToPosition();
        }

        // The golem is vulnerable only while the hero is behind it. Any other position, including
        // beside it, makes it invincible until the next call.
        if (IsPlayerInBack())                       
            enemy.enemyStats.Invencible = false;     
        else                                        
            enemy.enemyStats.Invencible = true;      

    }

    public override void EnemyWasHit(float newHealthValue)
    {

        base.EnemyWasHit(newHealthValue);
        // A hit turns the golem and moves it at once, without waiting for the timer.
        LookToPosition();
        MoveEnemy();
    }

    public override void HealthNotChangedWhenHit(float newHealth)
    {
        base.HealthNotChangedWhenHit(newHealth);
        PlayNoDamagedSound();
        // Blocked hits give audible feedback and knock the hero back by attackPushBackwardsForce.
        PushPlayerBackwards(attackPushBackwardsForce);
    }

    public void PlayDamagedSound()
    {
    }

    public void PlayNoDamagedSound()
    {
        MasterAudio.PlaySound("golem_dungeon_butler_shield_hit");
    }

    #endregion

    #region Check Attack Direction To Avoid Damage

    public bool IsPlayerInFieldOfVision()
    {
        Vector3 enemyDirection = Vector3.zero;

        // Facing comes from the name of the layer-0 state. If no listed state matches, the facing
        // stays zero, and Vector3.Angle returns 0 for a zero vector, so the hero then counts as in
        // view.
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkUp") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackUp") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseUp"))
            enemyDirection = Vector3.up;

        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkDown") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDown") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseDown"))
            enemyDirection = -1 * Vector3.up;

        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkRight") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackRight") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseRight"))
            enemyDirection = Vector3.right;

        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkLeft") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackLeft") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseLeft"))
            enemyDirection = -1 * Vector3.right;

        // Angle between the facing and the golem-to-hero vector. For example, facing right with
        // the hero at (+100, +100) relative to the golem gives 45, which is below 60, so the
        // result is true.
        if (Mathf.Abs(Vector3.Angle(enemyDirection, heroMerchantTransform.position - transform.position)) < fieldOfVisionAngle)
            return true;    
        else
            return false;
    }

    public bool IsPlayerInBack()
    {
        Vector3 enemyDirection = Vector3.zero;

        // Facing is read the same way as in IsPlayerInFieldOfVision. For example, facing up with
        // the hero straight below gives a golem-from-hero vector pointing up, an angle of 0, and
        // so counts as behind.
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkUp") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackUp") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseUp"))
            enemyDirection = Vector3.up;

        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkDown") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDown") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseDown"))
            enemyDirection = -1 * Vector3.up;

        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkRight") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackRight") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseRight"))
            enemyDirection = Vector3.right;

        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkLeft") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackLeft") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseLeft"))
            enemyDirection = -1 * Vector3.right;

        // Hero is behind when the golem-from-hero vector is within 55 degrees of facing; a zero
        // facing vector never counts.
        if (enemyDirection != Vector3.zero && Vector3.Angle(enemyDirection, transform.position - heroMerchantTransform.position) < 55)
            return true;
        else
            return false;
    }

    #endregion

    #region Disarm And Rearm Methods

    /// <summary>
    /// Switches to the stunned state: invincible, mass raised to 100, movement forbidden. If
    /// ChooseAndApplyAction still runs, it overwrites Invencible on its next call.
    /// </summary>
    public void DisarmEnemy()
    {
        enemy.enemyStats.Invencible = true;
        enemyState = EnemyState.Stunned;
        enemyAnimator.SetTrigger("Deactivation");
        SetEnemyMass(100);
        ForbidEnemyMovement();
    }

    /// <summary>
    /// Restores the stat weight as mass and returns to pursuit. Movement is not re-allowed here.
    /// </summary>
    public void RearmEnemy()
    {
        enemy.enemyStats.Invencible = false;
        enemyState = EnemyState.PursuingPlayer;
        SetEnemyMass(enemy.enemyStats.weight);
        enemyAnimator.SetTrigger("Reactivation");
    }

    #endregion

    public override void PlayDeathSound()
    {
    }

    #region Attack Methods

    public void PlayShotImpactSound()
    {
        MasterAudio.PlaySound("golem_dungeon_golembutler_shot_impact");
    }

    public override void AttackHit(GameObject other)
    {
        base.AttackHit(other);

        // Only non-Player targets get the impact sound here. Player hits are left to
        // base.AttackHit.
        if (other.tag != "Player")
            PlayShotImpactSound();      
    }

    #endregion

    protected override void OnDeath()
    {
        base.OnDeath();
        // The statistic is recorded after the base death handling has run.
        HeroStatistics.Instance.RegisterGolemButlerDeath();
    }
}
