/*
 * Moves a leaf projectile with a DOTween tween in a straight line to just short of the first
 * obstacle along its direction. It ends by playing a crash, switching its collider to a trigger
 * and, after timeToDestroyAfterCrash, returning itself through onShouldBeDestroyed or being
 * destroyed. Callers set the direction with SetDirection before StartMove. Update raycasts ahead
 * each frame to crash early, and touching the player or a shield reports the hit to the owner.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System;
using UnityEngine;

public class FruitTreeProjectile_Corrupted : MonoBehaviour {


    /// <summary>
    /// Length of the raycasts Update casts ahead and to each side every frame.
    /// </summary>
    public float colliderDistace;
	[HideInInspector] public Vector2 projectileDirection;
    [HideInInspector] public GameObject projectileOwner;
	public GameObject projectileArt;

	private Animator projectileAnimator;
    private bool isMoving = false;
   
  

    private Rigidbody2D body;
    /// <summary>
    /// Set in StartMove to the level boundary, risen obstacle and enemy boundary layers.
    /// </summary>
    private LayerMask mask; // This is what is going to stop the fruit
    private RaycastHit2D hit;


    //Bouncing variables

    public float checkAngle = 45;
    /// <summary>
    /// Side probe directions in Update; if the forward ray misses but a side ray hits, the
    /// projectile takes that direction before crashing.
    /// </summary>
    Vector2 projectileRightDirection;
    Vector2 projectileLeftDirection;

    /// <summary>
    /// Delay between the crash and the pool return, giving the crash animation time to play.
    /// </summary>
    public float timeToDestroyAfterCrash = .3f;

    // Throw projectiles without bounces
    private float initialSpeed = 400;
    /// <summary>
    /// Units per second for the tween duration; StartMove restores initialSpeed and StopProjectile
    /// sets it to 0.
    /// </summary>
    private float speed = 400;

	public Action<GameObject> onShouldBeDestroyed;
   
    private void Start()
    {
		projectileAnimator = GetComponent<Animator> ();
		if (body == null) //cridat aqui en lloc del Awake per que crida BounceProjectile abans que fas el instantiate. No PODEM instanciar i després enviar-li la informació perque no ho agafa.			
			body = gameObject.GetComponent<Rigidbody2D>();
	}

    /// <summary>
    /// Aims at the hero only when random is false and the first world-layer hit toward the hero is
    /// tagged Player or ActionArea; otherwise the direction is random.
    /// </summary>
    public void SetDirection(bool random)
    {
		LayerMask worldMask = 1 << LayerMask.NameToLayer ("Default") | 1 << LayerMask.NameToLayer ("RisenObstacle") | 1 << LayerMask.NameToLayer ("SunkenObstacle") | 1 << LayerMask.NameToLayer ("EnemyBoundary"); // Only these
		RaycastHit2D test = Physics2D.Raycast (transform.position, HeroMerchant.Instance.transform.position - transform.position, 1000, worldMask);
		bool playerWithoutWallBetweenPosAndThis = false;

		if (test.collider)
			playerWithoutWallBetweenPosAndThis = test.collider.CompareTag("Player") || test.collider.CompareTag("ActionArea");
		if (playerWithoutWallBetweenPosAndThis && !random)
			projectileDirection = (HeroMerchant.Instance.transform.position - transform.position).normalized;
		else
			projectileDirection = UnityEngine.Random.insideUnitSphere.normalized;
    }

    //throw projectiles without bounces
    public void StartMove()
    {
		gameObject.GetComponent<CircleCollider2D> ().isTrigger = false;
        // Collider starts as solid so OnCollisionEnter2D can fire; StopProjectile turns it back
        // into a trigger.
        speed = initialSpeed;
		mask = (1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("EnemyBoundary")); // Only these
		MoveTowards(projectileDirection).OnComplete(()=>StopProjectile());
        isMoving = true;
    }

    /// <summary>
    /// Box-casts 16x16 up to 1000 units and tweens to 16 units short of the hit. From (0,0) with a
    /// hit at (100,0) it moves to (84,0) over 100/400 = 0.25s. With no hit it stops at once and
    /// returns null.
    /// </summary>
    private Tweener MoveTowards(Vector2 _direction)
    {
		projectileDirection = _direction;
		float size = 16f;
		hit = Physics2D.BoxCast(transform.position,Vector2.one * size, 0, projectileDirection, 1000, mask);
        // Kills any running tween before a new one starts.
        transform.DOKill();
        if (hit.collider != null)
        {
			Vector2 realHitPoint = hit.point - (Vector2)transform.position;
			realHitPoint = (realHitPoint.magnitude - size)*realHitPoint.normalized + (Vector2)transform.position;

			return transform.DOMove(realHitPoint, Vector2.Distance(transform.position, hit.point) / speed).SetEase(Ease.Linear).SetUpdate (false);
        }
        StopProjectile();
        return null;
    }

    public void Update()
    {
        if (isMoving)
        {
			RaycastHit2D hit2D = Physics2D.Raycast(transform.position, projectileDirection, colliderDistace, mask);
			RaycastHit2D hitRight = Physics2D.Raycast(transform.position, projectileRightDirection, colliderDistace, mask);
			RaycastHit2D hitLeft = Physics2D.Raycast(transform.position, projectileLeftDirection, colliderDistace, mask);

			// The left probe is checked first, so when both sides hit, the left direction wins.
			if (hit2D.collider == null && hitLeft.collider != null)
            {
                hit2D = hitLeft;
				projectileDirection = projectileLeftDirection;
            }

            if (hit2D.collider == null && hitRight.collider != null)
            {
                hit2D = hitRight;
				projectileDirection = projectileRightDirection;
            }


            if (hit2D.collider != null)
            {
				Debug.Log("Crash");
                projectileAnimator.SetTrigger("Crash");
				PlayLeafBreakSound();
				StopLeafMoveSound();
				gameObject.GetComponent<CircleCollider2D> ().isTrigger = true;
                StopProjectile();
                isMoving = false;
                body.velocity = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Only the player or a shield counts as a hit, and it is reported to the owner's AttackHit
    /// before stopping.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D other)
    {
		if (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
		{
			projectileOwner.GetComponent<FruitTreeBehaviour>().AttackHit(other.gameObject);
            StopProjectile();
        }
    }

    /// <summary>
    /// Plays the crash, stops movement and the tween, and schedules DestroyNow after
    /// timeToDestroyAfterCrash.
    /// </summary>
    public void StopProjectile() {
        projectileAnimator.SetTrigger("Crash");
		PlayLeafBreakSound();
		StopLeafMoveSound();
		this.transform.DOKill ();
		gameObject.GetComponent<CircleCollider2D> ().isTrigger = true;
		Invoke("DestroyNow", timeToDestroyAfterCrash);
        isMoving = false;
        body.velocity = Vector2.zero;
        isMoving = false;
        speed = 0;
    }

    /// <summary>
    /// Returns the object to its pool when a callback is set, otherwise destroys it.
    /// </summary>
    public void DestroyNow()
	{
		if (onShouldBeDestroyed != null)
			onShouldBeDestroyed (this.gameObject);
		else
			Destroy(gameObject);
	}

	public void PlayLeafMoveSound()
    {
    }
	public void StopLeafMoveSound()
	{
		// Stops every playing instance of the leaf sound, not just this projectile's.
		MasterAudio.StopAllOfSound ("forest_dungeon_bladetreesprout_leaf");
	}

	public void PlayLeafBreakSound()
    {
    }

	public void DoFruitThrowAttackVibrationFromAnimation()
	{
		// Intensity and duration come from named Constants values.
		HeroMerchant.Instance.heroMerchantController.VibrateForTime (Constants.GetFloat("fruitShakeAttackVibrationIntensity"), Constants.GetFloat("fruitShakeAttackVibrationDuration"));
	}

}
