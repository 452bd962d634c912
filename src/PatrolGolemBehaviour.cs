/*
 * Drives a golem that patrols a room one tile at a time and fires energy beams. It keeps its
 * heading until the next tile is blocked, then tries the following entries of posibleMoves in
 * order. Direction bools on the animator show a step in progress; ChooseAndApplyAction issues a
 * new step through MakeMove only when none is set. Every step is counted: a close player triggers
 * a front beam that sweeps 90 degrees, and otherwise a count above startBeamAttackSteps raises the
 * lateral beam set on the axis across its path. The lateral beams stay up until the count passes
 * endBeamAttackSteps again. During a lateral attack, a blocked tile makes the golem reverse
 * instead of turn, so the same beam set stays in use.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class PatrolGolemBehaviour : EnemyBehaviour {
	[Header("PatrolGolemBehaviour")]
	public float attackPlayerDistance;
	[Header("Lateral beam set")]
	public BeamSet upDownSet;
	public BeamSet leftRightSet;
	[Header("Front beam set")]
	public EnergyBeam frontBeam;

	/// <summary>
	/// Order matters: indexes 1 and 2 are the horizontal steps read by GetBeamSet, and 3 minus an
	/// index gives its opposite (0 and 3, 1 and 2).
	/// </summary>
	List<Vector2> posibleMoves = new List<Vector2>() { Vector2.up, Vector2.right, -Vector2.right, -Vector2.up };
	int currentDirectionIndex;
	float tileSize;

	int startBeamAttackSteps = 6, endBeamAttackSteps = 6;
	int numberOfSteps;
	bool isLateralBeamAttack;

	void Start() {
		MakeMove();
	}

	public override void Init() {
		// tileSize must be set before MakeMove runs below.
		tileSize = Constants.GetFloat("tileSize");
		base.Init();

		MakeMove();
		DisableAllBeams();
		SetEnemyMass(9999); //Making it unpushable, but it will still be pushable by dashes and heavy attacks
	}

	public override void ChooseAndApplyAction() {
		var currentlyMoving = 	enemyAnimator.GetBool("DirectionRight") ||
		enemyAnimator.GetBool("DirectionLeft") ||
		enemyAnimator.GetBool("DirectionUp") ||
		enemyAnimator.GetBool("DirectionDown");
		if (!currentlyMoving) {
			MakeMove();
		}
	}
	
	//=================================================================================
	//======================== Movement & attacks-related functionality ===============
	//=================================================================================

	public void MakeMove() {
		// In a boss room the raw position is used; elsewhere the position is snapped to its tile
		// centre in world space.
		var currentTile = enemy.enemyRoom is DungeonBossRoom ? (Vector2) transform.position :
			enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(transform.position)) + (Vector2) enemy.enemyRoom.transform
				.position;
		Vector2 inspectedPosition = currentTile + posibleMoves[currentDirectionIndex] * tileSize;
		var mask = 1 << LayerMask.NameToLayer("EnemyBoundary") | 1 << LayerMask.NameToLayer("SunkenObstacle") | 1 << LayerMask.NameToLayer("RisenObstacle") | 1 << LayerMask.NameToLayer("LevelBoundary");
		
		// A box half a tile wide, centred on the next tile, is blocked by any boundary or obstacle
		// collider.
		Collider2D col = Physics2D.OverlapBox(inspectedPosition, Vector2.one * tileSize * 0.5f, 0f, mask); 
		int casts = 0;
		if (!isLateralBeamAttack) {
			// Makes at most four more checks: from index i it tries i+1, i+2, i+3 and then i
			// again, and if all are blocked no move is made.
			while (col != null && casts < 4) {
				currentDirectionIndex = (currentDirectionIndex + 1) % posibleMoves.Count;
				inspectedPosition = currentTile + posibleMoves[currentDirectionIndex] * tileSize;
				col = Physics2D.OverlapBox(inspectedPosition, Vector2.one * tileSize * 0.5f,0f, mask);
				casts++;
			}
		}
		else if (col != null) {
			// Reverses along the same axis without checking the reverse tile, which keeps
			// GetBeamSet returning the set that was started.
			currentDirectionIndex = posibleMoves.Count - 1 - currentDirectionIndex;
			col = null;
		}

		if (col == null) {
			LookToDirection(posibleMoves[currentDirectionIndex]);
			CheckAttacksOnStep();
		}
		else {
			// No direction bool is set, so the next ChooseAndApplyAction tries again.
			Debug.LogError("Could not move, patrol golem");
		}
	}

	void CheckAttacksOnStep() {
		numberOfSteps++;
		if (enemyState != EnemyState.Attacking) {
			// A close player takes priority over the step count, and starting a front attack
			// resets the count.
			if (Vector3.Distance(heroMerchantTransform.position, transform.position) < attackPlayerDistance) {
				StartFrontAttack();
				numberOfSteps = 0;
			}
			else if (numberOfSteps > startBeamAttackSteps) {
				numberOfSteps = 0;
				StartLateralAttack();
			}
		}
		else if (isLateralBeamAttack && numberOfSteps > endBeamAttackSteps) {
			numberOfSteps = 0;
			EndLateralAttack();
		}
	}

	void LookToDirection(Vector3 position) {
		// The larger axis picks the facing, and a tie goes vertical.
		bool horizontalMovement = Mathf.Abs(position.x) > Mathf.Abs(position.y);
		float signDirection = Mathf.Sign(horizontalMovement ? position.x : position.y);

		if (horizontalMovement) {
			if (signDirection > 0) {
				enemyAnimator.SetBool("DirectionRight", true);
				enemyAnimator.SetBool("DirectionLeft", false);
				enemyAnimator.SetBool("DirectionUp", false);
				enemyAnimator.SetBool("DirectionDown", false);
			}
			else {
				enemyAnimator.SetBool("DirectionRight", false);
				enemyAnimator.SetBool("DirectionLeft", true);
				enemyAnimator.SetBool("DirectionUp", false);
				enemyAnimator.SetBool("DirectionDown", false);
			}
		}
		else {
			if (signDirection > 0) {
				enemyAnimator.SetBool("DirectionRight", false);
				enemyAnimator.SetBool("DirectionLeft", false);
				enemyAnimator.SetBool("DirectionUp", true);
				enemyAnimator.SetBool("DirectionDown", false);

			}
			else {
				enemyAnimator.SetBool("DirectionRight", false);
				enemyAnimator.SetBool("DirectionLeft", false);
				enemyAnimator.SetBool("DirectionUp", false);
				enemyAnimator.SetBool("DirectionDown", true);
			}
		}
	}

	void StartLateralAttack() {
		isLateralBeamAttack = true;
		enemyState = EnemyState.Attacking;
		enemyAnimator.SetTrigger("LateralAttack"); //Call from animator "StartBeamAttack" at two beats from the end of the animation
		// The set is picked from the heading at this moment; EndLateralAttack reads it again later
		// and gets the same set, because lateral reversals stay on one axis.
		foreach (var beam in GetBeamSet().beams) {
			beam.StartBeamAttack();
		}
		HeroMerchant.Instance.heroMerchantController.StartVibration(Constants.GetFloat("defaultStrongEnemyVibrationIntensity"), Constants.GetFloat("defaultStrongEnemyVibrationIntensity"));
	}

	void EndLateralAttack() {
		HeroMerchant.Instance.heroMerchantController.StopVibration();
		foreach (var beam in GetBeamSet().beams) {
			beam.EndBeamAttack();
		}

		isLateralBeamAttack = false;
		enemyState = EnemyState.PursuingPlayer;
		enemyAnimator.SetTrigger("LateralAttackEnd");
	}

	BeamSet GetBeamSet() {
		// Indexes 1 and 2 are right and left, so a horizontal patrol fires up and down, and a
		// vertical one fires left and right.
		if (currentDirectionIndex == 1 || currentDirectionIndex == 2) {
			return upDownSet;
		}

		return leftRightSet;
	}

	void StartFrontAttack() {
		isLateralBeamAttack = false;
		enemyState = EnemyState.Attacking;
		enemyAnimator.SetTrigger("FrontAttack"); //Call from animator "StartBeamAttack" at one beat from the end of the animation
		int angleLeave = 0, angleTurn = 0;
		frontBeam.StartBeamAttack();
		Vector3 humanDirection = (heroMerchantTransform.position - transform.position).normalized;
		// The sweep always spans 90 degrees and is centred on the player's main direction. For a
		// player to the right it goes from 405 (45) to 315 (-45) degrees; for one above, from 135
		// to 45.
		if (Mathf.Abs(humanDirection.x) > Mathf.Abs(humanDirection.y)) {
			if (humanDirection.x > 0) {
				angleLeave = 360 + 45;
				angleTurn = 270 + 45;
			}
			else {
				angleLeave = 90 + 45;
				angleTurn = 180 + 45;
			}
		}
		else {
			if (humanDirection.y > 0) {
				angleLeave = 135;
				angleTurn = 45;
			}
			else {
				angleLeave = 135 + 180;
				angleTurn = 45 + 180;
			}
		}

		frontBeam.angle = angleLeave;
		// Places the beam end one unit out along the starting angle and forces it, so the sweep
		// begins from there and not from the beam's last angle.
		frontBeam.mesh.End.position = frontBeam.mesh.Begin.position + (Extensions.GetVectorFromAngle(angleLeave) * 1);
		frontBeam.mesh.endEffectContainer.transform.position = frontBeam.mesh.End.transform.position;
		frontBeam.mesh.ForceEndPosition();

		// Kills any earlier sweep targeted at this golem, so only one sweep drives frontBeam.angle
		// at a time.
		this.DOKill();
		// Turns the beam angle to angleTurn over 0.4 seconds with an OutQuad ease; the tween is
		// tagged with this golem so DOKill can stop it.
		DOTween.To(() => frontBeam.angle, f => { frontBeam.angle = f; }, angleTurn, 0.4f).SetDelay(0.3f).SetEase(Ease.OutQuad).SetDelay(0.4f).SetUpdate(false).SetTarget(this);
	}

	public void DisableFrontAttack() {
		frontBeam.EndBeamAttack();
	}

	public void EndFrontAttack() {
		isLateralBeamAttack = false;
		enemyState = EnemyState.PursuingPlayer;
		// Patrolling resumes right away with the next step.
		MakeMove();
	}

	/// <summary>
	/// Each lateral beam is hidden: its end effect is scaled to zero, its mesh disabled and its
	/// collider points emptied, so no hit area from a previous attack remains.
	/// </summary>
	void DisableAllBeams() {
		foreach (var beam in upDownSet.beams) {
			beam.endEffectContainer.localScale = Vector3.zero;
			beam.mesh.Disable();
			beam.EndBeamAttack();
			beam.mesh.polygonCollider.points = new Vector2[0];
		}

		foreach (var beam in leftRightSet.beams) {
			beam.endEffectContainer.localScale = Vector3.zero;
			beam.mesh.Disable();
			beam.EndBeamAttack();
			beam.mesh.polygonCollider.points = new Vector2[0];
		}

		frontBeam.EndBeamAttack();
	}

	public override void OnCancelConfusedEffect() {
		// Snaps to the tile centre and steps again unless a front attack is under way; a lateral
		// attack carries on patrolling.
		if (enemyState != EnemyState.Attacking || isLateralBeamAttack) {
			Vector2 currentTile = enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(transform.position)) + (Vector2) enemy.enemyRoom.transform.position;
			transform.position = currentTile;
			MakeMove();
		}

		base.OnCancelConfusedEffect();
	}


	public override void EnemyRoom_OnRoomEnter() {
		base.EnemyRoom_OnRoomEnter();
		// Entering the room clears beams, attack state and the step count before snapping to the
		// tile grid, so patrol always restarts from a tile centre.
		DisableAllBeams();
		isLateralBeamAttack = false;
		enemyState = EnemyState.PursuingPlayer;
		numberOfSteps = 0;

		Vector2 currentTile = enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(transform.position)) + (Vector2) enemy.enemyRoom.transform.position;
		transform.position = currentTile;
		MakeMove();
	}


	protected override void OnDeath() {
		base.OnDeath();
		HeroStatistics.Instance.RegisterPatrolGolemsDeath();
	}
	
	public override void AttackHit(Collision2D other) {
	}
}
