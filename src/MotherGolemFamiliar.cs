/*
 * Runs a summoner familiar: when the room has enemies and its cooldown is over, it plays an attack
 * animation that spawns pooled elemental objects. Spawned elementals are tracked in _elementals so
 * that they can be removed when a new room is entered, and they report their deaths and enemy hits
 * back here. The states are Decide, Attack, Wander and FollowWill. Attack sets the cooldown,
 * triggers the animation and parks the state machine, and the animation events ShootElemental and
 * OnAttackFinished do the spawning and resuming. OnChangeToDungeonArea fills the pool with 5
 * instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

#pragma warning disable 0618

public class MotherGolemFamiliar : FamiliarBase
{
    [Header("(Specific) Projectile")]
    public GameObject projectilePrefab;
    
    [Header("(Specific) Movement variables")]
    public float wanderSpeed = 40;
    public float minRandMovement = 40;
    public float maxRandMovement = 90;
    public float stoppingDistance_randomMove;

    /// <summary>
    /// Live elementals. ShootElemental adds to the list and OnElementalDeath removes from it.
    /// </summary>
    private List<MotherGolemFamiliarElemental> _elementals = new List<MotherGolemFamiliarElemental>();
    private string projectilePooledName { get {return "MotherGolemFamiliar_" + projectilePrefab.name; } }
    
    public override void OnChangeToDungeonArea()
    {
        base.OnChangeToDungeonArea();
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 5, false);
    }
    
    public override void OnAmuletSpawn()
    {
        if (DungeonManager.Instance != null)
        {
            OnChangeToDungeonArea();
        }
    }
    
    // ------------------------ DECIDE -------------------------
    protected override void OnRoomEnter(float delta)
    {
        // Elementals from the previous room are sent their death request before the base
        // room-entry logic runs.
        KillAllElementals();
        base.OnRoomEnter(delta);
    }
    protected override void Decide(float delta)
    {
        if (ShouldAttack())
        {
            SetState(Attack);
        }
        else if (ShouldWander())
        {
            FamiliarMovement.StopMoving();
            SetState(Wander);
        }
        else
        {
            SetState(FollowWill);
        }
    }
    
    // ------------------------ STATES -------------------------
    protected override void FollowWill(float delta)
    {
        // do not put time to it!!
        if (ShouldAttack())
        {
            SetState(Attack);
            return;
        }
        else if (ShouldWander())
        { 
            FamiliarMovement.StopMoving();
            SetState(Wander);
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
        
        SetWalkDirection();
        animator.SetBool("Walk", FamiliarMovement.IsMoving());
    }


    // ------------------------ ATTACK -------------------------
    protected override void Attack(float delta)
    {
        // Attack renews the cooldown before triggering the animation, so ShouldAttack stays false
        // until it runs out.
        if (ShouldFollowWill())
        {
            FamiliarMovement.StopMoving();
            SetState(FollowWill);
            return;
        }
        if (ShouldWander())
        {
            FamiliarMovement.StopMoving();
            SetState(Wander);
            return;
        }
        FamiliarMovement.StopMoving();
        SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
        animator.SetBool("Walk", false);
        animator.SetTrigger("Attack");
        SetState(null); // block logic while in animation
    }

    /// <summary>
    /// Needs no particular target, only an enemy anywhere in the room and no cooldown.
    /// </summary>
    protected override bool ShouldAttack() { return GetRoomEnemies().Count > 0 && !IsCooldown(); }

    protected override bool ShouldDecide()
    {
        return base.ShouldDecide() && !ShouldWander();
    }

    private Enemy GetRandomValidEnemy()
    {
        return GetRandomEnemyInRoom();
    }
    
    // called on event from animation on a middle frame
    public void ShootElemental()
    {
        GameObject elemental = DungeonManager.Instance.poolManager.GetObject(projectilePooledName);
        // Parents the elemental to the DungeonManager's current room and copies the familiar's
        // position and scale.
        elemental.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform);
        elemental.transform.position = this.transform.position;
        elemental.transform.rotation = Quaternion.identity;
        elemental.transform.localScale = this.transform.localScale; 
        
        MotherGolemFamiliarElemental elementalComponent = elemental.GetComponent<MotherGolemFamiliarElemental>();
        elementalComponent.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        // Passing this familiar lets the elemental report back through OnElementalDeath and
        // OnElementalHitEnemy.
        elementalComponent.Init(this);
        _elementals.Add(elementalComponent);
    }
    
    // called on event animation last frame
    public void OnAttackFinished()
    {
        // Renewing the cooldown at the end of the animation makes the wait count from the end of
        // the attack.
        SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
        SetState(Decide);
    }

    public void OnElementalDeath(MotherGolemFamiliarElemental elemental)
    {
        _elementals.Remove(elemental);
    }

    // only exclusive for the elemental's projectiles
    public void OnElementalHitEnemy(Enemy enemy)
    {
        DealDamageToEnemy(enemy);
    }
    
    #region UTILITY METHODS
    
    private void KillAllElementals()
    {
        // Iterates over a copy so that _elementals can change, for example through
        // OnElementalDeath, while the requests go out.
        List<MotherGolemFamiliarElemental> elementalsCopy = new List<MotherGolemFamiliarElemental>(_elementals);
        for (int i = 0; i < elementalsCopy.Count; ++i)
        {
            if (elementalsCopy[i] != null)
            {   
                elementalsCopy[i].RequestDeath();   
            }
        }
    }

    /// <summary>
    /// Sets only the blend value, not the Direction integer. Movement under 0.01 in length leaves
    /// the last facing in place. For example, movement (-3, 1) is mostly along x and negative,
    /// which gives 3 and a blend of 1.
    /// </summary>
    private void SetWalkDirection()
    {
        Vector2 vectorDifference = FamiliarMovement.GetMovementDirection();
        if (vectorDifference.magnitude < 0.01f)
            return;

        int direction;
        if(Mathf.Abs(vectorDifference.x) > Mathf.Abs(vectorDifference.y))
        {
            if(vectorDifference.x > 0)
            {
                direction = 1; 
            }
            else
            {
                direction = 3;
            }
        }
        else
        {
            if(vectorDifference.y > 0)
            {
                direction = 0;
            }
            else
            {
                direction = 2;
            }
        }
        
        animator.SetFloat("DirectionBlend", direction / 3f);
    }
    
    #endregion
    
    // ------------------ WANDER METHODS ---------------
    protected void Wander(float delta)
    {
        // FALL BACKS
        if (ShouldAttack())
        {
            SetState(Attack);
            return;
        }
        else if (ShouldFollowWill())
        {
            FamiliarMovement.StopMoving();
            SetState(FollowWill);
            return;
        }
        else if (ShouldDecide())
        {
            SetState(Decide);
            return;
        }
        
        // Starts a new random move along one of four directions only after the previous move has
        // ended.
        if (!FamiliarMovement.IsMoving())
        {
            SetStoppingDistance(stoppingDistance_randomMove);
            SetMaxSpeed(wanderSpeed);
            MoveRandomlyFourDirections(minRandMovement, maxRandMovement);
        }

        SetWalkDirection();
        animator.SetBool("Walk", FamiliarMovement.IsMoving());
    }

    /// <summary>
    /// Wanders while the cooldown runs and any enemy is in the room, with no target needed.
    /// </summary>
    protected bool ShouldWander() { return GetRoomEnemies().Count > 0 && IsCooldown(); }
}
