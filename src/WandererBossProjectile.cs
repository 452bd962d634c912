/*
 * Fires a homing projectile and removes it after a crash or after a fixed lifetime. StartMove
 * launches it, starting a half-second tween whose update callback steers the Rigidbody2D toward
 * HeroMerchant, plus a three-second delayed call to DestroyNow. A collision with a listed tag
 * stops all motion, reports the hit to the owner if there is one, and schedules DestroyNow after
 * timeToDestroyAfterCrash. DestroyNow hands the object to onShouldBeDestroyed when that is set,
 * and otherwise destroys it.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

public class WandererBossProjectile : MonoBehaviour
{
    [HideInInspector]
    public HeroMerchantController.Direction projectileDirection;

    private Tween destroy;
    [HideInInspector]
    public GameObject projectileOwner;
    public GameObject projectileArt;
    private Animator projectileAnimator;
    public float timeToDestroyAfterCrash = 0.3f;
    private Rigidbody2D body;
    private Tweener flyingMove;
    /// <summary>
    /// When set, this receives the projectile in place of Destroy, so another owner decides what
    /// happens to it.
    /// </summary>
    public Action<GameObject> onShouldBeDestroyed;

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
        body = GetComponent<Rigidbody2D>();
    }

    public Tweener StartMove(Vector2 direction)
    {
        Vector2 newVelocity;
        float angle;

        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;
        Transform target = HeroMerchant.Instance.transform;

        float currentTime = 0;
        float lifeTimeTrackingTime = 0.5f;
        float lifeTimeReal = 3;

        // StartMove can run before Start has cached the body, for example right after the object
        // is created.
        if (body == null)
        {
            body = GetComponent<Rigidbody2D>();
        }

        // Launch velocity; a unit-length direction gives a speed of 300, the same magnitude used
        // for the homing velocity.
        var originaVelocity = direction * 300;
        body.velocity = Vector2.zero;

        // currentTime runs from 0 to 1 over 0.5 s with InSine easing and serves as the blend
        // weight; once the tween ends, the body keeps its last velocity.
        flyingMove = DOTween.To(() => currentTime, 
                value => currentTime = value, 1f, lifeTimeTrackingTime)
            .SetUpdate(false)
            .OnUpdate(() =>
            {
                newVelocity = (HeroMerchant.Instance.transform.position - transform.position).normalized * 300;
                angle = Extensions.GetAngleFromVector(originaVelocity, newVelocity);

                // Homing applies only when the launch velocity is zero or the angle test passes;
                // otherwise the launch velocity is kept. For example, at currentTime 0.5 the
                // velocity is half the launch velocity plus half the homing one.
                if (originaVelocity == Vector2.zero 
                    || angle < 90 || angle > 270)
                {
                    body.velocity = (1 - currentTime) * originaVelocity + newVelocity * currentTime;
                }
                else
                {
                    body.velocity = originaVelocity;
                }

            }).SetEase(Ease.InSine);

        destroy = DOVirtual.DelayedCall(lifeTimeReal, DestroyNow)
            .SetUpdate(false);
        
        return flyingMove;
    }

    private Vector2 GetVectorFromDirection()
    {
        Vector2 newVelocity = Vector2.zero;
        switch (projectileDirection)
        {
            case HeroMerchantController.Direction.Back:
                newVelocity = Vector2.up;
                break;
            case HeroMerchantController.Direction.Front:
                newVelocity = Vector2.down;
                break;
            case HeroMerchantController.Direction.Right:
                newVelocity = Vector2.right;
                break;
            case HeroMerchantController.Direction.Left:
                newVelocity = Vector2.left;
                break;
        }

        return newVelocity;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Chest") ||
            other.gameObject.CompareTag("Rock") || other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            if (projectileOwner)
            {
                projectileOwner.GetComponent<WindTreeSproutBehaviour>().AttackHit(other.gameObject);
                projectileAnimator.SetTrigger("Crash");
            }

            transform.DOKill();
            body.DOKill();
            flyingMove.Kill();
            body.velocity = Vector2.zero;

            // Turning the collider into a trigger stops further collision callbacks while the
            // crash animation plays.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;

            Invoke("DestroyNow", timeToDestroyAfterCrash);
        }
    }

    private void OnDestroy()
    {
        destroy.Kill();
    }

    public void DestroyNow()
    {
        // Killing the lifetime call keeps DestroyNow from running a second time when it was
        // reached through the crash Invoke.
        destroy.Kill();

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
