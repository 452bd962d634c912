/*
 * Moves a Cutting projectile in a straight line and handles its crash. StartMove tweens it 1000
 * units along projectileDirection over 6 seconds. Hitting a boundary, rock, player or shield
 * reports to the owner, plays the crash and particles, and ends it after timeToDestroyAfterCrash.
 * DestroyNow returns it through onShouldBeDestroyed when set, and otherwise destroys it.
 */
using UnityEngine;
using DG.Tweening;

public class CuttingProjectile : MonoBehaviour
{
    [HideInInspector]
    public Vector2 projectileDirection;

    public ParticleSystem particles;

    [HideInInspector]
    public GameObject projectileOwner;

    public GameObject projectileArt;

    private Animator projectileAnimator;

    private Tweener flyingMove;

    private ParticleSystem _spawnedParticleSystem;

    public System.Action<GameObject> onShouldBeDestroyed;
    
    public float timeToDestroyAfterCrash = 0.3f;

    /// <summary>
    /// Created on first use as a sibling under the projectile's parent, so it is a separate object
    /// from the projectile itself.
    /// </summary>
    private ParticleSystem spawnedParticleSystem{
        get{
            if(_spawnedParticleSystem == null && particles){
                _spawnedParticleSystem = Instantiate(particles.gameObject, transform.parent).GetComponent<ParticleSystem>();
            }
            return _spawnedParticleSystem;
        }
    }


    void Start()
    {
        projectileAnimator = GetComponent<Animator>();

        if (spawnedParticleSystem != null){
            spawnedParticleSystem.Stop();
        }
    }

    /// <summary>
    /// Restores solid collision for a pooled reuse, since a crash turns the collider into a
    /// trigger. The art is rotated to the direction angle plus 90 degrees.
    /// </summary>
    public Tweener StartMove()
    {
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;

        flyingMove = transform.DOMove(transform.position + (Vector3)projectileDirection.normalized * 1000f, 6f).SetUpdate(false);

        projectileArt.transform.eulerAngles = new Vector3(0f, 0f, Angle(Vector2.right, projectileDirection) + 90f);

        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);

        return flyingMove;
    }

    /// <summary>
    /// Counterclockwise angle from me to other, in 0 to 360: with me pointing right, (0,1) gives
    /// 90, and (0,-1) gives 270 because the cross product sign flips.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other)
    {
        float angle = Vector2.Angle(other, me);
        if (Vector3.Cross(other, me).z > 0)
            angle = 360 - angle;
        return angle;
    }

    /// <summary>
    /// Making the collider a trigger after a crash stops further collision callbacks while the
    /// crash plays out.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D other)
    {

        if (other.gameObject.CompareTag("LevelBoundary") ||other.gameObject.CompareTag("Rock") || other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            if (projectileOwner)
            {
                CuttingBehaviour owner = projectileOwner.GetComponent<CuttingBehaviour>();
                owner.AttackHit(other.gameObject);
            }
            projectileAnimator.SetTrigger("Crash");

            if(particles){
                spawnedParticleSystem.transform.position = transform.position;
                spawnedParticleSystem.Play();
            }
            flyingMove.Pause();
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;

            Invoke("DestroyNow", timeToDestroyAfterCrash);
        }
    }

    public void PlaySporeHitSound(){
        DarkTonic.MasterAudio.MasterAudio.PlaySound("forest_dungeon_elaterium_spore_hit");
    }

    //Animation events...
    public void DestroyNow()
    {
        // CancelInvoke drops a pending crash call, so a projectile already ended by its tween is
        // not handed back a second time.
        CancelInvoke();
        if(flyingMove != null){
            flyingMove.Kill(false);
        }
        if (spawnedParticleSystem != null){
            spawnedParticleSystem.Stop();
        }
        if(onShouldBeDestroyed != null){
            onShouldBeDestroyed(gameObject);
        }else{
            Destroy(gameObject);
        }
    }
}
