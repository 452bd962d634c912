/*
 * Drives a chest-shaped enemy that sleeps until the hero is within beginAttackRadius or it is hit,
 * then attacks by distance. Beyond slamAttackRadius it sets the Slam trigger, and SlamAttack leaps
 * onto the hero's position with a callback that rumbles the camera and plays slamEffect. Otherwise
 * it asks PolyNav2D for a path, and BiteAttackCallback turns the path's first step into one
 * axis-aligned lunge. That lunge is stored in direction, and BiteAttack performs it after the Bite
 * trigger.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class IronMimic : Mimic
{
	public ParticleSystem slamEffect;

	private float currentAttackRate;

	private PolyNav2D polyNavInstance;

	private Vector3 direction;

	[Header("Mimic")]
	public float beginAttackRadius = 50f;

	public float beginSlamAttackRadius = 60f;

	public float slamAttackRadius = 60f;

	public float biteAttackRadius = 40f;

	public float biteAttackRate = 0.5f;

	public float slamAttackRate = 1.5f;

	public float slamDuration = 0.8f;

	public override Chest.chestType mimicType
	{
		get
		{
			return Chest.chestType.IRON;
		}
	}

	public override void Init()
	{
		base.Init();
		this.enemyState = EnemyBehaviour.EnemyState.Idle;
	}

	public override void EnemyRoom_OnRoomEnter()
	{
		base.EnemyRoom_OnRoomEnter();
		this.enemyState = EnemyBehaviour.EnemyState.Idle;
	}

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

	public override void AttackPlayer()
	{
		base.gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
		this.enemyState = EnemyBehaviour.EnemyState.Attacking;
		if (Vector2.Distance(base.transform.position,this.heroMerchantTransform.position) > this.slamAttackRadius)
		{
			this.StartSlamAttack();
		}
		else
		{
			this.TryBiteAttack();
		}
	}

	private void StartSlamAttack()
	{
		this.enemyAnimator.SetTrigger("Slam");
	}

	public void SlamAttack()
	{
		if (!this.gameObject.activeInHierarchy)
		{
			return;
		}
		// The mimic stays on the FlyingEnemy layer through the leap; the next AttackPlayer
		// switches it back to GroundEnemy.
		base.gameObject.layer = LayerMask.NameToLayer("FlyingEnemy");
		this.MakeJump(this.heroMerchantTransform.position, 0f, this.slamDuration, delegate ()
		{
			if (this.slamEffect)
			{
				CameraManager.Instance.Rumble(0.2f, 2f, Vector2.down, 0);
				this.slamEffect.Play();
			}
		}, Ease.Linear);
	}

	private void TryBiteAttack()
	{
		if (!this.gameObject.activeInHierarchy)
		{
			return;
		}
		// PolyNav2D is looked up once and cached.
		if (this.polyNavInstance == null)
		{
			this.polyNavInstance = UnityEngine.Object.FindObjectOfType<PolyNav2D>();
		}
		// The result arrives in BiteAttackCallback; the target is the hero position plus
		// playerOffset.
		this.polyNavInstance.FindPath(this.transform.position, this.heroMerchantTransform.position + this.playerOffset, new Action<Vector2[]>(this.BiteAttackCallback));
	}

	/// <summary>
	/// Aims at the second path point, or straight at the hero when the path is null or has at most
	/// one point. The offset becomes a unit axis vector along its larger component (ties pick x),
	/// scaled by the distance along that axis and capped at biteAttackRadius. Example: toTarget
	/// (25, -60) gives (0, -1) and a projection of 60; min(60, 40) = 40, so direction is (0, -40).
	/// </summary>
	private void BiteAttackCallback(Vector2[] path)
	{
		if (!this.gameObject.activeInHierarchy)
		{
			return;
		}
		Vector3 toTarget = (path == null || path.Length <= 1) ? (this.heroMerchantTransform.position - base.transform.position) : ((Vector3)path[1] - base.transform.position);
		this.direction = toTarget;
		this.direction.x = ((Mathf.Max(Mathf.Abs(this.direction.x), Mathf.Abs(this.direction.y)) != Mathf.Abs(this.direction.x)) ? 0f : Mathf.Sign(toTarget.x));
		this.direction.y = ((this.direction.x != 0f) ? 0f : Mathf.Sign(toTarget.y));
		this.direction *= Mathf.Min(toTarget.x * this.direction.x + toTarget.y * this.direction.y, this.biteAttackRadius);
		this.LookToDirection();
		this.enemyAnimator.SetTrigger("Bite");
	}

	private bool PointIsValid(Vector3 point)
	{
		return Physics2D.BoxCast(base.transform.position, Vector3.one, 0f, Vector3.right, 0f, this.raycastObstaclesLayer).collider == null;
	}

	/// <summary>
	/// Lunges by the stored direction in 0.5 seconds, so BiteAttackCallback must have run first.
	/// </summary>
	public void BiteAttack()
	{
		this.MakeJump(this.direction + base.transform.position, 0f, 0.5f, null, Ease.Linear);
	}

	/// <summary>
	/// Sets one direction bool from the larger axis of direction; ties count as vertical.
	/// </summary>
	private void LookToDirection()
	{
		bool isHorizontal = Mathf.Abs(this.direction.x) > Mathf.Abs(this.direction.y);
		float directionSign = Mathf.Sign((!isHorizontal) ? this.direction.y : this.direction.x);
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

	/// <summary>
	/// Damage needs an unshielded, living hero and a living mimic; effectOnAttack, when set, is
	/// applied before the damage. Shield hits do nothing here.
	/// </summary>
	public override void AttackHit(GameObject other)
	{
		if (other.CompareTag("Player") &&
				!HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(base.gameObject))
		{
			if (!HeroMerchant.Instance.heroMerchantStats.isDead)
			{
				if (this.enemy.enemyStats.isAlive)
				{
					if (this.effectOnAttack && HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat)
					{
						MoonlighterEffect.Create(this.effectOnAttack, HeroMerchant.Instance.gameObject,
							this.enemy.enemyStats);
					}
					HeroMerchant.Instance.DealDamageToPlayer(this.enemy.enemyStats.strength,
						"IronMimic", HeroMerchant.DamageType.Normal, this.enemy);
				}
			}
		}
	}

	protected override void OnDeath()
	{
		base.OnDeath();
		HeroStatistics.Instance.RegisterIronMimicDeath();
	}

	public void MimicAttackVibration()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(
			Constants.GetFloat("woodenMimicAttackVibrationIntensity"),
			Constants.GetFloat("woodenMimicAttackVibrationDuration"));
	}
}
