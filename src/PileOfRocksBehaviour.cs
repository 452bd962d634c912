/*
 * Controls a rock-pile enemy that keeps within a distance band around the hero and throws its own
 * rocks one at a time. A timed loop runs StartAttack, then ShootRock, then IdleMove after
 * timeAttacking, then StartAttack again after timeMoving. While the enemy is in the PursuingPlayer
 * state, ChooseAndApplyAction steers it each frame. Once every rock has been thrown,
 * ResetBodyRocks sends the rocks back to randomly chosen anchor transforms and restarts the attack
 * after a second. ResetEnemy snaps rocks back to their anchors when the room is entered or left.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;

public class PileOfRocksBehaviour : EnemyBehaviour {
  Rigidbody2D enemyRigidbody;
  public float minimumDistance;
  public float maximumDistance;
  private bool inLimit;
  public float timeMoving;
  public float timeAttacking;

  Vector2 runOverDirection = Vector2.zero;

  public List<GameObject> bodyRocks = new();
  public List<Transform> parentsBodyRocks = new();
  /// <summary>
  /// clockwise is flipped by any collision and by entering a LevelBoundary trigger, so the orbit
  /// reverses after bumping into something.
  /// </summary>
  private bool clockwise = true;
  /// <summary>
  /// Holds the rocks still attached to the pile; ShootRock removes entries, and the reset methods
  /// refill it from bodyRocks.
  /// </summary>
  private List<GameObject> bodyRocksToShoot = new();

  public override void Init() {
    base.Init();
  }

  public override void StartTargetingPlayer() {
    enemyRigidbody = enemy.GetComponent<Rigidbody2D>();

    this.enemyState = EnemyState.Idle;
    if (bodyRocks.Count == 0) {
      foreach (GameObject item in bodyRocks) {
        bodyRocksToShoot.Add(item);
      }
    }
    CancelInvoke(nameof(StartAttack));
    // Any earlier pending attack is cancelled first, so only one StartAttack is queued.
    Invoke(nameof(StartAttack), 1f);
    base.StartTargetingPlayer();
  }

  private void ResetBodyRocks() {
    this.enemyState = EnemyState.Idle;
    bodyRocksToShoot = new();
    List<Transform> startParents = new();
    List<Transform> parentAssignationList = new();
    foreach (Transform parent in parentsBodyRocks) {
      parentAssignationList.Add(parent);
    }
    // Each rock needs its own anchor. This pass draws anchors without replacement into a random
    // order, and the next loop again draws without replacement, so no two rocks share one. It
    // requires at least as many anchors as rocks.
    for (int i = 0; i < parentsBodyRocks.Count; i++) {
      int parentIndex = UnityEngine.Random.Range(0, parentAssignationList.Count);
      parentIndex = Mathf.Clamp(parentIndex, 0, parentAssignationList.Count - 1);
      startParents.Add(parentAssignationList[parentIndex]);
      parentAssignationList.Remove(parentAssignationList[parentIndex]);
    }
    foreach (GameObject item in bodyRocks) {
      bodyRocksToShoot.Add(item);
      int parentIndex = UnityEngine.Random.Range(0, startParents.Count);
      parentIndex = Mathf.Clamp(parentIndex, 0, startParents.Count - 1);
      Transform newParent = startParents[parentIndex];
      item.transform.parent = newParent;
      startParents.Remove(newParent);
      item.GetComponent<PileOfRocksProjectile>().ReturnToPileOfRocks(newParent.position);
    }
    MasterAudio.StopAllOfSound("Pile_Gather");
    MasterAudio.PlaySound("Pile_Gather");
    Invoke(nameof(StartAttack), 1f);
  }

  public override void ChooseAndApplyAction() {
    if (!canMove)
      return;
    if (enemyState == EnemyState.PursuingPlayer) {
      LookToPosition();
      CheckDistanceToWill();
    }
  }

  public void CheckDistanceToWill() {
    float currentDistance = Vector2.Distance(transform.position, heroMerchantTransform.position);
    // The limits are measured in tiles. With minimum 3, maximum 6 and a tileSize of 16, the pile
    // approaches beyond 96 units, retreats inside 48 units, and orbits in between.
    if (currentDistance > maximumDistance * Constants.GetFloat("tileSize")) {
      MoveTowardsWill();
    } else if (currentDistance < minimumDistance * Constants.GetFloat("tileSize")) {
      MoveAwayFromWill();
    } else {
      MoveInCircle();
    }
  }

  public void MoveInCircle() {
    Vector2 direction = (Vector2)(clockwise ? heroMerchantTransform.position - transform.position : transform.position - heroMerchantTransform.position);
    // (-y, x) is the direction rotated 90 degrees counter-clockwise. Because the clockwise flag
    // reverses the base vector, it also reverses the orbit.
    Vector2 directionCircle = new Vector2(-direction.y, direction.x);
    Move(directionCircle);
  }

  public void MoveTowardsWill() {
    Vector2 direction = (Vector2)(heroMerchantTransform.position - transform.position);
    Move(direction);
  }

  public void MoveAwayFromWill() {
    // After touching a level boundary, retreating is replaced by approaching until NotInLimit runs
    // 3 seconds after leaving it, so the pile is not pushed into the wall.
    if (inLimit) {
      MoveTowardsWill();
      return;
    }
    Vector2 direction = (Vector2)(transform.position - heroMerchantTransform.position);
    Move(direction);
  }

  public void Move(Vector2 direction) {
    Vector2 movement = transform.position;
    // The direction is normalized, so speed is in units per second whatever the vector length. A
    // zero direction normalizes to zero and produces no movement.
    movement += enemy.enemyStats.speed * direction.normalized * Time.deltaTime;
    transform.position = movement;
  }

  private void StartAttack() {
    this.enemyState = EnemyState.Attacking;
    ShootRock();
  }

  private void ShootRock() {
    if (!canMove) {
      // While the enemy cannot move, StartTargetingPlayer re-queues StartAttack one second later,
      // so the shot is retried each second until movement is allowed.
      StartTargetingPlayer();
      return;
    }
    if (bodyRocksToShoot.Count > 0) {
      int rockIndex = UnityEngine.Random.Range(0, bodyRocksToShoot.Count);
      rockIndex = Mathf.Clamp(rockIndex, 0, bodyRocksToShoot.Count - 1);
      GameObject rock = bodyRocksToShoot[rockIndex];
      if (rock != null) {
        // Unparenting the rock lets it fly free of the pile's transform.
        rock.transform.parent = null;
        PileOfRocksProjectile projectile = rock.GetComponent<PileOfRocksProjectile>();
        if (projectile != null) {
          projectile.StartMove();
          projectile.projectileOwner = gameObject;
        }
      }
      MasterAudio.StopAllOfSound("Pile_Shoot");
      MasterAudio.PlaySound("Pile_Shoot");

      bodyRocksToShoot.Remove(rock);
      Invoke(nameof(IdleMove), timeAttacking);
    } else {
      ResetBodyRocks();
    }
  }

  private void IdleMove() {
    this.enemyState = EnemyState.PursuingPlayer;
    Invoke(nameof(StartAttack), timeMoving);
  }

  protected override void OnDeath() {
    base.OnDeath();
    HeroStatistics.Instance.RegisterGolemHeadDeath();
    // The rocks are destroyed explicitly because thrown ones are no longer children of the pile.
    foreach (GameObject rock in bodyRocks) {
      Destroy(rock);
    }
  }

  public void OnCollisionEnter2D(Collision2D collision) {
    AttackHit(collision);
    clockwise = !clockwise;
  }

  public void OnTriggerEnter2D(Collider2D collision) {
    if (collision.gameObject.CompareTag("LevelBoundary")) {
      clockwise = !clockwise;
      inLimit = true;
    }
  }

  public void OnTriggerExit2D(Collider2D collision) {
    if (collision.gameObject.CompareTag("LevelBoundary"))
      Invoke(nameof(NotInLimit), 3f);
  }

  public override void OnPlayerLeaveRoom() {
    ResetEnemy();
    base.OnPlayerLeaveRoom();
  }

  public override void EnemyRoom_OnRoomEnter() {
    ResetEnemy();
    base.EnemyRoom_OnRoomEnter();
  }

  private void ResetEnemy() {
    CancelInvoke(nameof(NotInLimit));
    CancelInvoke(nameof(StartAttack));
    CancelInvoke(nameof(IdleMove));
    // Rock i goes back to anchor i at its local origin, which assumes the two lists line up index
    // by index.
    for (int i = 0; i < bodyRocks.Count; i++) {
      bodyRocks[i].transform.parent = parentsBodyRocks[i];
      bodyRocks[i].transform.localPosition = Vector3.zero;
    }
    bodyRocksToShoot = new();
    foreach (GameObject item in bodyRocks) {
      bodyRocksToShoot.Add(item);
    }
  }

  private void NotInLimit() {
    inLimit = false;
  }

  private void OnDrawGizmos() {
    Gizmos.color = Color.blue;
    Gizmos.DrawWireSphere(transform.position, maximumDistance * Constants.GetFloat("tileSize"));
    Gizmos.color = Color.red;
    Gizmos.DrawWireSphere(transform.position, minimumDistance * Constants.GetFloat("tileSize"));
  }
}
