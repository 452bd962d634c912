/*
 * Projectile launched by StartMove in one of four directions at 300 units/s. Over 0.5 s with
 * sine-in easing, it blends its velocity toward the hero. A 3 s delayed call disposes of it. A
 * collision with a listed tag reports the hit to the owner's AttackHit, plays Crash, stops the
 * projectile and disposes of it after timeToDestroyAfterCrash. Disposal goes through
 * onShouldBeDestroyed, the pool return when it is set, or through Destroy.
 */
using UnityEngine;
using DG.Tweening;
using static HeroMerchantController;

public class WindTreeSproutProjectile : MonoBehaviour
{
    [HideInInspector]
    public Direction projectileDirection;

    private Tween destroy;

    [HideInInspector]
    public GameObject projectileOwner;

    public GameObject projectileArt;

    private Animator projectileAnimator;

    private Rigidbody2D body;

    private Tweener flyingMove;

    public System.Action<GameObject> onShouldBeDestroyed;

    public float timeToDestroyAfterCrash = .3f;

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
        body = GetComponent<Rigidbody2D>();
    }

    public Tweener StartMove()
    {
        // A crash makes the collider a trigger, so every launch restores a solid collider for
        // reused objects.
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;

        Transform player = HeroMerchant.Instance.transform;

        float value = 0;
        float duration = 0.5f;
        float seconds = 3;

        // StartMove can run before Start, for example right after the object leaves the pool, so
        // the body is fetched here if it is missing.
        if (body == null)
        {
            body = GetComponent<Rigidbody2D>();
        }

        Vector2 velocity = GetVectorFromDirection() * 300;
        body.velocity = Vector2.zero;
        // value tweens from 0 to 1, and velocity = (1 - value) * launch + value * toward-hero. At
        // value 0.5, each contributes half. SetUpdate(false) ties the tween to scaled time.
        flyingMove = DOTween.To(() => value, x => value = x, 1, duration).SetUpdate(false).OnUpdate(delegate ()
        {
            Vector2 newVelocity = ((Vector2)(HeroMerchant.Instance.transform.position - transform.position).normalized) * 300;
            float ang = velocity.GetAngleFromVector(newVelocity);
            // The blend applies only while the returned angle is below 90 or above 270, or when
            // there is no launch direction. Otherwise the projectile keeps its launch velocity.
            if (velocity == Vector2.zero || ang < 90 || ang > 270)
                body.velocity = (1 - value) * velocity + newVelocity * value;
            else
                body.velocity = velocity;
        }).SetEase(Ease.InSine);

        // The projectile is removed after 3 s even if it never hits anything.
        destroy = DOVirtual.DelayedCall(seconds, DestroyNow).SetUpdate(false);

        return flyingMove;
    }

    Vector2 GetVectorFromDirection()
    {
        Vector2 desiredVector = Vector2.zero;

        // A direction outside the four cases returns a zero vector.
        switch (projectileDirection)
        {
            case Direction.Back:
                desiredVector = Vector2.up;
                break;
            case Direction.Front:
                desiredVector = Vector2.down;
                break;
            case Direction.Right:
                desiredVector = Vector2.right;
                break;
            case Direction.Left:
                desiredVector = Vector2.left;
                break;
            default:
                break;
        }

        return desiredVector;
    }

    #region COLLISION WITH PLAYER

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary") ||
            other.gameObject.CompareTag("Chest") ||
            other.gameObject.CompareTag("Rock") ||
            other.gameObject.CompareTag("Player") ||
            other.gameObject.CompareTag("Shield"))
        {
            // Without an owner, no hit is reported and no crash animation plays, but the
            // projectile still stops and is disposed of.
            if (projectileOwner)
            {
                projectileOwner.GetComponent<WindTreeSproutBehaviour>().AttackHit(other.gameObject);
                projectileAnimator.SetTrigger("Crash");
            }

            transform.DOKill();
            body.DOKill();
            flyingMove.Kill();
            body.velocity = Vector2.zero;
            // Becoming a trigger stops further collision callbacks during the crash delay.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Invoke("DestroyNow", timeToDestroyAfterCrash);
        }
    }

    #endregion

    private void OnDestroy()
    {
        destroy.Kill();
    }

    public void DestroyNow()
    {
        // Killing the 3 s timer first stops a second disposal after a crash has already scheduled
        // this one.
        destroy.Kill();

        if (onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }

    }
}
