/*
 * Runs a stationary-style turret familiar that sees enemies only along four axis-aligned rays and
 * fires only horizontally or vertically. Decide hands control to FollowWill or Attack. Attack sets
 * the cooldown and calls ShootToEnemy, which stores the shot direction under SHOOT_DIRECTION_KEY
 * and triggers the attack animation, then parks the state machine. ShootProjectile later reads
 * that stored direction to place and launch a pooled projectile, hits come back through
 * OnProjectileHitEnemy, and OnFinishedShooting restarts the state machine. OnChangeToDungeonArea
 * must fill the pool before ShootProjectile takes objects from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class GolemTurretFamiliar : FamiliarBase
{
    [Header("(Specific) Projectile")]
    public GameObject projectilePrefab;
    
    /// <summary>
    /// Data-store key for the last shot direction. ShootToEnemy writes it, and ShootProjectile
    /// reads it twice: once for the spawn offset and once for the flight direction.
    /// </summary>
    protected const string SHOOT_DIRECTION_KEY = "shootDirection";

    /// <summary>
    /// The pool name is built from the prefab name, so a prefab named "Bolt" uses the pool
    /// "GolemTurretFamiliar_Bolt". The prefix keeps it apart from MotherGolemFamiliar's pools,
    /// which use another prefix.
    /// </summary>
    private string projectilePooledName { get {return "GolemTurretFamiliar_" + projectilePrefab.name; } }

    /// <summary>
    /// Distance from the turret's position along the shot direction where a projectile appears.
    /// With the default of 2 and a Right shot, the projectile spawns 2 units along the vector that
    /// TranslateDirectionEnumToVector returns for Right.
    /// </summary>
    public float spawnOffset = 2f;
    
    protected override void Update () {
        base.Update ();
    }
    
    /// <summary>
    /// Draws, in the editor only, the same four 1000-unit rays that GetEnemiesOnSight casts. The
    /// two vector arrays must be kept in step or the gizmo will show the wrong lines of sight.
    /// </summary>
    protected void OnDrawGizmosSelected () {
        Gizmos.color = Color.magenta;
        Vector3[] vectors = new Vector3[]{
            (new Vector3(-1,0,0)),
            (new Vector3(0,-1,0)),
            (new Vector3(1,0,0)),
            (new Vector3(0,1,0))
        }; 
        
        for(int i = 0; i < vectors.Length; ++i)
        {
            Gizmos.DrawLine(this.transform.position, (this.transform.position + (vectors[i] * (1000))));
        }
    }
    
    public override void OnChangeToDungeonArea()
    {
        base.OnChangeToDungeonArea();
        // Creates or tops up the projectile pool with 10 instances, so that ShootProjectile has
        // objects to take.
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 10, false);
    }

    public override void OnAmuletSpawn()
    {
        // Without a DungeonManager there is no pool manager, so the pool is only prepared when a
        // dungeon is active.
        if (DungeonManager.Instance != null)
        {
            OnChangeToDungeonArea();
        }
    }

    protected override void Decide(float delta)
    {
        if (ShouldAttack())
        {
            SetState(Attack);
        }
        else
        {
            SetState(FollowWill);
        }
    }
    
    /// <summary>
    /// When Will's destination is unreachable, the familiar teleports if Will's position is
    /// walkable and otherwise just stops. Only the non-teleport paths go on to update the walking
    /// animation.
    /// </summary>
    protected override void FollowWill(float delta)
    {
        if (ShouldAttack())
        {
            SetState(Attack);
            return;
        }
        // CHECK IF WILL IS REACHABLE
        if (!CheckIfWillDestinationIsReachable())
        // CHECK IF WILL POSITION IS NOT AT WALL OR OBSTACLE
        {
            if (CheckIfWillPositionIsWalkable())
            {
                    FamiliarMovement.StopMoving();
                    TeleportInFrontOfWill();
                    return;
            }
            else
            {
                FamiliarMovement.StopMoving();
            }
        }
        else // move around will as usual
        {
                SetStoppingDistance(stoppingDistance_followWill);
                SetMaxSpeed(followWillSpeed);
                MoveFollowWill();
        }
        
        SetWalkingDirection();
        animator.SetBool("Walk", FamiliarMovement.IsMoving());
    }
    
    protected override void Attack(float delta)
    {
        if (ShouldFollowWill())
        {
            SetState(FollowWill);
            return;
        }

        // While the stored cooldown is above zero the state returns without firing and stays in
        // Attack.
        if (GetData(ATTACK_COOLDOWN_KEY, 0f) > 0)
        {
            return;
        }
        
        // Each call reruns the raycasts and may pick a different random target from the one
        // ShouldFollowWill just saw.
        Enemy enemy = GetPreferredEnemy();
        
        if(enemy != null)
        {
            FamiliarMovement.StopMoving();
            // The cooldown is stored before the shot so that the next entry into Attack waits.
            SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
            ShootToEnemy(enemy);
            SetState(null); // stop logic while waiting for event
        }
        
    }
    
    /// <summary>
    /// Both predicates only test whether GetPreferredEnemy finds anything, and each call also
    /// overwrites TARGET_KEY.
    /// </summary>
    protected override bool ShouldAttack()
    {
        return GetPreferredEnemy() != null;
    }
    
    protected override bool ShouldFollowWill()
    {
        return GetPreferredEnemy() == null;
    }
    
    /// <summary>
    /// The result is null when no enemy is in sight, and otherwise an enemy from the sighted list.
    /// A non-boss is preferred, and a boss is only taken when the filtered pick yields nothing. For
    /// example, if the stored target is a boss and a slime sits on one ray, the first branch swaps
    /// to the slime.
    /// </summary>
    protected override Enemy GetPreferredEnemy()
    {
        List<Enemy> enemies = GetEnemiesOnSight();
        Enemy target = GetTargetedEnemy();

        if (target != null && target.IsBoss() && enemies.Count > 0)
        {
            // Moves away from a boss target whenever anything is in sight. The pick may come back
            // null, which the later checks handle.
            target = enemies.GetRandom(enemy => enemy != null && !enemy.IsBoss());
        }

        // last resort, something is wrong amd relly need a new target
        if (!enemies.Contains(target) && enemies.Count > 0)
        {
            // Covers a stored target that is no longer on any ray.
            target = enemies.GetRandom();
        }

        // not valid attack boss
        if (!enemies.Contains(target) || (target != null && target.IsBoss()))
        {
            // Reached when the target is still not sighted or is still a boss, so the selection
            // starts over.
            target = null;

            // we have options
            if (enemies.Count > 0)
            {
                // a non boos
                target = enemies.GetRandom(enemy => enemy != null && !enemy.IsBoss());

                // nop, we don't have, any enemy i guess it is ok
                if (target == null)
                {
                    target = enemies.GetRandom();
                }
            }
        }

        // The choice is stored under TARGET_KEY so later reads see the same enemy.
        SetData(TARGET_KEY, target);
        return target;
    }
    
    /// <summary>
    /// Casts one 1000-unit ray in each of the four axis directions and looks only at the first
    /// collider each ray hits, so at most four entries are added. Returns an empty list outside a
    /// room.
    /// </summary>
    protected override List<Enemy> GetEnemiesOnSight()
    {
        if (CurrentDungeonRoom == null)
            return new List<Enemy>();
            
        // Boundary and obstacle layers are in the mask so that a ray stops at them, which means an
        // enemy behind a wall or risen obstacle is not seen.
        LayerMask layerMask = LayerMask.GetMask(new string[] { "LevelBoundary", "RisenObstacle", "EnemyBoundary", "FlyingEnemy", "GroundEnemy" });
    
        Collider2D col;
        
        Vector3[] vectors = new Vector3[]{
            (new Vector3(-1,0,0)),
            (new Vector3(0,-1,0)),
            (new Vector3(1,0,0)),
            (new Vector3(0,1,0))
        }; 
        
        List<Enemy> enemies = new List<Enemy>();
        
        for(int i = 0; i < vectors.Length; ++i)
        {
            col = (Physics2D.Raycast(this.transform.position, vectors[i], 1000, layerMask)).collider;

            if (col != null)
            {   
                Enemy enemyComponent = col.GetComponent<Enemy>();
                if (enemyComponent == null)
                {
                    // A hit may land on a separate damage-receiver collider, which leads to its
                    // enemy through gameObjectToAdvise.
                    EnemyDamageReceiver enemyDamageReceiver = col.GetComponent<EnemyDamageReceiver>();
                    if (enemyDamageReceiver != null)
                    {
                        enemyComponent = enemyDamageReceiver.gameObjectToAdvise.enemy;
                    }
                }

                // Leaves out breakables, enemies with no health left and invincible enemies, so
                // none of them can become a target.
                if (enemyComponent != null && !(enemyComponent is BreakableObject) && (enemyComponent.enemyStats.CurrentHealth > 0) && !enemyComponent.enemyStats.Invencible)
                {
                    enemies.Add(enemyComponent);
                }
            }
        }

        return enemies;
    }

    /// <summary>
    /// Turns the dominant movement axis into 0 up, 1 right, 2 down or 3 left, and sets the blend to
    /// direction / 3. For example, movement (0.2, -0.9) has the larger y, which is negative, so it
    /// gives 2 and a blend of about 0.667. Ties go to the vertical branch.
    /// </summary>
    private void SetWalkingDirection()
    {
        if (FamiliarMovement.IsMoving())
        {
            Vector2 vectorDifference = FamiliarMovement.GetMovementDirection();
            if (Mathf.Abs(vectorDifference.x) > Mathf.Abs(vectorDifference.y))
            {
                if (vectorDifference.x > 0)
                {
                    animator.SetInteger("Direction", 1);
                }
                else
                {
                    animator.SetInteger("Direction", 3);
                }
            }
            else
            {
                if (vectorDifference.y > 0)
                {
                    animator.SetInteger("Direction", 0);
                }
                else
                {
                    animator.SetInteger("Direction", 2);
                }
            }
            animator.SetFloat("DirectionBlend", animator.GetInteger("Direction") / 3f);
        }
    }
    
    /// <summary>
    /// Picks the dominant axis of the offset from the turret to the enemy's damageable point. For
    /// example, an enemy at (5, -12) from a turret at (0, 0) has |dy| greater than |dx| with dy
    /// negative, which gives Front and an animator direction of 2. Back means positive y here.
    /// </summary>
    private void ShootToEnemy(Enemy enemy)
    {
        //limit attack to just vertical and horizontal
        Debug.Log("ShootToEnemy - enemy.name: " + enemy.name + " - enemy.gameObject.name: " + enemy.gameObject.name + " - (id: " + enemy.gameObject.GetInstanceID() + ")");
        float destX = enemy.GetEnemyDamageablePosition().x;
        float destY = enemy.GetEnemyDamageablePosition().y;
        float turretX = this.transform.position.x;
        float turretY = this.transform.position.y;
        HeroMerchantController.Direction shootDirection;
        int shootingDirection = 0; // back
        Debug.Log("ShootToEnemy - distanceX: " + Mathf.Abs(destX - turretX));
        Debug.Log("ShootToEnemy - distanceY: " + Mathf.Abs(destY - turretY));
        if (Mathf.Abs(destX - turretX) > Mathf.Abs(destY -  turretY))
        {
            if (destX > turretX)
            {
                shootDirection = HeroMerchantController.Direction.Right;
                shootingDirection = 1;
            }
            else
            {
                shootDirection = HeroMerchantController.Direction.Left;
                shootingDirection = 3;
            }
        }
        else
        {
            if (destY > turretY)
            {
                shootDirection = HeroMerchantController.Direction.Back;
                shootingDirection = 0;
            }
            else
            {
                shootDirection = HeroMerchantController.Direction.Front;
                shootingDirection = 2;
            }
        }
        
        // The direction is stored because the projectile is only spawned later, in
        // ShootProjectile.
        SetData(SHOOT_DIRECTION_KEY, shootDirection);
        Debug.Log("ShootToEnemy - shootingDirection: " + shootingDirection);
        Debug.Log("ShootToEnemy - shootDirection: " + shootDirection);
        animator.SetBool("Walk", false);
        animator.SetInteger("Direction", shootingDirection);
        animator.SetTrigger("Attack");
    }
    
    /// <summary>
    /// Takes a pooled projectile, parents it to the current room and offsets it along the stored
    /// direction, using Front if none was stored. It resets the rotation, copies the turret's
    /// scale, then wires the return-to-pool callback and the owner before starting the flight.
    /// </summary>
    public void ShootProjectile()
    {
        GameObject projectileArt = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
        projectileArt.transform.SetParent(CurrentDungeonRoom.transform);
        projectileArt.transform.position = this.transform.position + ((Vector3)TranslateDirectionEnumToVector(GetData(SHOOT_DIRECTION_KEY, HeroMerchantController.Direction.Front)) * spawnOffset);
        projectileArt.transform.rotation = Quaternion.identity;
        projectileArt.transform.localScale = this.transform.localScale; 
        
        GolemTurretFamiliarProjectile projectileComponent = projectileArt.GetComponent<GolemTurretFamiliarProjectile>();
        // Hands the finished projectile back to the pool instead of destroying it.
        projectileComponent.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        projectileComponent.projectileDirection = GetData(SHOOT_DIRECTION_KEY, HeroMerchantController.Direction.Front);
        // The projectile uses its owner to report hits back to OnProjectileHitEnemy.
        projectileComponent.projectileOwner = this.gameObject;
        projectileComponent.StartMove();
    }
    
    public void OnProjectileHitEnemy(Enemy enemy)
    {
        DealDamageToEnemy(enemy);
    }
    
    /// <summary>
    /// Resumes the state machine after the shot. It checks FollowWill first, then Attack, then
    /// falls back to Decide.
    /// </summary>
    public void OnFinishedShooting()
    {
        if (ShouldFollowWill())
        {
            SetState(FollowWill);
            return;
        }
        else if (ShouldAttack())
        {
            SetState(Attack);
        }
        else
        {
            SetState(Decide);
        }
    }
}
