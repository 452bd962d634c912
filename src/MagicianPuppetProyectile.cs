/*
 * Moves a projectile outward in a spiral around its parent and retires it on impact or when its
 * lifetime runs out. StartMove enables solid collision, resets radius and lifetime, and starts
 * Moving. Moving reschedules itself every 0.01 s, and each step adds angleIncremment to angle and
 * radiusIncremment to radius. It sets localPosition to a point at that radius, so the parent is
 * the spiral's centre. Lifetime expiry and qualifying collisions both call DestroyNow, which stops
 * the steps. After timeToDestroyAfterCrash the object goes back to the pool through
 * onShouldBeDestroyed, or is destroyed if that is unset.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class MagicianPuppetProyectile : MonoBehaviour
{
    [HideInInspector]
    public Vector2 projectileDirection;
    public ParticleSystem particles;
    bool isMoving;
    [HideInInspector]
    public GameObject projectileOwner;

    Animator projectileAnimator;
    public int angle;
    int radius;
    public Action<GameObject> onShouldBeDestroyed;

    /// <summary>
    /// Counted down by 0.01 per step rather than by elapsed time, so 5 gives 500 steps.
    /// </summary>
    float _remainingLifeTime = 0;
    const float _maxLifeTime = 5;
    ParticleSystem _crashParticleSystem;

    public float timeToDestroyAfterCrash = 0.3f;

    public int angleIncremment = 3;
    int radiusIncremment = 1;
    /// <summary>
    /// Created on first access as a separate, unparented copy of particles; OnDisable stops it only
    /// if it exists.
    /// </summary>
    ParticleSystem crashParticleSystem
    {
        get
        {
            if (_crashParticleSystem == null)
            {
                GameObject newSystem = Instantiate(particles.gameObject);
                _crashParticleSystem = newSystem.GetComponent<ParticleSystem>();
            }
            return _crashParticleSystem;
        }
    }

    // Use this for initialization
    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }



    private void OnDisable()
    {
        if (_crashParticleSystem) _crashParticleSystem.Stop();
    }

    void Moving()
    {
        if (isMoving)
        {
            if (_remainingLifeTime <= 0)
            {
                DestroyNow();
            }

            else
            {

                angle += angleIncremment;
                radius += radiusIncremment;


                transform.localPosition = Extensions.GetVectorFromAngle(angle).normalized * radius;
                // Invoke fires no sooner than a later frame, so a real step can last longer than
                // 0.01 s while the lifetime still drops by exactly 0.01.
                Invoke("Moving", 0.01f);
                _remainingLifeTime -= 0.01f;
            }

        }
    }

    public void StartMove()
    {
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;

        radius = 0;
        _remainingLifeTime = _maxLifeTime;

        isMoving = true;
        Moving();

    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary")
            || other.gameObject.CompareTag("Rock")
            || other.gameObject.CompareTag("Player")
            || other.gameObject.CompareTag("Shield"))
        {
            if (projectileOwner != null)
            {
                // The owner's AttackHit deals damage only for Player tags, so walls, rocks and
                // shields just end the projectile.
                projectileOwner.GetComponent<MagicianPuppetBehaviour>().AttackHit(other.gameObject);

            }
            projectileAnimator.SetTrigger("Crash");
            if (particles) crashParticleSystem.transform.position = transform.position;
            // Switching to a trigger stops further collisions during the crash delay.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            DestroyNow();

        }
    }

    public void DestroyNow()
    {
        isMoving = false;
        Invoke(nameof(DestroySelf), timeToDestroyAfterCrash);
    }

    void DestroySelf()
    {
        // Cancels any other pending DestroySelf, for example when the lifetime and a collision
        // both called DestroyNow, so the object is released once.
        CancelInvoke(nameof(DestroySelf));
        if (onShouldBeDestroyed != null)
            onShouldBeDestroyed(gameObject);
        else
            Destroy(gameObject);

    }
}
