/*
 * Runs a dashing enemy. TryRunOverPlayer aims at the hero, box-casts to the nearest obstacle and
 * tweens to just short of it. Each tween's completion calls Bounce, which reflects off that
 * surface and dashes again until the bounce limit is reached. EndEnemyDash then plays the crash
 * and returns the enemy to Idle. While Idle, ChooseAndApplyAction keeps the body inside the room
 * bounds.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class SpiningMushroomBehaviour : EnemyBehaviour
{
    [Header("Spining Mushroom")]
    public float speed = 1500;
    public GameObject Trail;
    public ParticleSystem trailParticles;
    private Vector2 direction = Vector2.zero;
    private int currentNumberOfCollisions = 0;
    private int maxNumberOfCollisions = 3;

    private LayerMask mask;
    /// <summary>
    /// Result of the latest cast; Bounce reflects the direction off its normal.
    /// </summary>
    private RaycastHit2D hit;

    #region Init
    public override void Init()
    {
        mask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("SunkenObstacle") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary");
        base.Init();
        roomRect = enemy.enemyRoom.GetRoomBounds();
    }
    #endregion

    #region Actions
    bool canDamagePlayer = false;
    Rect roomRect;
    public override void ChooseAndApplyAction()
    {
        // A zero-width rect is skipped rather than used, since using it would pin the enemy to one
        // x position.
        if (roomRect.width > 0 && enemyState == EnemyState.Idle)
        {
            Vector2 newPos = transform.position;
            newPos.x = Mathf.Clamp(newPos.x, roomRect.xMin, roomRect.xMax);
            newPos.y = Mathf.Clamp(newPos.y, roomRect.yMin, roomRect.yMax);
            transform.position = newPos;
        }
    }

    public void TryRunOverPlayer()
    {
        SetEnemyMass(10);
        enemyState = EnemyState.Attacking;
        direction = new Vector2(heroMerchantTransform.position.x - transform.position.x, heroMerchantTransform.position.y - transform.position.y).normalized;
        MoveTowards(direction).OnComplete(Bounce);
        // The counter is reset after the first segment is scheduled; Bounce only reads it when
        // that segment completes.
        currentNumberOfCollisions = 0;
        canDamagePlayer = true;
        trailParticles.Play();
    }

    private void Bounce()
    {
        transform.DOKill();
        currentNumberOfCollisions++;
        // With a limit of 3, completions 1 to 3 bounce again and the fourth ends the dash.
        if (currentNumberOfCollisions <= maxNumberOfCollisions)
        {
            direction = (Vector2)Vector3.Reflect(direction,hit.normal).normalized * speed;
            MoveTowards(direction).OnComplete(Bounce);
        }
        else
        {
            EndEnemyDash();
        }
    }

    private Tweener MoveTowards(Vector2 _direction)
    {
        direction = _direction;
        float ColliderSize = 16.0f;

        // A 16 by 16 box is cast up to 1000 units against boundaries and obstacle layers only.
        hit = Physics2D.BoxCast((Vector2)transform.position, (Vector2.one) * ColliderSize, 0.0f, direction, 1000f, mask);
        transform.DOKill();
        if (hit.collider != null)
        {
            Vector2 nextPoint = hit.point - (Vector2)transform.position;
            // The target stops ColliderSize short of the contact along the path, and the duration
            // is the full distance divided by speed. A hit 416 units away at speed 1500 gives a
            // target 400 units ahead, reached in about 0.28 seconds.
            nextPoint = ((nextPoint.magnitude - (ColliderSize)) * nextPoint.normalized) + (Vector2)transform.position;
            return transform.DOMove(nextPoint, Vector2.Distance(transform.position, hit.point) / speed).SetEase(Ease.Linear).SetUpdate(false);
        }

        // If nothing is in range, the dash ends at once and no tween is returned.
        EndEnemyDash();

        return null;
    }

    private void SpawnTrail(Vector2 trailDirection)
    {
        GameObject pTrail = Instantiate(Trail, transform.position, Quaternion.identity);
        Animator pAnimator = pTrail.GetComponent<Animator>();
        


        // The dominant axis picks the bool: (0.2, -0.9) is vertical with negative y, so "Up" is
        // set.
        if (Mathf.Abs(trailDirection.x) > Mathf.Abs(trailDirection.y))
        {
            if (trailDirection.x > 0)
            {
                pAnimator.SetBool("Left",true);
            }
            else
            {
                pAnimator.SetBool("Right", true);
            }
        }
        else
        {
            if(trailDirection.y > 0)
            {
                pAnimator.SetBool("Down", true);
            }
            else
            {
                pAnimator.SetBool("Up", true);
            }
        }
    }



    #endregion

    #region Attack
    private void EndEnemyDash()
    {
        enemyAnimator.SetTrigger("Crash");
        // Clears the damage flag and returns to Idle, so room clamping resumes.
        canDamagePlayer = false;
        trailParticles.Stop();
        direction = Vector2.zero;
        enemyState = EnemyState.Idle;
    }
    #endregion


    public override void AttackHit(GameObject other)
    {
        if (other.CompareTag("Shield"))
        {
            // A shield hit starts a new bounce using the normal of the last cast, not the
            // shield's.
            Bounce();
        }
        base.AttackHit(other);
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        HeroStatistics.Instance.RegisterSpinningMushroomDeath();
    }
}
