/*
 * Controls an enemy that the boss spawns and that does not move: a countdown reset to a random 2
 * to 5 seconds triggers the "Shoot" animation, whose events aim the head, set the attack state and
 * fire pooled projectiles toward the player. Its projectile pool key comes from the boss. On death
 * it reports to the boss so the boss's helper count drops.
 */
using UnityEngine;

public class CuttingBehaviour : EnemyBehaviour
{
    [Header("Cutting")]

    public CarnivorousMutaeBossBehaviour boss;
    public GameObject projectilePrefab;

    public HeroMerchantController.Direction enemyDirection;

    public Transform head;

    private float attackLapse;

    private bool isAiming;

    private float attackThreshold = 5f; //If cordX or cordY of projectile are closed than attackTreshold to cordX or cordY of HeroMerchant that means that projectile and HeroMerchant are aligned.

    public EnemyState debugState
    {
        get
        {
            return enemyState;
        }
    }

    /// <summary>
    /// Falls back to "BOSS_NULL" when no boss is set.
    /// </summary>
    public string projectilePooledName
    {
        get
        {
            if (boss)
                return boss.cuttingProjectilePooledName;
            else
                return "BOSS_NULL";

        }
    }

    /// <summary>
    /// Removing OnInternalDeath before adding it keeps a single subscription if Init runs more than
    /// once.
    /// </summary>
    public override void Init()
    {
        enemyAnimator = GetComponent<Animator>();

        base.Init();

        if (enemy.initAtStart)
            StartTargetingPlayer();
        attackPushBackwardsForce = 50f;

        enemy.enemyStats.OnDeath -= OnInternalDeath;
        enemy.enemyStats.OnDeath += OnInternalDeath;
    }

    /// <summary>
    /// Lets the boss drop this helper from its tracked list, freeing a place under its spawn cap.
    /// </summary>
    private void OnInternalDeath()
    {
        boss.OnEnemyDead(this);
    }

    /// <summary>
    /// attackLapse counts down by frame time; once it is not above zero, it is reset to a whole 2
    /// to 5 seconds (int Random.Range excludes 6) and a shot starts. Since it starts at 0, the
    /// first shot comes on the first update.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {

            LookToPosition();

            if (attackLapse > 0)
            {

                attackLapse -= Time.deltaTime;
            }
            else
            {
                attackLapse = Random.Range(2,6);
                AttackPlayer();
            }

        }
    }

    /// <summary>
    /// Turns only the head, and only between StartAiming and StopAiming, to face the player; the
    /// angle is truncated to whole degrees.
    /// </summary>
    public override void LookToPosition()
    {
        if (isAiming)
            head.eulerAngles = Vector3.forward * (int)Extensions.GetAngleFromVector(Vector3.right, (heroMerchantTransform.position - transform.position).normalized);

    }
    public override void MoveEnemy()
    {

    }

    public override void AttackPlayer()
    {
        enemyAnimator.SetTrigger("Shoot");
    }

    /// <summary>
    /// Damage is dealt to the player only while this enemy is alive.
    /// </summary>
    public override void AttackHit(GameObject other)
    {

        if (other.CompareTag("Player"))
        {
            if (enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }

            Vector2 pushBackDirection = Vector2.zero;

            switch (enemyDirection)
            {
                case HeroMerchantController.Direction.Back:
                    pushBackDirection = new Vector2(0, 1) * attackPushBackwardsForce;
                    break;
                case HeroMerchantController.Direction.Front:
                    pushBackDirection = new Vector2(0, -1) * attackPushBackwardsForce;
                    break;
                case HeroMerchantController.Direction.Left:
                    pushBackDirection = new Vector2(-1, 0) * attackPushBackwardsForce;
                    break;
                case HeroMerchantController.Direction.Right:
                    pushBackDirection = new Vector2(1, 0) * attackPushBackwardsForce;
                    break;
            }
        }
    }

    /// <summary>
    /// True when either axis is within attackThreshold of the player: a projectile at x 103 with
    /// the player at x 100 counts as aligned whatever the y gap.
    /// </summary>
    public bool AreTurretCordsAlineatedToTarget(float xCord, float yCord)
    {
        if (Mathf.Abs(xCord - heroMerchantTransform.position.x) < attackThreshold
            || Mathf.Abs(yCord - heroMerchantTransform.position.y) < attackThreshold)
        {
            return true;
        }
        else
        {
            return false;
        }
    }


    //Animation Events!//

    public void StartAiming()
    {
        isAiming = true;
    }

    public void StopAiming()
    {
        isAiming = false;
    }

    /// <summary>
    /// Resets the "Shoot" trigger so one set by AttackPlayer during the attack does not linger.
    /// </summary>
    public void SetAttackState()
    {
        enemyAnimator.ResetTrigger("Shoot");

        enemyState = EnemyState.Attacking;
    }

    public void QuitAttackState()
    {
        enemyState = EnemyState.Idle;
        LookToPosition();

    }

    /// <summary>
    /// Fires a pooled projectile from this position toward where the player stands now, copying
    /// this enemy's scale; the owner lets the projectile report hits back through AttackHit. If the
    /// pool gives nothing, it logs and also reports whether the pool exists.
    /// </summary>
    public void ShootProjectile()
    {
        GameObject projectile =  DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
        if (projectile)
        {
            projectile.transform.SetParent(enemy.enemyRoom.transform);
            projectile.transform.position = transform.position;
            projectile.transform.rotation = Quaternion.identity;
            projectile.transform.localScale = transform.localScale;
            CuttingProjectile projectileScript = projectile.GetComponent<CuttingProjectile>();
            projectileScript.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
            projectileScript.projectileDirection = (Vector2)(HeroMerchant.Instance.transform.position - transform.position);
            projectileScript.projectileOwner = gameObject;
            projectileScript.StartMove();
        }
        else
        {
            Debug.Log("CuttingBehaviour - ShootProjectile | Projectile not found");
            if(!DungeonManager.Instance.poolManager.poolsCollection.ContainsKey(projectilePooledName))
            {
                Debug.Log("CuttingBehaviour - ShootProjectile | Does NOT exist pool for " + projectilePooledName);
            }
        }
    }

    public void OnGrowEnded()
    {
        enemyAnimator.SetTrigger("ToIdle");
    }

    //Sounds...
    public void PlayShootSound()
    {
        AudioManager.Instance.golemTurretShoot.FXPlay();
    }

    public void StopShootSound()
    {
        //No need to stop since it is an one-shot... 
    }

    public override void PlayDeathSound()
    {
    }
}
