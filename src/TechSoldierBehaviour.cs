/*
 * Drives an enemy whose body is invincible while its hand is retracted, and which shocks the
 * player who hits it then. When the player is in range and the cooldown is over, it enters the
 * attack animation. LaunchHand then raycasts toward the player and tweens the hand either to an
 * obstacle, where StunHand holds it, or to full range, where ReturnHand pulls it back. If the hand
 * touches an unshielded player, AttackHit takes a random inventory item onto the hand and starts
 * the return early. HandRecovered closes each throw by restoring invincibility, clearing the held
 * item and restarting the cooldown.
 */
using DG.Tweening;
using DarkTonic.MasterAudio;
using System;
using UnityEngine;

public class TechSoldierBehaviour : EnemyBehaviour
{
	/// <summary>
	/// Set false by AttackPlayer and true again by HandRecovered; while false it blocks new attacks
	/// and pauses the cooldown.
	/// </summary>
	private bool handRecovered = true;

	/// <summary>
	/// Item taken from the player on the current throw; it stays parented to the hand until
	/// recovery or death.
	/// </summary>
	private ItemStack targetItem;

	public SpriteRenderer itemSpriteRenderer;

	public float handSpeedPerTile = 0.1f;

	public float handSpeedPerTileBack = 0.1f;

	public float handRange = 256f;

	public float attackRadius = 5f;

	public MoonlighterEffect hitEffect;

	public TechSoldierHand hand;

	public Animator handAnimator;

	public LayerMask handCollisionMask;

	public ParticleSystem stunParticles;

	public ParticleSystem destroyItemParticles;

	public AnimationCurve launchCurve;

	public AnimationCurve recoverCurve;

	private int handDirection;

	public float attackCooldown = 2f;

	private float attackCd;

	private bool doStun;

	/// <summary>
	/// Set only by SetHandReturnPosition. LaunchHand, ReturnHand and StunHand read it, so it must
	/// be set before the first launch.
	/// </summary>
	private Transform handInitialPos;

	public Transform handRecoverPosDown;

	public Transform handRecoverPosLeft;

	public Transform handRecoverPosRight;

	public Transform handRecoverPosUp;

	public ParticleSystem electricFX;

	/// <summary>
	/// Counts down every frame; AttackHit takes an item only once it reaches zero, then resets it
	/// to 1 second.
	/// </summary>
	private float cleptomancyCooldown = 1f;

	public override void ChooseAndApplyAction()
	{
		if (!canMove)
		{
			return;
		}
		cleptomancyCooldown -= Time.deltaTime;
		if (handRecovered)
		{
			// The attack cooldown runs only while the hand is back.
			attackCd -= Time.deltaTime;
		}
		Vector3 position = base.transform.position;
		// Compares the diamond distance to the player's offset position against attackRadius tiles
		// plus one unit. For example, radius 5 with a 16-unit tile gives a limit of 81.
		if (position.DiamondDistance(heroMerchantTransform.position + playerOffset) <= Constants.GetFloat("tileSize") * attackRadius + 1f && handRecovered && attackCd <= 0f)
		{
			StopEnemy();
			AttackPlayer();
		}
		else if (canMove && enemyState != EnemyBehaviour.EnemyState.Attacking)
		{
			MoveEnemy();
		}
		LookToPosition();
	}

	private void OnEnable()
	{
		hand.GetComponent<SpriteRenderer>().enabled = false;
		hand.GetComponentInChildren<ParticleSystem>().Stop();
		targetItem = null;
		itemSpriteRenderer.sprite = null;
	}

	public override void StartTargetingPlayer()
	{
		base.StartTargetingPlayer();
		// Starting the chase makes the body invincible and hooks the shock handler.
		enemy.enemyStats.Invencible = true;
		enemy.enemyStats.OnInvincibleHit += OnInvencibleHit;
		hand.GetComponent<SpriteRenderer>().enabled = false;
		hand.GetComponentInChildren<ParticleSystem>().Stop();
		targetItem = null;
		itemSpriteRenderer.sprite = null;
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		HeroStatistics.Instance.RegisterGolemSoldierDeath();
		if (targetItem != null)
		{
			// An item still held at death is unparented, shown and made collidable, so it drops
			// back into the world.
			targetItem.SetParent(null, false);
			targetItem.Show();
			targetItem.EnableCollision();
		}
	}

	public override void AttackPlayer()
	{
		handRecovered = false;
		if (enemyState != EnemyBehaviour.EnemyState.Attacking)
		{
			enemyState = EnemyBehaviour.EnemyState.Attacking;
			enemyAnimator.SetBool("Attacking", true);
		}
	}

	private void OnInvencibleHit()
	{
		print("SHOCK! ");
		MoonlighterEffect.Create(hitEffect, heroMerchantTransform.gameObject, HeroMerchant.Instance.heroMerchantStats);
		HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
	}

	public void SetHandDirection(float newDirection)
	{
		// The cast truncates toward zero, so 2.7 selects Right; values outside 0–3 fire no
		// trigger.
		handDirection = (int)newDirection;
	}

	public void LaunchHand()
	{
		// The body can be damaged only while the hand is out.
		enemy.enemyStats.Invencible = false;
		electricFX.Stop();
		SetAnimatorHandDirection();
		hand.GetComponent<SpriteRenderer>().enabled = true;
		hand.GetComponentInChildren<ParticleSystem>().Play();
		hand.transform.position = handInitialPos.position;
		doStun = false;
		hand.applyDamage = true;
		Vector3 vector = heroMerchantTransform.position - base.transform.position;
		RaycastHit2D raycastHit2D = Physics2D.Raycast(base.transform.position, vector.normalized, handRange, handCollisionMask);
		// With no hit, the target is replaced by a point handRange units along the aim. A hit
		// marks the throw as one that ends in a stun.
		Vector3 target = raycastHit2D.point;
		if (raycastHit2D.collider == null)
		{
			target = vector.normalized * handRange + base.transform.position;
			Debug.DrawLine(handInitialPos.position, target, Color.green, 4f);
		}
		else
		{
			doStun = true;
		}
		// Travel time grows with distance: handSpeedPerTile 0.1 over 64 units gives 0.1 × 64 / 16
		// = 0.4 seconds.
		float duration = handSpeedPerTile * Vector3.Distance(handInitialPos.position, (Vector2)target) / 1f / 16f;
		if (doStun)
		{
			hand.transform.DOMove(target, duration).OnComplete(StunHand).SetUpdate(false)
				.SetEase(launchCurve);
		}
		else
		{
			hand.transform.DOMove(target, duration).OnComplete(ReturnHand).SetUpdate(false)
				.SetEase(launchCurve);
		}
	}

	private void SetAnimatorHandDirection()
	{
		switch (handDirection)
		{
		case 0:
			handAnimator.SetTrigger("Down");
			break;
		case 1:
			handAnimator.SetTrigger("Left");
			break;
		case 2:
			handAnimator.SetTrigger("Right");
			break;
		case 3:
			handAnimator.SetTrigger("Up");
			break;
		}
	}

	private void ReturnHand()
	{
		// Killing the launch tween without completing it keeps its OnComplete from firing after an
		// early return from AttackHit.
		DOTween.Kill(hand.transform);
		hand.applyDamage = false;
		hand.GetComponentInChildren<ParticleSystem>().Stop();
		float duration = handSpeedPerTileBack * Vector3.Distance(handInitialPos.position, hand.transform.position) / 1f / 16f;
		if (doStun)
		{
			// Throws aimed at an obstacle pause 2 seconds before the return, others 1 second.
			// HandRecovered fires at 85% of pause plus travel: with a 0.4 s return, (2 + 0.4) ×
			// 0.85 = 2.04 s, just before the hand arrives at 2.4 s.
			DOVirtual.DelayedCall((2f + duration) * 0.85f, delegate
			{
				HandRecovered();
			});
			hand.transform.DOMove(handInitialPos.position, duration).SetUpdate(false).SetDelay(2f)
				.SetEase(recoverCurve);
			DOVirtual.DelayedCall(2f, delegate
			{
				MasterAudio.PlaySound("Techsoldier_retract");
			});
		}
		else
		{
			DOVirtual.DelayedCall((1f + duration) * 0.85f, delegate
			{
				HandRecovered();
			});
			hand.transform.DOMove(handInitialPos.position, duration).SetUpdate(false).SetDelay(1f)
				.SetEase(recoverCurve);
			DOVirtual.DelayedCall(1f, delegate
			{
				MasterAudio.PlaySound("Techsoldier_retract");
			});
		}
		if (targetItem != null)
		{
			// Shows the taken item's sprite on the returning hand.
			itemSpriteRenderer.sprite = targetItem.itemImage.sprite;
		}
	}

	private void StunHand()
	{
		stunParticles.Play();
		DoScreenShakeFromEnemyAnimation();
		hand.applyDamage = false;
		// Return time uses handSpeedPerTileBack. The hand rests 2 seconds at the obstacle before
		// moving, and HandRecovered runs when it arrives.
		float duration = handSpeedPerTileBack * Vector3.Distance(handInitialPos.position, hand.transform.position) / 1f / 16f;
		hand.transform.DOMove(handInitialPos.position, duration).OnComplete(HandRecovered).SetUpdate(false)
			.SetDelay(2f)
			.SetEase(recoverCurve);
	}

	private void HandRecovered()
	{
		print("Hand recovered");
		enemy.enemyStats.Invencible = true;
		electricFX.Play();
		enemyAnimator.SetBool("Attacking", false);
		enemyAnimator.SetTrigger("RecoverHand");
		enemyState = EnemyBehaviour.EnemyState.PursuingPlayer;
		hand.GetComponent<SpriteRenderer>().enabled = false;
		// Drops the reference to the taken item and its sprite, then plays the destroy effect.
		targetItem = null;
		itemSpriteRenderer.sprite = null;
		destroyItemParticles.Play();
		handRecovered = true;
		// Restarts the cooldown, which only ChooseAndApplyAction counts down.
		attackCd = attackCooldown;
	}

	public override void AttackHit(GameObject other)
	{
		base.AttackHit(other);
		// Takes an item only from an unshielded player, at most once per second. Hand damage is
		// switched off at once, so later contacts on this throw are not forwarded.
		if (cleptomancyCooldown <= 0f && other.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(base.gameObject))
		{
			hand.applyDamage = false;
			cleptomancyCooldown = 1f;
			InventorySlot[] slots = HeroMerchant.Instance.heroMerchantInventory.slots;
			// Chooses among occupied slots only. A result of -1 means there is nothing to take,
			// and the hand still returns.
			int randomIndex = GetRandomIndex(slots, (InventorySlot x) => x.item);
			if (randomIndex != -1)
			{
				MasterAudio.PlaySound("gui_selector_pick");
				handAnimator.SetTrigger("Steal");
				targetItem = HeroMerchant.Instance.heroMerchantInventory.GetItem(randomIndex);
				// The slot is cleared before the item is attached to the hand, so the item leaves
				// the inventory first.
				HeroMerchant.Instance.heroMerchantInventory.SetItem(null, randomIndex);
				targetItem.SetParent(hand.transform, false);
			}
			ReturnHand();
		}
	}

	public override void EnemyWasHit(float newHealthValue)
	{
		base.EnemyWasHit(newHealthValue);
	}

	public void PlayHitOnGroundSound()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyVibrationIntensity"), Constants.GetFloat("defaultEnemyVibrationDuration"));
	}

	public static int GetRandomIndex<T>(T[] array, Predicate<T> predicate = null)
	{
		// Returns -1 for an empty array or when nothing matches. With a predicate, one match is
		// drawn at random and mapped back by IndexOf: matches at 1 and 3 give 1 or 3 with equal
		// odds. Integer Random.Range excludes its upper bound.
		if (array.Length == 0)
		{
			return -1;
		}
		if (predicate != null)
		{
			T[] matches = Array.FindAll(array, predicate);
			if (matches.Length == 0)
			{
				return -1;
			}
			return Array.IndexOf(array, matches[UnityEngine.Random.Range(0, matches.Length)]);
		}
		return UnityEngine.Random.Range(0, array.Length);
	}

	public void SetHandReturnPosition(int direction)
	{
		// Values outside 0–3 leave the previous return point in place.
		switch (direction)
		{
		case 0:
			handInitialPos = handRecoverPosDown;
			break;
		case 1:
			handInitialPos = handRecoverPosLeft;
			break;
		case 2:
			handInitialPos = handRecoverPosRight;
			break;
		case 3:
			handInitialPos = handRecoverPosUp;
			break;
		}
	}
}
