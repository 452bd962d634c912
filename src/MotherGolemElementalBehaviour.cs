/*
 * Runs one golem-spawned minion: it hops to a random nearby spot, is born through animator events,
 * then repeatedly winds up and charges past the player. ChooseAndApplyAction starts a charge when
 * none is pending. The animator's MakeChargeAttack then tweens the minion along a line aimed near
 * the player, and EndCharge waits 1 to 5 seconds before EnableCharge allows the next charge. While
 * isCharging is still set, each action drifts the minion toward the player instead. Touching the
 * player, or a wall, shield or rock while charging, makes it crash, and one second later Die
 * unregisters it and hands it back through onShouldBeDestroyed.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class MotherGolemElementalBehaviour : EnemyBehaviour {
	[Header("Mother Golem Elemental")]
	public HeroMerchantController.Direction enemyDirection;
	bool isCharging;
	Vector3 chargePosition;
	float chargeDistance = 200;

	MotherGolemBehaviour parent;

	Rect bounds;

	Rigidbody2D body;
	Collider2D enemyCollider;

	public Action<GameObject> onShouldBeDestroyed;

	/// <summary>
	/// Adopts the golem's room, adds itself to that room's enemy list and moves under the room's
	/// transform.
	/// </summary>
	public void SetParent(MotherGolemBehaviour _parent) {
		parent = _parent;
		enemy.enemyRoom = parent.enemy.enemyRoom;
		enemy.enemyRoom.roomEnemies.Add(enemy);
		transform.parent = enemy.enemyRoom.transform;
	}

	public override void Init() {
		body = GetComponent<Rigidbody2D>();
		enemyCollider = gameObject.GetComponent<Collider2D>();
		base.Init();
		isCharging = false;
		canMove = false;

		// Lands within 60 units of its spawn point; when the jump finishes, the Born trigger
		// plays.
		MakeJump(Random.insideUnitCircle * 60 + (Vector2) transform.position, 50f, 1f, OnWakeUpFinished, Ease.Linear);
	}

	void OnWakeUpFinished() {
		enemyAnimator.SetTrigger("Born");
	}

	public void EnableMovemment() {
		// A random delay of 0 to 1.5 seconds keeps a batch of elementals from moving in unison.
		Invoke("InternalEnablemovemment", Random.Range(0f, 1.5f));
	}

	void InternalEnablemovemment() {
		canMove = true;
		isCharging = false;
		StartTargetingPlayer();
		enemyCollider.enabled = true;
	}

	public override void ChooseAndApplyAction() {
		if (canMove) {
			// isCharging stays true from the wind-up until EnableCharge, so between charges this
			// branch keeps the minion pursuing the player.
			if (!isCharging)
				StartChargeAttack();
			else if (isCharging) {
				MoveEnemy(); //--> Go towards player
			}
		}
	}

	public override void MoveEnemy() {
		//Moving slowly towards the player, pursuing him
		body.velocity = (heroMerchantTransform.position - transform.position).normalized * enemy.enemyStats.speed * 2f * .5f + (Vector3) (0.5f * body.velocity);
	}

	public void BornAnimation() { //Called by animator, enemy grows
		// The collider stays off while it grows; InternalEnablemovemment turns it back on.
		enemyCollider.enabled = false;
	}

	public override void AttackHit(GameObject other) {
		base.AttackHit(other);
		// && binds tighter than ||, so touching the player counts even when not charging, while
		// walls, shields and rocks count only during a charge.
		if (isCharging && (other.CompareTag("LevelBoundary") || other.CompareTag("Shield") || other.CompareTag("Rock")) || other.CompareTag("Player")) {
			if (other.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject)) {
				if (enemy.enemyStats.isAlive) {
					// Damage uses the parent golem's strength, not the elemental's own.
					HeroMerchant.Instance.DealDamageToPlayer(parent.enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
				}
				PushPlayerBackwards(attackPushBackwardsForce);
			}
			
			enemyAnimator.SetTrigger("Crash");
			canMove = false;
			body.velocity = Vector2.zero; //Clears the Vel
			// Cancelling first means repeated hits only push Die back, so it runs once, one second
			// after the last hit.
			CancelInvoke("Die");
			Invoke("Die", 1f);
		}
	}

	public void Die() {
		if (enemy != null) {
			if (parent != null) {
				parent.OnSpawnedElementalDeath(this);
			}

			if (enemy.enemyRoom != null) {
				enemy.enemyRoom.roomEnemies.Remove(enemy);
				enemy.enemyStats.Die();
			}
		
			if (onShouldBeDestroyed != null) {
				// A pooled elemental goes back to the pool; one with no callback is destroyed.
				onShouldBeDestroyed(gameObject);
			}
			else {
				Destroy(gameObject);
			}
		}
	}


	void StartChargeAttack() {
		isCharging = true;
		// Room bounds are read once and used to clamp every charge target.
		if (bounds.height == 0) {
			bounds = enemy.enemyRoom.GetRoomBounds();
		}

		enemyAnimator.SetTrigger("Attack");
	}

	public void MakeChargeAttack() { //Triggered by animator during the charging wind up
		enemyCollider.enabled = false;
		body.velocity = Vector3.zero;
		var angleDeviation = 20;
		chargePosition = transform.position;
		Vector3 humanDirection = (heroMerchantTransform.position - transform.position).normalized;
		// The int overload of Random.Range excludes its upper bound, so the aim is off by a whole
		// number of degrees from -20 to 20, then rotated with the standard 2D formula.
		float angle = Random.Range(-angleDeviation, angleDeviation + 1) * Mathf.Deg2Rad;
		float rotatedX = humanDirection.x * Mathf.Cos(angle) - humanDirection.y * Mathf.Sin(angle);
		humanDirection.y = humanDirection.x * Mathf.Sin(angle) + humanDirection.y * Mathf.Cos(angle);
		humanDirection.x = rotatedX;

		chargePosition += (humanDirection * chargeDistance);
		// The target lies 200 units along that direction, pulled back inside the room bounds.
		chargePosition = new Vector3(Mathf.Clamp(chargePosition.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(chargePosition.y, bounds.y, bounds.y + bounds.height));

		transform.localRotation = Quaternion.Euler(0, 0, Extensions.GetAngleFromVector(Vector3.right, chargePosition - transform.position));
		// The duration is distance divided by 200, so a full unclamped charge lasts 1 second and a
		// clamped one is shorter.
		var movement = transform.DOMove(chargePosition, (chargePosition - transform.position).magnitude / (float) 200, true).SetUpdate(false);
		movement.SetEase(Ease.InOutQuad);
		movement.OnComplete(EndCharge);
		MasterAudio.PlaySound("desert_dungeon_magician_puppet_move");
	}

	void EndCharge() {
		enemyCollider.enabled = true;
		transform.localRotation = Quaternion.identity;
		// A random 1 to 5 second cooldown before another charge can start.
		Invoke("EnableCharge", Random.Range(1f, 5f));
		enemyAnimator.SetTrigger("EndAttack");
	}

	void EnableCharge() {
		isCharging = false;
	}
}
