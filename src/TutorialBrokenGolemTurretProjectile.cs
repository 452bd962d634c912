/*
 * Moves a tutorial turret projectile in a straight line and destroys it when it crashes or its
 * flight ends, telling the owning turret each time so it stops tracking the object. Each
 * projectile is a fresh instance, so StartMove applies its tween and art rotation without
 * resetting any earlier state.
 */
using DG.Tweening;
using UnityEngine;

public class TutorialBrokenGolemTurretProjectile : MonoBehaviour
{
    //Variables
    [HideInInspector]
    public HeroMerchantController.Direction projectileDirection;
    [HideInInspector]
    public GameObject projectileOwner;

    public GameObject projectileArt;
    //Caches
    private Animator projectileAnimator;
    private Tweener flyingMove;
    public float timeToDestroyAfterCrash = 0.3f;

    #region Unity Methods
    private void Start()
    {
        // Cached once for the Crash trigger in OnCollisionEnter2D.
        projectileAnimator = GetComponent<Animator>();
    }
    #endregion

    //Method to set the projectile moving.
    public Tweener StartMove()
    {
        switch (projectileDirection)
        {
            case HeroMerchantController.Direction.Right:
                // Each case tweens 500 units on x or 550 on y over 3 seconds in scaled time and
                // turns the art to face the flight; the default case stays in place for 3 seconds.
                flyingMove = transform.DOMoveX(transform.position.x + 500, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * 90);
                break;
            case HeroMerchantController.Direction.Left:
                flyingMove = transform.DOMoveX(transform.position.x + (-500), 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * -90);
                break;
            case HeroMerchantController.Direction.Front:
                flyingMove = transform.DOMoveY(transform.position.y + (-550), 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * 0);
                break;
            case HeroMerchantController.Direction.Back:
                flyingMove = transform.DOMoveY(transform.position.y + 550, 3).SetUpdate(false);
                projectileArt.transform.Rotate(Vector3.forward * 180);
                break;
            default:
                flyingMove = transform.DOMove(transform.position, 3).SetUpdate(false);
                break;
        }

        flyingMove.SetEase(Ease.Linear);
        // The end of the flight destroys the projectile through DestroyNow.
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    //Collision Methods.
    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Rock") ||
            other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            // The owning turret applies the impact sound, push-back and damage according to the
            // hit object's tag.
            projectileOwner.GetComponent<TutorialBrokenGolemTurretBehaviour>().AttackHit(other.gameObject);
            projectileAnimator.SetTrigger("Crash");
            flyingMove.Pause();
            // A trigger collider stops further collisions while the Crash animation plays.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            projectileOwner.GetComponent<TutorialBrokenGolemTurretBehaviour>().ProjectileDestroyed(this);
            // Destruction waits timeToDestroyAfterCrash seconds so the crash can show, with the
            // tween paused meanwhile.
            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    //Destroy the projectile instantly.
    public void DestroyNow()
    {
        //Call the owner of the projectile to delete this from the queue.
        projectileOwner.GetComponent<TutorialBrokenGolemTurretBehaviour>().ProjectileDestroyed(this);
        // Destroys the object at once; reached when the tween completes.
        Destroy(gameObject);
    }
}
