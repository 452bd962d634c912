/*
 * Runs a mini-boss that alternates between a Sword and a Maze attack and fires pooled projectiles
 * at the hero. StartTargetingPlayer shows the boss HUD and a scroll, then after two chained
 * two-second delays enables attacking. From then on, ChooseAndApplyAction runs each frame: it
 * pursues the hero, fires the Sword animation as a ranged shot when a random timer runs out while
 * the hero is far away, or plays the current attack once the hero is within that attack's
 * distance. After an attack trigger, canAttack stays false until ResetAttacks runs, which undoes
 * DoAttack's locks and picks the next attack. Each spawned projectile is tracked in a list and
 * removes itself from it through ProjectileDestroyed.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class DoubleWeaponSkeletonBehaviour : EnemyBehaviour
{
	private static readonly int ResetEnemy = Animator.StringToHash("ResetEnemy");
	private static readonly int SwordAttack = Animator.StringToHash("SwordAttack");
	private static readonly int MazeAttack = Animator.StringToHash("MazeAttack");

	/// <summary>
	/// Init and SpawnRangeAttack both build this key from the enemy name and the prefab name, so
	/// they use the same pool.
	/// </summary>
	private string projectilePooledName => $"{enemy.name}_{rangeAttackPrefab.name}";

	[Header("Double Weapon Skeleton")]
	public AttackType currentAttack;
	/// <summary>
	/// Nullable so that SelectFirstAttack can clear the attack history.
	/// </summary>
	private AttackType? lastAttack;
	/// <summary>
	/// Set when a random pick repeats the previous attack, which forces the next SelectNewAttack to
	/// switch. As a result, SelectNewAttack never picks the same attack three times in a row.
	/// </summary>
	private bool mustChangeAttack;
	private bool canAttack;
	public bool iDirectionLocked;
	/// <summary>
	/// World distance equal to tileSize times distanceSwordAttack or distanceMazeAttack. For
	/// example, a tile size of 16 with the default 3 gives 48.
	/// </summary>
	private float currentAttackDistance;
	public ParticleSystem feetParticles;
	public ParticleSystem mazeParticles;
	public Transform spawnProjectileTransform;
	public GameObject rangeAttackPrefab;
	private HeroMerchantController.EightDirection storedDirection;
	private Vector3 storedPosition;
	public float timeBetweenRangeAttacksMin;
	public float timeBetweenRangeAttacksMax;
	/// <summary>
	/// Counts down only inside ChooseAndApplyAction, which means only while both moving and
	/// attacking are allowed.
	/// </summary>
	private float currentTimerRangeAttack;

	public float distanceMazeAttack = 3f;
	public float distanceSwordAttack = 3f;

	public override void Init()
	{
		base.Init();
		enemy.IsMiniBoss = true;
		// The pool starts with one projectile instance.
		DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, rangeAttackPrefab, 1);
		// Subscribes to a static event; OnHeroDie removes the subscription again.
		HeroMerchant.OnDie += OnHeroDie;
	}

	public override void EnemyRoom_OnRoomEnter()
	{
		PlaylistManager.Instance.FadeOutAllMusic(0.50f);
		enemy.enemyRoom.OnMustPlayMusic = null;
		base.EnemyRoom_OnRoomEnter();
		// Picks an attack so that currentAttackDistance is set before the first
		// ChooseAndApplyAction runs.
		SelectFirstAttack();
	}

	public override void OnPlayerLeaveRoom()
	{
		transform.DOKill();
		base.OnPlayerLeaveRoom();
		// Blocks ChooseAndApplyAction until targeting enables attacking again.
		canAttack = false;
		StopTargetingPlayer();
	}

	private void OnHeroDie()
	{
		HeroMerchant.OnDie -= OnHeroDie;
		HUDManager.Instance.DisableBossHealthBar();
	}

	public override void ChooseAndApplyAction()
	{
		if (!canMove || !canAttack)
		{
			return;
		}

		LookToPosition();
		currentTimerRangeAttack -= Time.deltaTime;

		// When the hero is farther away than the current attack's reach, the boss either fires the
		// Sword animation as a ranged shot (once the timer has expired) or keeps pursuing.
		if (Vector2.Distance(transform.position, heroMerchantTransform.position) > currentAttackDistance)
		{
			if (canAttack && currentTimerRangeAttack <= 0)
			{
				AttackPlayerSelected(AttackType.Sword);
				ResetRangeAttackTimer();
			}
			else
			{
				MoveEnemy();
			}
		}
		else if (canAttack)
		{
			// Within reach, the boss plays the current attack and restarts the ranged timer, so a
			// ranged shot cannot follow right after it.
			AttackPlayer();
			ResetRangeAttackTimer();
		}
	}

	public override void StartTargetingPlayer()
	{
		// Timeline: the HUD, music and scroll start at once; at 2 s base targeting starts and the
		// animator is reset; at 4 s an attack is chosen and attacking is enabled.
		enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
		HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
		HUDManager.Instance.EnableBossHealthBar();
		HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
		PlaylistManager.Instance.StartMinibossFightPlaylist();
		
		GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, "WANDERER_DLC/DOUBLE_SKELETON_MINI_BOSS_SCROLL");
		DOVirtual.DelayedCall(2f, () =>
		{
			base.StartTargetingPlayer();

			enemyAnimator.SetTrigger(ResetEnemy);
			DOVirtual.DelayedCall(2f, () =>
			{
				SelectFirstAttack();
				ResetRangeAttackTimer();
				canAttack = true;
			});
		});
	}
	
	public override void MoveEnemy()
	{
		enemyState = EnemyState.PursuingPlayer;
		if (!canMove)
		{
			return;
		}
		
		// Recomputes the path to the hero at most every 0.1 s; _lapse counts down between
		// recomputations.
		if (_lapse > 0)
		{
			_lapse -= Time.deltaTime;
		}
		else
		{
			SetPlayerDestination();
			_lapse = 0.1f;
		}
	}
	
	public void LockLookDirection()
	{
		iDirectionLocked = true;
	}

	public void UnLockLookDirection()
	{
		iDirectionLocked = false;
	}

	/// <summary>
	/// Only picks the animation trigger and leaves currentAttack unchanged. Because of this,
	/// AttackHit still chooses the damage type from currentAttack.
	/// </summary>
	public void AttackPlayerSelected(AttackType attackType)
	{
		canAttack = false;
		if (attackType == AttackType.Sword)
		{
			enemyAnimator.SetTrigger(SwordAttack);
		}
		else
		{
			enemyAnimator.SetTrigger(MazeAttack);
		}
	}

	public override void AttackPlayer()
	{
		canAttack = false;
		if (currentAttack == AttackType.Sword)
		{
			enemyAnimator.SetTrigger(SwordAttack);
		}
		else
		{
			enemyAnimator.SetTrigger(MazeAttack);
		}
	}
	
	public void DoAttack()
	{
		// Stops movement and freezes facing until ResetAttacks. Both triggers are cleared so that
		// a queued trigger cannot replay the attack.
		ForbidEnemyMovement();
		LockLookDirection();
		enemyAnimator.ResetTrigger(SwordAttack);
		enemyAnimator.ResetTrigger(MazeAttack);
		enemyState = EnemyState.Attacking;
	}

	private void SelectFirstAttack()
	{
		lastAttack = null;
		mustChangeAttack = false;
		SelectRandomAttack();
	}

	/// <summary>
	/// Called after every attack through ResetAttacks. It either performs a forced switch or makes
	/// a fresh random pick.
	/// </summary>
	private void SelectNewAttack()
	{
		if (mustChangeAttack)
		{
			mustChangeAttack = false;
			lastAttack = currentAttack;
			// This branch switches currentAttack and its distance to the opposite attack.
			if (currentAttack == AttackType.Maze)
			{
				currentAttack = AttackType.Sword;
				currentAttackDistance = Constants.GetFloat("tileSize") * distanceSwordAttack;
			}
			else
			{
				currentAttack = AttackType.Maze;
				currentAttackDistance = Constants.GetFloat("tileSize") * distanceMazeAttack;
			}
		}
		else
		{
			// Keeps the previous attack so the new random pick can be compared with it. For
			// example, Sword followed by Sword sets mustChangeAttack, and the next call then
			// switches to Maze.
			lastAttack = currentAttack;
			SelectRandomAttack();
			if (currentAttack == lastAttack)
			{
				mustChangeAttack = true;
			}
		}
	}
	
	private void SelectRandomAttack()
	{
		// Each attack has an even chance. The distance is always set together with the attack
		// type.
		if (UnityEngine.Random.Range(0.0f, 100f) < 50)
		{
			currentAttack = AttackType.Sword;
			currentAttackDistance = Constants.GetFloat("tileSize") * distanceSwordAttack;
		}
		else
		{
			currentAttack = AttackType.Maze;
			currentAttackDistance = Constants.GetFloat("tileSize") * distanceMazeAttack;
		}
	}
	
	public void ResetAttacks()
	{
		// Undoes DoAttack: attacking is allowed again, the triggers are cleared, facing is
		// unlocked and movement is allowed. It then chooses the next attack.
		canAttack = true;
		enemyAnimator.ResetTrigger(SwordAttack);
		enemyAnimator.ResetTrigger(MazeAttack);
		UnLockLookDirection();
		AllowEnemyMovement();
		SelectNewAttack();
	}

	private void OnDestroy()
	{
		// Hides the HUD elements whenever the object is destroyed, whether or not the boss died.
		GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath();
		HUDManager.Instance.DisableBossHealthBarAndName();
	}

	public void UpdateBossHealthBar(float currentHealth)
	{
		HUDManager.Instance.SetBossHealth(currentHealth);
	}

	protected override void OnDeath()
	{
		PlaylistManager.Instance.PlayMinibossStingerDLC();
		HeroStatistics.Instance.RegisterDoubleWeaponSkeletonDeath();
		HUDManager.Instance.DisableBossHealthBar();
		base.OnDeath();
	}

	public override void AttackHit(GameObject other)
	{
		if (other.CompareTag("Player"))
		{
			if (!HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject) && !HeroMerchant.Instance.heroMerchantStats.isDead && enemy.enemyStats.isAlive)
			{
				// Sword hits deal Normal damage and Maze hits deal Magic damage. Projectile hits
				// are forwarded here as well, so their damage type follows currentAttack at the
				// moment of impact.
				HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, currentAttack == AttackType.Sword ? HeroMerchant.DamageType.Normal : HeroMerchant.DamageType.Magic,
					enemy);
				if (effectOnAttack)
				{
					MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
				}
			}
		}
	}
	
	/// <summary>
	/// Uses the same checks as AttackHit but always deals Normal damage.
	/// </summary>
	public void DoFeetDamage(GameObject other)
	{
		if (other.CompareTag("Player"))
		{
			if (!HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject) && !HeroMerchant.Instance.heroMerchantStats.isDead && enemy.enemyStats.isAlive)
			{
				HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal,
					enemy);
				if (effectOnAttack)
				{
					MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
				}
			}
		}
	}

	/// <summary>
	/// Projectiles that are in flight. DestroyProjectiles drains this list, and each projectile
	/// removes itself through ProjectileDestroyed.
	/// </summary>
	private List<DoubleWeaponSkeletonProjectile> _projectilesShot = new List<DoubleWeaponSkeletonProjectile>();

	public void SpawnRangeAttack()
	{
		// Takes a pooled projectile root and re-parents it to the room. It is placed at the boss,
		// with the boss's scale and no rotation.
		var shootedProjectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);
		shootedProjectile.transform.SetParent(enemy.enemyRoom.transform);
		shootedProjectile.transform.position= transform.position;
		shootedProjectile.transform.rotation = Quaternion.identity;
		shootedProjectile.transform.localScale = transform.localScale;
			
		var doubleWeaponSkeletonProjectile = shootedProjectile.GetComponentInChildren<DoubleWeaponSkeletonProjectile>();
		// The projectile gives its root object back to the pool through this callback.
		doubleWeaponSkeletonProjectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
		// Direction and target come from StoreRangeAttackPosition, which has to run first.
		// Otherwise the values from the previous shot are used.
		doubleWeaponSkeletonProjectile.projectileDirection = storedDirection;
		doubleWeaponSkeletonProjectile.projectileOwner = gameObject;
		_projectilesShot.Add(doubleWeaponSkeletonProjectile);
		doubleWeaponSkeletonProjectile.StartMove(storedPosition);

		DoWeakVibrationAndScreenShake();
	}

	public void StoreRangeAttackPosition()
	{
		storedDirection = GetDirection();
		// Aims 500 units past the boss along the line to the hero, so the shot flies beyond the
		// hero. For example, boss (0,0) and hero (10,0) give (500,0).
		storedPosition = ((HeroMerchant.Instance.transform.position - transform.position).normalized * 500) + transform.position;
	}

	private HeroMerchantController.EightDirection GetDirection()
	{
		// Splits the angle into eight 45-degree sectors centred on multiples of 45, and both ends
		// of the range map to Right. For example, 100 falls in [67.5,112.5) and gives Back.
		var angle = Extensions.GetAngleFromVector(-Vector3.right, HeroMerchant.Instance.transform.position - transform.position);
		if (angle < 22.5f)
		{
			return HeroMerchantController.EightDirection.Right;
		}
		else if (angle < 67.5f)
		{
			return HeroMerchantController.EightDirection.RightUp;
		}
		else if (angle < 112.5f)
		{
			return HeroMerchantController.EightDirection.Back;
		}
		else if (angle < 157.5f)
		{
			return HeroMerchantController.EightDirection.LeftUp;
		}
		else if (angle < 202.5f)
		{
			return HeroMerchantController.EightDirection.Left;
		}
		else if (angle < 247.5f)
		{
			return HeroMerchantController.EightDirection.LeftDown;
		}
		else if (angle < 292.5f)
		{
			return HeroMerchantController.EightDirection.Front;
		}
		else if (angle < 337.5f)
		{
			return HeroMerchantController.EightDirection.RightDown;
		}
		else
		{
			return HeroMerchantController.EightDirection.Right;	
		}
	}

	public void ProjectileDestroyed(DoubleWeaponSkeletonProjectile projectile)
	{
		_projectilesShot.Remove(projectile);
	}

	public void DestroyProjectiles()
	{
		// Backwards, as DestroyNow removes each projectile from the list.
		for (var i = _projectilesShot.Count - 1; i >= 0; i--)
		{
			// Skips entries whose object Unity has already destroyed.
			if (_projectilesShot[i])
			{
				_projectilesShot[i].DestroyNow();
			}
		}
		// Empties the list in case some entries were skipped.
		_projectilesShot.Clear();
	}

	public void PlayMazeParticles()
	{
		if (mazeParticles)
		{
			mazeParticles.Play();
		}
	}

	public void PlayFeetParticles()
	{
		if (feetParticles)
		{
			feetParticles.Play();
		}
		DoWeakVibrationAndScreenShake();
		
		// Stops the boss as the feet effect plays.
		StopEnemy();
	}

	public void ResetRangeAttackTimer()
	{
		// Draws a new countdown between the configured minimum and maximum.
		currentTimerRangeAttack = UnityEngine.Random.Range(timeBetweenRangeAttacksMin, timeBetweenRangeAttacksMax);
	}
	
	public void DoStrongVibrationAndScreenShake()
	{
		CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultStrongtAttackScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized * 2, 5);
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultStrongEnemyVibrationIntensity"), Constants.GetFloat("defaultStrongEnemyVibrationDuration"));
	}
	
	public void DoWeakVibrationAndScreenShake()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyWeakVibrationIntensity"), Constants.GetFloat("defaultEnemyWeakVibrationDuration"));
	}

	public enum AttackType
	{
		Sword,
		Maze,
	}
}
