/*
 * Drives a chest-shaped enemy that sleeps until the hero comes within beginAttackRadius or it is
 * hit, then picks an attack by distance. At close range it sets the Spin trigger, and SpinAttack
 * rolls it along one of four axis directions, shortened by walls found with box and ray casts. At
 * far range it sets the Shoot trigger, and ShootProjectile fires a spread of pooled
 * GoldMimicProjectile objects whose collisions call back into AttackHit. In between, AttackPlayer
 * retries every second.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoldMimic : Mimic
{
	[Header("Mimic")]
	public BoxCollider2D pushCollider;

	public GameObject goldMimicProjectile;

	public float beginAttackRadius = 50f;

	public float beginSlamAttackRadius = 50f;

	public float proyectileAttackRadius = 50f;

	public float spinAttackRadius = 40f;

	public float biteAttackRate = 1.5f;

	public float projectileAttackRate = 2f;

	private int numberOfShots = 6;

	private bool isSlamAttack;

	private float currentAttackRate;

	private PolyNav2D polyNavInstance;

	private ParticleSystem rollEffect;

	private Vector2 shootDirection;

	private bool isAttackSpinning;

	private Rect bounds;

	/// <summary>
	/// Counterclockwise order right, up, left, down; SpinAttack rotates an index over it modulo 4,
	/// so the order matters.
	/// </summary>
	private List<Vector3> posibleMoves = new List<Vector3>
	{
		Vector3.right,
		Vector3.up,
		-Vector3.right,
		-Vector3.up
	};

	public override Chest.chestType mimicType
	{
		get
		{
			return Chest.chestType.GOLD;
		}
	}

	/// <summary>
	/// Pool key built from the enemy and prefab names; Init and ShootProjectile must build the same
	/// key.
	/// </summary>
	private string projectilePooledName
	{
		get
		{
			return this.enemy.name + "_" + this.goldMimicProjectile.name;
		}
	}

	/// <summary>
	/// Fills the pool with two projectiles up front and stops the roll particles until
	/// StartSpinAttack plays them.
	/// </summary>
	public override void Init()
	{
		base.Init();
		this.enemyState = EnemyBehaviour.EnemyState.Idle;
		DungeonManager.Instance.poolManager.
			CreateOrFillGameObjectPool(this.projectilePooledName, this.goldMimicProjectile, 2, false);
		this.rollEffect = GetComponent<ParticleSystem>();
		this.rollEffect.Stop();
	}

	public override void EnemyRoom_OnRoomEnter()
	{
		base.EnemyRoom_OnRoomEnter();
		this.enemyState = EnemyBehaviour.EnemyState.Idle;
	}

	/// <summary>
	/// A hit while idle wakes it regardless of distance.
	/// </summary>
	public override void HealthDecreasedWhenHit(float newValue)
	{
		base.HealthDecreasedWhenHit(newValue);
		if (this.enemyState == EnemyBehaviour.EnemyState.Idle)
		{
			this.WakeUp();
		}
	}

	public override void ChooseAndApplyAction()
	{
		if (this.canMove && this.enemyState == EnemyBehaviour.EnemyState.Idle &&
				Vector2.Distance(base.transform.position, this.heroMerchantTransform.position) < this.beginAttackRadius)
		{
			this.WakeUp();
		}
	}

	private void WakeUp()
	{
		this.enemyAnimator.SetTrigger("WakeUp");
		this.AttackPlayer();
	}

	/// <summary>
	/// With the defaults, under 40 units spins, over 50 shoots, and 40 to 50 waits one second and
	/// re-checks. CancelInvoke runs first so that at most one retry is pending, since both WakeUp
	/// and the retry reach here.
	/// </summary>
	public override void AttackPlayer()
	{
		base.CancelInvoke("AttackPlayer");
		this.enemyState = EnemyBehaviour.EnemyState.Attacking;
		Vector2 awayFromHero = base.transform.position - this.heroMerchantTransform.position;
		float awayAngle = Mathf.Atan2(awayFromHero.y, awayFromHero.x);
		if (Vector2.Distance(base.transform.position, this.heroMerchantTransform.position) < this.spinAttackRadius)
		{
			this.StartSpinAttack();
		}
		else if (Vector2.Distance(base.transform.position, this.heroMerchantTransform.position) > this.proyectileAttackRadius)
		{
			this.ProyectileAttack();
		}
		else
		{
			base.Invoke("AttackPlayer", 1f);
		}
	}

	/// <summary>
	/// Only sets the Shoot trigger and faces the hero; ShootProjectile spawns the shots. The
	/// trigger is set even when the object is inactive.
	/// </summary>
	private void ProyectileAttack()
	{
		this.enemyAnimator.SetTrigger("Shoot");
		if (!this.gameObject.activeInHierarchy)
		{
			return;
		}
		this.shootDirection = this.heroMerchantTransform.position - base.transform.position;
		this.LookToDirection();
	}

	/// <summary>
	/// Each shot aims at the hero's current position with a random deviation, is parented to the
	/// enemy room and scaled like the mimic, and returns itself to the pool through
	/// onShouldBeDestroyed.
	/// </summary>
	public void ShootProjectile()
	{
		for (int i = 0; i < this.numberOfShots; i++)
		{
			this.shootDirection = this.heroMerchantTransform.position - base.transform.position;
			// Full cone width in degrees; AlterDirection centers it, giving up to 15 degrees
			// either way.
			float apertureRadius = 30f;


			GameObject projectileObject = DungeonManager.Instance.poolManager.GetObject(this.projectilePooledName, true);
			projectileObject.transform.SetParent(this.enemy.enemyRoom.transform);
			projectileObject.transform.position = this.GetProyectileSpawnPosition();
			projectileObject.transform.rotation = Quaternion.identity;
			projectileObject.transform.localScale = this.transform.localScale;

			GoldMimicProjectile projectile = projectileObject.GetComponent<GoldMimicProjectile>();


			projectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
			projectile.projectileDirection = this.AlterDirection(this.shootDirection, apertureRadius);
			projectile.projectileOwner = base.gameObject;
			projectile.StartMove();
		}
	}

	/// <summary>
	/// Adds a uniform random offset between -aperture/2 and +aperture/2 degrees to the angle
	/// Extensions.GetAngleFromVector gives, then returns the unit vector for that angle. Example
	/// with aperture 30: a draw of 20 gives +5 degrees.
	/// </summary>
	private Vector2 AlterDirection(Vector2 direction, float apertureRadius)
	{
		float angle = Mathf.Deg2Rad * (UnityEngine.Random.Range(0f, apertureRadius) - apertureRadius / 2f) +
					 Mathf.Deg2Rad * Extensions.GetAngleFromVector(Vector2.right, direction);
		return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
	}

	private void StartSpinAttack()
	{
		// Clears a pending Shoot so it cannot fire after the spin starts.
		this.enemyAnimator.ResetTrigger("Shoot");
		this.enemyAnimator.SetTrigger("Spin");
		this.rollEffect.Play();
	}

	public void SpinAttack()
	{
		if (!this.gameObject.activeInHierarchy)
		{
			return;
		}
		if (this.bounds.height == 0f)
		{
			this.bounds = this.enemy.enemyRoom.GetRoomBounds();
		}
		float jumpDuration = 0.6f;
		this.isAttackSpinning = true;
		Vector2 pushColliderSize = this.pushCollider.size;
		Vector3 toHero = this.heroMerchantTransform.position - base.transform.position;
		Vector3 axisOffset = toHero;
		// Reduces toHero to a unit axis vector along its larger component, with ties picking x;
		// toHero (30, -10) gives (1, 0).
		axisOffset.x = ((Mathf.Max(Mathf.Abs(axisOffset.x), Mathf.Abs(axisOffset.y)) != Mathf.Abs(axisOffset.x)) ? 0f : Mathf.Sign(toHero.x));
		axisOffset.y = ((axisOffset.x != 0f) ? 0f : Mathf.Sign(toHero.y));
		LayerMask layerMask = 1 << LayerMask.NameToLayer("LevelBoundary") |
		 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("SunkenObstacle") |
		 1 << LayerMask.NameToLayer("EnemyBoundary");
		// Starts from the direction away from the hero: for (1, 0) that is index 2, left.
		int moveIndex = this.posibleMoves.IndexOf(-axisOffset);
		int i;
		for (i = 0; i < this.posibleMoves.Count; i++)
		{
			// Stops at the first of the four directions whose 8-unit box is blocked within 24
			// units; moveIndex keeps the rotated candidate reached before the break.
			RaycastHit2D raycastHit2D = Physics2D.BoxCast(base.transform.position, Vector2.one * 8f,
				0f, this.posibleMoves[i], 24f, layerMask);
			if (raycastHit2D.collider != null)
			{
				break;
			}
			moveIndex = (i + 1 + moveIndex) % this.posibleMoves.Count;
		}
		RaycastHit2D spinPathHit = Physics2D.Raycast(base.transform.position,
			this.posibleMoves[moveIndex], this.spinAttackRadius, layerMask);
		// Leaves 24 units before any hit, the same as the box cast's reach; with no hit the full
		// spinAttackRadius is free.
		float freeDistance = spinPathHit.collider != null ?
			Vector2.Distance(spinPathHit.point, base.transform.position) - 24f : this.spinAttackRadius;
		// Overshoots the hero's larger axis distance by 24; toHero (30, -10) with no wall gives
		// min(54, 40) = 40 units.
		float spinDistance = Mathf.Max(Mathf.Abs(toHero.x), Mathf.Abs(toHero.y)) + 24f;
		axisOffset = this.posibleMoves[moveIndex] * Mathf.Min(spinDistance, freeDistance);
		// The callback passed to MakeJump stops the roll particles.
		this.MakeJump(axisOffset + base.transform.position, 0f, jumpDuration, new Action(()=> {
			this.rollEffect.Stop();}),Ease.Linear);
	}

	/// <summary>
	/// Serves both body contact and projectile hits; a Shield hit only pushes the hero back.
	/// </summary>
	public override void AttackHit(GameObject other)
	{
		if (other.CompareTag("Player") &&
				!HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(base.gameObject))
		{
			if (!HeroMerchant.Instance.heroMerchantStats.isDead)
			{
				if (this.effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
				{
					MoonlighterEffect.Create(this.effectOnAttack, HeroMerchant.Instance.gameObject,
						this.enemy.enemyStats);
				}
				// Spinning contact deals its damage here; other contact deals it once below.
				if (this.isAttackSpinning && this.enemy.enemyStats.isAlive)
				{
					HeroMerchant.Instance.DealDamageToPlayer(
						this.enemy.enemyStats.strength,
						"GoldMimic",
						HeroMerchant.DamageType.Normal, this.enemy);
				}
				if (this.isAttackSpinning)
				{
					this.PushPlayerBackwards(this.attackPushBackwardsForce);
				}
				else if (this.enemy.enemyStats.isAlive)
				{
					HeroMerchant.Instance.DealDamageToPlayer(this.enemy.enemyStats.strength, "GoldMimic",
						HeroMerchant.DamageType.Normal, this.enemy);
				}
			}
		}
		else if (other.CompareTag("Shield"))
		{
			this.PushPlayerBackwards(this.attackPushBackwardsForce);
		}
	}


	/// <summary>
	/// Sets one direction bool from the larger axis of shootDirection; ties count as vertical, and
	/// because Mathf.Sign(0) is 1, a zero vector faces up.
	/// </summary>
	private void LookToDirection()
	{
		bool isHorizontal = Mathf.Abs(this.shootDirection.x) > Mathf.Abs(this.shootDirection.y);
		float directionSign = Mathf.Sign((!isHorizontal) ? this.shootDirection.y : this.shootDirection.x);
		if (isHorizontal)
		{
			if (directionSign > 0f)
			{
				this.enemyAnimator.SetBool("DirectionRight", true);
				this.enemyAnimator.SetBool("DirectionLeft", false);
				this.enemyAnimator.SetBool("DirectionUp", false);
				this.enemyAnimator.SetBool("DirectionDown", false);
				return;
			}
			this.enemyAnimator.SetBool("DirectionRight", false);
			this.enemyAnimator.SetBool("DirectionLeft", true);
			this.enemyAnimator.SetBool("DirectionUp", false);
			this.enemyAnimator.SetBool("DirectionDown", false);
			return;
		}
		else
		{
			if (directionSign > 0f)
			{
				this.enemyAnimator.SetBool("DirectionRight", false);
				this.enemyAnimator.SetBool("DirectionLeft", false);
				this.enemyAnimator.SetBool("DirectionUp", true);
				this.enemyAnimator.SetBool("DirectionDown", false);
				return;
			}
			this.enemyAnimator.SetBool("DirectionRight", false);
			this.enemyAnimator.SetBool("DirectionLeft", false);
			this.enemyAnimator.SetBool("DirectionUp", false);
			this.enemyAnimator.SetBool("DirectionDown", true);
			return;
		}
	}


	protected override void OnDeath()
	{
		base.OnDeath();
		HeroStatistics.Instance.RegisterGoldMimicDeath();
	}


	/// <summary>
	/// Vibration strength and length come from Constants on each call.
	/// </summary>
	public void MimicAttackVibration()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(
			Constants.GetFloat(
			"woodenMimicAttackVibrationIntensity"), Constants.GetFloat("woodenMimicAttackVibrationDuration"));
	}
}
