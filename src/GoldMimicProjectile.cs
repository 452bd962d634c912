/*
 * Moves a pooled projectile in a straight line and ends it on impact or at the end of its flight.
 * StartMove tweens it 500 units along projectileDirection over 2.2 seconds. A collision with a
 * boundary, rock, player or shield forwards the hit to the owner's GoldMimic.AttackHit, plays the
 * crash, and calls DestroyNow after timeToDestroyAfterCrash. DestroyNow hands the object to
 * onShouldBeDestroyed when that is set, and otherwise destroys it.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class GoldMimicProjectile : MonoBehaviour
{
	[HideInInspector]
	public Vector2 projectileDirection;
	public ParticleSystem particleSystem;
	[HideInInspector]
	public GameObject projectileOwner;

	public GameObject projectileArt;
	private Animator projectileAnimator;
	private Tweener flyingMove;
	private ParticleSystem _crashParticleSystem;

	/// <summary>
	/// Created on first use as a copy of particleSystem, then kept for reuse across pool cycles.
	/// </summary>
	private ParticleSystem crashParticleSystem
	{
		get
		{
			if (_crashParticleSystem == null)
			{
				GameObject part = GameObject.Instantiate<GameObject>(particleSystem.gameObject);
				_crashParticleSystem = part.GetComponent<ParticleSystem>();
			}

			return _crashParticleSystem;
		}
	}

	public Action<GameObject> onShouldBeDestroyed;
	public float timeToDestroyAfterCrash = 0.3f;

	private void Start()
	{
		this.projectileAnimator = base.GetComponent<Animator>();
	}

	private void OnDisable()
	{
		if (_crashParticleSystem)
		{
			_crashParticleSystem.Stop();
		}
	}

	public Tweener StartMove()
	{
		base.gameObject.GetComponent<BoxCollider2D>().isTrigger = false;
		this.flyingMove = base.transform.DOMove(base.transform.position + (Vector3)this.projectileDirection.normalized * 500f, 2.2f, false).SetUpdate(false);
		this.projectileArt.transform.eulerAngles = new Vector3(0f,0f,GoldMimicProjectile.Angle(Vector2.right, this.projectileDirection)+90f);
		this.flyingMove.SetEase(Ease.Linear);
		this.flyingMove.OnComplete(new TweenCallback(this.DestroyNow));
		return this.flyingMove;
	}

	/// <summary>
	/// Counterclockwise angle from me to other, from 0 to 360. Example: with me as right and other
	/// as (0, -1), Vector2.Angle gives 90 and the cross z is positive, so the result is 270;
	/// StartMove then adds 90, for an art rotation of 360.
	/// </summary>
	public static float Angle(Vector2 me, Vector2 other)
	{
		float angle = Vector2.Angle(other, me);
		if (Vector3.Cross(other, (Vector3)me).z > 0f)
		{
			angle = 360f - angle;
		}
		return angle;
	}

	public void OnCollisionEnter2D(Collision2D other)
	{
		if (other.gameObject.CompareTag("LevelBoundary") ||
			other.gameObject.CompareTag("Rock") || other.gameObject.CompareTag("Player") ||
			other.gameObject.CompareTag("Shield"))
		{
			if (this.projectileOwner)
			{
				this.projectileOwner.GetComponent<GoldMimic>().AttackHit(other.gameObject);
				this.projectileAnimator.SetTrigger("Crash");
				this.flyingMove.Pause();
				crashParticleSystem.transform.SetParent(DungeonManager.Instance.currentDungeonRoom.transform);
				crashParticleSystem.transform.position = this.transform.position;
				crashParticleSystem.Play();
				// Turning the collider into a trigger stops further solid collisions during the
				// crash delay.
				base.gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
				base.Invoke("DestroyNow", this.timeToDestroyAfterCrash);
			}
		}
	}

	public void DestroyNow()
	{
		crashParticleSystem.Stop();
		this.flyingMove.Kill(false);
		if (this.onShouldBeDestroyed != null)
		{
			this.onShouldBeDestroyed(this.gameObject);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
