/*
 * Drives a rooted ranged enemy that re-faces the hero on a timer and picks each action from the
 * hero's distance and from the facing read off its animator state. Close to the hero it pursues
 * while the hero is inside its forward cone, and otherwise stops and postpones its next re-facing.
 * Farther away it starts a shot animation gated by a recovery timer, and ShootAttack fires a
 * pooled projectile. Each unstunned call leaves it damageable only while the hero stands behind
 * it. While stunned it only waits for the hero to come near enough to rearm.
 */
using UnityEngine;

/// <summary>
/// Golem Butler behaviour.
/// </summary>
public class GolemButlerBehaviour : EnemyBehaviour 
{
    #region UnityVariables

    [Header("Golem Butler")]
    public GameObject projectilePrefab;

    #endregion

    #region InheritedMethods

    public void Start()
    {
        // It starts rooted. Facing is set once now, then refreshed every 2.5 seconds after a 0.1
        // second delay, until ChooseAndApplyAction or OnDisable cancels that schedule.
        ForbidEnemyMovement();
        //Initial orientation
        LookToPosition();
        InvokeRepeating("LookToPosition", 0.1f, 2.5f);
    }

    private void OnDisable()
    {
        // CancelInvoke by name also drops the single delayed LookToPosition queued while waiting.
        // Unity runs Start once, so re-enabling the object does not restore the repeating
        // schedule.
        CancelInvoke("LookToPosition");
    }

    public override void Init()
    {
        base.Init();

        // The pool is prefilled with 2 projectiles under the per-instance key below, which
        // ShootAttack draws from and each projectile returns to.
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 2, false);
        previousEnemyHealth = enemy.enemyStats.CurrentHealth;
    }

    private string projectilePooledName
    {
        // The key joins the enemy's name and the prefab's name, so two butlers with the same name
        // share one pool.
        get { return enemy.name + "_" + projectilePrefab.name; }
    }

    /// <summary>
    /// Vector3.Angle is unsigned, so a 60 degree limit on either side gives a 120 degree forward
    /// cone.
    /// </summary>
    private float fieldOfVisionAngle = 60f;

    /// <summary>
    /// The world-unit distances and second-based delays below are all read by ChooseAndApplyAction
    /// and TryShootAttack.
    /// </summary>
    private float distanceToRearm = 80f;
    private float waitWhileWillIsNearTime = 2.5f;
    private bool shotEnabled = true;
    private float rangeAttackMinDistance = 150f;
    private float shootAttackRecoverTime = 1.6f;

    /// <summary>
    /// All the shooting behaviours of the GolemButler.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        if (enemy.enemyBehaviour.enemyState != EnemyState.Stunned)
        {
            // Below 150 units it holds position or pursues, and at 150 or more it shoots. For
            // example, a hero at 120 units in front makes it move, and the same hero at 160 units
            // gets a shot.
            if (Vector2.Distance(this.transform.position, heroMerchantTransform.position) < rangeAttackMinDistance)
            {
                if (IsPlayerInFieldOfVision())
                {
                    MoveEnemy();
                    if (isWaiting)
                        isWaiting = false;
                }
                else
                {
                    // isWaiting makes this delay be scheduled once per stretch out of view.
                    // Cancelling also removes Start's repeating call, so from then on facing
                    // updates only through this single delayed call and TryShootAttack.
                    if (!isWaiting)
                    {
                        isWaiting = true;
                        CancelInvoke("LookToPosition");
                        Invoke("LookToPosition", waitWhileWillIsNearTime);
                    }
                    StopEnemy();
                }
            }
            else
            {
                TryShootAttack();
            }

            // Invincibility is recomputed on every unstunned call, so turning to face the hero
            // closes the window for damage at once.
            if (IsPlayerInBack())
                enemy.enemyStats.Invencible = false;
            else
                enemy.enemyStats.Invencible = true;
        }
        else
        {
            // When stunned, it rearms once the hero comes within 80 units; this branch measures
            // with Vector3 where the other uses Vector2.
            if (Vector3.Distance(transform.position, heroMerchantTransform.position) < distanceToRearm)
            {
                RearmEnemy();
            }
        }
    }

    void TryShootAttack()
    {
        // The gate stays closed for 1.6 seconds after a shot starts. It turns to the hero first,
        // so the animation plays in that direction.
        if (shotEnabled)
        {
            shotEnabled = false;
            LookToPosition();
            enemyAnimator.SetTrigger("ShootAttack");
            Invoke("RecoverShot", shootAttackRecoverTime);
        }
    }

    private float previousEnemyHealth;
    private bool isWaiting;

    #endregion

    /// <summary>
    /// Where the projectiles are shot.
    /// </summary>
    void ShootAttack()
    {


        // The projectile is parented to the room and not to the butler, so it does not follow the
        // butler's later movement. onShouldBeDestroyed sends it back to the same pool.
        GameObject projectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
        projectile.transform.SetParent(enemy.enemyRoom.transform);
        projectile.transform.position = GetProyectileSpawnPosition();
        projectile.transform.rotation = Quaternion.identity;
        GolemButlerProjectile p = projectile.GetComponent<GolemButlerProjectile>();
        p.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        // The direction runs from the spawn point to the hero and is left unnormalized.
        p.projectileDirection = heroMerchantTransform.position - (Vector3)GetProyectileSpawnPosition();
        p.projectileOwner = this.gameObject;
        p.StartMove();
    }

    void RecoverShot()
    {
        // Clearing any other pending RecoverShot keeps a stale call from reopening the gate early.
        CancelInvoke("RecoverShot");
        shotEnabled = true;
    }

    public override void EnemyWasHit(float newHealthValue)
    {
        base.EnemyWasHit(newHealthValue);
        // Being hit starts pursuit right away, whatever the hero's distance or position.
        MoveEnemy();
    }

    public override void HealthNotChangedWhenHit(float newHealth)
    {
        base.HealthNotChangedWhenHit(newHealth);
        PlayNoDamagedSound();
        PushPlayerBackwards(attackPushBackwardsForce);
    }

    #region Sounds

    public void PlayDamagedSound()
    {
    }

    public void PlayNoDamagedSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("golem_dungeon_butler_shield_hit");
    }

    public void PlayShootSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("golem_dungeon_golembutler_shot");
    }

    #endregion

    /// <summary>
    /// Flag that tells if the player is in this enemy field of vision.
    /// </summary>
    /// <returns><c>true</c>, if player is in vision, <c>false</c> otherwise.</returns>
    public bool IsPlayerInFieldOfVision()
    {
        Vector3 directionToCheck = Vector3.zero;
        // Facing comes from the current state name on animator layer 0. If no listed state
        // matches, the direction stays zero, and unlike IsPlayerInBack this method has no guard
        // for that case.
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkUp") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackUp") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseUp"))
            directionToCheck = Vector3.up;
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkDown") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDown") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseDown"))
            directionToCheck = -1f * Vector3.up;
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkRight") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackRight") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseRight"))
            directionToCheck = Vector3.right;
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkLeft") ||
                    enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackLeft") ||
                    enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseLeft"))
            directionToCheck = -1f * Vector3.right;
        // For example, when facing right, a hero 45 degrees up-right is in view, but a hero
        // straight above at 90 degrees is not.
        if (Mathf.Abs(Vector3.Angle(directionToCheck, heroMerchantTransform.position - this.transform.position)) < fieldOfVisionAngle)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Flag that tells if the player is in this enemy back.
    /// </summary>
    /// <returns><c>true</c>, if player is in back, <c>false</c> otherwise.</returns>
    public bool IsPlayerInBack()
    {
        // Facing is found the same way as in IsPlayerInFieldOfVision. For example, when facing up,
        // a hero straight below gives a butler-minus-hero vector pointing up, which makes an angle
        // of 0 and counts as behind.
        Vector3 directionToCheck = Vector3.zero;
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkUp") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackUp") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseUp"))
            directionToCheck = Vector3.up;
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkDown") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDown") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseDown"))
            directionToCheck = -1f * Vector3.up;
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkRight") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackRight") ||
            enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseRight"))
            directionToCheck = Vector3.right;
        if (enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("WalkLeft") ||
                    enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackLeft") ||
                    enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackDefenseLeft"))
            directionToCheck = -1f * Vector3.right;
        // Measures from hero to butler, so the hero counts as behind when within 55 degrees of the
        // facing direction on the far side; a zero facing vector never counts.
        if (directionToCheck != Vector3.zero && Vector3.Angle(directionToCheck, this.transform.position - heroMerchantTransform.position) < 55f)
            return true;
        else
            return false;
    }

    #region GolemButlerActions

    /// <summary>
    /// Disarms health, heavies the enemy and play the animation.
    /// </summary>
    public void DisarmEnemy()
    {
        // A mass of 100 makes pushes move it far less while it is stunned. In that state
        // ChooseAndApplyAction only checks whether to rearm.
        enemy.enemyStats.Invencible = true;
        enemyState = EnemyState.Stunned;
        enemyAnimator.SetTrigger("Deactivation");
        SetEnemyMass(100f);
        ForbidEnemyMovement();
    }

    /// <summary>
    /// Rearms health, unweighis the enemy and play the animation.
    /// </summary>
    public void RearmEnemy()
    {
        enemy.enemyStats.Invencible = false;
        enemyState = EnemyState.PursuingPlayer;
        // Mass goes back to the weight in the stats, which undoes the 100 set by DisarmEnemy.
        SetEnemyMass(enemy.enemyStats.weight);
        enemyAnimator.SetTrigger("Reactivation");
    }

    #endregion

    public override void PlayDeathSound()
    {
    }

    public void PlayShotImpactSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("golem_dungeon_golembutler_shot_impact");
    }

    public override void AttackHit(GameObject other)
    {
        base.AttackHit(other);
        // The impact sound plays only for hits on objects not tagged Player.
        if (other.tag != "Player")
        {
            PlayShotImpactSound();
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        // The death is recorded after the base death handling has run.
        HeroStatistics.Instance.RegisterGolemButlerDeath();
    }
}
