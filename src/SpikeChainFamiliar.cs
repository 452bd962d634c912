/*
 * Drives a familiar that swings a chained ball at nearby enemies through a small state machine of
 * Decide, FollowWill, Attack and FollowWillWhileAttack. FollowWill walks after Will with the ball
 * hidden. Attack shows the ball, and once a preferred enemy exists and no cooldown runs it calls
 * ShootProjectile and parks in FollowWillWhileAttack, which only keeps following. ShootProjectile
 * waits waitTimeBall and starts the spin on the SpikeChainedBallFamiliar in ball. That object
 * later calls AttackEnded, which stores the cooldown, triggers Recover and lets OnFinishedShooting
 * pick the next state, while hits reported by the ball's trigger arrive through EnemyHitted and
 * become damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpikeChainFamiliar : FamiliarBase
{
    [Header("Ball object")]
    public SpikeChainedBallFamiliar ball;
    public SpriteRenderer spikeChainedArmourSpriteRenderer;
    
    /// <summary>
    /// Last facing flags; SetWalkingDirection only changes them while moving, so an idle familiar
    /// keeps facing the way it last walked.
    /// </summary>
    private bool facingUp;
    private bool facingSide;
    [SerializeField] private float waitTimeBall;
    [SerializeField] private GameObject ballContainer;

    protected const string SHOOT_DIRECTION_KEY = "shootDirection";
    
    protected override void Update()
    {
        base.Update();
    }

    public override void OnChangeToDungeonArea()
    {
        base.OnChangeToDungeonArea();
    }
    
    protected override void OnRoomEnter(float delta)
    {
        base.OnRoomEnter(delta);
        // The ball cancels any running swing and calls AttackEnded, so entering a room puts the
        // familiar on cooldown and picks a fresh state.
        animator.SetBool("Launch", false);
        ball.EnterRoom();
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

    protected override void FollowWill(float delta)
    {
        // Hides the ball whenever this state runs; Attack shows it again.
        ballContainer.SetActive(false);
        
        if (ShouldAttack())
        {
            SetState(Attack);
        }
        else
        {
            // When Will's destination cannot be reached but Will stands on walkable ground, the
            // familiar stops, teleports in front of Will and returns early, so facing and the
            // Moving flag are not updated that frame; if neither holds, it just stops in place.
            if (!CheckIfWillDestinationIsReachable())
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
            else
            {
                SetStoppingDistance(stoppingDistance_followWill);
                SetMaxSpeed(followWillSpeed);

                MoveFollowWill();
            }
            
            SetWalkingDirection();
            animator.SetBool("Moving", FamiliarMovement.IsMoving());
        }
    }

    protected override void Attack(float delta)
    {
        if (ShouldFollowWill())
        {
            SetState(FollowWill);
        }
        else
        {
            ballContainer.SetActive(true);
    
            SetStoppingDistance(stoppingDistance_followWill);
            SetMaxSpeed(followWillSpeed);

            MoveFollowWill();    
            SetWalkingDirection();
                    
            // The shot needs only a chosen enemy and no cooldown; attack range was checked by
            // ShouldAttack before this state was entered.
            Enemy preferredEnemy = GetPreferredEnemy();

            if (preferredEnemy != null && !IsCooldown())
            {
                FamiliarMovement.StopMoving();
                ShootProjectile();

                // Stays in FollowWillWhileAttack until the ball's swing finishes and AttackEnded
                // selects the next state.
                SetState(FollowWillWhileAttack);
            }
        }
    }

    /// <summary>
    /// Runs during a swing with the same follow and teleport rules as FollowWill, but without state
    /// checks, the Moving flag update or hiding the ball.
    /// </summary>
    protected void FollowWillWhileAttack(float delta)
    {
        if (!CheckIfWillDestinationIsReachable())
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
        else
        {
            SetStoppingDistance(stoppingDistance_followWill);
            SetMaxSpeed(followWillSpeed);

            MoveFollowWill();
        }
        
        SetWalkingDirection();
    }

    protected override bool ShouldAttack()
    {
        Enemy preferredEnemy = GetPreferredEnemy();

        // Attack needs a target within stoppingDistance_attack; e.g. with that set to 3, an enemy
        // 2.5 units away qualifies and one at 3.2 does not.
        if (preferredEnemy != null && !IsCooldown() && Vector3.Distance(preferredEnemy.transform.position, transform.position) <= stoppingDistance_attack)
        {
            return true;
        }
        
        return false;
    }

    protected override bool ShouldFollowWill()
    {
        // Not the inverse of ShouldAttack: an enemy out of range gives false here and false there,
        // which is why OnFinishedShooting falls back to Decide.
        return GetPreferredEnemy() == null || IsCooldown();
    }
    protected override Enemy GetPreferredEnemy()
    {
        List<Enemy> enemiesOnSight = GetEnemiesOnSight();

        Enemy preferredEnemy = GetTargetedEnemy();

        // Keeps the current target only if it is in sight and not a boss. Otherwise it picks a
        // random non-boss in sight, and only if that yields null a random enemy of any kind,
        // bosses included; with nobody in sight the target becomes null.
        if (!enemiesOnSight.Contains(preferredEnemy) || (preferredEnemy != null && preferredEnemy.IsBoss()))
        {
            if (enemiesOnSight.Count > 0)
            {
                preferredEnemy = enemiesOnSight.GetRandom(enemy => enemy != null && !(enemy.IsBoss()));

                if (preferredEnemy == null)
                {
                    preferredEnemy = enemiesOnSight.GetRandom();
                }
            }
            else
            {
                preferredEnemy = null;
            }
        }
        
        // The choice is written back under TARGET_KEY on every call, so a randomly picked enemy
        // becomes the kept target next time while it stays in sight and is not a boss.
        SetData(TARGET_KEY, preferredEnemy);
        
        return preferredEnemy;
    }
    
    private void SetWalkingDirection()
    {
        if (FamiliarMovement.IsMoving())
        {
            Vector2 moveDir = FamiliarMovement.GetMovementDirection();
            
            // The larger axis wins and ties go vertical: e.g. (-0.8, 0.3) flips the sprite and
            // sets FacingLeft and FacingSide, while (0.2, -0.9) clears flipX and sets facing down.
            if (Mathf.Abs(moveDir.x) > Mathf.Abs(moveDir.y))
            {
                if (moveDir.x < 0)
                {
                    spikeChainedArmourSpriteRenderer.flipX = true;
                    animator.SetBool("FacingLeft", true);
                }
                else
                {
                    spikeChainedArmourSpriteRenderer.flipX = false;
                    animator.SetBool("FacingLeft", false);
                }

                facingSide = true;
            }
            else
            {
                spikeChainedArmourSpriteRenderer.flipX = false;
                if(moveDir.y < 0)
                {
                    facingUp = false;
                }
                else
                {
                    facingUp = true;
                }

                facingSide = false;
            }
        }
        
        animator.SetBool("FacingSide", facingSide);
        animator.SetBool("FacingUp", facingUp);
    }

    public void ShootProjectile()
    {
        animator.SetBool("Moving", false);
        animator.SetBool("Launch", true);
        // Started by name so the ball spin begins waitTimeBall seconds after the Launch animation
        // flag is set.
        StartCoroutine("WaitThrowBall");
    }

    private IEnumerator WaitThrowBall()
    {
        yield return new WaitForSeconds(waitTimeBall);
        ball.StartSpinning();
        StopCoroutine("WaitThrowBall");
    }
    
    public void OnProjectileHitEnemy(Enemy enemy)
    {
        DealDamageToEnemy(enemy);
    }

    public void OnFinishedShooting()
    {
        
        // Chooses FollowWill when there is no target or a cooldown runs, Attack when a target is
        // in range, and Decide otherwise.
        if (ShouldFollowWill())
        {
            SetState(FollowWill);
        }
        else
        {   
            if (ShouldAttack())
            {
                SetState(Attack);
            }
            else
            {
                SetState(Decide);
            }
        }
    }

    private void ThrowBall(Transform target)
    {
    }

    private void HideBall()
    {
        ball.gameObject.SetActive(false);
    }

    public void ThrowBallComplete()
    {
    }
    
    // We get the ball again
    public void BallPickedUp()
    {
    }

    // Ball hits with enemies
    public void EnemyHitted(EnemyBehaviour enemy) // We check in ball class if it is an enemy
    {
        // Called from the ball's trigger for every EnemyBehaviour it touches, so one swing can
        // damage several enemies.
        DealDamageToEnemy(enemy.enemy);
    }
    
    /// <summary>
    /// Called by the ball at the end of every swing and also on room entry; it ends the
    /// FollowWillWhileAttack phase by choosing the next state.
    /// </summary>
    public void AttackEnded()
    {
        this.SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
        animator.SetTrigger("Recover");
        OnFinishedShooting();
    }
}
