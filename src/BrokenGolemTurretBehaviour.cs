/*
 * Drives a golem turret enemy that picks one of four axis directions toward the hero, fires pooled
 * projectiles along it, and clears its projectiles when it is destroyed or the hero leaves the
 * room. ChooseAndApplyAction runs on a short random timer, re-aims through LookToPosition and
 * calls AttackPlayer, which schedules the Shoot animator trigger after shootDelay. ShootProjectile
 * spawns a projectile only when the last LookToPosition set canShoot, and records it in
 * _projectilesShot until the projectile reports back through ProjectileDestroyed. Init must run
 * before any shot so that the pool named by projectilePooledName exists.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class BrokenGolemTurretBehaviour : EnemyBehaviour
{
    [Header("Golem Turret")]
    public GameObject  projectilePrefab;

    //Variables
    private float attackThreshold = 5;
    public HeroMerchantController.Direction enemyDirection;
    /// <summary>
    /// Projectiles currently in flight from this turret; ProjectileDestroyed removes entries and
    /// DestroyProjectiles drains them.
    /// </summary>
    private List<BrokenGolemTurretProjectile> _projectilesShot = new List<BrokenGolemTurretProjectile>();
    public float shootDelay;
    /// <summary>
    /// Seconds left before the next aim-and-attack attempt in ChooseAndApplyAction.
    /// </summary>
    private float patrolLapse;
    /// <summary>
    /// Set by LookToPosition, true only when one of the four rays found no obstacle;
    /// ShootProjectile checks it before spawning.
    /// </summary>
    private bool canShoot;

    /// <summary>
    /// Candidate firing directions in counter-clockwise order; LookToPosition steps through them
    /// with wraparound, so this order decides which side is tried next when the aim is blocked.
    /// </summary>
    private List<Vector2> checkDirections = new List<Vector2>()
    {
        Vector2.right,
        Vector2.up,
        Vector2.left,
        Vector2.down
    };

    private string projectilePooledName
    {
        // Pool key shared by every enemy with the same name and projectile prefab.
        get { return enemy.name + "_" + projectilePrefab.name; }
    }

    public override void Init()
    {
        base.Init();
        // Six projectiles are preallocated and the pool is not allowed to grow.
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, amount: 6,
            amountCanGrow: false);
        attackPushBackwardsForce = 50f;
    }

    public override void  ChooseAndApplyAction()
    {
        // When the countdown runs out the turret re-aims and attacks, then waits a random 0.001 to
        // 0.1 seconds before trying again.
        if (patrolLapse <= 0)
        {
            // While attacking, the facing stays as it is; QuitAttackState re-aims once the attack
            // ends.
            if (enemyState != EnemyState.Attacking)
                LookToPosition();
            AttackPlayer();
            patrolLapse = Random.Range(0.001f, 0.1f);
        }
        else
        {
            patrolLapse -= Time.deltaTime;
        }
    }

    public override void LookToPosition()
    {
        // Only risen obstacles and level boundaries block a firing direction.
        LayerMask levelRisenObstacleLayerMask = (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("LevelBoundary"));
        // Vector from the turret to the hero shifted by playerOffset, reduced to one axis and
        // looked up in checkDirections to pick the first ray to try.
        Vector2 targetDirection = (Vector2) heroMerchantTransform.position - (Vector2) transform.position +
                                  (Vector2) playerOffset;
        
        targetDirection = targetDirection.NormalizeOneDimensional();
        canShoot = false;
        int raycastIndex = checkDirections.IndexOf(targetDirection);

        // Tries at most four rays, starting at the hero's direction and turning counter-clockwise,
        // and the first ray with no hit within 2.4 tiles wins. Example: the hero is above (index
        // 1) but blocked, left is clear, so the index moves to 2 and the turret faces Left. If all
        // four are blocked, canShoot stays false and the index wraps back to the starting
        // direction.
        for (int i = 0; i < checkDirections.Count; i++)
        {
            RaycastHit2D hit = Physics2D.Raycast(transform.position, checkDirections[raycastIndex],
                                   Constants.GetFloat("tileSize") * 2.4f, levelRisenObstacleLayerMask);
            if (hit.collider == null)
            {
                canShoot = true;
                break;
            }
            Debug.DrawLine(transform.position, hit.point, Color.green, 2f);
            
            raycastIndex = (raycastIndex + 1) % checkDirections.Count;
        }
        
        // The chosen vector lies on one axis, so exactly one branch below applies: right maps to
        // Right, left to Left, up to Back, down to Front, and only the matching animator flag is
        // set.
        targetDirection = checkDirections[raycastIndex];
        
        if (Mathf.Abs(targetDirection.x) >= Mathf.Abs(targetDirection.y))
        {
            //X >= Y. EnemyDirection should be Right/Left.
            if (targetDirection.x >= 0.0f)
            {
                enemyDirection = HeroMerchantController.Direction.Right;
                enemyAnimator.SetBool("DirectionRight", true);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Left;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", true);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
        }
        else
        {
            //Y >= X EnemyDirection should be Up/Down.
            if (targetDirection.y >= 0.0f)
            {
                enemyDirection = HeroMerchantController.Direction.Back;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", true);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Front;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", true);
            }
        }
    }

    public override void MoveEnemy()
    {
        // Moves along one axis only, the one where the hero is farther away. Example: turret at
        // (0,0), hero at (1,5): |dx| 1 < |dy| 5, so the destination is (0, 5 + playerOffset.y).
        if (canMove)
        {
            enemyAnimator.SetTrigger("Walk");
            enemyState = EnemyState.PursuingPlayer;
            //Check if turret cords are alineated WITH THE OFFSET.
            //Turret is going to recalculate his path if any of his cords are not alineated with the player.
            //If some are alineated move only on the cord not alineated.
            if (Mathf.Abs(transform.position.x - heroMerchantTransform.position.x) <
                Mathf.Abs(transform.position.y - heroMerchantTransform.position.y))
            {
                //Turret alineated in X (+0.4f). Move only on Y.
                enemy.navAgent.SetDestination(new Vector2(transform.position.x, heroMerchantTransform.position.y + playerOffset.y));
            }
            else
            {
                //Turret alineated in Y (0.4f). Move only on X.
                enemy.navAgent.SetDestination(new Vector2(heroMerchantTransform.position.x + playerOffset.x, transform.position.y));
            }
        }
    }

    public override void AttackPlayer()
    {
        enemyState = EnemyState.Attacking;
        // The Shoot trigger fires after shootDelay seconds rather than now; the projectile itself
        // is only spawned by ShootProjectile.
        Invoke("ShootAnimation", shootDelay);
    }

    public override void AttackHit(GameObject other)
    {

        // Anything other than the player, shields and walls included, plays the impact sound.
        if (!other.CompareTag("Player"))
        {
            PlayShotImpactSound();
        }
        
        // Player and shield hits both push the player back, but only a player hit deals damage,
        // and only while this turret is still alive.
        if (other.CompareTag("Player") || other.CompareTag("Shield"))
        {
            PushPlayerBackwards();
            if (other.CompareTag("Player"))
            {
                Debug.Log("Enemy " + gameObject + " attack hit player");
                if (enemy.enemyStats.isAlive)
                {
                    HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
                }
            }
        }
    }

    public bool AreTurretCordsAlineatedToTarget(float xCord, float yCord)
    {
        Vector3 offsetPlayerPos = heroMerchantTransform.position + playerOffset;
        // True when either coordinate is within attackThreshold of the offset hero position. For
        // example, an x gap of 3 passes even with a y gap of 100.
        if (Mathf.Abs(xCord - offsetPlayerPos.x) < attackThreshold ||
            Mathf.Abs(yCord - offsetPlayerPos.y) < attackThreshold)
        {
            return true;
        }
        return false;
    }

    public void SetAttackState()
    {
        enemyState = EnemyState.Attacking;
    }

    public void QuitAttackState()
    {
        enemyState = EnemyState.Idle;
        // Re-aims here because ChooseAndApplyAction skips LookToPosition while the state is
        // Attacking.
        LookToPosition();
    }

    private void ShootAnimation()
    {
        enemyAnimator.SetTrigger("Shoot");

    }
    
    public void ShootProjectile()
    {
        // Uses the direction and clearance from the last LookToPosition; nothing is spawned when
        // every direction was blocked.
        if (canShoot)
        {
            GameObject projectileGameObject = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
            
            // A pooled object keeps its previous transform, so parent, position, rotation and
            // scale are all reset here.
            projectileGameObject.transform.SetParent(enemy.enemyRoom.transform);
            projectileGameObject.transform.position = GetProyectileSpawnPosition();
            projectileGameObject.transform.rotation = Quaternion.identity;
            projectileGameObject.transform.localScale = transform.localScale;
            
            BrokenGolemTurretProjectile projectileBehaviour = projectileGameObject.GetComponent<BrokenGolemTurretProjectile>();
            
            // With this callback set, the projectile's DestroyNow hands the object back to the
            // pool instead of destroying it.
            projectileBehaviour.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
            projectileBehaviour.projectileDirection = enemyDirection;
            projectileBehaviour.projectileOwner = this.gameObject;
            projectileBehaviour.StartMove();
            _projectilesShot.Add(projectileBehaviour);
        }
    }

    public void ProjectileDestroyed(BrokenGolemTurretProjectile projectile)
    {
        _projectilesShot.Remove(projectile);
    }

    public void PlayChargeSound()
    {
        MasterAudio.PlaySound("golem_dungeon_turret_shot_charge");
    }

    public void PlayShootSound()
    {
        MasterAudio.PlaySound("golem_dungeon_turret_shot");
    }

    public void PlayShotImpactSound()
    {
        MasterAudio.PlaySound("golem_dungeon_turret_shot_impact");
    }

    /// <summary>
    /// Empty override, so this behaviour plays no death sound of its own.
    /// </summary>
    public override void PlayDeathSound()
    {
    }

    public override void OnEnemyDestroyed()
    {
        base.OnEnemyDestroyed();
        DestroyProjectiles();
    }

    public override void OnPlayerLeaveRoom()
    {
        base.OnPlayerLeaveRoom();
        DestroyProjectiles();
    }

    public void DestroyProjectiles()
    {
        // Iterates over a copy because each DestroyNow calls back into ProjectileDestroyed, which
        // removes items from _projectilesShot during the loop.
        List<BrokenGolemTurretProjectile> _projectilesCopy = new List<BrokenGolemTurretProjectile>(_projectilesShot);

        //Destroy all the projectiles that the turret has shot.
        for (int i = 0; i < _projectilesCopy.Count; i++)
        {
            // Unity's object truth test skips entries whose object has already been destroyed.
            if(_projectilesCopy[i])
                _projectilesCopy[i].DestroyNow();
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        // Counts the kill in the hero's statistics after the base death handling.
        HeroStatistics.Instance.RegisterGolemTurretDeath();
    }
    
}
