/*
 * Drives the tutorial golem turret, which aims along four axis directions but instantiates a fresh
 * projectile for each shot rather than drawing from a pool. ChooseAndApplyAction re-aims and
 * attacks on a short random timer, AttackPlayer fires the Shoot animator trigger at once, and
 * ShootProjectile spawns a projectile only when the last LookToPosition found a clear direction.
 * Spawned projectiles are tracked as GameObjects until they report back through
 * ProjectileDestroyed, or until they are destroyed along with the turret or when the hero leaves
 * the room.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class TutorialBrokenGolemTurretBehaviour : EnemyBehaviour
{
    [Header("Golem Turret")]
    public GameObject  projectilePrefab;

    //Variables
    private float attackThreshold = 5;
    public HeroMerchantController.Direction enemyDirection;
    /// <summary>
    /// Projectile objects still alive from this turret, removed through ProjectileDestroyed.
    /// </summary>
    private List<GameObject> _projectilesShot = new List<GameObject>();
    /// <summary>
    /// Seconds left before the next aim-and-attack attempt.
    /// </summary>
    private float patrolLapse;
    /// <summary>
    /// True only when LookToPosition found an unblocked direction; ShootProjectile checks it before
    /// spawning.
    /// </summary>
    private bool canShoot;

    /// <summary>
    /// Counter-clockwise order in which blocked directions are skipped, wrapping from down back to
    /// right.
    /// </summary>
    private List<Vector2> checkDirections = new List<Vector2>()
    {
        Vector2.right,
        Vector2.up,
        Vector2.left,
        Vector2.down
    };

    public override void Init()
    {
        base.Init();
        // Replaces the inherited push-back force with 50.
        attackPushBackwardsForce = 50f;
    }

    public override void  ChooseAndApplyAction()
    {
        // When the timer runs out the turret re-aims and attacks, then waits a random 0.001 to 0.1
        // seconds.
        if (patrolLapse <= 0)
        {
            // Re-aims on every attempt, even while already attacking.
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
        // Only risen obstacles and level boundaries count as blocking.
        LayerMask levelRisenObstacleLayerMask = (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("LevelBoundary"));
        // Offset vector to the hero, reduced to one axis and looked up in checkDirections as the
        // first direction to test.
        Vector2 targetDirection = (Vector2) heroMerchantTransform.position - (Vector2) transform.position +
                                  (Vector2) playerOffset;

        targetDirection = targetDirection.NormalizeOneDimensional();
        canShoot = false;
        int raycastIndex = checkDirections.IndexOf(targetDirection);

        // Up to four rays of 3 tiles each, starting at the hero's direction and turning
        // counter-clockwise. Example: the hero is to the right (index 0), right is blocked, up is
        // clear, so the turret faces Back. If every ray hits, canShoot stays false and the index
        // ends back at the start.
        for (int i = 0; i < checkDirections.Count; i++)
        {
            RaycastHit2D hit = Physics2D.Raycast(transform.position, checkDirections[raycastIndex],
                                   Constants.GetFloat("tileSize") * 3, levelRisenObstacleLayerMask);
            if (hit.collider == null)
            {
                canShoot = true;
                break;
            }
            Debug.DrawLine(transform.position, hit.point, Color.green, 2f);
            
            raycastIndex = (raycastIndex + 1) % checkDirections.Count;
        }
        
        // One axis is always nonzero here, so right, left, up and down map to Right, Left, Back
        // and Front, with just the matching animator flag set.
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
        // Walks along the axis with the larger gap to the hero and keeps the other coordinate.
        // Example: turret (0,0), hero (4,1): |dx| 4 is not below |dy| 1, so the target is (4 +
        // playerOffset.x, 0).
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
        // The Shoot trigger fires immediately, with no delay.
        enemyAnimator.SetTrigger("Shoot");
    }

    public override void AttackHit(GameObject other)
    {
        
        // Non-player hits, shields included, play the impact sound.
        if (!other.CompareTag("Player"))
        {
            PlayShotImpactSound();
        }

        // Shield and player hits both push the player back; damage needs a player hit and a living
        // turret.
        if (other.CompareTag("Player") || other.CompareTag("Shield"))
        {
            PushPlayerBackwards();
            if (other.CompareTag("Player"))
            {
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
        // Either coordinate within attackThreshold is enough; both need not match.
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
        // Re-aims as the attack ends so that the next shot uses a fresh direction.
        LookToPosition();
    }

    public void ShootProjectile()
    {
        // Nothing is spawned when the last LookToPosition found every direction blocked.
        if (canShoot)
        {
            // Spawns at the turret's own position with no rotation, then copies the turret's
            // scale.
            GameObject projectileGameObject = Instantiate(projectilePrefab, transform.position, Quaternion.identity);
            projectileGameObject.GetComponent<TutorialBrokenGolemTurretProjectile>().projectileDirection =
                enemyDirection;
            projectileGameObject.GetComponent<TutorialBrokenGolemTurretProjectile>().projectileOwner = gameObject;
            projectileGameObject.transform.localScale = transform.localScale;
            projectileGameObject.GetComponent<TutorialBrokenGolemTurretProjectile>().StartMove();
            _projectilesShot.Add(projectileGameObject);
        }
    }

    public void ProjectileDestroyed(TutorialBrokenGolemTurretProjectile projectile)
    {
        // Removal is by GameObject, matching how ShootProjectile stores entries.
        _projectilesShot.Remove(projectile.gameObject);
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
        //Destroy all the projectiles that the turret has shot.
        for (int i = 0; i < _projectilesShot.Count; i++)
        {
            // Unity's Destroy takes effect at the end of the frame, so the list can be walked
            // while the objects are destroyed.
            Destroy(_projectilesShot[i]);
        }
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        // Counts the kill in the hero's statistics after the base death handling.
        HeroStatistics.Instance.RegisterGolemTurretDeath();
    }
    
}
