/*
 * Flies a pooled projectile's parent object to a target point in one second and turns its art to
 * face one of eight directions. It returns the parent to the pool through onShouldBeDestroyed,
 * either when the flight ends or shortly after hitting a boundary or rock. Hits on the player or a
 * shield are passed to the owning skeleton's AttackHit. DestroyNow also removes the projectile
 * from its owner's list.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class DoubleWeaponSkeletonProjectile : MonoBehaviour
{
	[HideInInspector]
	public HeroMerchantController.EightDirection projectileDirection;
	[HideInInspector]
	public GameObject projectileOwner;

	public GameObject projectileArt;
	private Animator projectileAnimator;
	private Tweener flyingMove;
	/// <summary>
	/// Set by the owner to the pool's return method. It receives the parent object, not this one.
	/// </summary>
	public Action<GameObject> onShouldBeDestroyed;

	public float timeToDestroyAfterCrash = 0.3f;

	private void Start()
	{
		projectileAnimator = this.GetComponentInParent<Animator>();
	}

	public Tweener StartMove(Vector3 finalDestination)
	{
		gameObject.GetComponent<BoxCollider2D>().enabled = true;
		// Rotate is relative, so the art's rotation is reset first; otherwise a reused projectile
		// would add turns from its previous flight.
		projectileArt.transform.rotation = Quaternion.identity;
		// Moves the parent, linear over one second whatever the distance. With the owner's
		// 500-unit target, that is roughly 500 units per second. The flight ends in DestroyNow.
		flyingMove = transform.parent.DOMove(finalDestination, 1f).SetUpdate(false).SetEase(Ease.Linear).OnComplete(DestroyNow);
		switch (projectileDirection)
		{
			case HeroMerchantController.EightDirection.Left:
			{
				projectileArt.transform.Rotate(Vector3.forward*90);
				break;
			}
			case HeroMerchantController.EightDirection.Right:
			{
				projectileArt.transform.Rotate(Vector3.forward*-90);
				break;
			}
			case HeroMerchantController.EightDirection.Back:
			{
				projectileArt.transform.Rotate(Vector3.forward*0);
				break;
			}
			case HeroMerchantController.EightDirection.Front:
			{
				projectileArt.transform.Rotate(Vector3.forward*180);
				break;
			}
			case HeroMerchantController.EightDirection.LeftUp:
			{
				projectileArt.transform.Rotate(Vector3.forward*45);
				break;
			}
			case HeroMerchantController.EightDirection.LeftDown:
			{
				projectileArt.transform.Rotate(Vector3.forward*135);
				break;
			}
			case HeroMerchantController.EightDirection.RightUp:
			{
				projectileArt.transform.Rotate(Vector3.forward*-45);
				break;
			}
			case HeroMerchantController.EightDirection.RightDown:
			{
				projectileArt.transform.Rotate(Vector3.forward*-135);
				break;
			}
			default:
			{
				break;
			}
		}
		return flyingMove;
	}

	public void OnCollisionEnter2D(Collision2D other)
	{
		if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Rock"))
		{
			// Stops the flight and disables the collider so nothing more is hit. The return is
			// delayed by timeToDestroyAfterCrash so the crash animation can play.
			projectileAnimator.SetTrigger("ProjectileCrashed");
			flyingMove.Kill();
			gameObject.GetComponent<BoxCollider2D>().enabled = false;
			Invoke(nameof(DestroyNow), timeToDestroyAfterCrash);
		}
	}

	public void AttackHit(GameObject other)
	{
		if (other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
		{
			// Damage is applied only while the owner still exists and carries the skeleton
			// behaviour.
			if (projectileOwner && projectileOwner.GetComponent<DoubleWeaponSkeletonBehaviour>())
			{
				projectileOwner.GetComponent<DoubleWeaponSkeletonBehaviour>().AttackHit(other.gameObject);
			}
		}
	}

	public void DestroyNow()
	{

		if (projectileOwner && projectileOwner.GetComponent<DoubleWeaponSkeletonBehaviour>())
		{
			// Tells the owner to stop tracking this projectile before it goes back to the pool.
			projectileOwner.GetComponent<DoubleWeaponSkeletonBehaviour>().ProjectileDestroyed(this);
		}

		flyingMove.Kill();
		if (onShouldBeDestroyed != null)
		{
			// Hands back the parent, because the pool holds the root object.
			onShouldBeDestroyed(transform.parent.gameObject);
		}
	}
}
