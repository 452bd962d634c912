/*
 * Launches an energy ball that bounces off boundary and obstacle layers, pulls items into itself,
 * and ends after a set number of bounces or on hitting the player. StartMove aims it at
 * HeroMerchant or away from it and chains MoveTowards legs: each leg box-casts to the next wall
 * and tweens there, and on completion Bounce reflects off the stored hit normal. Update separately
 * raycasts ahead and to both sides and reflects the Rigidbody2D velocity, and both paths share the
 * collision counter. StopProjectile ends the movement and schedules DestroyNow.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

public class WandererDimensionalEnergyProjectile : MonoBehaviour
{
    public float colliderDistace;
    [HideInInspector] public Vector2 projectileDirection;
    [HideInInspector]
    public GameObject projectileOwner;
    public GameObject projectileArt;
    private Animator projectileAnimator;
    public CircleCollider2D damageCollider;
    public CircleCollider2D itemCollider;
    /// <summary>
    /// Rotation passed to Extensions.RotateVector to build the side probe rays.
    /// </summary>
    public float checkAngle = 45;
    public float timeToDestroyAfterCrash = 0.3f;
    /// <summary>
    /// Each StartMove restores speed from initialSpeed, because StopProjectile sets it to zero.
    /// </summary>
    private float initialSpeed = 400;
    private float speed = 400;
    private bool isMoving;
    private int currentNumberOfCollisions;
    /// <summary>
    /// Bounce reflects while the count is at most 6, so the launch leg plus six bounce legs run
    /// before the seventh completion stops the projectile.
    /// </summary>
    private int maxNumberOfCollisions = 6;
    private Rigidbody2D body;
    private LayerMask mask;
    /// <summary>
    /// Last BoxCast result from MoveTowards; Bounce reads its normal, so it must come from the leg
    /// that just finished.
    /// </summary>
    RaycastHit2D hit;
    /// <summary>
    /// These side directions stay zero vectors until Update reflects off a hit and rotates the new
    /// direction.
    /// </summary>
    private Vector2 projectileRightDirection;
    private Vector2 projectileLeftDirection;
    public Action<GameObject> onShouldBeDestroyed;

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();

        if (body == null)
        {
            body = gameObject.GetComponent<Rigidbody2D>();
        }
    }

    public void StartMove(bool toPlayer)
    {
        damageCollider.enabled = true;
        itemCollider.enabled = true;

        speed = initialSpeed;

        // Walls the projectile bounces off; the wider playerCheckMask below also includes Default
        // and SunkenObstacle.
        mask = 1 << LayerMask.NameToLayer("LevelBoundary")
               | 1 << LayerMask.NameToLayer("RisenObstacle")
               | 1 << LayerMask.NameToLayer("EnemyBoundary");

        var playerCheckMask = 1 << LayerMask.NameToLayer("Default")
                   | 1 << LayerMask.NameToLayer("RisenObstacle")
                   | 1 << LayerMask.NameToLayer("SunkenObstacle")
                   | 1 << LayerMask.NameToLayer("EnemyBoundary");

        RaycastHit2D hitV = Physics2D.Raycast(transform.position,
            HeroMerchant.Instance.transform.position - transform.position, 1000, playerCheckMask);

        projectileDirection = toPlayer
            ? (HeroMerchant.Instance.transform.position - transform.position).normalized
            : (transform.position - HeroMerchant.Instance.transform.position).normalized;

        MoveTowards(projectileDirection).OnComplete(Bounce);

        currentNumberOfCollisions = 0;
        isMoving = true;
    }

    void Bounce()
    {   
        currentNumberOfCollisions += 1;

        if (currentNumberOfCollisions <= maxNumberOfCollisions)
        {
            projectileDirection = Vector3.Reflect(projectileDirection, hit.normal).normalized * speed;

            MoveTowards(projectileDirection).OnComplete(Bounce);
        }
        else
        {
            StopProjectile();
        }
    }

    Tweener MoveTowards(Vector2 _direction)
    {
        projectileDirection = _direction;

        // A 16-unit box is used for the cast, and the stop point is pulled back 16 units from the
        // wall. For example, a hit 216 units away at speed 400 gives a target 200 units along the
        // path and a 0.54 s linear tween, because the duration uses the full distance to the hit.
        const float margin = 16;

        hit = Physics2D.BoxCast(transform.position, Vector2.one * margin, 0, projectileDirection, 1000, mask);
        transform.DOKill();

        if (hit.collider != null)
        {
            Vector2 newPos = hit.point - (Vector2) transform.position;
            newPos = (newPos.magnitude - margin) * newPos.normalized + (Vector2) transform.position;
            return transform.DOMove(newPos, Vector2.Distance(transform.position, hit.point) / speed)
                .SetEase(Ease.Linear)
                .SetUpdate(false);
        }

        // When nothing lies within 1000 units, the projectile stops and no tween is returned.
        StopProjectile();
        return null;
    }

    public void Update()
    {
        if (isMoving)
        {
            RaycastHit2D hitCenter = Physics2D.Raycast(transform.position, projectileDirection, colliderDistace, mask);
            RaycastHit2D hitLeft =
                Physics2D.Raycast(transform.position, projectileLeftDirection, colliderDistace, mask);
            RaycastHit2D hitRight =
                Physics2D.Raycast(transform.position, projectileRightDirection, colliderDistace, mask);

            // A side ray counts only when the centre ray misses, and left is checked before right.
            if (hitCenter.collider == null && hitLeft.collider != null)
            {
                hitCenter = hitLeft;
                projectileDirection = projectileLeftDirection;
            }
            if (hitCenter.collider == null && hitRight.collider != null)
            {
                hitCenter = hitRight;
                projectileDirection = projectileRightDirection;
            }

            if (hitCenter.collider != null)
            {
                currentNumberOfCollisions += 1;

                // This counter is shared with Bounce, so reflections here and leg completions
                // together use up the limit.
                if (currentNumberOfCollisions > maxNumberOfCollisions)
                {
                    projectileAnimator.SetTrigger("Crash");
                    StopProjectile();
                    isMoving = false;
                    body.velocity = Vector2.zero;
                }

                if (isMoving)
                {
                    // The reflected velocity keeps the current speed, and the side probes are
                    // rebuilt around it.
                    projectileDirection = Vector3.Reflect(projectileDirection, hitCenter.normal).normalized * speed;
                    projectileRightDirection = Extensions.RotateVector(projectileDirection, checkAngle);
                    projectileLeftDirection = Extensions.RotateVector(projectileDirection, -checkAngle);
                    body.velocity = projectileDirection;
                }
            }
        }
    }


    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            projectileOwner.GetComponent<WandererBossPhaseTwoBehaviour>().AttackHit(other.gameObject);
            // Setting the counter to the maximum makes the following Bounce exceed it, which stops
            // the projectile at once.
            currentNumberOfCollisions = maxNumberOfCollisions;
            Bounce();
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Item"))
        {
            other.transform.DOKill();

            // Only items not already carried are taken: each is parented to the projectile,
            // blocked from pickup, drawn to its centre over 0.9 s after a 0.1 s delay, and then
            // destroyed.
            if (other.transform.parent != transform)
            {
                other.transform.SetParent(transform);
                other.GetComponent<ItemStack>().pickOnWalk.isBeingAttracted = true;
                other.GetComponent<ItemStack>().pickOnWalk.CanPick = false;

                other.transform
                    .DOLocalMove(Vector2.zero, 0.9f)
                    .SetEase(Ease.Linear)
                    .SetDelay(0.1f)
                    .SetUpdate(false)
                    .OnComplete(() => Destroy(other.gameObject));
            }
        }
    }

    public void StopProjectile()
    {
        projectileAnimator.SetTrigger("Crash");

        damageCollider.enabled = false;
        itemCollider.enabled = false;

        transform.DOKill();

        // Carried items still attached are destroyed after 5 seconds, while DestroyNow runs after
        // timeToDestroyAfterCrash.
        foreach (var itemStack in GetComponentsInChildren<ItemStack>())
        {
            Destroy(itemStack.gameObject, 5);
        }

        Invoke("DestroyNow", timeToDestroyAfterCrash);
        isMoving = false;
        body.velocity = Vector2.zero;

        isMoving = false;
        speed = 0;
    }

    public void DestroyNow()
    {
        if (onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
