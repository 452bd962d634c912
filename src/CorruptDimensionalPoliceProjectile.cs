/*
 * Flies a projectile along a fixed heading until it hits a tagged object or its flight tween runs
 * out. StartMove detaches it and starts a DOTween tween whose update callback moves it each frame.
 * A qualifying collision reports the hit to the owner, triggers the crash animation, pauses the
 * tween and schedules removal. Removal either hands the object to onShouldBeDestroyed or destroys
 * it.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class CorruptDimensionalPoliceProjectile : MonoBehaviour
{
    [HideInInspector]
    public Vector2 projectileDirection;
    public ParticleSystem particles;
    public Transform rotator;
    [HideInInspector]
    public GameObject projectileOwner;
    public GameObject projectileArt;
    private Animator projectileAnimator;

    private Tweener flyingMove;
    private ParticleSystem _crashParticleSystem;

    //Events
    public Action<GameObject> onShouldBeDestroyed;
    //Events

    public float timeToDestroyAfterCrash = 0.3f;

    /// <summary>
    /// Clones the particles prefab under the projectile's current parent on first use, then reuses
    /// that clone.
    /// </summary>
    private ParticleSystem crashParticleSystem
    {
        get
        {
            if (_crashParticleSystem == null)
            {
                GameObject crashGO = Instantiate(particles.gameObject, transform.parent);
                _crashParticleSystem = crashGO.GetComponent<ParticleSystem>();
            }

            return _crashParticleSystem;
        }
    }

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    private void OnDisable()
    {
        if (_crashParticleSystem)
        {
            _crashParticleSystem.Stop();
        }
    }

    public Tweener StartMove()
    {
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;
        transform.parent = null;
        float originalAngle = Extensions.GetAngleFromVector(Vector3.right, projectileDirection.normalized);
        // time runs linearly from 0 to 20π over 2.5 s, and amplitude scales a sine wobble around
        // the heading; at 0 the heading stays fixed. At 408.5 units per second, a full flight
        // covers about 1021 units.
        float time = 0f, amplitude = 0f, timer = 20f * Mathf.PI, duration = 2.5f, speed = 408.5f;
        flyingMove = DOTween.To(() => time, value => time = value, timer, duration).OnUpdate(() =>
        {
            float angle = Mathf.Sin(time) * amplitude;
            rotator.eulerAngles = Vector3.forward * (originalAngle + angle);
            transform.Translate(rotator.right * speed * Time.deltaTime);
        });
        flyingMove.SetUpdate(false);
        flyingMove.SetEase(Ease.Linear);
        // Kill(false) in DestroySelf skips this callback, so removal after a crash does not run
        // twice.
        flyingMove.OnComplete(DestroyNow);
        
        return flyingMove;
    }
    /// <summary>
    /// Returns 0–360 because a positive cross z flips the unsigned Vector2.Angle: me = up, other =
    /// right gives 90, cross z = 1, result 270.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other)
    {
        float angle = Vector2.Angle(other, me);
        if (Vector3.Cross(other, me).z > 0)
        {
            angle = 360 - angle;
        }

        return angle;
    }
    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary")
            || other.gameObject.CompareTag("Rock") || other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            // Start must have run and StartMove must have been called before a hit, because this
            // handler uses the animator and tween they set.
            projectileOwner.GetComponent<CorruptDimensionalPoliceBehaviour>().AttackHit(other.gameObject);
            projectileAnimator.SetTrigger(Animator.StringToHash("Crash"));
            if (particles)
            {
                crashParticleSystem.transform.position = transform.position;
            }
            flyingMove.Pause();
            // A trigger collider gets no further OnCollisionEnter2D calls during the crash delay.
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Invoke("DestroySelf", timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        DestroySelf();
    }

    private void DestroySelf()
    {
        flyingMove.Kill(false);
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
