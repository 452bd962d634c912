/*
 * Drives a slime pet that picks its animator from the cultures already defeated. It wanders in
 * random directions while the hero is more than 100 units away and heads straight at the hero when
 * closer. Hits from player weapon tags do no damage. Instead, each one adds to an achievement
 * stat, at most once per 0.5 seconds.
 */
using DG.Tweening;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using System.Collections.Generic;
using UnityEngine;

public class SlimePet : EnemyBehaviour
{
	private Vector3 startingPosition;

	public List<RuntimeAnimatorController> slimeUpgrades;

	private Rigidbody2D body;

	private float elapsedTime;

	private Vector2 randomPos;

	private float distanceToPlayerToStartChasing = 100f;

	private float timeBetweenHits = 0.5f;

	private bool canBeHit = true;

	public float speed;

	public void Start()
	{
		body = GetComponent<Rigidbody2D>();
		enemy = GetComponent<Enemy>();
		enemy.enemyStats = base.gameObject.GetOrAddComponent<EnemyStats>();
		enemy.enemyStats.Init(base.name);
		body.mass = 2f;
		startingPosition = base.transform.position;
		enemyAnimator = GetComponent<Animator>();
		int culturesDefeated = GameManager.Instance.currentGameSlot.culturesDefeated;
		// Bits 3, 2 and 1 of `culturesDefeated` are checked from highest to lowest, so the latest
		// one wins. Example: a value of 6 has bits 1 and 2 set and selects `slimeUpgrades[3]`.
		// With none of these bits set, the animator is left unchanged.
		int desertBit = (int)Mathf.Pow(2f, 3f);
		int forestBit = (int)Mathf.Pow(2f, 2f);
		int golemBit = (int)Mathf.Pow(2f, 1f);
		if ((desertBit & culturesDefeated) > 0)
		{
			enemyAnimator.runtimeAnimatorController = slimeUpgrades[4];
		}
		else if ((forestBit & culturesDefeated) > 0)
		{
			enemyAnimator.runtimeAnimatorController = slimeUpgrades[3];
		}
		else if ((golemBit & culturesDefeated) > 0)
		{
			enemyAnimator.runtimeAnimatorController = slimeUpgrades[2];
		}
		Init();
		StartTargetingPlayer();
	}

	public override void ChooseAndApplyAction()
	{
		MoveEnemy();
	}

	public override void MoveEnemy()
	{
		float distanceToHero = Vector2.Distance(base.transform.position, heroMerchantTransform.position);
		if (canMove)
		{
			if (distanceToHero > distanceToPlayerToStartChasing)
			{
				MoveRandomly();
			}
			else
			{
				MoveCloseToPlayer();
			}
		}
	}

	private void MoveRandomly()
	{
		elapsedTime += Time.deltaTime;
		// A new direction is picked once per accumulated second, and velocity is kept at `speed`
		// along it. If the random point is exactly zero, its normalized vector is zero and the
		// slime stands still.
		if (elapsedTime >= 1f)
		{
			elapsedTime = 0f;
			randomPos = Random.insideUnitCircle;
		}
		body.velocity = randomPos.normalized * speed;
	}

	private bool CheckIfDestinationPointIsReachable(Vector3 point)
	{
		return PolyNav2D.current.PointIsValid(point);
	}

	private void MoveCloseToPlayer()
	{
		Vector3 a = (HeroMerchant.Instance.transform.position - startingPosition) * (1f / 4f);
		a += startingPosition;
		// Velocity points straight from the slime to the hero at constant speed.
		body.velocity = (HeroMerchant.Instance.transform.position - base.transform.position).normalized * speed;
	}

	public void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("Spear") || collision.CompareTag("Gloves") || collision.CompareTag("BigSword") || collision.CompareTag("ShortSword") || collision.CompareTag("PlayerProjectile") || collision.CompareTag("Bow"))
		{
			// The value passed is ignored by the override, which only counts the hit.
			EnemyWasHit(1f);
		}
	}

	public override void EnemyWasHit(float newHealthValue)
	{
		// `canBeHit` is reopened by a delayed call after `timeBetweenHits`. Several hits in the
		// same half second therefore count once.
		if (canBeHit)
		{
			canBeHit = false;
			DOVirtual.DelayedCall(timeBetweenHits, delegate
			{
				canBeHit = true;
			}, false);
			Debug.Log("Adding 1 to Witch hit stat");
			EvsaLin.Platforms.Platform.Achievements.AddToStatValue("WITCH_SLIME_HIT_NUM", 1f);
		}
	}

	/// <summary>
	/// All 42 calls run in one frame, so the cooldown lets only the first add to the stat.
	/// </summary>
	[ContextMenu("HitSlime42Times")]
	public void HitSlime42()
	{
		for (int i = 0; i < 42; i++)
		{
			EnemyWasHit(1f);
		}
	}
}
