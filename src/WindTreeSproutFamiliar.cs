/*
 * Drives a familiar that follows Will and, when it sees an enemy and is off cooldown, stops, turns
 * toward that enemy and starts an attack animation. Decide, FollowWill and Attack are states that
 * hand over to each other through SetState. Attack clears the state, so nothing runs until
 * OnFinishedShooting picks the next one. ShootToEnemy stores the facing under SHOOT_DIRECTION_KEY,
 * and ShootProjectile reads it back to launch a pooled projectile. The pool has to be created by
 * OnChangeToDungeonArea before the first shot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WindTreeSproutFamiliar : FamiliarBase
{
// PUBLIC MEMBERS

	[Header("(Specific) Projectile")]
	public GameObject projectilePrefab;
	public float spawnOffset = 2.0f;

	// PROTECTED STATIC MEMBERS

	protected const string SHOOT_DIRECTION_KEY = "shootDirection";

	// PRIVATE PROPERTIES

	private string projectilePooledName => "WindTreeSproutFamiliar_" + projectilePrefab.name;
	
// MONOBEHAVIOUR METHODS

	protected override void Update()
	{
		base.Update();
	}

// PUBLIC METHODS

	public override void OnChangeToDungeonArea()
	{
		base.OnChangeToDungeonArea();
		// The pool key is "WindTreeSproutFamiliar_" plus the prefab name, so a prefab named "Leaf"
		// uses "WindTreeSproutFamiliar_Leaf". ShootProjectile fetches from that same key, so this
		// must run before any shot.
		DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 10);
	}

	public override void OnAmuletSpawn()
	{
		// Without a dungeon manager no pool is prepared here, so one is only set up on a later
		// dungeon-area change.
		if (DungeonManager.Instance != null)
		{
			OnChangeToDungeonArea();
		}
	}

	protected override void Decide(float delta)
	{
		if(ShouldAttack())
		{
			SetState(Attack);
		}
		else
		{
			SetState(FollowWill);
		}
	}

	protected override void FollowWill(float delta)
	{
		if(ShouldAttack())
		{
			SetState(Attack);
		}
		else
		{
			// If Will's destination is reachable, the familiar walks there. Otherwise it teleports
			// in front of Will when Will's spot is walkable, or stands still.
			if(CheckIfWillDestinationIsReachable())
			{
				SetStoppingDistance(stoppingDistance_followWill);
				SetMaxSpeed(followWillSpeed);
				MoveFollowWill();
			}
			else
			{
				if(CheckIfWillPositionIsWalkable())
				{
					FamiliarMovement.StopMoving();
					TeleportInFrontOfWill();
					// Returning early skips the walking-direction and Walk animator updates for
					// this frame.
					return;
				}
				else
				{
					FamiliarMovement.StopMoving();
				}
			}
			SetWalkingDirection();
			animator.SetBool("Walk", FamiliarMovement.IsMoving());
		}
	}
	
	protected override void Attack(float delta)
	{
		if (ShouldFollowWill())
		{
			SetState(FollowWill);
		}
		else
		{
			Enemy enemy = GetPreferredEnemy();
			if (enemy != null)
			{
				FamiliarMovement.StopMoving();
				SetData(ATTACK_COOLDOWN_KEY, attackCooldown);
				ShootToEnemy(enemy);
				// With the state null, no state runs until OnFinishedShooting chooses one.
				SetState(null);
			}
		}
	}
	
	protected override bool ShouldAttack()
	{
		// ShouldFollowWill is the exact negation of this. Both call GetPreferredEnemy, which can
		// pick a new random target and rewrites TARGET_KEY on every call.
		return GetPreferredEnemy() != null && !IsCooldown();
	}

	protected override bool ShouldFollowWill()
	{
		return GetPreferredEnemy() == null || IsCooldown();
	}
	
	protected override Enemy GetPreferredEnemy()
	{
		List<Enemy> enemies = GetEnemiesOnSight();
		Enemy preferredEnemy = GetTargetedEnemy();
		// The current target is kept only if it is in sight and is not a boss. Otherwise a random
		// non-boss is chosen, falling back to any enemy when the filtered pick is null. For
		// example, with [boss, slime] in sight and the boss targeted, the slime is picked; with
		// only [boss] in sight, the fallback picks the boss.
		if(!enemies.Contains(preferredEnemy) || (preferredEnemy != null && preferredEnemy.IsBoss()))
		{
			if(enemies.Count > 0)
			{
				preferredEnemy = enemies.GetRandom((enemy =>
				{
					return enemy != null && !enemy.IsBoss();
				}));
				if(preferredEnemy == null)
				{
					preferredEnemy = enemies.GetRandom();
				}
			}
			else
			{
				preferredEnemy = null;
			}
		}
		// This is written on every call, including null when nothing is in sight.
		SetData(TARGET_KEY, preferredEnemy);
		return preferredEnemy;
	}

// PRIVATE METHODS
	
	private void SetWalkingDirection()
	{
		// Direction codes are 0 up, 1 right, 2 down and 3 left. When |x| equals |y|, the Y axis
		// wins.
		if (FamiliarMovement.IsMoving())
		{
			Vector2 movementDirection = FamiliarMovement.GetMovementDirection();
			// On the X axis
			if (Mathf.Abs(movementDirection.x) > Mathf.Abs(movementDirection.y))
			{
				// On the right
				if (movementDirection.x > 0)
				{
					animator.SetInteger("Direction", 1);
				}
				// On the left
				else
				{
					animator.SetInteger("Direction", 3);
				}
			}
			// On the Y axis
			else
			{
				// On the top
				if (movementDirection.y > 0)
				{
					animator.SetInteger("Direction", 0);
				}
				// On the bottom
				else
				{
					animator.SetInteger("Direction", 2);
				}
			}
			// The blend is code/3, so left (3) gives 1.0 and right (1) gives about 0.333.
			animator.SetFloat("DirectionBlend", animator.GetInteger("Direction") / 3f);
		}
	}

	private void ShootToEnemy(Enemy enemy)
	{
		Debug.Log("ShootToEnemy - enemy.name: " + enemy.name + " - enemy.gameObject.name: " + enemy.gameObject.name + " - (id: " + enemy.gameObject.GetInstanceID() + ")");
		HeroMerchantController.Direction shootDirection;
		int shootingDirection = 0;
		float enemyDirectionX = enemy.GetEnemyDamageablePosition().x;
		float enemyDirectionY = enemy.GetEnemyDamageablePosition().y;
		float thisDirectionX = transform.position.x;
		float thisDirectionY = transform.position.y;
		// This uses the same axis rule as SetWalkingDirection, measured to the enemy's damageable
		// position. An offset of (1, -4) has Y dominant and pointing down, so it gives Front with
		// code 2.
		if(Mathf.Abs(enemyDirectionX - thisDirectionX) > Mathf.Abs(enemyDirectionY - thisDirectionY))
		{
			if(enemyDirectionX > thisDirectionX)
			{
				shootDirection = HeroMerchantController.Direction.Right;
				shootingDirection = 1;
			}
			else
			{
				shootDirection = HeroMerchantController.Direction.Left;
				shootingDirection = 3;
			}
		}
		else
		{
			if(enemyDirectionY > thisDirectionY)
			{
				shootDirection = HeroMerchantController.Direction.Back;
				shootingDirection = 0;
			}
			else
			{
				shootDirection = HeroMerchantController.Direction.Front;
				shootingDirection = 2;
			}
		}
		SetData(SHOOT_DIRECTION_KEY, (shootDirection));
		Debug.Log("ShootToEnemy - shootingDirection: " + shootingDirection);
		Debug.Log("ShootToEnemy - shootDirection: " + shootDirection);
		
		animator.SetBool("Walk", false);
		animator.SetInteger("Direction", shootingDirection);
		// No projectile is spawned here; ShootProjectile does that separately.
		animator.SetTrigger("Attack");
	}

	public void ShootProjectile()
	{
		Enemy enemy = GetTargetedEnemy();
		// If no direction was stored, Front is used.
		HeroMerchantController.Direction shootDirection = GetData(SHOOT_DIRECTION_KEY, HeroMerchantController.Direction.Front);
		GameObject newProjectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);
		newProjectile.transform.SetParent(CurrentDungeonRoom.transform);
		// The projectile is placed spawnOffset units along the stored direction, so with the
		// default of 2 and Right it sits 2 units toward the right of the familiar.
		newProjectile.transform.position = transform.position + (Vector3)TranslateDirectionEnumToVector(shootDirection) * spawnOffset;
		newProjectile.transform.rotation = Quaternion.identity;
		newProjectile.transform.localScale = transform.localScale;
		WindTreeSproutFamiliarProjectile projectileScript = newProjectile.GetComponent<WindTreeSproutFamiliarProjectile>();
		// The projectile hands itself back to the pool through this callback instead of being
		// destroyed.
		projectileScript.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
		projectileScript.projectileDirection = shootDirection;
		projectileScript.projectileOwner = gameObject;
		// With no target the projectile keeps its initial heading.
		projectileScript.StartMove(enemy != null ? enemy.GetEnemyDamageableCollider().transform : null);
	}
	
	public void OnProjectileHitEnemy(Enemy enemy)
	{
		DealDamageToEnemy(enemy);
	}

	public void OnFinishedShooting()
	{
		// Following Will takes priority over attacking. Decide is only reached if neither check
		// holds.
		if (ShouldFollowWill())
		{
			SetState(FollowWill);
		}
		else if (ShouldAttack())
		{
			SetState(Attack);
		}
		else
		{
			SetState(Decide);
		}
	}
}
