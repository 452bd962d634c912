/*
 * Moves a pooled projectile thrown by the fruit tree in a straight line until it meets an obstacle
 * or the hero. The spawner calls SetDirection and then StartMove. StartMove box-casts ahead and
 * tweens the object to just short of the first blocking collider. Every stop goes through
 * StopProjectile, whether it comes from the tween ending, a raycast in Update or a hit on a Player
 * or Shield tag. StopProjectile plays the crash and, after timeToDestroyAfterCrash, hands the
 * object back through onShouldBeDestroyed or the pool.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class FruitTreeProjectile : MonoBehaviour
{
    public float colliderDistace;
    public AnimationClip projectile2Clip;

    [HideInInspector] public Vector2 projectileDirection;

    public GameObject projectileOwner;

    public GameObject projectileArt;


    public Action<GameObject> onShouldBeDestroyed;

    private Animator projectileAnimator;
    private bool isMoving;
    private Rigidbody2D body;
    private float initialSpeed = 400;
    private float speed = 400;
    private LayerMask mask;
    private RaycastHit2D hit;
    private Vector2 projectileRightDirection;
    private Vector2 projectileLeftDirection;
    public float timeToDestroyAfterCrash = .3f;

    /// <summary>
    /// Half the instances get an override controller that replaces the Flying clip with
    /// projectile2Clip. The choice is made once per object, since Awake runs once even when the
    /// object is reused from the pool.
    /// </summary>
    private void Awake()
    {
        if (body == null)
        {
            body = gameObject.GetComponent<Rigidbody2D>();
        }

        projectileAnimator = GetComponent<Animator>();
        if (UnityEngine.Random.value > 0.5)
        {
            AnimatorOverrideController overrideController =
                new AnimatorOverrideController(projectileAnimator.runtimeAnimatorController);
            overrideController["Flying"] = projectile2Clip;
            projectileAnimator.runtimeAnimatorController = overrideController;
        }
    }

    /// <summary>
    /// Runs on every reuse from the pool; half the time the sprite is flipped horizontally.
    /// </summary>
    private void OnEnable()
    {
        if (UnityEngine.Random.value > 0.5f)
        {
            GetComponentInChildren<SpriteRenderer>().flipX = true;
        }
    }

    /// <summary>
    /// With random false, the projectile aims at the hero only when a raycast toward the hero first
    /// hits a collider tagged Player or ActionArea. If an obstacle on those layers is hit first, or
    /// random is true, a random direction is used.
    /// </summary>
    public void SetDirection(bool random)
    {
        if (!random)
        {
            LayerMask mask = 1 << LayerMask.NameToLayer("Default") |
                             1 << LayerMask.NameToLayer("RisenObstacle") |
                             1 << LayerMask.NameToLayer("SunkenObstacle") |
                             1 << LayerMask.NameToLayer("EnemyBoundary");
            RaycastHit2D hit =
                Physics2D.Raycast(transform.position, HeroMerchant.Instance.transform.position - transform.position,
                    1000,
                    mask);

            bool wasPlayerHit = false;
            if (hit.collider)
            {
                wasPlayerHit = hit.collider.CompareTag("Player") || hit.collider.CompareTag("ActionArea");
            }


            if (wasPlayerHit)
            {
                projectileDirection =
                    (HeroMerchant.Instance.transform.position - transform.position).normalized;
            }
            else
            {
                projectileDirection = UnityEngine.Random.insideUnitSphere.normalized;
            }
        }
        else
        {
            projectileDirection = UnityEngine.Random.insideUnitSphere.normalized;
        }
    }

    /// <summary>
    /// The collider is made solid again because StopProjectile left it a trigger on the previous
    /// use. Speed is restored to initialSpeed (400) because StopProjectile set it to 0.
    /// </summary>
    public void StartMove()
    {
        gameObject.GetComponent<CircleCollider2D>().isTrigger = false;
        speed = initialSpeed;
        mask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary");
        MoveTowards(projectileDirection).OnComplete(StopProjectile);
        isMoving = true;
    }

    /// <summary>
    /// Box-casts a 16-unit box up to 1000 units. The target is pulled back 16 units from the hit
    /// point along the path, and the linear tween lasts distance-to-hit / speed. Example: a hit 216
    /// units away at speed 400 gives a target 200 units away and a 0.54 s tween. With no hit, the
    /// projectile stops at once and null is returned.
    /// </summary>
    private Tweener MoveTowards(Vector2 _direction)
    {
        projectileDirection = _direction;
        float width = 16;
        hit = Physics2D.BoxCast(transform.position, Vector2.one * width, 0,
            projectileDirection, 1000, mask);

        // Kills any tween still running on this transform so two moves never overlap.
        transform.DOKill();
        if (hit.collider != null)
        {
            Vector2 _dirWidthOffset = (hit.point) - (Vector2)transform.position;
            _dirWidthOffset =
                (_dirWidthOffset.magnitude - width) * _dirWidthOffset.normalized + (Vector2)transform.position;
            return transform
                .DOMove(_dirWidthOffset,
                    Vector2.Distance(transform.position, hit.point) / speed, false).SetEase(Ease.Linear)
                .SetUpdate(false);
        }

        StopProjectile();
        return null;
    }

    /// <summary>
    /// While moving, casts rays of length colliderDistace ahead and to both side directions against
    /// mask. A hit stops the projectile before its tween ends.
    /// </summary>
    public void Update()
    {
        if (isMoving)
        {
            RaycastHit2D hitCenter = Physics2D.Raycast(transform.position, projectileDirection, colliderDistace, mask);
            RaycastHit2D hitR =
                Physics2D.Raycast(transform.position, projectileRightDirection, colliderDistace, mask);
            RaycastHit2D hitL =
                Physics2D.Raycast(transform.position, projectileLeftDirection, colliderDistace, mask);
            if (hitCenter.collider == null && hitL.collider != null)
            {
                hitCenter = hitL;
                projectileDirection = projectileLeftDirection;
            }

            if (hitCenter.collider == null && hitR.collider != null)
            {
                hitCenter = hitR;
                projectileDirection = projectileRightDirection;
            }

            if (hitCenter.collider != null)
            {
                Debug.Log("Crash");
                StopProjectile();
                isMoving = false;
                body.velocity = Vector2.zero;
            }
        }
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            // Damage goes through the owner's AttackHit; owners without a FruitTreeBehaviour are
            // treated as FruitTreeBehaviour_Corrupted.
            if (projectileOwner.GetComponent<FruitTreeBehaviour>() != null)
            {
                projectileOwner.GetComponent<FruitTreeBehaviour>().AttackHit(other.gameObject);
            }
            else
            {
                projectileOwner.GetComponent<FruitTreeBehaviour_Corrupted>().AttackHit(other.gameObject);
            }

            StopProjectile();
        }
    }

    /// <summary>
    /// Turns the collider into a trigger so the crashing projectile stops blocking things, and
    /// schedules DestroyNow by name after timeToDestroyAfterCrash.
    /// </summary>
    public void StopProjectile()
    {
        projectileAnimator.SetTrigger("Crash");
        PlayLeafBreakSound();
        StopLeafMoveSound();
        transform.DOKill();
        gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
        Invoke("DestroyNow", timeToDestroyAfterCrash);
        isMoving = false;
        body.velocity = Vector2.zero;
        isMoving = false;
        speed = 0;
    }

    /// <summary>
    /// Uses the callback set by the spawner, or returns the object to the dungeon pool directly
    /// when none was set.
    /// </summary>
    public void DestroyNow()
    {
        if (onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed(gameObject);
        }
        else
        {
            DungeonManager.Instance.poolManager.ReturnObject(gameObject);
        }
    }

    #region SFX

    public void PlayLeafMoveSound()
    {
    }

    public void StopLeafMoveSound()
    {
    }

    public void PlayLeafBreakSound()
    {
        MasterAudio.PlaySound("forest_dungeon_bladetreesprout_leafbreak");
    }

    #endregion
}
