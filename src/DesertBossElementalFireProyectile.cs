/*
 * Moves one elemental fire projectile in a straight line and makes it crash on level boundaries,
 * rocks, the player or shields. StartMove tweens it 1000 units along projectileDirection over 2.5
 * s, 400 units per second, and rotates it to face that way. On a crash it calls the owner's
 * AttackHit, plays the crash animation and particles, turns its collider into a trigger and is
 * destroyed after timeToDestroyAfterCrash.
 */
using DG.Tweening;
using UnityEngine;

public class DesertBossElementalFireProyectile : MonoBehaviour
{
    [HideInInspector]
    public Vector2 projectileDirection;
    public ParticleSystem particles;
    [HideInInspector]
    public GameObject projectileOwner;
    public GameObject projectileArt;
    public float timeToDestroyAfterCrash = 0.3f;
    private Animator projectileAnimator;
    private Tweener flyingMove;


    void Start () {
        projectileAnimator = GetComponent<Animator>();
    }
    
    public Tweener StartMove()
    {
        flyingMove = transform.DOMove(transform.position + (Vector3) projectileDirection.normalized * 1000, 2.5f)
            .SetUpdate(false);
        // Angle gives a 0 to 360 angle from the right axis; a direction of (0,-1) gives 270.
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
                projectileOwner.GetComponent<DesertBossElementalBehaviour>().AttackHit(other.gameObject);
            }

            if (projectileAnimator)
            {
                projectileAnimator.SetTrigger("Crash");
            }

            if (particles)
            {
                var part = Instantiate(particles.gameObject, transform.parent);
                part.transform.position = transform.position;
            }

            flyingMove.Pause();
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            Destroy(gameObject,timeToDestroyAfterCrash);
        
        }
    }
    
    public void DestroyNow()
    {
        // When the flight ends without a crash, the object lingers 5 s more before it is
        // destroyed.
        Invoke("DestroySelf",5);
    }
    private void DestroySelf()  
    {
        Destroy(gameObject);
    }
}
