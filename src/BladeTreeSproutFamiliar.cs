/*
 * Controls a familiar that shoots pooled leaf projectiles at room enemies and wanders while its
 * attack cools down. The pool is filled when a dungeon area is entered. Decide, FollowWill, Attack
 * and Wander pass control between each other through SetState. Attack starts the cooldown, sets
 * the Shoot trigger and clears the state. The machine stays stopped until OnNewLeafGrown sets
 * Wander. ShootLeaf draws a leaf from the pool and aims it at a visible enemy, and the leaf
 * reports its hits back through OnLeafHitEnemy.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BladeTreeSproutFamiliar : FamiliarBase
{
    [Header("(Specific) Projectile")]
    public GameObject projectilePrefab;
    
    [Header("(Specific) Movement variables")]
    public float wanderSpeed = 40f;
    public float minRandMovement = 40f;
    public float maxRandMovement = 90f;
    public float stoppingDistance_randomMove;
    

    /// <summary>
    /// Pool key: a prefab named Leaf gives BladeTreeSproutFamiliar_Leaf. ShootLeaf must build the
    /// same key to draw from the pool created here.
    /// </summary>
    string projectilePooledName
    {
        get
        {
            return "BladeTreeSproutFamiliar_" + projectilePrefab.name;
        }
    }
    public override void OnChangeToDungeonArea()
    {
        base.OnChangeToDungeonArea();
        // Runs on every dungeon area change, so the pool exists before ShootLeaf asks for a
        // projectile.
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 2, false);
    }


    #region State Machine
    /// <summary>
    /// Priority is attack, then wander, then follow Will. Wander keeps the cooldown value; the
    /// other branches clear all data.
    /// </summary>
    protected override void Decide(float delta)
    {
        if (ShouldAttack())
        {
            DeleteAllData();
            SetState(Attack);
            return;
        } 
        if (ShouldWander())
        {
            DeleteAllDataExcept(this.ATTACK_COOLDOWN_KEY);
            FamiliarMovement.StopMoving();
            SetState(Wander);
            return;
        }

        DeleteAllData();
        SetState(FollowWill);
    }

    protected override void FollowWill(float delta)
    {
        if (ShouldAttack())
        {
            SetState(Attack);
            return;
        }
        
        if (ShouldWander())
        {
            DeleteAllDataExcept(this.ATTACK_COOLDOWN_KEY);
            FamiliarMovement.StopMoving();
            SetState(Wander);
            return;
        }
        
        //DUPLICATED CODE
        if (!CheckIfWillDestinationIsReachable())
        {
            if (CheckIfWillPositionIsWalkable())
            {
                FamiliarMovement.StopMoving();
                TeleportInFrontOfWill(true, true);
                return;
            }
            else
            {
                FamiliarMovement.StopMoving();
            }
        }
        else
        {
          
            SetStoppingDistance(this.stoppingDistance_followWill);
            SetMaxSpeed(this.followWillSpeed);
            this.MoveFollowWill();
        }
        //DUPLICATED CODE
        if (FamiliarMovement.IsMoving())
        {
            animator.SetTrigger("Walk");
        }
        else
        {
            animator.SetTrigger("Idle");
        }
    }

    /// <summary>
    /// First falls back to following Will or wandering. Otherwise it stops, starts the cooldown,
    /// sets the Shoot trigger and clears the state, so nothing runs until OnNewLeafGrown sets
    /// Wander.
    /// </summary>
    protected override void Attack(float delta)
    {
        if (ShouldFollowWill())
        {
            DeleteAllData();
            FamiliarMovement.StopMoving();
            SetState(FollowWill);
            return;
        }
        
        if (ShouldWander())
        {
            DeleteAllDataExcept(this.ATTACK_COOLDOWN_KEY);
            SetState(Wander);
            return;
        }
        
        FamiliarMovement.StopMoving();

        this.SetData(this.ATTACK_COOLDOWN_KEY, attackCooldown);
        this.animator.SetTrigger("Shoot");
        
        SetState(null);
    }
    #endregion

    /// <summary>
    /// With enemies present, ShouldAttack and ShouldWander differ only in IsCooldown, so the
    /// familiar alternates between shooting and wandering; with no enemies it does neither.
    /// </summary>
    protected override bool ShouldAttack()
    {
        return this.GetRoomEnemies().Count > 0 && !IsCooldown();
    }
    protected override bool ShouldDecide()
    {
        return base.ShouldDecide() && !ShouldWander();
    }
    
    /// <summary>
    /// Picks a random room enemy for which the first thing hit by a ray toward it is a
    /// non-breakable enemy rather than a wall or obstacle. The enemy hit need not be the candidate
    /// itself. With onlyOnSight false, it falls back to any random enemy; with true, the result can
    /// be null.
    /// </summary>
    Enemy ChooseEnemyTarget(bool onlyOnSight = false)
    {
        if (CurrentDungeonRoom == null)
        {
            return null;
        }

        Enemy choosen_target = null;
        
        LayerMask checkMask = LayerMask.GetMask(
            "LevelBoundary",
            "RisenObstacle",
            "EnemyBoundary",
            "FlyingEnemy",
            "GroundEnemy");

        choosen_target = GetRandomEnemyInRoom(x =>
        {
            var hit = Physics2D.Raycast(transform.position, x.transform.position - transform.position, 1000, checkMask);
            Collider2D collider = hit.collider;
            Enemy hitEnemy = null;
            if (collider != null)
            {
                hitEnemy = collider.GetComponent<Enemy>();
                if (hitEnemy == null)
                {
                    // A hit on a damage-receiver collider is mapped to the enemy that the receiver
                    // reports to.
                    EnemyDamageReceiver receiver = collider.GetComponent<EnemyDamageReceiver>();
                    if (receiver != null)
                    {
                        hitEnemy = receiver.gameObjectToAdvise.enemy;
                    }
                }
            }

            return hitEnemy != null && !(hitEnemy is BreakableObject);
        });
        
        if (choosen_target == null && !onlyOnSight)
        {
            choosen_target = GetRandomEnemyInRoom();
        }

        return choosen_target;
    }
    private void ShootLeaf()
    {
        Enemy choosen_target = ChooseEnemyTarget(true);
        GameObject leaf = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);

        // The leaf is parented to the current room and reset to the familiar's position and scale,
        // so a mirrored familiar fires a mirrored leaf.
        leaf.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform);
        leaf.transform.position = transform.position;
        leaf.transform.rotation = Quaternion.identity;
        leaf.transform.localScale = transform.localScale;

        BladeTreeSproutFamiliarProjectile blade_leaf = leaf.GetComponent<BladeTreeSproutFamiliarProjectile>();
        // The projectile returns itself to the pool through ReturnObject rather than being
        // destroyed.
        blade_leaf.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        blade_leaf.projectileOwner = this.gameObject;
        blade_leaf.StartMove(choosen_target);
    }

    void OnLeafBroken()
    {
        
    }
    public void OnNewLeafGrown()
    {
        SetState(Wander);
    }
    /// <summary>
    /// The familiar deals the damage, so the leaf only has to report the hit.
    /// </summary>
    public void OnLeafHitEnemy(Enemy enemy)
    {
        this.DealDamageToEnemy(enemy);
    }


    protected void Wander(float delta)
    {
        if (ShouldAttack())
        {
            SetState(Attack);
            return;
        }
        if (ShouldFollowWill())
        {
            DeleteAllData();
            FamiliarMovement.StopMoving();
            SetState(FollowWill);
            return;
        }
        if (ShouldDecide())
        {
            SetState(Decide);
            return;
        }

        // A new random move of minRandMovement to maxRandMovement units at wanderSpeed starts only
        // after the previous move has finished.
        if (!FamiliarMovement.IsMoving())
        {
            SetStoppingDistance(this.stoppingDistance_randomMove);
            SetMaxSpeed(this.wanderSpeed);
            this.MoveRandomly(minRandMovement, maxRandMovement);
            this.animator.SetTrigger("Walk");
        }
    }
    protected bool ShouldWander()
    {
        return this.GetRoomEnemies().Count > 0 && IsCooldown();
    }
}
