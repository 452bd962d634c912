/*
 * Runs one tentacle's attack loop. StartTentacleAttack schedules Attack after a random 1 to 10
 * seconds, and each Attack picks a center or side attack at even odds, then schedules the next.
 * StopTentacleAttack cancels that schedule. StartTentacleDeath plays the death animation and
 * deactivates the object four seconds later.
 */
using System;
using UnityEngine;

public class CarnivorousMutaeBossTentacle : MonoBehaviour
{
	public Animator animator;
	public bool isDownSide;
	public ParticleSystem centerAttack;
	public ParticleSystem sideAttack;
	bool canAttack;
    public float damageOnHit = 5;

	float maxTime = 10;
	float minTime = 1;

    public void Start()
    {
        animator.SetBool("IsDownSide", isDownSide);
    }

    public void StartTentacleDeath()
    {
        this.animator.SetTrigger("Death");
        Invoke("Disable", 4f);
    }

    void Disable()
    {
        this.gameObject.SetActive(false);
    }

	public void StartTentacleAttack()
	{
		this.canAttack = true;
		Invoke("Attack", UnityEngine.Random.Range(minTime, maxTime));
	}

	public void StopTentacleAttack()
	{
		this.CancelInvoke("Attack");
		this.canAttack = false;
	}

	void Attack()
	{
		// canAttack stays false after StopTentacleAttack, so an Attack queued later by AttackEnded
		// does nothing.
		if(this.canAttack)
		{
			this.CancelInvoke("Attack");
			if(UnityEngine.Random.Range(0f, 1f) < 0.5f)
			{
				this.animator.SetTrigger("CenterAttack");
				this.centerAttack.Play();
			}
			else
			{
				this.animator.SetTrigger("SideAttack");
				this.sideAttack.Play();
			}
			Invoke("Attack", UnityEngine.Random.Range(minTime, maxTime));

		}
	}

    public void PlayWhipSound()
    {
		DarkTonic.MasterAudio.MasterAudio.PlaySound("forest_dungeon_venomoustangle_whip");
    }

	public void AttackEnded()
	{
		Invoke("Attack", UnityEngine.Random.Range(minTime, maxTime));
	}
}
