/*
 * Runs a charging familiar that moves into a distance band from its target and then dashes through
 * it with an attack collider enabled. Enemies that touch the familiar's trigger take damage. The
 * states move between Decide, Attack, Wander (while the cooldown runs and a target exists) and
 * FollowWill. Attack triggers the animation and parks the state machine, and the animation-event
 * methods StartAttack, StopMovement and EndCharge launch the dash, slow it down and count it, and
 * return to Decide. Most transitions clear the data store, keeping only the target and cooldown
 * keys.
 */
using System;
using UnityEngine;

public class GraafGeneratorFamiliar : FamiliarBase
{
    [Header("(Specific) Attack")]
    public float attackDistance;
    /// <summary>
    /// The familiar counts as positioned when its distance to the target is strictly between these
    /// two values, 40 and 60 by default. MoveToValidAttackPosition aims for the midpoint, 50.
    /// </summary>
    public float minAttackDistance = 40;
    public float maxAttackDistance = 60;
    public float stoppingDistance_wander;

    protected const string END_ATTACK_POSITION_KEY = "endAttackPosition";
    /// <summary>
    /// Number of completed charges. Attack resets it to 0 and StopMovement adds one.
    /// </summary>
    protected const string CHARGES_FINISHED_AMOUNT_KEY = "chargesFinishedAmount";

    
    [Header("(Specific) Movement variables")]
    public float wanderSpeed = 40;
    public float minRandMovement = 40;
    public float maxRandMovement = 90;
    public float chargeAcceleration = 150;
    public float decelerationRate = 0.15f;

    private float _chargeDuration = 0.6667f; // this is the length of the animation charged (one full lap) 'Attack_Loop'.

    /// <summary>
    /// Lets one animation lap cover attackDistance. For example, an attackDistance of 80 gives 80 /
    /// 0.6667, about 120 units per second.
    /// </summary>
    public float ChargeSpeed { get { return attackDistance / _chargeDuration; } }

    // -------------------------- BASIC ACTIONS ---------------
    protected override void OnTriggerEnter2D(Collider2D collision)
    {
        
        // Only colliders carrying Enemy directly are damaged. Damage receivers are not resolved
        // here.
        Enemy enemyComponent = collision.gameObject.GetComponent<Enemy>();
        
        if (enemyComponent)
        {
            DealDamageToEnemy(enemyComponent);
        }
    }
    
    public override void Init()
    {
        // The regular acceleration is set before the base initialisation runs.
        FamiliarMovement.SetAcceleration(regularAcceleration);
        base.Init();
    }
    protected override void OnRoomEnter(float delta)
    {
        // Clears all data on entering a room so that the cooldown, target and charge count do not
        // carry over.
        DeleteAllData();
        base.OnRoomEnter(delta);
    }
    
    // ------------------------ DECIDE -------------------------
    protected override void Decide(float delta)
    {
        if (ShouldAttack())
        {
            // KEEP KEYS
            DeleteAllDataExcept(new string[] { TARGET_KEY, ATTACK_COOLDOWN_KEY });
            SetState(Attack);
        }
        else if (ShouldWander())
        {
            // KEEP KEYS
            DeleteAllDataExcept(new string[] { TARGET_KEY, ATTACK_COOLDOWN_KEY });

            FamiliarMovement.StopMoving();
            SetState(Wander);
        }
        else
        {
            SetState(FollowWill);
        }

        // Every Decide pass leaves the attack collider off.
        SetAttackCollider(false);
    }
    // ------------------ ATTACK METHODS ---------------------
    protected override void Attack(float delta)
    {
        // Order matters: losing the target wins, then the cooldown sends the familiar to Wander,
        // and only then does it position or charge.
        if (ShouldFollowWill())
        {
            SetState(FollowWill);
            return;
        }
        // if we are in cooldown do wander
        if (ShouldWander())
        {
            DeleteAllDataExcept(new string[] { TARGET_KEY, ATTACK_COOLDOWN_KEY });
            SetState(Wander);
            return;
        }

        Enemy preferedEnemy = GetPreferredEnemy();

        // POSITION for attack (move until we are positioned)
        if (IsPositionedForAttack())
        {
            // Once positioned, the familiar stops, zeroes the charge count, starts the attack
            // animation and sets the cooldown.
            SetAttackCollider(false);
            FamiliarMovement.StopMoving();

            SetData(CHARGES_FINISHED_AMOUNT_KEY, 0);
            animator.SetTrigger("Attack");
            SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
            SetState(null); // stop logic while waiting for event
        }
        else
        {
            MoveToValidAttackPosition(preferedEnemy); // wait until positioned
        }
    }
    
    protected override void FollowWill(float delta)
    {
        if (ShouldAttack())
        {
            // KEEP KEYS
            DeleteAllDataExcept(new string[] { ATTACK_COOLDOWN_KEY });
            SetState(Attack);
        }
        else if (ShouldWander())
        {
            SetState(Wander);
            return;
        }
        // MAKE SURE TO DELETE KEYS
        DeleteAllData();

        SetAttackCollider(false);
        SetAcceleration(regularAcceleration); // USE REGULAR ACCELERATION
        SetStoppingDistance(stoppingDistance_followWill);
        SetMaxSpeed(followWillSpeed);
        MoveFollowWill();
    }

    /// <summary>
    /// Shares its enemy and target conditions with ShouldWander, so with a target in a populated
    /// room the cooldown alone decides between the two.
    /// </summary>
    protected override bool ShouldAttack() { return GetRoomEnemies().Count > 0 && GetPreferredEnemy() != null && !IsCooldown(); }

    protected override bool ShouldDecide()
    {
        // Blocks the base Decide check while the wander conditions hold.
        return base.ShouldDecide() && !ShouldWander();
    }

    /// <summary>
    /// Aims for the point on the line from the target through the familiar at the band midpoint.
    /// For example, with the target at (0, 0), the familiar at (100, 0) and the band 40 to 60,
    /// pointDir becomes (1, 0) and the destination is (50, 0).
    /// </summary>
    private void MoveToValidAttackPosition(Enemy target)
    {
        Vector2 pointDir = ((Vector2)target.GetEnemyDamageablePosition() - position2D);
        pointDir = pointDir.normalized * -1;
        float closeDist = (maxAttackDistance + minAttackDistance) * 0.5f;

        SetAcceleration(regularAcceleration);
        SetStoppingDistance(stoppingDistance_attack);
        SetMaxSpeed(followWillSpeed);
        MoveTo(target.GetEnemyDamageablePosition() + ((Vector3)pointDir * closeDist));
    }

    private bool IsPositionedForAttack()
    {
        Enemy target = GetPreferredEnemy();

        if (target == null)
            return false;

        float dist = Vector2.Distance(target.GetEnemyDamageablePosition(), position2D);
        return dist > minAttackDistance && dist < maxAttackDistance;
    }

    /// <summary>
    /// Projects attackDistance from the familiar toward the target and clamps the result inside the
    /// room rectangle. For example, from (50, 0) toward a target at (0, 0) with attackDistance 80,
    /// the point is (-30, 0). Without a target, a random direction is used.
    /// </summary>
    private Vector2 GetEndAttackPosition()
    {
        Enemy target = GetPreferredEnemy();
        Rect roomBounds = GetRoomBounds();

        Vector2 targetDir = (target != null ? ((Vector2)target.GetEnemyDamageablePosition() - position2D) : (Vector2)UnityEngine.Random.onUnitSphere);
        targetDir.Normalize();

        Vector2 desiredPos = (position2D + targetDir * attackDistance);
        // The Vector3 is assigned to a Vector2, which drops the z component.
        desiredPos = new Vector3( Mathf.Clamp(desiredPos.x, roomBounds.x, roomBounds.x + roomBounds.width),
                                  Mathf.Clamp(desiredPos.y, roomBounds.y, roomBounds.y + roomBounds.height));

        return desiredPos;
    }

    // ------------ Actions during attack animation  -------------

    // enable collider AND charge
    private void StartAttack()
    {
        Debug.Log("GraafGeneratorFamiliar - StartAttack");
        SetAttackCollider(true);

        // Direction (Calculate) & calculate end position of the attack 
        Vector2 endPosition = GetEndAttackPosition();
        DebugUtils.DrawCross(endPosition, 4, Color.blue, 2);

        SetStoppingDistance(stoppingDistance_attack);
        SetMaxSpeed(ChargeSpeed);
        SetAcceleration(chargeAcceleration);
        MoveTo(endPosition);
    }

    // disable collider and stop
    private void StopMovement()
    {
        Debug.Log("GraafGeneratorFamiliar - StopMovement");
        SetAttackCollider(false);
        
        // The familiar slows to 10% of the charge speed instead of stopping dead, and the cooldown
        // is renewed when each charge ends.
        SetMaxSpeed(ChargeSpeed * 0.1f);

        int chargesFinished = GetData(CHARGES_FINISHED_AMOUNT_KEY, 0) + 1; //charges finished
        SetData(CHARGES_FINISHED_AMOUNT_KEY, chargesFinished);
        SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
    }

    // Called at the very end of the attack animation
    private void EndCharge()
    {
        StopMovement();
        SetState(Decide);
    }

    // ------------------ Utility Methods -----------------
    private void SetAttackCollider(bool enabled)
    {
        attackCollider.gameObject.SetActive(enabled);
    }


    // ------------------ WANDER METHODS ---------------
    protected void Wander(float delta)
    {
        // FALL BACKS
        if (ShouldAttack())
        {
            // KEEP KEYS
            DeleteAllDataExcept(new string[] { TARGET_KEY, ATTACK_COOLDOWN_KEY });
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

        SetAttackCollider(false);

        // A new random destination around the target is chosen only after the previous wander move
        // has finished.
        if (!FamiliarMovement.IsMoving())
        {
            Enemy target = GetPreferredEnemy();
            SetAcceleration(regularAcceleration);
            SetStoppingDistance(stoppingDistance_wander);
            SetMaxSpeed(wanderSpeed);
            MoveRandomlyAround(target.GetEnemyDamageablePosition(), minRandMovement, maxRandMovement);
        }
    }

    protected bool ShouldWander() { return GetRoomEnemies().Count > 0 && IsCooldown() && GetPreferredEnemy() != null; }
}
