/*
 * Drives a boss that alternates between a run of hops and an attack that spawns elementals,
 * starting one action at a time. Each hop moves moveDistance along one of four axes and never uses
 * the one direction avoided for the current cycle. Hops are kept inside the room bounds, shrunk by
 * the spawn radius, and tweened in step with the move animation. After fireAfterMoves hops, the
 * attack animation's Shoot event pulls elementals from a pool up to a cap. Spawned elementals are
 * tracked in a list that loses each one when it reports its death and is emptied when the player
 * leaves the room or the golem dies.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class MotherGolemBehaviour : EnemyBehaviour {
	[Header("Mother Golem")]
	public GameObject elementalPrefab;

	/// <summary>
	/// RandomMove shuffles this list in place on every hop, so its order carries over from one call
	/// to the next.
	/// </summary>
	List<Vector3> posibleMoves = new List<Vector3>() { Vector3.right, Vector3.up, -Vector3.right, -Vector3.up };

	List<MotherGolemElementalBehaviour> elementals;
	bool isMoving = true;

	/// <summary>
	/// Counts hops since the last attack and is reset by EndAttack. A value of 0 marks the first
	/// hop of a cycle, which picks the avoided direction and plays MoveBegin.
	/// </summary>
	int timesMoved;
	int fireAfterMoves = 5;
	float distanceToRunAway = 40;
	float moveDistance = 40;
	/// <summary>
	/// The bounds lose half of this on each side; for example, a room at (0,0) sized 400x300
	/// becomes a rect at (35,35) sized 330x230.
	/// </summary>
	float circleSpawnRadius = 70;
	int enemiesToSpawn = 3;
	int maxEnemiesToSpawn = 6;
	/// <summary>
	/// Pool key built from this enemy's name and the prefab name, so Init fills the same pool that
	/// SpawnElemental draws from.
	/// </summary>
	string spawnedEnemyPooledName {
		get {
			return enemy.name + "_" + elementalPrefab.name;
		}
	}

	public override void Init() {
		elementals = new List<MotherGolemElementalBehaviour>();
		canMove = true;
		isMoving = false;
		timesMoved = 0;
		SetEnemyMass(9999); //Making it unpushable, but it will still be pushable by dashes and heavy attacks
		base.Init();
		// Leaving the room kills every tracked elemental.
		enemy.enemyRoom.OnRoomExit += DeleteAllSpawnedEnemies;

		// Prefills the pool with six objects, matching maxEnemiesToSpawn.
		DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(spawnedEnemyPooledName, elementalPrefab, 6);
	}

	public void OnEnable() {
		canMove = true;
		isMoving = false;
		timesMoved = 0;
	}

	/// <summary>
	/// isMoving is set before acting and cleared by animator events (FinishMove, EndAttack), or at
	/// once by a move with no valid direction, so no new action starts mid-animation.
	/// </summary>
	public override void ChooseAndApplyAction() {
		if (canMove && !isMoving) {
			isMoving = true;
			// With fireAfterMoves at 5, calls made while timesMoved is 0 to 4 hop, and the call
			// after the fifth hop attacks.
			if (timesMoved >= fireAfterMoves) {
				StartAttack();
			}
			else {
				MoveEnemy();
			}
		}
	}

	public override void MoveEnemy() {
		// Bounds are computed once, on the first hop; a height of 0 means they are not set yet.
		if (bounds.height == 0) {
			bounds = enemy.enemyRoom.GetRoomBounds();
			bounds.position += Vector2.one * 0.5f * circleSpawnRadius;
			bounds.size -= Vector2.one * circleSpawnRadius;
		}

		if (Vector3.Distance(transform.position, heroMerchantTransform.position) < distanceToRunAway) {
			RunAwayMove();
		}
		else {
			RandomMove();
		}

		// The count rises even when no direction was free, so a boxed-in golem still reaches its
		// attack.
		timesMoved++;
	}

	void RunAwayMove() {
		RandomMove();
	}

	/// <summary>
	/// Holds a unit direction taken from posibleMoves, not an index.
	/// </summary>
	Vector3 positionToAvoidIndex;
	Rect bounds;

	/// <summary>
	/// Takes the first shuffled direction that is not the avoided one and whose raycast is clear.
	/// The target is then clamped into the bounds, so a hop can come out shorter than moveDistance.
	/// </summary>
	void RandomMove() {
		if (timesMoved == 0) {
			positionToAvoidIndex = posibleMoves[Random.Range(0, posibleMoves.Count)];
		}

		posibleMoves.Shuffle();
		Vector3 moveToMake = transform.position;
		for (int i = 0; i < posibleMoves.Count; i++) {
			if (posibleMoves[i] != positionToAvoidIndex && PointIsValid(transform.position + posibleMoves[i] * moveDistance)) {
				moveToMake = (transform.position + posibleMoves[i] * moveDistance);
				moveToMake = new Vector3(Mathf.Clamp(moveToMake.x, bounds.x, bounds.x + bounds.width), Mathf.Clamp(moveToMake.y, bounds.y, bounds.y + bounds.height));
				break;
			}
		}

		// If no direction is valid the golem stays put and no trigger is set, so isMoving is
		// cleared here to let the next action start.
		if (moveToMake != transform.position) {
			LookToPosition(moveToMake - transform.position);
			// MoveBegin plays on the first hop and Move on later ones. MoveEnd is also set on the
			// last hop before the attack, when timesMoved is 4 with fireAfterMoves at 5.
			if (timesMoved == 0) {
				enemyAnimator.SetTrigger("MoveBegin");
			}
			else {
				enemyAnimator.SetTrigger("Move");
			}

			if (timesMoved == fireAfterMoves - 1) {
				enemyAnimator.SetTrigger("MoveEnd");
			}

			// Setting no trigger here would leave FinishMove uncalled, which is why the no-move
			// case below clears isMoving by hand.
			transform.DOMove(moveToMake, .56f).SetEase(Ease.InQuad).SetUpdate(false); //Timed with "move" animation
		}
		else {
			isMoving = false;
		}
	}

	bool PointIsValid(Vector2 position) {
		// Any hit on a boundary or obstacle layer within moveDistance of the current position, in
		// the point's direction, rejects that direction.
		var mask = 1 << LayerMask.NameToLayer("LevelBoundary") | 1 << LayerMask.NameToLayer("EnemyBoundary") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("SunkenObstacle");
		return Physics2D.Raycast(transform.position, position - (Vector2) transform.position, moveDistance, mask).collider == null;
	}

	public void FinishMove() { //This is triggered by the animator
		// Clears every move trigger so that one set but not yet used does not replay a hop later.
		enemyAnimator.ResetTrigger("Move");
		enemyAnimator.ResetTrigger("MoveBegin");
		enemyAnimator.ResetTrigger("MoveEnd");
		isMoving = false;
	}

	void LookToPosition(Vector3 position) {
		// The larger axis picks the facing, and a tie goes vertical; exactly one of the four
		// direction bools is left true.
		bool horizontalMovement = Mathf.Abs(position.x) > Mathf.Abs(position.y);
		float signDirection = Mathf.Sign(horizontalMovement ? position.x : position.y);
		if (horizontalMovement) {
			if (signDirection > 0) {
				enemyAnimator.SetBool("DirectionLeft", false);
				enemyAnimator.SetBool("DirectionUp", false);
				enemyAnimator.SetBool("DirectionDown", false);
				enemyAnimator.SetBool("DirectionRight", true);
			}
			else {
				enemyAnimator.SetBool("DirectionRight", false);
				enemyAnimator.SetBool("DirectionUp", false);
				enemyAnimator.SetBool("DirectionDown", false);
				enemyAnimator.SetBool("DirectionLeft", true);
			}
		}
		else {
			if (signDirection > 0) {
				enemyAnimator.SetBool("DirectionRight", false);
				enemyAnimator.SetBool("DirectionLeft", false);
				enemyAnimator.SetBool("DirectionDown", false);
				enemyAnimator.SetBool("DirectionUp", true);
			}
			else {
				enemyAnimator.SetBool("DirectionRight", false);
				enemyAnimator.SetBool("DirectionLeft", false);
				enemyAnimator.SetBool("DirectionUp", false);
				enemyAnimator.SetBool("DirectionDown", true);
			}
		}

	}

	void StartAttack() {
		// At the cap of six, no attack animation plays, and EndAttack runs at once so the next
		// cycle of hops begins.
		if (maxEnemiesToSpawn - elementals.Count > 0) {
			enemyAnimator.SetTrigger("Attack");
		}
		else {
			EndAttack();
		}
	}

	public void Shoot() { //This is called by the animator
		// Spawns enemiesToSpawn unless that would pass the cap; with 5 alive, Min(3, 1) gives 1.
		var createableEnemmies = Mathf.Min(enemiesToSpawn, maxEnemiesToSpawn - elementals.Count);
		for (int i = 0; i < createableEnemmies; i++) {
			SpawnElemental();
		}
	}

	public void EndAttack() { //This is triggered by the animator
		enemyAnimator.ResetTrigger("Attack");
		timesMoved = 0;
		isMoving = false;
	}

	void DeleteAllSpawnedEnemies() {
		// Iterates over a copy because each Die calls OnSpawnedElementalDeath, which removes that
		// elemental from the list during the loop.
		var elementalsCopy = new List<MotherGolemElementalBehaviour>(elementals);
		foreach (var elemental in elementalsCopy) {
			elemental.Die();
		}

		// Leaves the list empty even for elementals whose Die did not call back to this golem.
		elementals.Clear();
	}

	void SpawnElemental() {
		// The pooled object is placed at the golem and initialised. Its return callback is pointed
		// at the pool, so its Die recycles it rather than destroying it.
		GameObject spawnedEnemy = DungeonManager.Instance.poolManager.GetObject(spawnedEnemyPooledName);
		spawnedEnemy.transform.position = transform.position;
		spawnedEnemy.transform.rotation = Quaternion.identity;
		spawnedEnemy.transform.parent = DungeonManager.Instance.currentDungeonRoom.transform;
		spawnedEnemy.GetComponent<Enemy>().Init(elementalPrefab.name);
		var behaviour = spawnedEnemy.GetComponent<MotherGolemElementalBehaviour>();
		behaviour.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
		behaviour.SetParent(this);
		behaviour.enemy.enemyRoom = DungeonManager.Instance.currentDungeonRoom;
		behaviour.StartTargetingPlayer();
		elementals.Add(behaviour);
	}

	public void OnSpawnedElementalDeath(MotherGolemElementalBehaviour elemental) {
		elementals.Remove(elemental);
	}
	
	protected override void OnDeath() { 
		// Elementals are removed before the kill is recorded and the base death runs.
		DeleteAllSpawnedEnemies();
		HeroStatistics.Instance.RegisterMotherGolemsDeath();
		base.OnDeath();
	}

	public override void AttackHit(Collision2D other) {
	}
}
