/*
 * Runs a slime that dashes at a nearby hero and swallows them on an attack hit, then holds them at
 * WillAbsorbedPoint from Update until quick stick changes or the hero's death expel them. canDash
 * is both the dash cooldown and the switch to the close-range attack: while it is false and the
 * hero is close, ChooseAndApplyAction attacks instead. Public methods not called in this file do
 * the physical side of a hold: they lock the hero and make the slime non-colliding and heavy, then
 * throw the hero out and undo it all.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SlimeBehaviour : EnemyBehaviour
{
	public bool isPlayerAbsorbed;

	private Transform willAbsorbedPoint;

	private float lastButtonPress;

	private int buttonCount;

	private Rect playerExpelBounds;

	public EnemyBehaviour.CommonEnemyCulture slimeCulture;

	private float timeToMovePlayerToSlimeCenter = 0.01f;

	private float timeToMovePlayerOutOfSlime = 0.1f;

	private float absorbTimeThreshold = 0.8f;

	private int buttonCountThreshold = 4;

	private float dashForce = 1500f;

	private float dashDistance = 60f;

	private float dashDisabledTime = 2.5f;

	private bool canDash = true;

	public override void Init()
	{
		this.fallInHoles = false;
		base.Init();
		// A slime that dies while holding the hero frees them through AllowPlayerMovement.
		this.enemy.enemyStats.OnDeath += this.AllowPlayerMovement;
		this.willAbsorbedPoint = base.transform.Find("WillAbsorbedPoint");
		if (!this.enemy.initAtStart && this.enemy.enemyRoom != null)
		{
			this.playerExpelBounds = this.enemy.enemyRoom.GetRoomBounds();
		}
	}

	public override void Update()
	{
		// Nothing runs, ChooseAndApplyAction included, until the slime targets the player.
		if (this.targetPlayer)
		{
			this.ChooseAndApplyAction();
			if (this.isPlayerAbsorbed)
			{
				// A hero at zero health is expelled, but the next line still pulls them to the
				// absorb point this frame.
				if (HeroMerchant.Instance.heroMerchantStats.currentHealth.Value <= 0f)
				{
					this.ExpelPlayerFromSlime();
				}
				HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(new Vector2(this.willAbsorbedPoint.position.x, this.willAbsorbedPoint.position.y), 0f, true, false);
				// A stick change counts only if it follows the previous one within 0.8 s; a later
				// change starts the count again from one.
				if (HeroMerchant.Instance.heroMerchantController.inputDevice.LeftStick.HasChanged)
				{
					// AbsorbPlayer sets lastButtonPress, so after an absorb at 10.0 s, changes at
					// 10.3, 10.6, 10.9 and 11.2 reach 4 and expel; a change at 12.1 after 11.2
					// restarts the count at 1.
					if (Time.time - this.lastButtonPress >= this.absorbTimeThreshold)
					{
						this.buttonCount = 0;
					}
					this.lastButtonPress = Time.time;
					this.buttonCount++;
					if (this.buttonCount >= this.buttonCountThreshold)
					{
						this.ExpelPlayerFromSlime();
					}
				}
			}
		}
	}

	public override void ChooseAndApplyAction()
	{
		if (!this.canMove)
		{
			return;
		}
		// With the dash on cooldown and the hero within stoppingDistance + 1, the slime attacks
		// instead of moving.
		if (!this.canDash && Vector2.Distance(base.transform.position, this.heroMerchantTransform.position) <= this.enemy.navAgent.stoppingDistance + 1f)
		{
			this.AttackPlayer();
		}
		else if (this.canMove)
		{
			// A dash needs the hero within 60, no one absorbed, and the hero neither trapped nor
			// intangible. It locks movement and dashing for 2.5 s until EnableDash runs.
			if (Vector2.Distance(base.transform.position, this.heroMerchantTransform.position) <= this.dashDistance && this.canDash && !this.isPlayerAbsorbed && !HeroMerchant.Instance.heroMerchantController.isTrapped && !HeroMerchant.Instance.heroMerchantController.GetIntangibleMode())
			{
				this.EnemyDashTowardsThePlayer(this.dashForce);
				this.ForbidEnemyMovement();
				this.canDash = false;
				base.Invoke("EnableDash", this.dashDisabledTime);
			}
			this.MoveEnemy();
			this.LookToPosition();
		}
	}

	public override void AttackPlayer()
	{
		this.enemyState = EnemyBehaviour.EnemyState.Attacking;
		this.enemyAnimator.SetTrigger("Attacking");
	}

	private void EnableDash()
	{
		this.canDash = true;
		this.AllowEnemyMovement();
	}

	public override void AttackHit(GameObject other)
	{
		if (other.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.isTrapped && !HeroMerchant.Instance.heroMerchantController.GetIntangibleMode())
		{
			this.AbsorbPlayer();
			// Cancelling the pending EnableDash keeps dashing off while holding, as well as
			// movement if a dash had locked it; ExpelPlayerFromSlime schedules it again.
			base.CancelInvoke("EnableDash");
			if (!HeroMerchant.Instance.heroMerchantStats.isDead && this.effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
			{
				MoonlighterEffect.Create(this.effectOnAttack, HeroMerchant.Instance.gameObject, this.enemy.enemyStats);
			}
		}
	}

	public void ResetAttackTrigger()
	{
		this.enemyAnimator.ResetTrigger("Attacking");
	}

	public void AbsorbPlayer()
	{
		this.isPlayerAbsorbed = true;
		HeroMerchant.Instance.heroMerchantController.isTrapped = true;
		this.enemyAnimator.SetBool("WillAbsorbed", this.isPlayerAbsorbed);
		// Opens the mash window, so a stick change within 0.8 s counts as the first.
		this.lastButtonPress = Time.time;
		this.buttonCount = 0;
	}

	public void ExpelPlayerFromSlime()
	{
		// Hero movement and attack are not restored here;
		// AllowPlayerMovementAndTeleportOutsideOfSlime and AllowPlayerMovement do that. Dashing
		// returns 2.5 s later.
		this.isPlayerAbsorbed = false;
		HeroMerchant.Instance.heroMerchantController.DisableAbilityTrail();
		HeroMerchant.Instance.heroMerchantController.isTrapped = false;
		HeroMerchant.Instance.heroMerchantController.ApplyMissedAttack();
		this.enemyAnimator.SetBool("WillAbsorbed", this.isPlayerAbsorbed);
		base.CancelInvoke("EnableDash");
		base.Invoke("EnableDash", this.dashDisabledTime);
	}

	public void StopPlayerMovementIfColliding()
	{
		// Acts only while absorbed: it locks the hero at the absorb point, moves the slime to
		// ItemNoCollision, draws it over the hero and raises its mass to 9999 so contacts barely
		// move it.
		if (this.isPlayerAbsorbed)
		{
			HeroMerchant.Instance.heroMerchantController.ForbidMovement();
			HeroMerchant.Instance.heroMerchantController.ForbidAttack();
			HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(new Vector2(this.willAbsorbedPoint.position.x, this.willAbsorbedPoint.position.y), 0f, true, false);
			HeroMerchant.Instance.heroMerchantController.characterAnimator.SetTrigger("ChangeToDungeonMode");
			this.DisableEnemyCollider();
			this.SetEnemySpriteOverPlayerSprite();
			this.enemy.GetComponent<Rigidbody2D>().mass = 9999f;
		}
	}

	public void AllowPlayerMovementAndTeleportOutsideOfSlime()
	{
		// Looks for a direction 40 units out whose ray hits neither LevelBoundary nor
		// EnemyProjectile, then restores hero controls, the collision layer, sprite order and the
		// mass from enemyStats.weight.
		float distance = 40f;
		Vector2 offset = this.GetRandomCircleBorderPoint(distance);
		LayerMask mask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("EnemyProjectile");
		// If no free direction is found, the hero stays at the slime's position.
		int attempts = 0;
		while (Physics2D.Raycast(base.transform.position, offset, distance, mask).collider != null)
		{
			if (++attempts >= 360)
			{
				offset = Vector2.zero;
				break;
			}
			offset = this.GetRandomCircleBorderPoint(distance);
		}
		HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint((Vector2)base.transform.position + offset, this.timeToMovePlayerOutOfSlime, true, false);
		HeroMerchant.Instance.heroMerchantController.AllowMovement();
		HeroMerchant.Instance.heroMerchantController.AllowAttack();
		HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint((Vector2)base.transform.position + offset, this.timeToMovePlayerOutOfSlime, true, false);
		this.SetEnemySpriteToDefaultSpriteOrder();
		this.EnableEnemyCollider();
		this.enemy.GetComponent<Rigidbody2D>().mass = this.enemy.enemyStats.weight;
	}

	private Vector3 GetRandomCircleBorderPoint(float radius)
	{
		float angle = Random.Range(0, 360);
		return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
	}

	public void AllowPlayerMovement()
	{
		// Only a held hero is released, but move input is enabled in every case.
		if (this.isPlayerAbsorbed)
		{
			this.isPlayerAbsorbed = false;
			HeroMerchant.Instance.heroMerchantController.isTrapped = false;
			HeroMerchant.Instance.heroMerchantController.AllowMovement();
			HeroMerchant.Instance.heroMerchantController.AllowAttack();
		}
		HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
	}

	public void EnableEnemyCollider()
	{
		base.gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
	}

	public void DisableEnemyCollider()
	{
		base.gameObject.layer = LayerMask.NameToLayer("ItemNoCollision");
	}

	public void DisableEnemyAttackCollider()
	{
		base.gameObject.transform.Find("AttackCollider").GetComponent<BoxCollider2D>().enabled = false;
	}

	public void SetEnemySpriteOverPlayerSprite()
	{
		base.gameObject.GetComponentInChildren<SpriteDepthOrderRender>().SetOver(HeroMerchant.Instance.GetComponentInChildren<SpriteDepthOrderRender>());
	}

	public void SetEnemySpriteToDefaultSpriteOrder()
	{
		base.gameObject.GetComponentInChildren<SpriteDepthOrderRender>().SetOver(null);
	}

	public override void OnEnemyDestroyed()
	{
		base.OnEnemyDestroyed();
		this.AllowEnemyMovement();
	}

	public override void EnemyWasHit(float newHealthValue)
	{
		base.EnemyWasHit(newHealthValue);
		this.StopEnemyMotion();
		MasterAudio.PlaySound("golem_dungeon_slime_hit", 1f, null, 0f, null, false, false);
	}

	public void StopEnemyMotion()
	{
		// A hit freezes the slime for 0.1 s: it turns kinematic, stops, cancels its attack and
		// turns off its AttackCollider until EnableEnemyMotion runs.
		base.gameObject.GetComponent<Rigidbody2D>().isKinematic = true;
		base.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		this.ForbidEnemyMovement();
		this.enemyAnimator.SetTrigger("CancelAttack");
		this.DisableEnemyAttackCollider();
		base.Invoke("EnableEnemyMotion", 0.1f);
	}

	public void EnableEnemyMotion()
	{
		base.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
		this.AllowEnemyMovement();
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		// Cultures other than these four register no kill.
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
}
