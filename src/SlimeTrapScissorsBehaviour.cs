/*
 * Drives the blades that go with a slime trap and forwards their attack and state changes to the
 * paired trap.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SlimeTrapScissorsBehaviour : MonoBehaviour
{
	public SlimeTrapBehaviour pairedSlimeTrapSlime;

	private float attackDistance = 60f;

	private void Start()
	{
	}

	private void Update()
	{
		// When paired, the trap is not attacking and the hero is within 60 units, the blades play
		// their attack, make the trap attack and play the blade sound.
		if (this.pairedSlimeTrapSlime != null && Vector2.Distance(base.transform.position, HeroMerchant.Instance.transform.position) <= this.attackDistance && this.pairedSlimeTrapSlime.enemyState != EnemyBehaviour.EnemyState.Attacking)
		{
			base.GetComponent<Animator>().SetTrigger("Attacking");
			this.pairedSlimeTrapSlime.AttackPlayer();
			MasterAudio.PlaySound("golem_dungeon_slimetrap_blades", 1f, null, 0f, null, false, false);
		}
	}

	public void OnEnemydead()
	{
	}

	public void SetSlimeAttackingState()
	{
		// After unpairing, the state setters do nothing.
		if (this.pairedSlimeTrapSlime != null)
		{
			this.pairedSlimeTrapSlime.enemyState = EnemyBehaviour.EnemyState.Attacking;
		}
	}

	public void SetSlimeIdleState()
	{
		if (this.pairedSlimeTrapSlime != null)
		{
			this.pairedSlimeTrapSlime.enemyState = EnemyBehaviour.EnemyState.Idle;
		}
	}
}
