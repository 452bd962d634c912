/*
 * Flies one boss fire projectile like the elemental's, but reports crashes to a
 * DesertBossBehaviour owner and can be recycled. When onShouldBeDestroyed is set, the object is
 * handed to it instead of being destroyed, so StartMove first resets the collider that an earlier
 * crash turned into a trigger. A crash or the end of the flight each schedule DestroySelf, which
 * stops the particles, kills the tween and then releases or destroys the object.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class DesertBossFireProyectile : MonoBehaviour
{
    [HideInInspector]
    public Vector2 projectileDirection;
    public ParticleSystem mainCrashParticles;
    public ParticleSystem secondaryCrashParticles;
    [HideInInspector]
    public GameObject projectileOwner;
    public GameObject projectileArt;
    public Action<GameObject> onShouldBeDestroyed;
    public float timeToDestroyAfterCrash = 0.3f;
    private Animator projectileAnimator;
    private Tweener flyingMove;


    void Start () {
        projectileAnimator = GetComponent<Animator>();
    }
    
    public Tweener StartMove()
    {
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;
        flyingMove = transform.DOMove(transform.position + (Vector3) projectileDirection.normalized * 1000, 2.5f)
            .SetUpdate(false);
        transform.eulerAngles = Vector3.forward * (int) (Angle(Vector2.right, projectileDirection) % 360);
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }
    
    public static float Angle(Vector2 me, Vector2 other)
    {
        float angle = Vector2.Angle(other, me);    
        // 0 -> 90 to 0 -> 180
        if (Vector3.Cross(other, me).z > 0)
            angle = 360 - angle;
        return angle;
    }
    
    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Rock")|| other.gameObject.CompareTag("Player")|| other.gameObject.CompareTag("Shield"))
        {
            if (projectileOwner != null)
            {
                projectileOwner.GetComponent<DesertBossBehaviour>().AttackHit(other.gameObject);
            }

            // The animator is fetched here too in case a collision arrives before Start has run.
            if (!projectileAnimator)
            {
                projectileAnimator = GetComponent<Animator>();
            }

            if (projectileAnimator)
            {
                projectileAnimator.SetTrigger("Crash");
            }

            PlayCrashParticles();
            flyingMove.Pause();
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            // Clears a pending 5 s timer from DestroyNow, so only the crash delay applies.
            CancelInvoke();
            Invoke("DestroySelf",timeToDestroyAfterCrash);
        }
    }
    
    public void DestroyNow()
    {
        CancelInvoke();
        Invoke("DestroySelf",5);
    }
    private void DestroySelf()
    {
        StopCrashParticles();
        flyingMove.Kill();
        if (onShouldBeDestroyed != null)
        {
            // The callback is cleared before it is invoked, so it fires once per assignment, and a
            // reused projectile needs it set again.
            var action = onShouldBeDestroyed;
            onShouldBeDestroyed = null;
            action(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void PlayCrashParticles()
    {
        if (mainCrashParticles)
            mainCrashParticles.Play();
        if (secondaryCrashParticles)
            secondaryCrashParticles.Play();
    }
    void StopCrashParticles()
    {
        if (mainCrashParticles)
            mainCrashParticles.Stop();
        if (secondaryCrashParticles)
            secondaryCrashParticles.Stop();
    }
}
