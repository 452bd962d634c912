/*
 * Drives an enemy that hides underground, resurfaces at a random spot near the hero and then fires
 * rings of projectiles. ChooseAndApplyAction starts the Hide animation whenever the enemy is
 * neither teleporting nor firing. The public Teleport method moves it and sets the Show trigger.
 * The public EndTeleport method starts InitFiresCoroutine, which spawns small fires in a circle,
 * turns each into a big fire with smoke, and launches a pooled projectile from it. The
 * isTeleporting and isFiring flags gate that cycle. ResetFires replaces the holder of spawned
 * effects and stops pending coroutines and invokes.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using System.Collections;
using DarkTonic.MasterAudio;

public class NudePuppetBehaviour : EnemyBehaviour {
  [Header("Fire Puppet")]
  public GameObject proyectilePrefab;
  public int minFireAttackNumberOfRows;
  public int maxFireAttackNumberOfRows;
  public float maxDistanceFromWill;
  public float minDistanceFromWill;
  public float timebetweenShots = 0.04f;
  public float idleTimeAfterFiring = 1.3f;
  public int fireWaves;
  private int currentFireWave;
  public float fireSpawnDistance = 32;
  private List<GameObject> spawnedFires = new();
  private List<Vector2> shootDirections = new();
  private bool isTeleporting;
  private bool isFiring;
  private bool teleportLastMovemment;
  private Rect bounds;
  private float fireSpreadAngle;

  [Header("Particle Systems")]
  public float timeToStartVanishSinceTeleportStart;
  public float timeFallingSand;
  public float timeRisingSand;
  public Transform firesParent;
  public GameObject BigFireFX;
  public GameObject SmallFireFX;
  public GameObject smokeFX;
  private string projectilePooledName { get { return enemy.name + "_" + proyectilePrefab.name; } }

  bool _initialized;
  bool _deathInvoked;
  public float invincibleTime;

  public override void Init() {
    base.Init();
    // The pool key combines the enemy name and the prefab name, and the pool is pre-filled with
    // 200 objects, which InitFiresCoroutine later draws from.
    DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, proyectilePrefab, 200, false);
  }

  public override void StartTargetingPlayer() {
    ResetFires();
    isTeleporting = false;
    isFiring = false;
    canMove = true;
    base.StartTargetingPlayer();
  }

  private void OnDisable() {
    ResetFires();
    _initialized = false;
  }

  /// <summary>
  /// Called both on targeting start and on disable. It discards all fire effects at once by
  /// destroying the old firesParent with its children and swapping in a fresh holder.
  /// </summary>
  private void ResetFires() {
    CancelInvoke("StartTeleport");
    StopAllCoroutines();
    spawnedFires.Clear();
    shootDirections.Clear();
    GameObject firesHolder = new GameObject();
    firesHolder.name = "fires holder";
    // The parenting is deferred with a zero-delay tween call. Until then the holder has no parent,
    // so the zero localPosition is the world origin, and SetParent keeps world position by
    // default.
    DG.Tweening.DOVirtual.DelayedCall(0, () => {
      firesHolder.transform.SetParent(transform);
    });
    firesHolder.transform.localPosition = Vector3.zero;
    Destroy(firesParent.gameObject);
    firesParent = firesHolder.transform;
    _initialized = true;
  }

  public override void ChooseAndApplyAction() {
    // isTeleporting stays true from HideUnderground until EndTeleport clears it, so the Hide
    // trigger is not re-sent every frame while the enemy is underground.
    if (!isTeleporting && !isFiring && canMove)
      HideUnderground();

    // invincibleTime accumulates across frames and is never reset here. Once the total passes 2
    // seconds while still invincible, death is forced once, guarded by _deathInvoked.
    if (enemy.enemyStats.Invencible)
      invincibleTime += Time.deltaTime;
    if (invincibleTime > 2f && enemy.enemyStats.Invencible && !_deathInvoked) {
      Debug.LogError("Nude puppet should not be invincible, invoking death.");
      _deathInvoked = true;
      Die();
    }

    // This fallback is for stats that report not alive; it schedules Die one second later, again
    // only once.
    if (!enemy.enemyStats.isAlive && !_deathInvoked) {
      Debug.LogError("Nude puppet is already dead, invoking death.");
      _deathInvoked = true;
      Invoke(nameof(Die), 1f);
    }
  }

  private void Die() {
    Debug.LogError("Manual death of nude puppet");
    enemy.enemyStats.Die();
    gameObject.SetActive(false);
  }

  private void DestroyGO() {
    Destroy(gameObject);
  }

  private void HideUnderground() {
    print("Hiding");
    isTeleporting = true;
    enemyAnimator.SetTrigger("Hide");
  }

  public void Teleport() {
    Renderer bigRenderer = BigFireFX.GetComponent<ParticleSystemRenderer>();
    Renderer smallRenderer = SmallFireFX.GetComponent<ParticleSystemRenderer>();
    Renderer smokeRenderer = smokeFX.GetComponent<ParticleSystemRenderer>();

    bigRenderer.sortingLayerName = "UpperDefault";
    smallRenderer.sortingLayerName = "UpperDefault";
    smokeRenderer.sortingLayerName = "UpperDefault";

    // Room bounds are fetched lazily; a zero height is taken as "not fetched yet".
    if (bounds.height == 0)
      bounds = enemy.enemyRoom.GetRoomBounds();
    int angle = UnityEngine.Random.Range(0, 360);
    Vector2 direction = (Vector2)Extensions.GetVectorFromAngle(angle, false).normalized;
    float distance = UnityEngine.Random.Range(minDistanceFromWill, maxDistanceFromWill);
    Vector2 teleportEndPosition = (Vector2)heroMerchantTransform.position + direction * distance;
    // Clamping keeps the destination inside the room. With bounds at x=0 and width 100, a computed
    // x of 130 becomes 100.
    float endX = Mathf.Clamp(teleportEndPosition.x, bounds.position.x, bounds.width + bounds.position.x);
    float endY = Mathf.Clamp(teleportEndPosition.y, bounds.position.y, bounds.height + bounds.position.y);
    transform.position = new Vector2(endX, endY);
    enemyAnimator.SetTrigger("Show");
  }

  public void EndTeleport() {
    Renderer bigRenderer = BigFireFX.GetComponent<ParticleSystemRenderer>();
    Renderer smallRenderer = SmallFireFX.GetComponent<ParticleSystemRenderer>();
    Renderer smokeRenderer = smokeFX.GetComponent<ParticleSystemRenderer>();

    bigRenderer.sortingLayerName = "Default";
    smallRenderer.sortingLayerName = "Default";
    smokeRenderer.sortingLayerName = "Default";

    isFiring = true;
    isTeleporting = false;
    teleportLastMovemment = !teleportLastMovemment;
    // Any wave still running is stopped before a fresh set of waves starts with currentFireWave =
    // fireWaves.
    StopAllCoroutines();
    currentFireWave = fireWaves;
    StartCoroutine(InitFiresCoroutine());
  }

  IEnumerator InitFiresCoroutine() {
    spawnedFires.Clear();
    shootDirections.Clear();
    print("Wave: " + currentFireWave);
    // The spreadAngle is the first fire angle, from which the rest will spawn
    fireSpreadAngle = Extensions.GetAngleFromVector((Vector2)transform.right, (Vector2)(transform.position - heroMerchantTransform.position));
    Vector2 direction = (Vector2)Extensions.GetVectorFromAngle(fireSpreadAngle, false);
    float currentAngle = fireSpreadAngle;
    int fireAttackNumberOfRows = minFireAttackNumberOfRows;
    // The rows are spaced evenly around a full circle. With 8 rows the step is 45 degrees, giving
    // angles a, a-45, a-90 and so on.
    float incremmentAngle = (float)360 / fireAttackNumberOfRows;
    for (int i = 0; i < fireAttackNumberOfRows; i++) {
      yield return new WaitForSeconds(timebetweenShots / 2);
      GameObject fireObject = Instantiate(SmallFireFX);
      fireObject.transform.parent = firesParent;
      // The integer Random.Range excludes its maximum, so the offset is -2 to 1. With
      // fireSpawnDistance 32, fires appear 30 to 33 units out.
      fireObject.transform.position = transform.position + (Vector3)(direction.normalized * (fireSpawnDistance + UnityEngine.Random.Range(-2, 2)));
      fireObject.SetActive(true);
      spawnedFires.Add(fireObject);
      // shootDirections is filled in the same order as spawnedFires, so index count in the launch
      // loop pairs each fire with its own direction.
      shootDirections.Add(direction);
      currentAngle -= incremmentAngle;
      direction = (Vector2)Extensions.GetVectorFromAngle(currentAngle, false);
    }
    yield return new WaitForSeconds(timebetweenShots);

    // And then, each fire must grow
    int count = 0;
    // The loop iterates a copy made by ToList, so destroying the old fires does not alter the
    // sequence being walked.
    foreach (GameObject oldFire in spawnedFires.ToList()) {
      GameObject newFire = Instantiate(BigFireFX);
      newFire.transform.parent = firesParent;
      newFire.transform.position = oldFire.transform.position;
      newFire.SetActive(true);
      GameObject _smokeFx = Instantiate(smokeFX);
      _smokeFx.transform.parent = firesParent;
      _smokeFx.transform.position = oldFire.transform.position;
      _smokeFx.SetActive(true);
      Destroy(oldFire);
      yield return new WaitForSeconds(timebetweenShots);
      GameObject proyectileObject = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);
      proyectileObject.transform.SetParent(enemy.enemyRoom.transform);
      if (newFire != null) {
        proyectileObject.transform.position = newFire.transform.position;
      }
      proyectileObject.transform.rotation = Quaternion.identity;

      FirePuppetProyectile firePuppetProyectile = proyectileObject.GetComponent<FirePuppetProyectile>();
      if (firePuppetProyectile != null) {
        // The projectile returns itself to the pool through this callback instead of being
        // destroyed.
        firePuppetProyectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
        firePuppetProyectile.projectileDirection = shootDirections[count];
        firePuppetProyectile.projectileOwner = gameObject;
        firePuppetProyectile.StartMove();
      }
      count++;
      yield return new WaitForSeconds(timebetweenShots / 2);
    }

    // Waves count down, so with fireWaves 3 the coroutine runs at 3, 2 and 1. Only the last run
    // waits idleTimeAfterFiring and clears isFiring, which lets the hide cycle resume.
    if (currentFireWave == 1) {
      yield return new WaitForSeconds(idleTimeAfterFiring);
      isFiring = false;
    } else {
      currentFireWave--;
      StopAllCoroutines();
      StartCoroutine(InitFiresCoroutine());
    }
  }

  private void OnDrawGizmos() {
  }

  public override void AttackHit(GameObject other) {
    if (other.CompareTag("Player") && (enemy.enemyStats.isAlive)) {
      HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
    }
  }

  protected override void OnDeath() {
    base.OnDeath();
  }
}
