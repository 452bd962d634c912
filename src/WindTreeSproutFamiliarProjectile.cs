/*
 * Flies a projectile out along a facing direction, steers it toward a target over half a second,
 * and reports enemy hits to the owning familiar. StartMove makes the collider solid, which
 * OnTriggerEnter2D requires. A crash turns it back into a trigger so later overlaps are ignored.
 * After a crash delay or a three-second timer, DestroyNow returns the object through
 * onShouldBeDestroyed when that is set, and destroys it otherwise.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class WindTreeSproutFamiliarProjectile : MonoBehaviour
{
	[HideInInspector] public HeroMerchantController.Direction projectileDirection;

	// PRIVATE MEMBERS

	private Tween destroy;
	
// PUBLIC MEMBERS

	[HideInInspector] public GameObject projectileOwner;
	public GameObject			 projectileArt;
	public float timeToDestroyAfterCrash = 0.3f;
	
// PRIVATE MEMBERS

	private Animator projectileAnimator;
	
	Rigidbody2D body;
	
	Tweener flyingMove;

	public Action<GameObject> onShouldBeDestroyed;

	private void Start()
	{
		projectileAnimator = GetComponent<Animator>();
		body = GetComponent<Rigidbody2D>();
	}

// PUBLIC METHODS

	public Tweener StartMove(Transform enemyTransform)
	{
		// A pooled object may still be a trigger from its last crash, so making the collider solid
		// resets it for a new flight.
		gameObject.GetComponent<BoxCollider2D>().isTrigger = false;

		float blend = 0;
		float time = 0.5f;
		float destroyTime = 3.0f;

		// Start only runs before the first Update, so StartMove called in the same frame as
		// activation would otherwise find body unset.
		if (body == null)
		{
			body = GetComponent<Rigidbody2D>();
		}

		// Start velocity is 300 along the facing axis; it blends toward the target over 0.5 s with
		// blend going from 0 to 1.
		Vector2 velocity = GetVectorFromDirection() * 300;
		Vector2 newVelocity = velocity;
		
		body.velocity = Vector2.zero;

		// The tween drives blend from 0 to 1 over 0.5 s with InSine easing and runs FlyMove on
		// each update.
		flyingMove = DOTween.To(() => blend, (value) => blend = value, 1, time).SetUpdate(isIndependentUpdate: false)
		                    .OnUpdate(FlyMove).SetEase(Ease.InSine);

		// This removes the projectile after 3 s even if it never hits anything.
		destroy = DOVirtual.DelayedCall(destroyTime, DestroyNow).SetUpdate(isIndependentUpdate: false);

		return flyingMove;

		void FlyMove()
		{
			// Each update re-aims at the target. Without a target, the last heading is kept, and
			// that starts as the initial velocity.
			Vector2 direction = enemyTransform != null
				                    ? (Vector2)(enemyTransform.position - transform.position).normalized
				                    : newVelocity.normalized;
			newVelocity = direction * 300;
			float angle = Extensions.GetAngleFromVector(velocity, newVelocity);
			// Blending happens only while the new heading counts as forward (under 90 or over
			// 270). For example, velocity (300, 0) toward a target at 45° gives newVelocity (212,
			// 212), and at blend 0.5 the body moves at (256, 106).
			if (velocity == Vector2.zero || angle < 90 || angle > 270)
			{
				body.velocity = (1 - blend) * velocity + newVelocity * blend;
			}
			else
			{
				body.velocity = velocity;
			}
		}
	}
	
	private Vector2 GetVectorFromDirection()
	{
		Vector2 velocity = Vector2.zero;
		// A direction not listed leaves velocity at zero, so FlyMove then always takes the
		// blending branch.
		switch(projectileDirection)
		{
			case HeroMerchantController.Direction.Back:
				velocity = Vector2.up;
				break;
			case HeroMerchantController.Direction.Front:
				velocity = Vector2.down;
				break;
			case HeroMerchantController.Direction.Right:
				velocity = Vector2.right;
				break;
			case HeroMerchantController.Direction.Left:
				velocity = Vector2.left;
				break;
		}
		return velocity;
	}

	public void OnTriggerEnter2D(Collider2D other)
	{
		// While the collider is a trigger, before StartMove or after a crash, overlaps are
		// ignored.
		if (gameObject.GetComponent<BoxCollider2D>().isTrigger)
		{
			return;
		}
		Enemy enemyScript = other.gameObject.GetComponent<Enemy>();
		EnemyDamageReceiver enemyDamageReceiver = other.gameObject.GetComponent<EnemyDamageReceiver>();
		if (enemyScript != null || enemyDamageReceiver != null)
		{
			CheckEnemyHit(other.gameObject);
		}
	}

	public void OnCollisionEnter2D(Collision2D other)
	{
		if (other.gameObject.CompareTag("LevelBoundary") ||
		    other.gameObject.CompareTag("Chest") ||
		    other.gameObject.CompareTag("Untagged") ||
		    other.gameObject.CompareTag("Rock") ||
		    other.gameObject.CompareTag("SoftEnemy") ||
		    other.gameObject.CompareTag("HardEnemy") ||
		    other.gameObject.CompareTag("EnemyDamageReceiver"))
		{
			CheckEnemyHit(other.gameObject);
			projectileAnimator.SetTrigger("Crash");
			transform.DOKill();
			body.DOKill();
			flyingMove?.Kill();
			body.velocity = Vector2.zero;
			gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
			// The delay leaves time for the "Crash" animation before the object is removed.
			Invoke("DestroyNow", timeToDestroyAfterCrash);
		}
	}

	private void CheckEnemyHit(GameObject other)
	{
		Enemy enemyScript = other.gameObject.GetComponent<Enemy>();
		// If the object has no Enemy, the enemy advised by its EnemyDamageReceiver is used
		// instead.
		if (!enemyScript && !enemyScript) {
			EnemyDamageReceiver enemyDamageReceiver = other.gameObject.GetComponent<EnemyDamageReceiver>();
			enemyScript = enemyDamageReceiver ? other.gameObject.GetComponent<EnemyDamageReceiver>().gameObjectToAdvise.enemy : null;
		}
		if (projectileOwner && enemyScript != null) {
			projectileOwner.GetComponent<WindTreeSproutFamiliar>().OnProjectileHitEnemy(enemyScript);
		}
	}

	private void OnDestroy()
	{
		destroy.Kill();
	}

	public void DestroyNow()
	{
		// Killing the timer keeps a crash-triggered removal from firing again at 3 s on an object
		// that has already gone back to the pool.
		destroy.Kill();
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
