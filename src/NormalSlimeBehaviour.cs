/*
 * Drives a small slime enemy that dashes at the hero, swipes at close range, or absorbs and holds
 * the hero until they break free. ChooseAndApplyAction runs in two modes, chosen by enemyState:
 * chasing, or holding the hero at WillAbsorbedPoint. TryAbsorbPlayer enters the hold mode.
 * ReleasePlayerInmediatelly only fires the Release trigger, and ReleasePlayer does the actual
 * freeing. Timestamps from Time.realtimeSinceStartup gate melee swipes and re-absorption, while
 * Invoke calls later clear the isDashing and isAttacking flags.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;
using DarkTonic.MasterAudio;

public class NormalSlimeBehaviour : SlimeBossBehaviour
{
	/// <summary>
	/// Child transform the held hero is pulled toward each decision tick while absorbed.
	/// </summary>
	private Transform willAbsorbedPoint;
	/// <summary>
	/// Distances are compared with Vector3.Distance: inside attackRadius (30) the slime tries to
	/// absorb, and between 30 and dashRadius (100) it dashes instead.
	/// </summary>
	private float dashRadius = 100f;
	private float dashForce = 1500;
	private float attackRadius = 30f;
	private float dashDisabledTime = 1.5f;
	private float attackDisabledTime = 1f;

	/// <summary>
	/// buttonCountThreshold is the number of stick sign flips needed to escape the hold.
	/// </summary>
	private float absorbTimeThreshold = 0.8f;
	private int buttonCountThreshold = 4;
	/// <summary>
	/// Cooldown in seconds, measured from timeLastExpell, before another absorb is allowed.
	/// </summary>
	public float timeBetweenAbsortions = 5f;

	public CommonEnemyCulture slimeCulture;
	private bool hasHeroMerchantTrapped;
	private bool isDashing;
	private bool isAttacking;
	private float lastButtonPress;
	/// <summary>
	/// True between the Release trigger and ReleasePlayer, so escape input is not counted twice
	/// during the release animation.
	/// </summary>
	private bool isReleasing;
	private int buttonCount;
	private Rigidbody2D body;
	/// <summary>
	/// Set both by a melee swipe and by a release, so either one delays the next absorb by
	/// timeBetweenAbsortions.
	/// </summary>
	private float timeLastExpell;
	private float timeLastAttack;
	/// <summary>
	/// Minimum realtime seconds between melee swipes, checked against timeLastAttack in AttackHit.
	/// </summary>
	private float timeBetweenAttacks = 1.5f;
	private GameObject lastAttackHitGO;

        /// <summary>
        /// Subscribes to the hero's death so a held hero is released. The subscription is removed
        /// again in ReleaseWithoutAnimation.
        /// </summary>
        public override void Init()
        {
            willAbsorbedPoint = this.transform.Find("WillAbsorbedPoint");
            HeroMerchant.OnDie += ReleasePlayerInmediatelly;
            body = this.GetComponent<Rigidbody2D>();
            base.Init();
            this.StartTargetingPlayer();
        }

	public override void StartTargetingPlayer()
	{
		base.StartTargetingPlayer();
		// Caches the current room's bounds in the inherited field that PushSpawnedSlime clamps
		// against.
		bounds = GetCurrentRoomBounds();
	}
	
	/// <summary>
	/// Makes sure a disabled slime never leaves the hero frozen and trapped.
	/// </summary>
	private void OnDisable()
	{
		this.ReleaseWithoutAnimation();
	}
	
	protected override void OnDeath()
	{
		// Strips every drop whose item name contains the Slime Drop text before the base death
		// logic runs.
		enemy.itemDrops = Extensions.Where(enemy.itemDrops, x => !x.item.Contains("Slime Drop"));
		this.ReleaseWithoutAnimation();
		// Only the call that starts the split registers the death.
		bool startsSplit = !this.isSplitting;
		// The flag is read before this call because the base OnDeath starts SplitAnimation, which
		// sets isSplitting to true.
		base.OnDeath();
		if (startsSplit)
		switch (slimeCulture)
		{
		case CommonEnemyCulture.Golem:
			HeroStatistics.Instance.RegisterGolemSlimeDeath();
			break;
		case CommonEnemyCulture.Forest:
			HeroStatistics.Instance.RegisterForestSlimeDeath();
			break;
		case CommonEnemyCulture.Desert:
			HeroStatistics.Instance.RegisterDesertSlimeDeath();
			break;
		case CommonEnemyCulture.Tech:
			HeroStatistics.Instance.RegisterTechSlimeDeath();
			break;
		}
	}

	#region In Action

	/// <summary>
	/// Frees the hero without the release animation or a push, but only if the hero is in this
	/// slime's room. The trapped flag is cleared regardless of room.
	/// </summary>
	private void ReleaseWithoutAnimation()
	{
		this.hasHeroMerchantTrapped = false;
		HeroMerchant heroMerchantInstance = HeroMerchant.Instance;
		if (heroMerchantInstance && DungeonManager.Instance.currentDungeonRoom == enemy.enemyRoom)
		{
		heroMerchantInstance.heroMerchantController.AllowMovement();
		heroMerchantInstance.heroMerchantController.AllowAttack();
		heroMerchantInstance.heroMerchantController.isTrapped = false;
		HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
		}
		HeroMerchant.OnDie -= ReleasePlayerInmediatelly;
	}

	/// <summary>
	/// Decision tick. While splitting it does nothing; otherwise it either chases, dashes or
	/// absorbs, or, in the Attacking state, keeps the hero held and counts escape input.
	/// </summary>
	public override void ChooseAndApplyAction()
	{
		if (this.isSplitting)
			return;
		if (this.enemyState != EnemyState.Attacking)
		{
			if (!HeroMerchant.Instance.heroMerchantController.isTrapped)
			{
				// Dashing and attacking flags block new actions until EnableDash or
				// FinishMeleeAttack clears them; out of dash range, the slime just moves.
				if (!this.isDashing && !this.isAttacking && Vector3.Distance(this.transform.position, this.heroMerchantTransform.position) < this.dashRadius)
				{
					if (Vector3.Distance(this.transform.position, this.heroMerchantTransform.position) < this.attackRadius)
					{
						this.TryAbsorbPlayer();
					}
					else
					{
						// The dash lock lasts dashDisabledTime (1.5 s) before EnableDash allows
						// the next dash.
						this.isDashing = true;
						this.EnemyDashTowardsThePlayer(this.dashForce);
						this.Invoke("EnableDash", this.dashDisabledTime);
					}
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
		else
		{
			// Attacking state means the hero is held; each tick re-pins them to WillAbsorbedPoint.
			if (!HeroMerchant.Instance.heroMerchantStats.isDead)
			{
				HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(new Vector2(this.willAbsorbedPoint.position.x, this.willAbsorbedPoint.position.y), 0f, false,
					false);
				HeroMerchantActions inputDevice = HeroMerchant.Instance.heroMerchantController.inputDevice;
				HeroMerchantController.Direction facingDirection = HeroMerchantController.Direction.Right;
				Vector2 direction = inputDevice.LeftStick.Value.normalized;
				float absX = Mathf.Abs(direction.x);
				float absY = Mathf.Abs(direction.y);
				// Facing follows the dominant stick axis, and ties go to the horizontal branch. A
				// neutral stick (0,0) therefore reaches the else branch and faces Left.
				if (absX < absY)
				{
					if (direction.y > 0)
					{
						facingDirection = HeroMerchantController.Direction.Back;
					}
					else
					{
						facingDirection = HeroMerchantController.Direction.Front;
					}
				}
				else
				{
					if (direction.x > 0)
					{
						facingDirection = HeroMerchantController.Direction.Right;
					} else
					{
						facingDirection = HeroMerchantController.Direction.Left;
					}
				}
				HeroMerchant.Instance.heroMerchantController.SetDirection(facingDirection);
                if (!this.isReleasing)
                {
                    // Unity's Mathf.Sign returns 1 for zero, so moving the stick from neutral to
                    // negative on either axis counts as a flip. Four flips with the default
                    // threshold trigger the release, and the counter resets.
                    if (Mathf.Sign(inputDevice.LeftStick.Value.x) != Mathf.Sign(inputDevice.LeftStick.LastValue.x)
                        || Mathf.Sign(inputDevice.LeftStick.Value.y) != Mathf.Sign(inputDevice.LeftStick.LastValue.y))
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
	}

	/// <summary>
	/// CancelInvoke drops any other pending EnableDash, so an older timer cannot clear the flag
	/// early.
	/// </summary>
	private void EnableDash()
	{
		this.CancelInvoke ("EnableDash");
		this.isDashing = false;
	}

	/// <summary>
	/// Handles contact. Holes stop the slime's body; a player hit during a swipe goes to the base
	/// handler, and otherwise the slime may swipe or absorb.
	/// </summary>
	public override void AttackHit(GameObject other)
	{
		lastAttackHitGO = other;

		if (other.CompareTag("Hole"))
		{
			this.enemy.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		}
		else if (other.CompareTag("Player"))
		{

			if (this.isAttacking)
			{
				base.AttackHit(other);
				return;
			}
			// This condition reduces to: the hero is trapped, or a 30% roll succeeds.
			if (HeroMerchant.Instance.heroMerchantController.isTrapped || (!HeroMerchant.Instance.heroMerchantController.isTrapped && Random.value < 0.3f))
			{
				if (!HeroMerchant.Instance.heroMerchantStats.isDead && Time.realtimeSinceStartup - timeLastAttack > timeBetweenAttacks && this.enemy.enemyStats.isAlive)
				{
					PlayMeleeAnimation();
					// A swipe also restarts the absorb cooldown, because TryAbsorbPlayer compares
					// against timeLastExpell.
					timeLastExpell = Time.realtimeSinceStartup;
				}
			}
			else
			{
				this.TryAbsorbPlayer();
			}
		}
	}

	/// <summary>
	/// Stops the slime and sets isAttacking, which blocks dashes and absorbs in
	/// ChooseAndApplyAction until FinishMeleeAttack runs.
	/// </summary>
	void PlayMeleeAnimation()
	{
		ForbidEnemyMovement();
		body.velocity = Vector2.zero;
		isAttacking = true;
		timeLastAttack = Time.realtimeSinceStartup;
		enemyAnimator.SetTrigger ("MeleeAttack");
	}

	void FinishMeleeAttack()
	{
		isAttacking = false;
		AllowEnemyMovement();
	}

	public override void EnemyWasHit(float newHealthValue)
	{
		base.EnemyWasHit(newHealthValue);

		// The hit sound plays only when the new value is below the stored CurrentHealth, as read
		// after the base call.
		if (newHealthValue < enemy.enemyStats.CurrentHealth)
		{
			MasterAudio.PlaySound("golem_dungeon_slime_hit");
		}
	}

	/// <summary>
	/// Traps the hero only when the hero is alive and not already trapped, the slime is alive, the
	/// hero's ability is not in use, and the absorb cooldown has passed.
	/// </summary>
	private void TryAbsorbPlayer()
	{
		if (!this.isSplitting)
		{
			HeroMerchant heroMerchantInstance = HeroMerchant.Instance;
			if (!heroMerchantInstance.heroMerchantStats.isDead && Time.realtimeSinceStartup - timeLastExpell > this.timeBetweenAbsortions && this.enemy.enemyStats.isAlive
			    && !heroMerchantInstance.heroMerchantController.isTrapped && !heroMerchantInstance.heroMerchantController.currentEquipedAbility.isInUse)
			{
				// Both flags stay set while holding; ReleasePlayer schedules EnableDash and
				// FinishMeleeAttack to clear them.
				isAttacking = true;
				isDashing = true;
				heroMerchantInstance.heroMerchantController.isTrapped = true;
				this.enemyAnimator.SetTrigger("Absorb");
				this.hasHeroMerchantTrapped = true;
				// Switches ChooseAndApplyAction into its holding branch.
				this.enemyState = EnemyState.Attacking;
				HeroMerchant.Instance.heroMerchantController.ForbidMovement();
				HeroMerchant.Instance.heroMerchantController.ForbidAttack();
				HeroMerchant.Instance.heroMerchantController.characterAnimator.SetTrigger("ChangeToDungeonMode");
				HeroMerchant.Instance.heroMerchantController.ResetCurrentWeaponAnimator();
				HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
				HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
				// Layer and draw order change so the slime renders over the hero (offset 10).
				// ReleasePlayer restores the GroundEnemy layer and clears the draw-over.
				this.gameObject.layer = LayerMask.NameToLayer("TransparentFX");
				SpriteDepthOrderRender spriteDepthOrderRender = gameObject.GetComponentInChildren<SpriteDepthOrderRender>();
				spriteDepthOrderRender.SetOver(HeroMerchant.Instance.GetComponentInChildren<SpriteDepthOrderRender>());
                spriteDepthOrderRender.overOffset = 10;
				this.body.velocity = Vector2.zero;
				this.buttonCount = 0;
				this.isReleasing = false;
			}
		}
	}

	/// <summary>
	/// Only starts the Release animation; the hero stays trapped until ReleasePlayer runs.
	/// </summary>
	private void ReleasePlayerInmediatelly()
	{
		if (this.hasHeroMerchantTrapped)
		{
			this.isReleasing = true;
			this.enemyAnimator.SetTrigger("Release");
		}
	}

	/// <summary>
	/// Restores the hero's control, then pushes them to a free spot near the slime, possibly
	/// applies the attack effect, and restarts the cooldowns.
	/// </summary>
	public void ReleasePlayer()
	{
		if (this.hasHeroMerchantTrapped)
		{
			HeroMerchant heroMerchantInstance = HeroMerchant.Instance;
			this.hasHeroMerchantTrapped = false;
			this.enemyState = EnemyState.PursuingPlayer;
			heroMerchantInstance.heroMerchantController.AllowMovement();
			heroMerchantInstance.heroMerchantController.AllowAttack();
			HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
			heroMerchantInstance.heroMerchantController.isTrapped = false;
			this.gameObject.GetComponentInChildren<SpriteDepthOrderRender>().SetOver(null);
			this.gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
			float mergeHeroMerchantTime = 0.1f;
			float radius = 40f;
			// Retries random directions up to 100 times until a 40-unit ray hits no boundary or
			// risen-obstacle layer. If every try hits, the offset becomes zero and the hero stays
			// at the slime's position.
			Vector2 randomCircleBorderPoint = (Vector2)GetRandomCircleBorderPoint(radius);
			LayerMask mask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary")) | (1 << LayerMask.NameToLayer("RisenObstacle"));
			int iterator = 0;
			while (Physics2D.Raycast((Vector2)this.transform.position, randomCircleBorderPoint, radius, mask).collider != null)
			{
				if (iterator >= 100)
					break;
				iterator++;
				randomCircleBorderPoint = (Vector2)GetRandomCircleBorderPoint(radius);
			}
			if (iterator >= 100)
			{
				randomCircleBorderPoint = Vector2.zero;
			}
			randomCircleBorderPoint = (Vector2)this.transform.position + randomCircleBorderPoint;
			if (enemy.enemyRoom)
			{
				Rect bounds = enemy.enemyRoom.GetRoomBounds();
				float offset = 10;
				// The landing point is kept 10 units inside the room rect on each side.
				randomCircleBorderPoint.x = Mathf.Clamp(randomCircleBorderPoint.x, bounds.xMin + offset, bounds.xMax - offset);
				randomCircleBorderPoint.y = Mathf.Clamp(randomCircleBorderPoint.y, bounds.yMin + offset, bounds.yMax - offset);
			}
			heroMerchantInstance.heroMerchantController.MoveAutomaticallyToPoint(
				randomCircleBorderPoint,
				mergeHeroMerchantTime,
				true,
				false);
			if (!HeroMerchant.Instance.heroMerchantStats.isDead && effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
			{
				MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
			}
			// Starts the absorb cooldown, and 2 s later FinishMeleeAttack clears isAttacking and
			// lets the slime move again.
			this.timeLastExpell = Time.realtimeSinceStartup;
			isDashing = true;
			CancelInvoke("EnableDash");
			Invoke("EnableDash", this.dashDisabledTime);
			this.Invoke("FinishMeleeAttack", 2f);
		}
	}

	public override bool CanGetConfused()
	{
		return !isSplitting && !isAttacking;
	}

	#endregion

	/// <summary>
	/// Returns an offset on the circle of the given radius. Random.Range with int arguments gives a
	/// whole number from 0 to 359, which Mathf.Cos and Mathf.Sin take as radians.
	/// </summary>
	private Vector3 GetRandomCircleBorderPoint(float radius)
	{
		Vector3 point = Vector3.zero;
		float angle = Random.Range(0, 360);
		point = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * radius;
		return point;
	}

	public void PlaySlimeSplit()
	{
		MasterAudio.PlaySound("bigslime_split");
	}
}
