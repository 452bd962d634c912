/*
 * Pooled projectile that flies 500 units along projectileDirection over 3 seconds. On hitting a
 * boundary, rock, player or shield, it reports to its owner, plays the crash animation and one
 * reusable particle system, and stops. It calls DestroyNow after timeToDestroyAfterCrash, and
 * DestroyNow hands the object to onShouldBeDestroyed when set or otherwise destroys it.
 */
using System;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class SporeBushProjectile : MonoBehaviour
{
    [HideInInspector] public Vector2 projectileDirection;
    public ParticleSystem particles;
    private ParticleSystem _crashParticleSystem;
    private ParticleSystem crashParticleSystem
    {
        // Created at the scene root on first use and reused for every later crash of this
        // projectile, including after the projectile is reused.
        get
        {
            if(_crashParticleSystem == null)
            {
                GameObject projParticles = Instantiate(particles.gameObject);
                _crashParticleSystem = projParticles.GetComponent<ParticleSystem>();
            }
            return _crashParticleSystem;
        }
    }

    [HideInInspector] public GameObject projectileOwner;
    public GameObject projectileArt;
    private Animator projectileAnimator;
    public float timeToDestroyAfterCrash = 0.3f;


    private Tweener flyingMove;

    public Action<GameObject> onShouldBeDestroyed;

    private void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    private void OnDisable()
    {
        // Stops the crash particles whenever this object is disabled.
        if(_crashParticleSystem)
        {
            _crashParticleSystem.Stop();
        }
        
    }

    public Tweener StartMove()
    {
        // Restores a solid collider, undoing the trigger set on the previous crash when the object
        // is reused.
        GetComponent<BoxCollider2D>().isTrigger = false;
        flyingMove = transform.DOMove(transform.position + ((Vector3)projectileDirection.normalized * 500), 3f).SetUpdate(false);
        // Angle measures counterclockwise from right in [0, 360), and the art is turned a further
        // 90 degrees.
        projectileArt.transform.eulerAngles = new Vector3(0, 0, Angle(Vector2.right, projectileDirection) + 90);
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    public static float Angle(Vector2 me, Vector2 other)
    {
        float angle = Vector2.Angle(other, me);
        if (Vector3.Cross(other, me).z > 0)
            angle = 360f - angle;
        return angle;
    }


    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary") ||
            other.gameObject.CompareTag("Rock") ||
            other.gameObject.CompareTag("Player") ||
            other.gameObject.CompareTag("Shield"))
        {
            if (projectileOwner)
            {
                projectileOwner.GetComponent<SporeBushBehaviour>().AttackHit(other.gameObject);
            }
            projectileAnimator.SetTrigger("Crash");
            if(particles)
            {
                crashParticleSystem.transform.position = transform.position;
                crashParticleSystem.Play();
            }
            flyingMove.Pause();
            GetComponent<BoxCollider2D>().isTrigger = true;
            // Invoke delays the hand-off so the crash animation and particles can play first;
            // meanwhile the trigger collider stops repeat collision callbacks.
            Invoke("DestroyNow", timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        // Killing the tween stops a paused or running move from calling DestroyNow again through
        // OnComplete after the object has been reused.
        flyingMove.Kill();

        if (onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void PlaySporeHitSound()
    {
        MasterAudio.PlaySound("forest_dungeon_elaterium_spore_hit");
    }
}
