/*
 * Flies a spore straight along projectileDirection, 800 units over six seconds. Hitting a
 * boundary, rock, player or shield notifies projectileOwner, fires the Crash trigger, plays a
 * separate particle burst, freezes the move and schedules DestroyNow. DestroyNow stops those
 * particles, kills the move, and returns the object through onShouldBeDestroyed when it is set,
 * otherwise destroys it.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class CarnivorousMutaeBossSporeProjectile : MonoBehaviour
{
	public float timeToDestroyAfterCrash = 0.3f;

	[HideInInspector]
	public Vector2 projectileDirection;

	public ParticleSystem particles;

	[HideInInspector]
	public CarnivorousMutaeBossBehaviour projectileOwner;

	public GameObject projectileArt;
	Animator _projectileAnimator;
	Animator projectileAnimator
	{
		get
		{
			if(_projectileAnimator==null)
				_projectileAnimator = GetComponent<Animator>();
			return _projectileAnimator;
		}
	}
	Tweener flyingMove;
	
	ParticleSystem _spawnedParticleSystem;

	// Reusable thingy
	public Action<GameObject>
		onShouldBeDestroyed;

	ParticleSystem spawnedParticleSystem
	{
		get
		{
			// Instantiates the particle prefab once, under this object's parent, and reuses that
			// copy afterwards.
			if(_spawnedParticleSystem == null)
			{
				GameObject go = Instantiate(particles.gameObject, transform.parent);
				_spawnedParticleSystem = go.GetComponent<ParticleSystem>();
			}
			return _spawnedParticleSystem;
		}
	}

	void Start()
	{
		if (spawnedParticleSystem != null)
		{
			spawnedParticleSystem.Stop();
		}
	}

	public Tweener StartMove()
	{
		// The collider must be solid for OnCollisionEnter2D to fire. The crash turns it back into
		// a trigger, so one flight reports one hit.
		gameObject.GetComponent<BoxCollider2D>().isTrigger=false;
		
		flyingMove = transform.DOMove(transform.position+(Vector3)projectileDirection.normalized*800.0f, 6f).SetUpdate(false);
		
		this.projectileArt.transform.eulerAngles = new Vector3(0, 0, Angle(Vector2.right, projectileDirection) + 90f);
		
		flyingMove.SetEase(Ease.Linear);
		flyingMove.OnComplete(DestroyNow);

		return flyingMove;
	}

	public static float Angle(Vector2 me, Vector2 other)
	{
		float angle = Vector2.Angle(other, me);
		if(Vector3.Cross(other, me).z > 0)
			angle = 360 - angle;
		return angle;
	}

	public void OnCollisionEnter2D(Collision2D other)
	{
		if(other.gameObject.CompareTag("LevelBoundary") ||
			other.gameObject.CompareTag("Rock") ||
			other.gameObject.CompareTag("Player") ||
			other.gameObject.CompareTag("Shield"))
		{
			if(projectileOwner)
				projectileOwner.AttackHit(other.gameObject);
			
			if(projectileAnimator)
				projectileAnimator.SetTrigger("Crash");

			if(this.particles && this.spawnedParticleSystem != null)
			{
				this.spawnedParticleSystem.transform.position = this.transform.position;
				this.spawnedParticleSystem.Play();	
			}

			// Pausing instead of killing keeps flyingMove for DestroyNow to kill.
			flyingMove.Pause();
			gameObject.GetComponent<BoxCollider2D>().isTrigger=true;
			Invoke("DestroyNow", timeToDestroyAfterCrash);
		}
	}



    public void PlaySporeHitSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("forest_dungeon_elaterium_spore_hit");
    }

	public void DestroyNow()
	{
		// Clears any pending DestroyNow so it cannot run again once the object has been handed
		// back or destroyed.
		CancelInvoke();

		if (spawnedParticleSystem != null)
		{
			spawnedParticleSystem.Stop();
		}
		
		if (flyingMove != null)
		{
			flyingMove.Kill();
		}

		if (onShouldBeDestroyed != null)
		{
			onShouldBeDestroyed(gameObject);	
			return;
		}
		
		Destroy(gameObject);
	}

}
