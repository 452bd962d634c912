/*
 * Moves a hero-fired projectile in one of four directions and damages what it crashes into.
 * InitializeProjectile must run before StartMove, since it fetches the Rigidbody2D and stores the
 * direction and whether to home. StartMove drives velocity from a DOTween progress value, blending
 * from the straight-line velocity toward the nearest enemy in a forward cone, and destroys the
 * projectile when the tween completes. A collision with a boundary, rock or enemy tag deals
 * intelligence-based damage, plays the crash animation and removes the object shortly after.
 */
using UnityEngine;
using DG.Tweening;

public class HeroMerchantProjectile : MonoBehaviour
{
    [HideInInspector] public HeroMerchantController.Direction projectileDirection;
    [HideInInspector] public HeroMerchant projectileOwner;
    public GameObject projectileArt;
    public float timeToDestroyAfterCrash = 0.3f;
    protected Animator projectileAnimator;
    protected Tweener flyingMove;
    protected Rigidbody2D body;
    protected bool alreadyHit;
    private bool ajustDirection;

    public virtual void Start()
    {
        projectileAnimator = GetComponent<Animator>();
    }
    
    public virtual void InitializeProjectile(HeroMerchant owner, HeroMerchantController.Direction direction, bool _ajustDirection){
        alreadyHit = false;
        body = GetComponent<Rigidbody2D>();
        projectileOwner = owner; 
        projectileDirection = direction;
        ajustDirection = _ajustDirection;


        // Rotate adds to the current rotation about z, so the art is turned by 90, -90, 0 or 180
        // degrees from whatever rotation it already has.
        switch (projectileDirection)
        {
            case HeroMerchantController.Direction.Right:
                transform.Rotate(Vector3.forward*90);
                break;
			
            case HeroMerchantController.Direction.Left:
                transform.Rotate(Vector3.forward*-90);
                break;

            case HeroMerchantController.Direction.Front:
                transform.Rotate(Vector3.forward*0);
                break;
        
            case HeroMerchantController.Direction.Back:
                transform.Rotate(Vector3.forward*180);
                break;
        }
    }

    /// <summary>
    /// Progress runs 0 to 1 over a fixed 1.5 seconds at speed 500, and the later SetEase(Linear)
    /// replaces InSine. Each update aims a velocity at the target, or keeps the straight one, and
    /// mixes the two by progress: at 0.5 the body moves with half of each. The mix is applied only
    /// when the straight velocity is zero or the angle between them is below 90 or above 270.
    /// </summary>
    public virtual Tweener StartMove(float timeToReachDestiny = 1f)
    {
        float speed = 500f;

        body.velocity = Vector2.zero;

        float percent = 0;
        float totalTime = 1.5f;

        Vector2 velocity = GetVectorFromDirection() * speed;

        var target = ajustDirection ? GetProjectileTarget(velocity) : null;

        Vector2 newVelocity;
        float angle;
        flyingMove = DOTween.To(() => percent, value => percent = value, 1.0f, totalTime).SetUpdate(false).OnUpdate(
            () =>
            {
                newVelocity = target != null
                    ? (Vector2) (target.position - transform.position).normalized * speed
                    : velocity;

                angle = velocity.GetAngleFromVector(newVelocity);

                if (velocity == Vector2.zero || ( angle < 90 || angle > 270))
                {
                    body.velocity = (1 - percent) * velocity + newVelocity * percent;
                }
            }).SetEase(Ease.InSine);
        
        flyingMove.SetEase(Ease.Linear);
        // Without a crash the projectile is destroyed when the 1.5-second tween finishes.
        flyingMove.OnComplete(DestroyNow);
        
        
        return flyingMove;

    }

    /// <summary>
    /// Scans every Enemy in the scene, skipping breakable objects, and keeps the closest one whose
    /// bearing is within 45 degrees of the travel direction; angles over 180 are folded, so 350
    /// counts as 10. Returns null when none qualifies, and StartMove then flies straight.
    /// </summary>
    private Transform GetProjectileTarget(Vector2 direction)
    {
        Enemy[] enemyArray = GameObject.FindObjectsOfType<Enemy>();

        Enemy target = null;
        float closestDistance = Mathf.Infinity;

        foreach (Enemy enemy in enemyArray)
        {
            if (enemy.enemyBehaviour is BreakableObjectBehaviour)
                continue;

            float distance = Vector2.Distance(enemy.transform.position, transform.position);
            
            if (target == null || closestDistance > distance)
            {
                var angle = direction.GetAngleFromVector(enemy.transform.position - transform.position);
                if (angle > 180)
                    angle = 360-angle;
                
                if (angle < 45)
                {
                    closestDistance = distance;
                    target = enemy;
                }
            }
        }

        return target != null ? target.transform : null;
    }

    /// <summary>
    /// Front maps to down and Back to up; any other value yields a zero vector, which makes
    /// StartMove's velocity zero.
    /// </summary>
    private Vector2 GetVectorFromDirection()
    {
        Vector2 dir = Vector2.zero;
        switch (projectileDirection)
        {
            
            case HeroMerchantController.Direction.Back:
                dir = Vector2.up;
                break;
			
            case HeroMerchantController.Direction.Front:
                dir = Vector2.down;
                break;

            case HeroMerchantController.Direction.Right:
                dir = Vector2.right;
                break;
        
            case HeroMerchantController.Direction.Left:
                dir = Vector2.left;
                break;
        }
        
        return dir;
    }

    
	public virtual void OnCollisionEnter2D(Collision2D other)
	{
		if (other.gameObject.CompareTag("LevelBoundary") 
            || other.gameObject.CompareTag("Rock")
		    || other.gameObject.CompareTag("SoftEnemy") 
            || other.gameObject.CompareTag("HardEnemy"))
		{
		    // Killing the tween stops steering and the scheduled DestroyNow. Making the collider a
		    // trigger stops further collision callbacks while the crash animation plays.
		    alreadyHit = true;
            
            DealDamage(other.gameObject);

            projectileAnimator.SetTrigger("ProjectileCrashed");

		    flyingMove.Kill();
		    
		    gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
		    
		    
		    Destroy(gameObject, timeToDestroyAfterCrash);
        }
	}

	/// <summary>
	/// Damage equals the owner's intelligence stat; the EnemyDamageReceiver tag is routed to that
	/// component, the enemy tags to Enemy, and anything else takes no damage.
	/// </summary>
	protected virtual void DealDamage(GameObject other)
	{
        if (other.gameObject.CompareTag("SoftEnemy") 
            || other.gameObject.CompareTag("HardEnemy") 
            || other.CompareTag("EnemyDamageReceiver"))
        {
            if (other.CompareTag("EnemyDamageReceiver"))
            {
                other.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy(projectileOwner.heroMerchantStats.intelligence.Value, Enemy.EnemyDamageReceivedType.Normal);
            }
            else
            {
                other.GetComponent<Enemy>().DealDamageToEnemy(projectileOwner.heroMerchantStats.intelligence.Value,null,Enemy.EnemyDamageReceivedType.Normal);
            }
        }
    }
    
    public virtual void DestroyNow()
    {
        Destroy(gameObject);
    }
    
    
}
