/*
 * Runs a stationary slime trap paired with one scissors object. While the hero keeps away from
 * both, it spawns slimes at random intervals up to a cap, and these are destroyed when the room is
 * exited. Its attack hits damage other enemies too. The pairing is two-way and is undone when the
 * trap is destroyed.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class SlimeTrapBehaviour : EnemyBehaviour
{
	[HideInInspector]
	public SlimeTrapScissorsBehaviour pairedScissors;

	[Header("Slime Trap")]
	public GameObject spawnPrefab;

	private bool isAttacking;

	private List<GameObject> spawnedSlimes;

	/// <summary>
	/// Seconds until the next spawn; starting at -1 makes the first eligible tick spawn at once.
	/// </summary>
	private float attackLapse = -1f;

	private float minLapse = 2f;

	private float maxLapse = 10f;

	private float scissorsAttackRadius = 32f;

	private float slimeAboidSpawnInRadius = 50f;

	private float maxNumberOfSlimes = 5f;

	public override void Init()
	{
		base.Init();
		this.LookForFreeSlimeTrapScissorsAndPairWithIt();
		this.spawnedSlimes = new List<GameObject>();
		this.enemy.enemyRoom.OnRoomExit += this.OnRoomExit;
	}

	private void OnRoomExit()
	{
		for (int i = 0; i < this.spawnedSlimes.Count; i++)
		{
			Object.Destroy(this.spawnedSlimes[i]);
		}
		this.spawnedSlimes.Clear();
	}

	public override void ChooseAndApplyAction()
	{
		// The countdown runs only while the trap is not attacking and the hero is over 32 units
		// from the scissors and over 50 from the trap. At zero it resets to a random 2–10 s and
		// triggers SpawnSlime.
		if (this.pairedScissors != null && this.enemyState != EnemyBehaviour.EnemyState.Attacking && Vector2.Distance(this.pairedScissors.transform.position, this.heroMerchantTransform.position) > this.scissorsAttackRadius && Vector2.Distance(base.transform.position, this.heroMerchantTransform.position) > this.slimeAboidSpawnInRadius)
		{
			if (this.attackLapse > 0f)
			{
				this.attackLapse -= Time.deltaTime;
			}
			else
			{
				this.attackLapse = Random.Range(this.minLapse, this.maxLapse);
				this.enemyAnimator.SetTrigger("SpawnSlime");
			}
		}
	}

	public void SpawnSlime()
	{
		// Entries leave the list only on room exit, so the cap of 5 counts every slime spawned
		// since then.
		if (this.spawnedSlimes.Count < this.maxNumberOfSlimes)
		{
			GameObject slime = Object.Instantiate<GameObject>(this.spawnPrefab, base.transform.position, Quaternion.identity);
			Enemy slimeEnemy = slime.GetComponent<Enemy>();
			// Spawned slimes start chasing at once and are parented to the room.
			slimeEnemy.Init(this.spawnPrefab.name);
			slimeEnemy.enemyBehaviour.StartTargetingPlayer();
			slimeEnemy.transform.parent = this.enemy.enemyRoom.transform;
			this.spawnedSlimes.Add(slime);
			MasterAudio.PlaySound("golem_dungeon_slimetrap_slime", 1f, null, 0f, null, false, false);
		}
	}

	public void SetAttackingState()
	{
		this.enemyState = EnemyBehaviour.EnemyState.Attacking;
	}

	public void SetIdleState()
	{
		this.enemyState = EnemyBehaviour.EnemyState.Idle;
	}

	public void LookForFreeSlimeTrapScissorsAndPairWithIt()
	{
		List<GameObject> hardEnemies = new List<GameObject>(GameObject.FindGameObjectsWithTag("HardEnemy"));
		foreach (GameObject hardEnemy in hardEnemies)
		{
			SlimeTrapScissorsBehaviour scissors = hardEnemy.GetComponent<SlimeTrapScissorsBehaviour>();
			// The loop stops at the first match, so the trap ends paired with the first
			// free scissors found.
			if (scissors != null && scissors.pairedSlimeTrapSlime == null)
			{
				this.pairedScissors = scissors;
				scissors.pairedSlimeTrapSlime = this;
				break;
			}
		}
	}

	public override void OnEnemyDestroyed()
	{
		base.OnEnemyDestroyed();
		// Unlinks both sides before notifying the scissors, so they stop driving this trap's
		// state.
		if (this.pairedScissors)
		{
			this.pairedScissors.pairedSlimeTrapSlime = null;
			this.pairedScissors.OnEnemydead();
			this.pairedScissors = null;
		}
	}

	public override void OnPlayerLeaveRoom()
	{
		base.OnPlayerLeaveRoom();
		this.SetIdleState();
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		HeroStatistics.Instance.RegisterGolemSlimeTrapDeath();
	}

	public override void EnemyWasHit(float newHealthValue)
	{
		base.EnemyWasHit(newHealthValue);
		MasterAudio.PlaySound("golem_dungeon_slime_hit", 1f, null, 0f, null, false, false);
	}

	public override void AttackHit(GameObject other)
	{
		base.AttackHit(other);
		// Other enemies and damage receivers take the trap's strength as normal damage.
		if (other.CompareTag("HardEnemy") || other.CompareTag("SoftEnemy"))
		{
			Enemy hitEnemy = other.GetComponent<Enemy>();
			hitEnemy.DealDamageToEnemy(this.enemy.enemyStats.strength, null, Enemy.EnemyDamageReceivedType.Normal);
		}
		else if (other.CompareTag("EnemyDamageReceiver"))
		{
			other.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy(this.enemy.enemyStats.strength, Enemy.EnemyDamageReceivedType.Normal);
		}
	}
}
