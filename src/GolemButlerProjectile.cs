/*
 * Flies a projectile in a straight line and ends it on impact or when its flight finishes.
 * StartMove must run before any collision, because the crash handler pauses the tween it creates.
 * On a hit against a boundary, rock, player or shield, it tells the owner's GolemButlerBehaviour,
 * plays the crash animation and ends the projectile after timeToDestroyAfterCrash.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class GolemButlerProjectile : MonoBehaviour
{
    [HideInInspector] public Vector3 projectileDirection;
    public PixelArtRotation.PixelRotation rotation;
    [HideInInspector] public GameObject projectileOwner;
    public GameObject projectileArt;
    private Animator projectileAnimator;
    private Tweener flyingMove;
    public float timeToDestroyAfterCrash = 0.3f;
    public Action<GameObject> onShouldBeDestroyed;

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    public Tweener StartMove()
    {
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;
        // Travels 550 units along the normalized direction in 2 seconds, so a direction of (3,4,0)
        // ends 330 units right and 440 up.
        flyingMove = transform.DOMove(transform.position + projectileDirection.normalized * 550f, 2f)
            .SetUpdate(false);
        rotation.Angle = (int) Extensions.GetAngleFromVector(Vector3.right, projectileDirection) + 90;
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Rock") ||
            other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            projectileOwner.GetComponent<GolemButlerBehaviour>().AttackHit(other.gameObject);
            projectileAnimator.SetTrigger("Crash");
            flyingMove.Pause();
            // As a trigger, the crashed projectile stops blocking bodies while the crash animation
            // plays.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Invoke(nameof(DestroyNow), timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        flyingMove.Kill(); // Stop playing move projectile tween if not played after the end of the method
        // A set callback takes over disposal, so the object is passed to it instead of destroyed.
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
