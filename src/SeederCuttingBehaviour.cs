/*
 * Runs a stationary shooter that turns its head toward the hero while aiming and sets the Shoot
 * trigger on a random timer. The shoot animation calls ShootProjectile, and the spawned projectile
 * reports hits back through AttackHit. An aim state machine switches aiming and the attack state
 * on and off. On death the enemy tells parentEnemy, if that parent is still alive.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class SeederCuttingBehaviour : EnemyBehaviour
{
    [Header("Cutting")]
    public ForestSeederBehaviour parentEnemy;
    public GameObject projectilePrefab;
    public HeroMerchantController.Direction enemyDirection;

    public Transform head;

    /// <summary>
    /// Seconds until the next shot; it starts at 0, so the first update that is allowed to act
    /// shoots at once.
    /// </summary>
    private float attackLapse;
    private bool isAiming;

    public EnemyBehaviour.EnemyState debugState
    {
        get { return enemyState; }
    }

    #region Init
    /// <summary>
    /// Fetches the animator before base.Init, starts targeting when the enemy is flagged to start
    /// at once, and hooks OnInternalDeath to the stats' death event.
    /// </summary>
    public override void Init()
    {
        enemyAnimator = GetComponent<Animator>();

        base.Init();

        if (enemy.initAtStart)
        {
            StartTargetingPlayer();
        }

        attackPushBackwardsForce = 50f;

        enemy.enemyStats.OnDeath += OnInternalDeath;
    }

    private void OnInternalDeath()
    {
        if(parentEnemy && parentEnemy.enemy.enemyStats.isAlive)
        {
            parentEnemy.OnEnemyDead(this);
        }
    }

    public override void OnPlayerLeaveRoom()
    {
        base.OnPlayerLeaveRoom();

        enemy.enemyStats.Die();
    }

    #endregion

    #region Actions
    public override void ChooseAndApplyAction()
    {
        if (!canMove)
            return;

        LookToPosition();
        
        // When the countdown reaches zero or below, the integer overload of Random.Range draws 2
        // to 5, so shots come 2 to 5 seconds apart.
        if (attackLapse > 0)
            attackLapse -= Time.deltaTime;
        else
        {
            attackLapse = Random.Range(2, 6);
            AttackPlayer();
        }
    }

    public override void LookToPosition()
    {
        if (isAiming)
        {
            // The int cast truncates the angle to whole degrees before it becomes the head's z
            // rotation.
            head.eulerAngles = Vector3.forward * (int)(Extensions.GetAngleFromVector(Vector3.right,(heroMerchantTransform.position-transform.position).normalized));
        }
    }

    public override void MoveEnemy()
    {

    }

    public override void AttackPlayer()
    {
        enemyAnimator.SetTrigger("Shoot");
    }

    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Player"))
        {
            // Damage applies only while this enemy is alive, so a projectile that lands after its
            // owner died does no damage.
            if (enemy.enemyStats.isAlive)
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);

            Vector2 direction = Vector2.zero;
            switch (enemyDirection)
            {
                case HeroMerchantController.Direction.Back:
                    direction = new Vector2(0, 1) * attackPushBackwardsForce;
                    break;
                case HeroMerchantController.Direction.Front:
                    direction = new Vector2(0, -1) * attackPushBackwardsForce;
                    break;
                case HeroMerchantController.Direction.Left:
                    direction = new Vector2(-1, 0) * attackPushBackwardsForce;
                    break;
                case HeroMerchantController.Direction.Right:
                    direction = new Vector2(1, 0) * attackPushBackwardsForce;
                    break;
            }
        }
    }
    #endregion

    //Called from Enemy Aim state local machine
    #region State Machine Calls

    private float attackThreshold = 5.0f;
    /// <summary>
    /// True when the point is within 5 units of the hero on either axis; (100, 40) against a hero
    /// at (103, 200) passes because |100 - 103| = 3.
    /// </summary>
    public bool AreTurretCordsAlineatedToTarget(float xCord, float yCord)
    {
        if (Mathf.Abs(xCord - heroMerchantTransform.position.x) < attackThreshold ||
            Mathf.Abs(yCord - heroMerchantTransform.position.y) < attackThreshold)
        {
            return true;
        }
        return false;
    }

    public void StartAiming()
    {
        isAiming = true;
    }
    public void StopAiming()
    {
        isAiming = false;
    }

    public void SetAttackState()
    {
        // Clears any Shoot trigger the timer set during this attack, so it does not start a second
        // shot straight away.
        enemyAnimator.ResetTrigger("Shoot");
        enemyState = EnemyState.Attacking;
    }
    public void QuitAttackState()
    {
        enemyState = EnemyState.Idle;
        LookToPosition();
    }
    #endregion

    // Called from Animations
    #region Animation Calls
    public void ShootProjectile()
    {
        GameObject pProjectile = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
        SeederCuttingProjectile projectileScript = pProjectile.GetComponent<SeederCuttingProjectile>();

        // The direction is left unnormalized because the projectile normalizes it; StartMove below
        // reads it, so it must be set first.
        projectileScript.projectileDirection = (((Vector2)HeroMerchant.Instance.transform.position) - (Vector2)transform.position);
        projectileScript.projectileOwner = this.gameObject;

        pProjectile.transform.localScale = transform.localScale;
        projectileScript.StartMove();

    }


    public void OnGrowEnded()
    {
        // Sends the animator to idle once the grow animation ends.
        enemyAnimator.SetTrigger("ToIdle");
    }

    public void PlayShootSound()
    {
        AudioManager.Instance.golemTurretShoot.FXPlay();
    }

    public void StopShootSound()
    {

    }

    public override void PlayDeathSound()
    {

    }
    #endregion


}
