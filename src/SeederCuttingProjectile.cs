using UnityEngine;
using DG.Tweening;

public class SeederCuttingProjectile : MonoBehaviour
{
    [HideInInspector] public Vector2 projectileDirection;
    public ParticleSystem particles;
    [HideInInspector] public GameObject projectileOwner;
    public GameObject projectileArt;
    private Animator projectileAnimator;
    public float timeToDestroyAfterCrash = 0.3f;


    private Tweener flyingMove;

    private void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }

    public Tweener StartMove()
    {
        flyingMove = transform.DOMove(transform.position + ((Vector3)projectileDirection.normalized * 500), 3f).SetUpdate(false);
        projectileArt.transform.eulerAngles = new Vector3(0, 0, Angle(Vector2.right, projectileDirection) + 90);
        flyingMove.SetEase(Ease.Linear);
        flyingMove.OnComplete(DestroyNow);
        return flyingMove;
    }

    public static float Angle(Vector2 me, Vector2 other)
    {
        // Vector2.Angle is unsigned; flipping it when the cross product is positive gives a
        // counterclockwise angle from me in [0, 360), so with me = right, (0, -1) yields 270.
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
                projectileOwner.GetComponent<SeederCuttingBehaviour>().AttackHit(other.gameObject);
            }
            projectileAnimator.SetTrigger("Crash");
            if(particles)
            {
                var projParticle = Instantiate(particles.gameObject, transform.parent);
                projParticle.transform.position = transform.position;
            }
            flyingMove.Pause();
            // Turning the collider into a trigger stops further collision callbacks during the
            // crash delay.
            GetComponent<BoxCollider2D>().isTrigger = true;
            Destroy(gameObject, timeToDestroyAfterCrash);
        }
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }
}
