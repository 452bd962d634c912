/*
 * Moves a leaf projectile fired by a blade tree sprout. StartMove aims at the hero when a raycast
 * reaches them, or picks a random heading; MoveTowards then box-casts ahead and tweens the
 * transform up to the obstacle. Each finished tween calls Bounce, which reflects off the stored
 * hit normal and tweens again until the collision count runs out. Update separately probes with
 * three short rays and steers the rigidbody, sharing the same counter. StopProjectile plays the
 * crash, freezes everything and schedules DestroyNow, which hands the object to
 * onShouldBeDestroyed for pooling or destroys it.
 */
using System;
using UnityEngine;
using DG.Tweening;

#pragma warning disable 0649
public class BladeTreeLeafProjectile : MonoBehaviour
{

	#region exposed fields

	/// <summary>
	/// Length of the three probe rays cast each frame in Update.
	/// </summary>
	public float colliderDistace;
	[HideInInspector]
	public Vector2 projectileDirection;
	[HideInInspector]
	public GameObject projectileOwner;
	public GameObject projectileArt;
	#endregion exposed fields


	#region private fields
	private Animator					projectileAnimator;
	private bool						isMoving;
	/// <summary>
	/// Shared by Bounce, Update and OnCollisionEnter2D. StartMove resets it to 0, and once it
	/// exceeds maxNumberOfCollisions (5) the leaf stops.
	/// </summary>
	private int							currentNumberOfCollisions;
	private Rigidbody2D					body;
	private LayerMask					mask;
	/// <summary>
	/// Result of the latest box cast in MoveTowards. Bounce reads its normal, so it must belong to
	/// the move that just finished.
	/// </summary>
	private RaycastHit2D				hit;
	/// <summary>
	/// Side probe directions for Update, recomputed from projectileDirection rotated by plus and
	/// minus checkAngle after each reflection there.
	/// </summary>
	private Vector2						projectileRightDirection;
	private Vector2						projectileLeftDirection;
	public float						checkAngle = 45f;
	public float						timeToDestroyAfterCrash = 0.3f;
	private float						initialSpeed = 400f;
	private float						speed = 400f;
	private int							maxNumberOfCollisions = 5;
	/// <summary>
	/// When set, DestroyNow passes the object here instead of destroying it. The sprout sets it so
	/// the leaf goes back to its pool.
	/// </summary>
	public Action<GameObject> onShouldBeDestroyed;
	#endregion  private field




	private void Start()
	{
		projectileAnimator = GetComponent<Animator>();
		if ( body == null) {
			body = gameObject.GetComponent<Rigidbody2D>();
		}
	}

	public void StartMove()
	{
		// Undoes the trigger state and zero speed left by StopProjectile, so a reused pooled leaf
		// collides and moves again.
		GetComponent<CircleCollider2D>().isTrigger = false;
		speed = initialSpeed;
		mask = 1 << LayerMask.NameToLayer("LevelBoundary") |
			1 << LayerMask.NameToLayer("RisenObstacle")  |
			1 << LayerMask.NameToLayer("EnemyBoundary");

		LayerMask attackMask = 1 << LayerMask.NameToLayer("Default") |
			1 << LayerMask.NameToLayer("RisenObstacle")  |
			1 << LayerMask.NameToLayer("SunkenObstacle") |
			1 << LayerMask.NameToLayer("EnemyBoundary");

		// Aims at the hero only if the first collider on the line to them is the player or their
		// action area. Obstacles and boundaries in attackMask block the shot.
		var playerHit = Physics2D.Raycast(transform.position, HeroMerchant.Instance.transform.position - transform.position, 1000f, attackMask);
		bool shouldTargetPlayer = false;
		if (playerHit.collider)
		{
			shouldTargetPlayer = playerHit.collider.CompareTag("Player") || playerHit.collider.CompareTag("ActionArea");
		}
		// The random heading comes from insideUnitSphere, and its z part is dropped when stored as
		// a Vector2.
		projectileDirection = (shouldTargetPlayer ? (HeroMerchant.Instance.transform.position - transform.position) : UnityEngine.Random.insideUnitSphere).normalized;

		MoveTowards(projectileDirection).OnComplete(Bounce);
		currentNumberOfCollisions = 0;
		isMoving = true;
	}



	private void Bounce()
	{
		// With the limit of 5, bounces 1 to 5 reflect and start a new tween, and the sixth arrival
		// stops the leaf.
		currentNumberOfCollisions++;
		if (currentNumberOfCollisions <= maxNumberOfCollisions) {
			// Reflects off the normal saved by the previous box cast. Scaling by speed does not
			// affect the next cast, which uses only the direction.
			projectileDirection = (Vector3.Reflect(projectileDirection, hit.normal).normalized * speed);
			MoveTowards(projectileDirection).OnComplete(Bounce);
		} else {
			StopProjectile();
		}
	}



	private Tweener MoveTowards(Vector2 _direction)
	{
		projectileDirection = _direction;
		float raycastSizeFactor = 16f;
		// Sweeps a 16 by 16 box, matching the moving collider, up to 1000 units against the
		// boundary and obstacle layers.
		hit = Physics2D.BoxCast(transform.position, Vector2.one * raycastSizeFactor, 0, projectileDirection, 1000f, mask);
		// Cancels any running tween so the new move never competes with an old one.
		transform.DOKill();
		if (hit.collider != null) {
			// subtracting size of the collider box that is active during movement
			Vector2 direction = (hit.point - (Vector2)transform.position);
			// Stops short by the box size along the path. At speed 400, a hit 200 units away gives
			// a target 184 units away and a duration of 200 / 400 = 0.5 s, because the duration
			// uses the full distance. SetUpdate(false) keeps the tween on the normal, time-scaled
			// update.
			direction = ((direction.magnitude - raycastSizeFactor) * direction.normalized + (Vector2)transform.position);
			return transform.DOMove(direction, Vector2.Distance(transform.position, hit.point) / speed)
			                .SetEase(Ease.Linear)
			                .SetUpdate(false);
		} else {
			// If nothing lies within range, the flight ends here.
			StopProjectile();
			return null;


		}
	}





	public void Update()
	{
		if (isMoving) {
			// Casts three rays of length colliderDistace: one ahead and one at each side angle.
			RaycastHit2D frontRaycastHit = Physics2D.Raycast(transform.position, projectileDirection, colliderDistace, mask);
			RaycastHit2D rightRaycastHit = Physics2D.Raycast(transform.position, projectileRightDirection, colliderDistace, mask);
			RaycastHit2D leftRaycastHit = Physics2D.Raycast(transform.position, projectileLeftDirection, colliderDistace, mask);
			// A side hit stands in for a missed front ray and turns the heading toward that side.
			// The left ray is checked first, so it wins when both sides hit.
			if (frontRaycastHit.collider == null && leftRaycastHit.collider != null) {
				frontRaycastHit = leftRaycastHit;
				projectileDirection = projectileLeftDirection;
			}
			if (frontRaycastHit.collider == null && rightRaycastHit.collider != null) {
				frontRaycastHit = rightRaycastHit;
				projectileDirection = projectileRightDirection;
			}
			if (frontRaycastHit.collider != null) {
				currentNumberOfCollisions++;
				// Past the limit the leaf crashes and stops, and isMoving turning false skips the
				// reflection below.
				if (currentNumberOfCollisions > maxNumberOfCollisions) {
					projectileAnimator.SetTrigger("Crash");
					PlayLeafBreakSound();
					StopLeafMoveSound();
					GetComponent<CircleCollider2D>().isTrigger = true;
					Invoke("DestroyNow", timeToDestroyAfterCrash);
					StopProjectile();
					isMoving = false;
					body.velocity = Vector2.zero;
				}
				if (isMoving) {
					// Otherwise reflects off the hit surface, scales to speed and drives the
					// rigidbody directly, then refreshes the side probes for the new heading.
					projectileDirection = (Vector3.Reflect(projectileDirection, frontRaycastHit.normal).normalized * speed);
					projectileRightDirection = ((Vector3)projectileDirection).RotateVector(checkAngle);
					projectileLeftDirection = ((Vector3)projectileDirection).RotateVector(-checkAngle);
					body.velocity = projectileDirection;
				}
			}
		}
	}


	public void OnCollisionEnter2D(Collision2D other)
	{
		// Hitting the hero or a shield reports to the owning sprout. The counter is then set to
		// the limit, so Bounce's increment exceeds it and stops the leaf.
		if (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield")) {
			projectileOwner.GetComponent<BladeTreeSproutBehaviour>().AttackHit(other.gameObject);
			currentNumberOfCollisions = maxNumberOfCollisions;
			Bounce();
		}
	}


	/// <summary>
	/// Can run more than once. CancelInvoke keeps only one pending DestroyNow, timed from the
	/// latest call, and speed stays zero until StartMove restores it.
	/// </summary>
	public void StopProjectile()
	{
		projectileAnimator.SetTrigger("Crash");
		PlayLeafBreakSound();
		StopLeafMoveSound();
		transform.DOKill();
		GetComponent<CircleCollider2D>().isTrigger = true;
		CancelInvoke("DestroyNow");
		Invoke("DestroyNow", timeToDestroyAfterCrash);
		isMoving = false;
		body.velocity = Vector2.zero;
		isMoving = false;
		speed = 0f;
	}


	public void DestroyNow()
	{
		if (onShouldBeDestroyed != null) {
			onShouldBeDestroyed(gameObject);
		} else {
			Destroy(gameObject);
		}

	}

	public void PlayLeafMoveSound()
	{
	}

	public void StopLeafMoveSound()
	{
		DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("forest_dungeon_bladetreesprout_leaf");
	}

	public void PlayLeafBreakSound()
	{
	}

}
#pragma warning restore 0649
