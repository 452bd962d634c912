/*
 * Flies a turret projectile in a straight line, reports hits to the turret that fired it, and
 * returns itself to its pool or destroys itself when it crashes or its tween ends. StartMove
 * resets the state a crash leaves behind, so a pooled object can be fired again.
 */
using DG.Tweening;
using UnityEngine;

public class BrokenGolemTurretProjectile : MonoBehaviour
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
    /// <summary>
    /// Set by the owner to return the object to a pool; when null, DestroyNow destroys the object
    /// instead.
    /// </summary>
    public System.Action<GameObject> onShouldBeDestroyed;
    public float timeToDestroyAfterCrash = 0.3f;

    #region Unity Methods
    private void Start()
    {
        // Start runs once per object, so a reused pooled projectile keeps this cached animator.
        projectileAnimator = GetComponent<Animator>();
    }
    #endregion

    //Method to set the projectile moving.
    public Tweener StartMove()
    {
        // Undoes the trigger flag and art rotation left by an earlier crash and flight; Rotate is
        // relative, so without the reset the angles would add up across reuses.
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;
        projectileArt.transform.rotation = Quaternion.identity;
        switch (projectileDirection)
        {
            case HeroMerchantController.Direction.Right:
                // Each case tweens 500 units on x or 550 on y over 3 seconds, following scaled
                // time; the default case holds still for 3 seconds.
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
        // Reaching the end of the tween removes the projectile as if it had crashed.
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    //Collision Methods.
    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Rock") ||
            other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            // The owner may already be gone, so it is checked before the hit is reported.
            if(projectileOwner && projectileOwner.GetComponent<BrokenGolemTurretBehaviour>())
            {
                projectileOwner.GetComponent<BrokenGolemTurretBehaviour>().AttackHit(other.gameObject);
                projectileOwner.GetComponent<BrokenGolemTurretBehaviour>().ProjectileDestroyed(this);
            }
            projectileAnimator.SetTrigger("Crash");
            flyingMove.Pause();
            // Making the collider a trigger stops further collisions while the Crash animation
            // plays for timeToDestroyAfterCrash seconds.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Invoke("DestroyNow", timeToDestroyAfterCrash);
        }
    }

    //Destroy the projectile instantly.
    public void DestroyNow()
    {
        //Call the owner of the projectile to delete this from the queue.
        if(projectileOwner && projectileOwner.GetComponent<BrokenGolemTurretBehaviour>())
            projectileOwner.GetComponent<BrokenGolemTurretBehaviour>().ProjectileDestroyed(this);

        // Kill(false) stops the tween without running its completion callback, so DestroyNow is
        // not re-entered from the tween. A second ProjectileDestroyed call after a crash does no
        // harm, because List.Remove on an absent item only returns false.
        flyingMove.Kill(false);
        if(onShouldBeDestroyed != null)
            onShouldBeDestroyed(gameObject);
        else
            Destroy(gameObject);
    }
}
