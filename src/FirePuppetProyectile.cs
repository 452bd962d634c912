/*
 * Moves a fired projectile in a straight line at a fixed speed for a fixed time, driven by a
 * DOTween tween. When it hits a boundary, rock, player or shield, it reports the hit to its
 * owner's behaviour, plays a crash animation and removes itself after a short delay. Removal goes
 * through onShouldBeDestroyed when the owner set it, and otherwise destroys the object.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class FirePuppetProyectile : MonoBehaviour {
    public float timeToDestroyAfterCrash = 0.3f;
    [HideInInspector] public Vector2 projectileDirection;
    public ParticleSystem particles;
    public Transform rotator;
    [HideInInspector] public GameObject projectileOwner;
    public GameObject projectileArt;
    
    private Animator projectileAnimator;
    
    private Tweener flyingMove;
    private ParticleSystem _crashParticleSystem;

    public Action<GameObject> onShouldBeDestroyed;

    /// <summary>
    /// Created on first use under the projectile's parent rather than the projectile, so it stays
    /// where it was placed while the projectile is returned and reused.
    /// </summary>
    private ParticleSystem crashParticleSystem {
        get {
            if (_crashParticleSystem == null) {
                GameObject particlesGo = Instantiate(particles.gameObject, transform.parent);
                _crashParticleSystem = particlesGo.GetComponent<ParticleSystem>();
            }

            return _crashParticleSystem;
        }
    }

    private void Start() {
        projectileAnimator = GetComponent<Animator>();
    }

    private void OnDisable() {
        if (_crashParticleSystem) {
            _crashParticleSystem.Stop();
        }
    }

    public Tweener StartMove() {
        // A reused projectile may still be a trigger from its last crash, so each flight starts
        // solid again.
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;
        float originalAngle = Extensions.GetAngleFromVector(Vector3.right, projectileDirection.normalized);
        
        //Obtenido de aqui: https://forum.unity.com/threads/help-with-spiral-effect.179017/#post-5072610
        float time = 0;
        // With amplitude zero the sine term is always zero, so the heading stays at originalAngle
        // and the path is straight.
        float amplitude = 0f;
        float speed = 408.5f;
        float flightDuration = 2.5f;
        
        // The tween acts only as a 2.5 second clock counting from 0 to 20π; each update moves the
        // projectile 408.5 units per second along rotator.right.
        flyingMove = DOTween.To(() => time, (float value) => time = value, 2.0f * Mathf.PI * 10, flightDuration)
            .OnUpdate(() =>
            {
                var angle = Mathf.Sin(time) * amplitude;
                rotator.eulerAngles = Vector3.forward * (originalAngle + angle);
                transform.Translate(rotator.right *  speed * Time.deltaTime);
            });
        flyingMove.SetUpdate(false);
        flyingMove.SetEase(Ease.Linear);
        // Reaching the end of the flight without a hit removes the projectile at once, with no
        // crash delay.
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    /// <summary>
    /// Example: me (0,1) and other (1,0) give 90 degrees and a cross z of 1, so the result is 270.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other) {
        float angle = Vector2.Angle(other, me);
        Vector3 cross = Vector3.Cross(other, me);

        if (cross.z > 0) {
            angle = 360 - angle;
        }

        return angle;
    }

    public void OnCollisionEnter2D(Collision2D other) {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Rock") || other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield")) {
            FirePuppetBehaviour firePuppetBehavior = projectileOwner.GetComponent<FirePuppetBehaviour>();
            if (firePuppetBehavior) {
                firePuppetBehavior.AttackHit(other.gameObject);
            } else {
                NudePuppetBehaviour nudePuppetBehavior = projectileOwner.GetComponent<NudePuppetBehaviour>();
                if (nudePuppetBehavior) {
                    nudePuppetBehavior.AttackHit(other.gameObject);
                }
            }
            
            projectileAnimator.SetTrigger("Crash");
            if (particles) {
                crashParticleSystem.transform.position = transform.position;
            }
            // Pausing keeps the tween alive so that DestroySelf can kill it later.
            flyingMove.Pause();
            
            //Para evitar que siga chocando y aparecer en uno de sus bordes, si no, se vería raro
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            // The delay lets the crash animation play before the object is returned or destroyed.
            Invoke(nameof(DestroySelf), timeToDestroyAfterCrash);
        }
    }
    
    public void DestroyNow() {
        DestroySelf();
    }
    
    private void DestroySelf() {
        // Killing without completing skips OnComplete, so DestroyNow is not called a second time.
        flyingMove.Kill(false);
        
        if (onShouldBeDestroyed != null) {
            onShouldBeDestroyed.Invoke(gameObject);
        } else {
            Destroy(gameObject);
        }
    }
}
