/*
 * Runs a slime that dashes at the hero and, on contact, either swallows them or strikes in melee,
 * then holds a swallowed hero until they wiggle free or die. TryAbsorbPlayer sets enemyState to
 * Attacking, which switches ChooseAndApplyAction from chasing to holding the hero and counting
 * stick flips. ReleasePlayerInmediatelly only starts the Release animation, while ReleasePlayer
 * frees the hero and throws them to a nearby open spot. The isDashing, isAttacking and
 * hasHeroMerchantTrapped flags and the two timestamps decide which action may start next.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class Slime2_0Behaviour : EnemyBehaviour
{
	public EnemyBehaviour.CommonEnemyCulture slimeCulture;

	/// <summary>
	/// Child transform the held hero is pulled to on every action tick.
	/// </summary>
	private Transform willAbsorbedPoint;

	private bool hasHeroMerchantTrapped;

	private bool isDashing;

	private bool isAttacking;

	private float lastButtonPress;

	private bool isReleasing;

	private int buttonCount;

	private Rigidbody2D body;

	/// <summary>
	/// Real time of the last release; TryAbsorbPlayer waits 2.3 s after it before swallowing again.
	/// </summary>
	private float timeLastExpell;

	private float timeLastAttack;

	private GameObject lastAttackHitGO;

	private float dashRadius = 100f;

	private float dashForce = 1500f;

	private float attackRadius = 30f;

	private float dashDisabledTime = 1.5f;

	private float attackDisabledTime = 1f;

	private float absorbTimeThreshold = 0.8f;

	private int buttonCountThreshold = 4;

	private float timeBetweenAbsortions = 2.3f;

	private float timeBetweenAttacks = 1.5f;

	public override void Init()
	{
		this.willAbsorbedPoint = base.transform.Find("WillAbsorbedPoint");
		// A hero death while held starts the Release animation; ReleaseWithoutAnimation removes
		// this handler.
		HeroMerchant.OnDie += this.ReleasePlayerInmediatelly;
		this.body = base.GetComponent<Rigidbody2D>();
		base.Init();
	}

	private void OnDisable()
	{
		// Disabling the slime frees the hero at once, without the Release animation.
		this.ReleaseWithoutAnimation();
	}

	protected override void OnDeath()
	{
		// Frees the hero before base.OnDeath runs, so a dying slime does not leave them trapped.
		this.ReleaseWithoutAnimation();
		base.OnDeath();
		switch (this.slimeCulture)
		{
		case EnemyBehaviour.CommonEnemyCulture.Golem:
			HeroStatistics.Instance.RegisterGolemSlimeDeath();
			break;
		case EnemyBehaviour.CommonEnemyCulture.Forest:
			HeroStatistics.Instance.RegisterForestSlimeDeath();
			break;
		case EnemyBehaviour.CommonEnemyCulture.Desert:
			HeroStatistics.Instance.RegisterDesertSlimeDeath();
			break;
		case EnemyBehaviour.CommonEnemyCulture.Tech:
			HeroStatistics.Instance.RegisterTechSlimeDeath();
			break;
		}
	}

	private void ReleaseWithoutAnimation()
	{
		this.hasHeroMerchantTrapped = false;
		HeroMerchant hero = HeroMerchant.Instance;
		// Hero controls are restored only when the player is in this slime's room; the flag is
		// cleared and OnDie unsubscribed either way.
		if (hero && DungeonManager.Instance.currentDungeonRoom == this.enemy.enemyRoom)
		{
			hero.heroMerchantController.AllowMovement();
			hero.heroMerchantController.AllowAttack();
			hero.heroMerchantController.isTrapped = false;
			HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
		}
		HeroMerchant.OnDie -= this.ReleasePlayerInmediatelly;
	}

	public override void ChooseAndApplyAction()
	{
		if (this.enemyState != EnemyBehaviour.EnemyState.Attacking)
		{
			if (!HeroMerchant.Instance.heroMerchantController.isTrapped)
			{
				// Within 100 units and with no dash or swing underway, the slime dashes with force
				// 1500, and isDashing blocks another dash for 1.5 s until EnableDash runs;
				// otherwise it walks.
				if (!this.isDashing && !this.isAttacking && Vector3.Distance(base.transform.position, this.heroMerchantTransform.position) < this.dashRadius)
				{
					this.isDashing = true;
					this.EnemyDashTowardsThePlayer(this.dashForce);
					base.Invoke("EnableDash", this.dashDisabledTime);
				}
				else
				{
					this.MoveEnemy();
				}
			}
			else
			{
				this.MoveEnemy();
			}
		}
		else if (!HeroMerchant.Instance.heroMerchantStats.isDead)
		{
			// Attacking state means this slime holds the hero, who is pulled to the absorb point
			// with zero move time each tick.
			HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
			controller.MoveAutomaticallyToPoint(new Vector2(this.willAbsorbedPoint.position.x, this.willAbsorbedPoint.position.y), 0f, false, false);
			HeroMerchantActions input = HeroMerchant.Instance.heroMerchantController.inputDevice;
			HeroMerchantController.Direction direction = HeroMerchantController.Direction.Right;
			Vector2 stick = input.LeftStick.Value.normalized;
			// The hero faces along the stick's dominant axis, with ties going horizontal: (0.3,
			// -0.8) gives Front, (0.7, 0.7) gives Right, and a centred stick normalises to zero
			// and gives Left.
			if (Mathf.Abs(stick.x) < Mathf.Abs(stick.y))
			{
				if (stick.y > 0f)
				{
					direction = HeroMerchantController.Direction.Back;
				}
				else
				{
					direction = HeroMerchantController.Direction.Front;
				}
			}
			else if (stick.x > 0f)
			{
				direction = HeroMerchantController.Direction.Right;
			}
			else
			{
				direction = HeroMerchantController.Direction.Left;
			}
			HeroMerchant.Instance.heroMerchantController.SetDirection(direction);
			// Once Release has started, further flips are ignored so the animation is not
			// triggered again.
			if (!this.isReleasing)
			{
				Vector2 value = input.LeftStick.Value;
				Vector2 lastValue = input.LeftStick.LastValue;
				// A flip is a sign change on either axis since the last reading. Mathf.Sign treats
				// 0 as positive, so left-to-centre counts but right-to-centre does not. Four flips
				// start Release.
				if (Mathf.Sign(value.x) != Mathf.Sign(lastValue.x) || Mathf.Sign(value.y) != Mathf.Sign(lastValue.y))
				{
					this.buttonCount++;
					if (this.buttonCount >= this.buttonCountThreshold)
					{
						this.ReleasePlayerInmediatelly();
						this.buttonCount = 0;
					}
				}
			}
		}
	}

	private void EnableDash()
	{
		// This drops any other queued EnableDash, so the first call to fire clears the flag and
		// the rest never run.
		base.CancelInvoke("EnableDash");
		this.isDashing = false;
	}

	public override void AttackHit(GameObject other)
	{
		this.lastAttackHitGO = other;
		if (other.CompareTag("Hole"))
		{
			this.enemy.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		}
		else if (other.CompareTag("Player"))
		{
			// During a swing the contact is the swing's hit and goes to the base damage logic.
			if (this.isAttacking)
			{
				base.AttackHit(other);
				return;
			}
			// A hero already held by any slime can only be struck; a free hero is struck 30% of
			// the time and absorbed otherwise. A strike also needs both alive and over 1.5 real
			// seconds since the last swing.
			if (HeroMerchant.Instance.heroMerchantController.isTrapped || (!HeroMerchant.Instance.heroMerchantController.isTrapped && Random.value < 0.3f))
			{
				if (!HeroMerchant.Instance.heroMerchantStats.isDead && Time.realtimeSinceStartup - this.timeLastAttack > this.timeBetweenAttacks && this.enemy.enemyStats.isAlive)
				{
					this.PlayMeleeAnimation();
				}
			}
			else
			{
				this.TryAbsorbPlayer();
			}
		}
	}

	private void PlayMeleeAnimation()
	{
		// The slime stands still for the swing, and isAttacking blocks dashing until
		// FinishMeleeAttack clears it.
		this.ForbidEnemyMovement();
		this.body.velocity = Vector2.zero;
		this.isAttacking = true;
		this.timeLastAttack = Time.realtimeSinceStartup;
		this.enemyAnimator.SetTrigger("MeleeAttack");
	}

	private void FinishMeleeAttack()
	{
		this.isAttacking = false;
		this.AllowEnemyMovement();
	}

	public override void EnemyWasHit(float newHealthValue)
	{
		base.EnemyWasHit(newHealthValue);
		// The sound plays only when the new value is below CurrentHealth as read after the base
		// call.
		if (newHealthValue < this.enemy.enemyStats.CurrentHealth)
		{
			MasterAudio.PlaySound("golem_dungeon_slime_hit", 1f, null, 0f, null, false, false);
		}
	}

	private void TryAbsorbPlayer()
	{
		HeroMerchant hero = HeroMerchant.Instance;
		// Absorbing needs a live hero who is free and not using their ability, a live slime, and
		// 2.3 real seconds since the last release.
		if (!hero.heroMerchantStats.isDead && Time.realtimeSinceStartup - this.timeLastExpell > this.timeBetweenAbsortions && this.enemy.enemyStats.isAlive && !hero.heroMerchantController.isTrapped && !hero.heroMerchantController.currentEquipedAbility.isInUse)
		{
			// isDashing stays set while holding so no dash starts; ReleasePlayer re-arms it
			// through EnableDash.
			this.isDashing = true;
			hero.heroMerchantController.isTrapped = true;
			this.enemyAnimator.SetTrigger("Absorb");
			this.hasHeroMerchantTrapped = true;
			this.enemyState = EnemyBehaviour.EnemyState.Attacking;
			HeroMerchant.Instance.heroMerchantController.ForbidMovement();
			HeroMerchant.Instance.heroMerchantController.ForbidAttack();
			HeroMerchant.Instance.heroMerchantController.characterAnimator.SetTrigger("ChangeToDungeonMode");
			HeroMerchant.Instance.heroMerchantController.ResetCurrentWeaponAnimator();
			HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
			HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
			// The TransparentFX layer and sorting 10 over the hero's sprite show the hero inside
			// the slime; ReleasePlayer restores GroundEnemy and the default order.
			base.gameObject.layer = LayerMask.NameToLayer("TransparentFX");
			SpriteDepthOrderRender depthOrder = base.gameObject.GetComponentInChildren<SpriteDepthOrderRender>();
			depthOrder.SetOver(HeroMerchant.Instance.GetComponentInChildren<SpriteDepthOrderRender>());
			depthOrder.overOffset = 10;
			this.body.velocity = Vector2.zero;
			// Each hold starts with a fresh flip count and counting enabled.
			this.buttonCount = 0;
			this.isReleasing = false;
		}
	}

	private void ReleasePlayerInmediatelly()
	{
		// Does nothing unless this slime holds the hero, so OnDie for a hero held elsewhere is
		// ignored.
		if (this.hasHeroMerchantTrapped)
		{
			this.isReleasing = true;
			this.enemyAnimator.SetTrigger("Release");
		}
	}

	public void ReleasePlayer()
	{
		if (this.hasHeroMerchantTrapped)
		{
			HeroMerchant hero = HeroMerchant.Instance;
			this.hasHeroMerchantTrapped = false;
			this.enemyState = EnemyBehaviour.EnemyState.PursuingPlayer;
			hero.heroMerchantController.AllowMovement();
			hero.heroMerchantController.AllowAttack();
			HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
			hero.heroMerchantController.isTrapped = false;
			base.gameObject.GetComponentInChildren<SpriteDepthOrderRender>().SetOver(null);
			base.gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
			float moveTime = 0.1f;
			float distance = 40f;
			Vector2 offset = this.GetRandomCircleBorderPoint(distance);
			// Up to 100 random directions at distance 40 are tried for a ray that hits none of
			// these layers; if all are blocked the offset is zero and the hero lands on the slime.
			LayerMask mask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("EnemyBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle");
			int attempts = 0;
			while (Physics2D.Raycast(base.transform.position, offset, distance, mask).collider != null && attempts < 100)
			{
				attempts++;
				offset = this.GetRandomCircleBorderPoint(distance);
			}
			if (attempts >= 100)
			{
				offset = Vector2.zero;
			}
			offset = (Vector2)base.transform.position + offset;
			// The target stays 10 units inside the room: with xMax 200, an x of 205 becomes 190.
			if (this.enemy.enemyRoom)
			{
				Rect roomBounds = this.enemy.enemyRoom.GetRoomBounds();
				float margin = 10f;
				offset.x = Mathf.Clamp(offset.x, roomBounds.xMin + margin, roomBounds.xMax - margin);
				offset.y = Mathf.Clamp(offset.y, roomBounds.yMin + margin, roomBounds.yMax - margin);
			}
			HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(offset, moveTime, true, false);
			if (!HeroMerchant.Instance.heroMerchantStats.isDead && this.effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
			{
				MoonlighterEffect.Create(this.effectOnAttack, HeroMerchant.Instance.gameObject, this.enemy.enemyStats);
			}
			// Starts the 2.3 s absorb cooldown and a fresh 1.5 s dash lockout, replacing any
			// pending EnableDash.
			this.timeLastExpell = Time.realtimeSinceStartup;
			this.isDashing = true;
			base.CancelInvoke("EnableDash");
			base.Invoke("EnableDash", this.dashDisabledTime);
		}
	}

	private Vector3 GetRandomCircleBorderPoint(float radius)
	{
		// With int arguments Range yields a whole number from 0 to 359; the vector's length equals
		// radius for any angle, since cos² + sin² = 1.
		float angle = Random.Range(0, 360);
		return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
	}
}
