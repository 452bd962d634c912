/*
 * Moves a sphere projectile by tweening it from obstacle to obstacle, with a limited number of
 * bounces. StartMove picks the first heading and starts MoveTowards, which box-casts ahead and
 * tweens the sphere to just short of the hit. When each tween completes, Bounce chains the next
 * move until the bounce count passes the limit. Update also casts short rays while moving and
 * reflects the rigidbody velocity off anything close. StopProjectile plays the crash, disables the
 * colliders and schedules DestroyNow. A green sphere also pulls in items it touches and destroys
 * them.
 */
using DG.Tweening;
using UnityEngine;

public class DimensionalWizardSphereBehaviour : MonoBehaviour
{
    [Header("General Properties")]
    public bool isGreenSphere = false;

    [Header("Cached Properties")]
    public float checkAngle = 45f;
    public float timeToDestroyAfterCrash = 0.3f; //Seconds

    private float initialSpeed = 400;
    private float speed = 400;
    /// <summary>
    /// Bounce limit that Init overwrites; Bounce and Update both add to currentNumberOfCollisions
    /// and check it against this limit.
    /// </summary>
    private int maxNumberOfCollisions = 6;

    [Header("Cached Components")]
    public float colliderDistace = 0;
    [HideInInspector] public Vector2 projectileDirection;
    [HideInInspector] public DimensionalWizardBehaviour projectileOwner;

    public GameObject projectileArt;
    public CircleCollider2D damageCollider;
    public CircleCollider2D itemCollider;
    public ParticleSystem sphereTrail;

    //Cached components (Don't populate on inspector)
    private Animator projectileAnimator;

    //Cached private variables
    private bool isMoving = false;
    private int currentNumberOfCollisions = 0;
    private Rigidbody2D body;

    /// <summary>
    /// Layers that stop movement; StartMove sets them to LevelBoundary, RisenObstacle and
    /// EnemyBoundary.
    /// </summary>
    private LayerMask mask;
    /// <summary>
    /// Last box-cast result from MoveTowards; Bounce reflects off its normal.
    /// </summary>
    private RaycastHit2D hit;

    private Vector2 projectileRightDirection;
    private Vector2 projectileLeftDirection;

    /// <summary>
    /// When set, DestroyNow passes the object to this callback instead of destroying it.
    /// </summary>
    public System.Action<GameObject> onShouldBeDestroyed;

    private void Start()
    {
        projectileAnimator = GetComponent<Animator>();
        if (body == null)
        {
            body = gameObject.GetComponent<Rigidbody2D>();
        }
    }
    public void Init(DimensionalWizardBehaviour owner, int ballBounceNum)
    {
        projectileOwner = owner;
        maxNumberOfCollisions = ballBounceNum;
    }
    public void StartMove()
    {           
        damageCollider.enabled = true;
        // Only the green sphere enables its item collider, matching the Item check in
        // OnTriggerEnter2D.
        itemCollider.enabled = isGreenSphere;
        speed = initialSpeed;

        mask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("EnemyBoundary"));
        LayerMask mask2 = (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("SunkenObstacle")) | (1 << LayerMask.NameToLayer("EnemyBoundary"));
        RaycastHit2D hit = Physics2D.Raycast(transform.position, (HeroMerchant.Instance.transform.position - transform.position), 1000f, mask2);
        int offsetAng;
        float offsetX = 0f;
        float offsetY = 0f;
        // Green aims straight at the hero when the hero is level with it or to its right;
        // otherwise it takes a random heading within 45 degrees of right. Red does the mirror
        // image with left.
        if (isGreenSphere)
        {
            if (HeroMerchant.Instance.transform.position.x >= transform.position.x)
            {
                projectileDirection = (HeroMerchant.Instance.transform.position - transform.position).normalized;
            }
            else
            {
                // Integer range, so the offset runs from -45 to 45 degrees inclusive.
                offsetAng = Random.Range(-45, 46);
                projectileDirection = Vector3.right.RotateVector(offsetAng);
            }
        }
        else
        {
            if (HeroMerchant.Instance.transform.position.x >= transform.position.x)
            {
                offsetAng = Random.Range(-45, 46);
                projectileDirection = (-Vector3.right).RotateVector(offsetAng);

            }
            else
            {
                projectileDirection = (HeroMerchant.Instance.transform.position - transform.position).normalized;
            }
        }

        sphereTrail.Play();

        MoveTowards(projectileDirection).OnComplete(Bounce);
        currentNumberOfCollisions = 0;
        isMoving = true;
    }

    private void Bounce()
    {
        currentNumberOfCollisions++;
        // With a limit of 3, the third call still bounces and the fourth stops the projectile.
        if (currentNumberOfCollisions <= maxNumberOfCollisions)
        {
            if (isGreenSphere)
            {
                // Green reflects off the surface normal from the last box cast, while red heads
                // straight for the hero.
                projectileDirection = Vector3.Reflect(projectileDirection, hit.normal).normalized * speed;
            } else
            {
                projectileDirection = (HeroMerchant.Instance.transform.position - transform.position);
            }
            
            MoveTowards(projectileDirection).OnComplete(Bounce);
        }
        else
        {
            StopProjectile();
        }

    }

    private Tween MoveTowards(Vector2 _direction)
    {
        projectileDirection = _direction;

        // A 16-unit box is cast, and the target is pulled 16 units short of the hit point. For a
        // hit 216 units away, the tween covers 200 units in 216 / 400 = 0.54 s at the initial
        // speed, stepping with physics.
        float offsetDistance = 16f;
        hit = Physics2D.BoxCast(transform.position, Vector2.one * offsetDistance, 0f, projectileDirection, 1000f, mask);        
        // Kills any running tween on this transform so that only one move is active.
        transform.DOKill();

        if (hit.collider != null)
        {
            Vector2 d = hit.point - (Vector2)transform.position;
            d = (d.magnitude - offsetDistance) * d.normalized + (Vector2)transform.position;

            return transform.DOMove(d, Vector2.Distance(transform.position, hit.point) / speed)
                .SetEase(Ease.Linear)
                .SetUpdate(UpdateType.Fixed);
        }
        else
        {
            StopProjectile();
        }


        return null;
    }

    public void Update()
    {
        if (isMoving)
        {
            // Three rays of length colliderDistace: one forward and one checkAngle degrees to each
            // side.
            RaycastHit2D hit = Physics2D.Raycast(transform.position, projectileDirection, colliderDistace, mask);
            RaycastHit2D hitRight = Physics2D.Raycast(transform.position, projectileRightDirection, colliderDistace, mask);
            RaycastHit2D hitLeft = Physics2D.Raycast(transform.position, projectileLeftDirection, colliderDistace, mask);

            // Side rays count only when the forward ray misses. Left is checked first, so when
            // both sides hit, the left hit and heading win.
            if (hit.collider == null && hitLeft.collider != null)
            {
                hit = hitLeft;
                projectileDirection = projectileLeftDirection;
                                
            }
            if (hit.collider == null && hitRight.collider != null)
            {
                hit = hitRight;
                projectileDirection = projectileRightDirection;
                
            }

            if (hit.collider != null)
            {
                // Shares this counter with Bounce.
                currentNumberOfCollisions++;
                if (currentNumberOfCollisions > maxNumberOfCollisions)
                {
                    projectileAnimator.SetTrigger("Crash");
                    
                    StopProjectile();
                    
                    isMoving = false;
                    body.velocity = Vector2.zero;
                }
                if (isMoving)
                {
                    // Reflects the heading, rebuilds both side directions from it, and drives the
                    // rigidbody with the result.
                    projectileDirection = Vector3.Reflect(projectileDirection, hit.normal).normalized * speed;
                    projectileRightDirection = projectileDirection.RotateVector(checkAngle);
                    projectileLeftDirection = projectileDirection.RotateVector(-checkAngle);
                    body.velocity = projectileDirection;
                }
            }
        }
    }

    public void OnCollisionEnter2D(Collision2D other)
{
        // Touching the player or a shield reports the hit to the owner along with the sphere
        // colour, then counts as a bounce.
        if (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            projectileOwner.AttackHitSphere(isGreenSphere, other.gameObject);
            Bounce();
            return;
        }        
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if(isGreenSphere &&  other.gameObject.tag.Equals("Item"))
        {
            other.transform.DOKill();

            // Items already parented here are skipped, so each one is captured only once.
            if (other.transform.parent != this.transform)
            {
                other.transform.SetParent(this.transform);
                other.GetComponent<ItemStack>().pickOnWalk.isBeingAttracted = true;                
                other.GetComponent<ItemStack>().pickOnWalk.CanPick = false;
                
                // After 0.1 s the item slides to the sphere's centre over 0.9 s on the physics
                // step, then is destroyed.
                other.transform.DOLocalMove(Vector2.zero, 0.9f).SetEase(Ease.Linear).SetDelay(0.1f).SetUpdate(UpdateType.Fixed).OnComplete(() =>
                {
                    Destroy(other.gameObject);

                });
            }
        }        
    }

    public void StopProjectile()
    {
        projectileAnimator.SetTrigger("Crash");        
        damageCollider.enabled = false;
        itemCollider.enabled = false;
        transform.DOKill();

        // Captured items are children of the sphere; each is destroyed 5 seconds later.
        var attachedItems = GetComponentsInChildren<ItemStack>();
                
        foreach (var i in attachedItems)
        {            
            Destroy(i.gameObject, 5);
        }

        // Removal waits timeToDestroyAfterCrash seconds after the Crash trigger.
        Invoke("DestroyNow", timeToDestroyAfterCrash);

        isMoving = false;
        body.velocity = Vector2.zero;
        isMoving = false;
        speed = 0;
    }

    public void DestroyNow()
    {
        // The sphere attack sets this callback, which clears its flag and destroys the spawned
        // root.
        if(onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed.Invoke(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
        
    }
}
