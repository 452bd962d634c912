/*
 * Drives a mini-boss that drifts around its room and alternates between lightning-beam and wave
 * attacks, with a corrupted variant that adds two portal-spawned beams. ChooseAndApplyAction is
 * the per-update entry point: while not attacking it counts attackTimer down, aiming and moving in
 * between, and when the timer expires AttackPlayer picks an attack, sets Attacking and raises one
 * of four animator bools. BeamAttack and WaveAttack take a direction value (0 for the vertical
 * pair, any other value for the horizontal pair), spawn their effects and schedule FinishAttack
 * with Invoke. FinishAttack clears every attack flag, ends all beams and returns the state to
 * Idle, so the next MoveEnemy picks a fresh wander direction. Static hero events and the boss HUD
 * health bar are hooked up in Start and StartTargetingPlayer and released on death, hero death and
 * destruction.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OscillatorBehaviour : EnemyBehaviour {

    [Header("Death Generator - Attacks")]
    public LightningBeam beam;
    public LightningBeam beamTop;
    public LightningBeam beamBot;
    public LightningBeam beamLeft;
    public LightningBeam beamRight;
    public GameObject endBeamTop;
    public GameObject endBeamBot;
    public GameObject endBeamLeft;
    public GameObject endBeamRight;
    public LightningBeam corruptedBeam1;
    public LightningBeam corruptedBeam2;
    public GameObject wavePrefab;

    [Header("Nucleus")]
    public GameObject nucleusIdle;
    public GameObject originalNucleus;

    [Header("Corrupted extras")]
    public bool isCorrupted;
    public GameObject corruptedBeam1_endBeam;
    public GameObject corruptedBeam2_endBeam;
    public GameObject portalParticle1;
    public GameObject portalParticle2;
    public GameObject portalParticle3;
    public GameObject portalParticle4;

    [Header("Need for VFX")]
    public Transform waveLauncher1;
    public Transform waveLauncher2;

    /// <summary>
    /// Distance in world units on either axis within which AreTurretCordsAlineatedToTarget counts a
    /// point as lined up with the hero.
    /// </summary>
    private float attackThreshold = 16;
    /// <summary>
    /// Eight candidate wander directions: the four axes first, then the four diagonals; diagonals
    /// have length about 1.414 until MoveEnemy clamps them.
    /// </summary>
    private List<Vector3> posibleMoves = new List<Vector3> { Vector3.right, Vector3.up, -Vector3.right, -Vector3.up, new Vector3(1, 1, 0), new Vector3(-1, 1, 0), new Vector3(1, -1, 0), new Vector3(-1, -1, 0) };

    /// <summary>
    /// Seconds of non-attacking updates before the next attack; the first attack comes about 1 s
    /// after updates begin, later gaps are 2 to 3 s.
    /// </summary>
    private float attackTimer = 1f;
    private Vector2 currentDirection;
    private Vector2 attackDirection;
    private Rigidbody2D body;
    /// <summary>
    /// Look-ahead length of the movement raycast; a boundary closer than this along
    /// currentDirection makes MoveEnemy reverse.
    /// </summary>
    private float checkObstacleDistance = 60f;
    private LayerMask movemmentMask;
    private LayerMask enemyMask;
    private LayerMask shootMask;

    /// <summary>
    /// Cleared the first time HeroMerchant.OnDealedDamage fires; still true at OnDeath unlocks the
    /// perfect-kill achievement.
    /// </summary>
    private bool perfectMiniBoss = true;

    /// <summary>
    /// Removes itself on the first call, so only the first event matters and later ones cost
    /// nothing.
    /// </summary>
    private void OnHeroDamaged(float damage, Enemy enemy) {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        perfectMiniBoss = false;
    }
    /// <summary>
    /// Also removes itself, and hides the boss bar because the fight ends without OnDeath running.
    /// </summary>
    private void OnHeroDie() {
        HeroMerchant.OnDie -= OnHeroDie;
        HUDManager.Instance.DisableBossHealthBar();
    }

    /// <summary>
    /// Hides the boss UI on destruction as well, covering the case where the object goes away
    /// without dying.
    /// </summary>
    private void OnDestroy() {
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0f);
        HUDManager.Instance.DisableBossHealthBarAndName();
    }

    private void Start() {
        body = GetComponent<Rigidbody2D>();
        // Bit masks built by shifting 1 to each layer index and OR-ing; movemmentMask is what
        // MoveEnemy raycasts against.
        movemmentMask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary"));
        enemyMask = (1 << LayerMask.NameToLayer("Default"));
        // shootMask is the movement boundaries plus the RisenObstacle layer.
        shootMask = movemmentMask | (1 << LayerMask.NameToLayer("RisenObstacle"));

        perfectMiniBoss = true;
        // Subscriptions to static events; each one is removed in its own handler, and the damage
        // one also in OnDeath.
        HeroMerchant.OnDealedDamage += OnHeroDamaged;
        HeroMerchant.OnDie += OnHeroDie;
    }

    public override void Init() {
        base.Init();
        enemy.IsMiniBoss = true;
        // The portal particles start hidden; only the corrupted path of BeamAttack and
        // CorruptedBeamsWarning turns them on.
        portalParticle1.SetActive(false);
        portalParticle2.SetActive(false);
        portalParticle3.SetActive(false);
        portalParticle4.SetActive(false);
    }

    public override void StartTargetingPlayer() {
        base.StartTargetingPlayer();
        // Keeps the HUD bar in step with health changes; the maximum is set before the bar is
        // enabled and the current value is pushed once so it is right from the first frame.
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, 2, true, true, isCorrupted);
    }

    public override void EnemyRoom_OnRoomEnter() {
        base.EnemyRoom_OnRoomEnter();
        // Set after the base call so the first MoveEnemy sees Idle and calls ChooseDirection.
        enemyState = EnemyState.Idle;
    }

    public void UpdateBossHealthBar(float currentHealth) {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    /// <summary>
    /// Teardown order: stop the damage listener, destroy the effect objects, reset the state,
    /// record the kill, then hand over to the base death logic.
    /// </summary>
    protected override void OnDeath() {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        // Portal particles and corrupted beams may be parented under the room rather than the boss
        // mid-attack, so they are destroyed explicitly instead of relying on the boss hierarchy.
        Destroy(portalParticle1);
        Destroy(portalParticle2);
        Destroy(portalParticle3);
        Destroy(portalParticle4);
        Destroy(corruptedBeam1.gameObject);
        Destroy(corruptedBeam2.gameObject);
        AttackFinished();
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        // The kill is recorded under a separate statistic for each variant.
        if (isCorrupted) {
            HeroStatistics.Instance.RegisterOscillatorCorruptedDeath();
        }
        else {
            HeroStatistics.Instance.RegisterOscillatorDeath();
        }
        if (perfectMiniBoss) {
            EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("OSCILLATOR_PERFECT");
        }
        HUDManager.Instance.DisableBossHealthBar();
        base.OnDeath();
    }

    private void OnDisable() {
        // Stops the main beam only if it is currently firing.
        if (beam.rayEnabled) {
            beam.EndBeamAttack();
        }
    }

    #region IA

    /// <summary>
    /// While attacking, the timer is frozen and only WhileAttacking runs; the countdown resumes
    /// once FinishAttack or AttackFinished sets Idle.
    /// </summary>
    public override void ChooseAndApplyAction() {
        if (enemyState != EnemyState.Attacking) {
            attackTimer -= Time.deltaTime;
            if (attackTimer <= 0f) {
                // Float Random.Range, so the next gap is 2 to 3 seconds, counted only on
                // non-attacking updates.
                attackTimer = Random.Range(2f, 3f);
                AttackPlayer();
            }
            else {
                LookToPosition();
                MoveEnemy();
            }
        }
        else {
            WhileAttacking();
        }
    }

    /// <summary>
    /// Consecutive-use counters AttackPlayer uses to cap repeats of one attack type.
    /// </summary>
    private int beamAttackCount;
    private int waveAttackCount;
    private List<Vector2> checkDirections = new List<Vector2> { Vector2.right, Vector2.up, Vector2.left, Vector2.down };
    private HeroMerchantController.Direction aimDirection;
    private Vector2 aimDirectionVector;
    private float damageLapse;
    private float maxDamageLapse = 0.1f;
    private bool canShoot;

    /// <summary>
    /// Starts from the direction toward the hero (offset by playerOffset) and rotates through
    /// right, up, left, down until a ray of three tiles against LevelBoundary hits nothing; that
    /// free direction sets aimDirection and aimDirectionVector.
    /// </summary>
    public override void LookToPosition() {
        LayerMask mask = 1 << LayerMask.NameToLayer("LevelBoundary");
        Vector2 direction = ((Vector2)(heroMerchantTransform.position - transform.position + playerOffset)).NormalizeOneDimensional();
        canShoot = false;
        // The starting slot is the hero-facing direction's index in checkDirections.
        int index = checkDirections.IndexOf(direction);
        // At most four tries; if every direction is blocked, index returns to its starting value
        // after four steps and canShoot stays false.
        for (int i = 0; i < checkDirections.Count; i++) {
            RaycastHit2D checkObstacle = Physics2D.Raycast(transform.position, checkDirections[index], Constants.GetFloat("tileSize") * 3, mask);
            if (checkObstacle.collider == null) {
                canShoot = true;
                break;
            }
            else {
                Debug.DrawLine(transform.position, checkObstacle.point, Color.green, 2f);
            }
            // Wraps with modulo. Example: start at up (1) blocked, left (2) clear: the loop stops
            // with index 2 and the boss aims Left.
            index = (index + 1) % checkDirections.Count;
        }
        direction = checkDirections[index];
        // Ties between axes go to the horizontal branch; Back pairs with up and Front with down.
        if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y)) {
            if (direction.x >= 0) {
                aimDirection = HeroMerchantController.Direction.Right;
                aimDirectionVector = Vector2.right;
            }
            else {
                aimDirection = HeroMerchantController.Direction.Left;
                aimDirectionVector = Vector2.left;
            }
        }
        else {
            if (direction.y >= 0) {
                aimDirection = HeroMerchantController.Direction.Back;
                aimDirectionVector = Vector2.up;
            }
            else {
                aimDirection = HeroMerchantController.Direction.Front;
                aimDirectionVector = Vector2.down;
            }
        }
    }

    float randomMovementTime = 1f;
    /// <summary>
    /// Runs both between attacks and during them through WhileAttacking, so the boss keeps drifting
    /// while firing.
    /// </summary>
    public override void MoveEnemy() {
        // Idle (set on room entry and after each attack) is the cue to pick a new wander
        // direction, which also restarts the ChooseDirection timer.
        if (enemyState == EnemyState.Idle) {
            ChooseDirection();
        }
        if (enemyState != EnemyState.Attacking) {
            enemyState = EnemyState.PursuingPlayer;
        }
        //Check obstacle
        RaycastHit2D hit = Physics2D.Raycast(transform.position, currentDirection, checkObstacleDistance, movemmentMask);
        // Reversing rather than re-rolling keeps the boss on the same line, bouncing between
        // boundaries.
        if (hit.collider != null) {
            currentDirection = -currentDirection;
        }
        // Every 0.1 to 0.3 s a jitter vector with components in ±0.2 is drawn; on other frames it
        // stays zero.
        Vector2 randomMovement = Vector2.zero;
        randomMovementTime -= Time.deltaTime;
        if (randomMovementTime <= 0) {
            randomMovementTime = Random.Range(.1f, .3f);
            randomMovement = new Vector2(Random.Range(-.2f, .2f), Random.Range(-.2f, .2f));
        }
        currentDirection += randomMovement * 0;
        // Clamping to length 1 gives diagonals the same speed as axis moves: (1, 1) has length
        // about 1.414 and is scaled to 1 before multiplying by twice the stat speed.
        body.velocity = Vector2.ClampMagnitude(currentDirection, 1f) * enemy.enemyStats.speed * 2;
    }

    /// <summary>
    /// Re-schedules itself by name, so wandering changes direction every few seconds until
    /// AttackPlayer cancels the invoke.
    /// </summary>
    void ChooseDirection() {
        // Clears any pending call first so that repeated entries from MoveEnemy never stack
        // several timers.
        CancelInvoke("ChooseDirection");
        int lastIndex = posibleMoves.Count - 1;
        currentDirection = posibleMoves[Random.Range(0, lastIndex)];
        LookAtDirection(currentDirection);
        // Integer overload, so the next change comes after 3 or 4 seconds.
        Invoke("ChooseDirection", Random.Range(3, 5));
    }

    /// <summary>
    /// Same axis-to-facing mapping as LookToPosition, but it only sets aimDirection and leaves
    /// aimDirectionVector untouched.
    /// </summary>
    private void LookAtDirection(Vector2 direction) {
        if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y)) {
            if (direction.x >= 0) {
                aimDirection = HeroMerchantController.Direction.Right;
            }
            else {
                aimDirection = HeroMerchantController.Direction.Left;
            }
        }
        else {
            if (direction.y >= 0) {
                aimDirection = HeroMerchantController.Direction.Back;
            }
            else {
                aimDirection = HeroMerchantController.Direction.Front;
            }
        }
    }

    /// <summary>
    /// Roughly a coin flip with a cap of two in a row: a roll of 51 to 99 (49 of 100) prefers the
    /// beam, otherwise the wave, but once a type has been used twice the other type is forced.
    /// Example: beam, beam, then a beam roll with beamAttackCount 2 yields a wave.
    /// </summary>
    public override void AttackPlayer() {
        var random = Random.Range(0, 100);
        if (random > 50) {
            if (beamAttackCount < 2) {
                beamAttackCount++;
                waveAttackCount = 0;
                CallBeamAnimation();
            }
            else {
                waveAttackCount++;
                beamAttackCount = 0;
                CallWaveAnimation();
            }
        }
        else {
            if (waveAttackCount < 2) {
                waveAttackCount++;
                beamAttackCount = 0;
                CallWaveAnimation();
            }
            else {
                beamAttackCount++;
                waveAttackCount = 0;
                CallBeamAnimation();
            }
        }
        // Stops the wander timer so the direction is not changed mid-attack; MoveEnemy restarts it
        // once the state returns to Idle.
        CancelInvoke("ChooseDirection");
        damageLapse = 0;
        enemyState = EnemyState.Attacking;
        // Swaps the idle nucleus for the attacking one; FinishAttack swaps them back.
        nucleusIdle.SetActive(false);
        originalNucleus.SetActive(true);
    }

    /// <summary>
    /// Chooses the beam axis with the same 49/51 split; the Y flag and the X flag are both cleared
    /// again in FinishAttack.
    /// </summary>
    private void CallBeamAnimation() {
        var randomOrientation = Random.Range(0, 100);
        if (randomOrientation > 50) {
            enemyAnimator.SetBool("attackBeamY", true);
        }
        else {
            enemyAnimator.SetBool("attackBeamX", true);
        }
    }

    private void CallWaveAnimation() {
        var randomOrientation = Random.Range(0, 100);
        if (randomOrientation > 50) {
            enemyAnimator.SetBool("attackWaveY", true);
        }
        else {
            enemyAnimator.SetBool("attackWaveX", true);
        }
    }

    bool beamTurretInYPosition;
    bool beamTurretInXPosition;
    /// <summary>
    /// The float argument is ignored; only the flag is set.
    /// </summary>
    public void BeamTurretInYPosition(float _value) {
        beamTurretInYPosition = true;
    }
    public void BeamTurretInXPosition(float _value) {
        beamTurretInXPosition = true;
    }

    /// <summary>
    /// dir 0 fires the top and bottom beams; any other value fires left and right. The main beams
    /// end only when FinishAttack runs, 3.6 s later, or 5.6 s later when corrupted.
    /// </summary>
    public void BeamAttack(float dir) {
        // In the corrupted variant the normal end-cap sprites are hidden and portal particles take
        // their place.
        if (isCorrupted) {
            endBeamTop.GetComponent<SpriteRenderer>().enabled = false;
            endBeamBot.GetComponent<SpriteRenderer>().enabled = false;
            endBeamLeft.GetComponent<SpriteRenderer>().enabled = false;
            endBeamRight.GetComponent<SpriteRenderer>().enabled = false;
            GetComponent<SoundsOscillator>().PlayOscillatorPortal();
        }

        //Vibration
        HeroMerchant.Instance.heroMerchantController.StartVibration(Constants.GetFloat("defaultEnemyWeakVibrationIntensity"), Constants.GetFloat("defaultEnemyWeakVibrationIntensity"));

        // Activate both depending on the direction
        if (dir == 0f) {
            if (isCorrupted) {
                portalParticle3.SetActive(true);
                // Each portal grows from scale 0 to 1 over 0.35 s, then is parented to a beam end
                // at local zero so it follows that end cap.
                portalParticle3.transform.localScale = Vector3.zero;
                portalParticle3.transform.DOScale(1f, 0.35f);
                portalParticle3.transform.parent = endBeamTop.transform;
                portalParticle3.transform.localPosition = Vector3.zero;
                portalParticle4.SetActive(true);
                portalParticle4.transform.localScale = Vector3.zero;
                portalParticle4.transform.DOScale(1f, 0.35f);
                portalParticle4.transform.parent = endBeamBot.transform;
                portalParticle4.transform.localPosition = Vector3.zero;
            }
            // End caps are placed at the mesh's endEffectOffset along the beam axis now, then
            // placed again and shown after 0.15 s, using whatever offset the mesh holds at that
            // moment.
            endBeamTop.transform.localPosition = beamTop.mesh.endEffectOffset * Vector3.up;
            endBeamBot.transform.localPosition = beamBot.mesh.endEffectOffset * -Vector3.up;
            DOVirtual.DelayedCall(0.15f, () => {
                endBeamTop.transform.localPosition = beamTop.mesh.endEffectOffset * Vector3.up;
                endBeamTop.SetActive(true);
                endBeamBot.transform.localPosition = beamBot.mesh.endEffectOffset * -Vector3.up;
                endBeamBot.SetActive(true);
            }, true).SetUpdate(false);
            beamTop.StartBeamAttack(Vector2.right.GetAngleFromVector(Vector3.up));
            beamBot.StartBeamAttack(Vector2.right.GetAngleFromVector(-Vector3.up));
        }
        else {
            if (isCorrupted) {
                portalParticle3.SetActive(true);
                portalParticle3.transform.localScale = Vector3.zero;
                portalParticle3.transform.DOScale(1f, 0.35f);
                portalParticle3.transform.parent = endBeamLeft.transform;
                portalParticle3.transform.localPosition = Vector3.zero;
                portalParticle4.SetActive(true);
                portalParticle4.transform.localScale = Vector3.zero;
                portalParticle4.transform.DOScale(1f, 0.35f);
                portalParticle4.transform.parent = endBeamRight.transform;
                portalParticle4.transform.localPosition = Vector3.zero;
            }
            endBeamLeft.transform.localPosition = beamLeft.mesh.endEffectOffset * -Vector3.right;
            endBeamRight.transform.localPosition = beamRight.mesh.endEffectOffset * Vector3.right;
            DOVirtual.DelayedCall(0.15f, () => {
                endBeamLeft.transform.localPosition = beamLeft.mesh.endEffectOffset * -Vector3.right;
                endBeamLeft.SetActive(true);
                endBeamRight.transform.localPosition = beamRight.mesh.endEffectOffset * Vector3.right;
                endBeamRight.SetActive(true);
            }, true).SetUpdate(false);
            beamLeft.StartBeamAttack(Vector2.right.GetAngleFromVector(-Vector3.right));
            beamRight.StartBeamAttack(Vector2.right.GetAngleFromVector(Vector3.right));
        }
        // Corrupted timeline from this call: portals appear at 1 s, the extra beams fire at 2 s,
        // the closing sound and portal shrink at 5.3 s, FinishAttack at 5.6 s. The normal beam
        // ends with sound at 3.4 s and finish at 3.6 s.
        if (isCorrupted) {
            CameraManager.Instance.Rumble(5.5f, 0.4f, Vector3.right, 20);
            StartCoroutine(DelayedCorruptedBeamsWarning(1f, (int)dir));
            Invoke("FinishAttack", 5.6f);
            Invoke("PlayEndBeamSound", 5.3f);
        }
        else {
            CameraManager.Instance.Rumble(3.5f, 0.4f, Vector3.right, 20);
            Invoke("FinishAttack", 3.6f);
            Invoke("PlayEndBeamSound", 3.4f);
        }
    }

    /// <summary>
    /// Waits, then places and shows the warning portals; dir is cast to int on the way in and
    /// passed back as a float.
    /// </summary>
    private IEnumerator DelayedCorruptedBeamsWarning(float delay, int dir) {
        yield return new WaitForSeconds(delay);
        CorruptedBeamsWarning(dir);
    }

    /// <summary>
    /// Second one-second delay, between the portals appearing and their beams firing.
    /// </summary>
    private IEnumerator DelayedCorruptedBeams(float delay, float dir) {
        yield return new WaitForSeconds(delay);
        CorruptedBeams(dir);
    }

    /// <summary>
    /// Portals and corrupted beams are reparented to the room so they stay fixed while the boss
    /// keeps moving; FinishAttack moves the beams back under the boss.
    /// </summary>
    private void CorruptedBeamsWarning(float dir) {
        GetComponent<SoundsOscillator>().PlayOscillatorPortal();
        portalParticle1.transform.parent = enemy.enemyRoom.transform;
        portalParticle1.SetActive(true);
        portalParticle1.transform.localScale = Vector3.zero;
        portalParticle1.transform.DOScale(1f, 0.35f);
        corruptedBeam1.transform.parent = enemy.enemyRoom.transform;
        portalParticle2.transform.parent = enemy.enemyRoom.transform;
        portalParticle2.SetActive(true);
        portalParticle2.transform.localScale = Vector3.zero;
        portalParticle2.transform.DOScale(1f, 0.35f);
        corruptedBeam2.transform.parent = enemy.enemyRoom.transform;
        // For dir 0, beam 1 starts at the room's left edge at the hero's current height and beam 2
        // rises from the bottom edge halfway between hero and boss on x. Example: hero x 100, boss
        // x 300 gives portal 2 at x 200.
        if (dir == 0f) {
            portalParticle1.transform.position = new Vector3(enemy.enemyRoom.GetRoomBounds().xMin, heroMerchantTransform.position.y, 0f);
            // Each beam starts 10 units inside its portal, in the direction it will fire.
            corruptedBeam1.transform.position = portalParticle1.transform.position + new Vector3(10, 0, 0);
            portalParticle2.transform.position = new Vector3((heroMerchantTransform.position.x + transform.position.x) / 2, enemy.enemyRoom.GetRoomBounds().yMin, 0f);
            corruptedBeam2.transform.position = portalParticle2.transform.position + new Vector3(0, 10, 0);
        }
        else {
            portalParticle1.transform.position = new Vector3(heroMerchantTransform.position.x, enemy.enemyRoom.GetRoomBounds().yMin, 0f);
            corruptedBeam1.transform.position = portalParticle1.transform.position + new Vector3(0, 10, 0);
            portalParticle2.transform.position = new Vector3(enemy.enemyRoom.GetRoomBounds().xMin, (heroMerchantTransform.position.y + transform.position.y) / 2, 0f);
            corruptedBeam2.transform.position = portalParticle2.transform.position + new Vector3(10, 0, 0);
        }
        StartCoroutine(DelayedCorruptedBeams(1f, dir));
    }

    /// <summary>
    /// Fires the two portal beams along the axes CorruptedBeamsWarning placed them for: right from
    /// the left edge and up from the bottom edge, with the beam roles swapped when dir is not 0.
    /// </summary>
    private void CorruptedBeams(float dir) {
        GetComponent<SoundsOscillator>().PlayOscillatorSecondBeamSound();
        if (dir == 0f) {
            // Same end-cap pattern as the main beams: place now, then place again and show after
            // 0.15 s.
            corruptedBeam1_endBeam.transform.localPosition = corruptedBeam1.mesh.endEffectOffset * Vector3.right;
            DOVirtual.DelayedCall(0.15f, () => {
                corruptedBeam1_endBeam.transform.localPosition = corruptedBeam1.mesh.endEffectOffset * Vector3.right;
                corruptedBeam1_endBeam.SetActive(true);
            }, true).SetUpdate(false);
            corruptedBeam1.StartBeamAttack(Vector2.right.GetAngleFromVector(Vector3.right));
            corruptedBeam2_endBeam.transform.localPosition = corruptedBeam2.mesh.endEffectOffset * Vector3.up;
            DOVirtual.DelayedCall(0.15f, () => {
                corruptedBeam2_endBeam.transform.localPosition = corruptedBeam2.mesh.endEffectOffset * Vector3.up;
                corruptedBeam2_endBeam.SetActive(true);
            }, true).SetUpdate(false);
            corruptedBeam2.StartBeamAttack(Vector2.right.GetAngleFromVector(Vector3.up));
        }
        else {
            corruptedBeam1_endBeam.transform.localPosition = corruptedBeam1.mesh.endEffectOffset * Vector3.up;
            DOVirtual.DelayedCall(0.15f, () => {
                corruptedBeam1_endBeam.transform.localPosition = corruptedBeam1.mesh.endEffectOffset * Vector3.up;
                corruptedBeam1_endBeam.SetActive(true);
            }, true).SetUpdate(false);
            corruptedBeam1.StartBeamAttack(Vector2.right.GetAngleFromVector(Vector3.up));
            corruptedBeam2_endBeam.transform.localPosition = corruptedBeam2.mesh.endEffectOffset * Vector3.right;
            DOVirtual.DelayedCall(0.15f, () => {
                corruptedBeam2_endBeam.transform.localPosition = corruptedBeam2.mesh.endEffectOffset * Vector3.right;
                corruptedBeam2_endBeam.SetActive(true);
            }, true).SetUpdate(false);
            corruptedBeam2.StartBeamAttack(Vector2.right.GetAngleFromVector(Vector3.right));
        }
    }

    /// <summary>
    /// Launches six waves, three on each side of the boss, 48 units out (3 × 16), created as
    /// children of the boss transform.
    /// </summary>
    void WaveAttack(float dir) {
        if (dir == 0) {
            GameObject wave1 = Instantiate(wavePrefab, transform);
            // dir 0 builds a column: the waves below use rotation 0, launcher 1 and InitWave
            // argument 1; the waves above use rotation 180, launcher 2 and argument 0.
            wave1.transform.localPosition = new Vector3(0f, -3 * 16, 0f);
            wave1.transform.localRotation = Quaternion.Euler(Vector3.zero);
            // initialDelay is set before InitWave. The three waves on each side are staggered at
            // 0, 1.333 and 2.666 s, so the last starts just under a second before FinishAttack.
            wave1.GetComponent<OscillatorWave>().initialDelay = 0;
            wave1.GetComponent<OscillatorWave>().InitWave(1, waveLauncher1);
            GameObject wave2 = Instantiate(wavePrefab, transform);
            wave2.transform.localPosition = new Vector3(0f, -3 * 16, 0f);
            wave2.transform.localRotation = Quaternion.Euler(Vector3.zero);
            wave2.GetComponent<OscillatorWave>().initialDelay = 1.333f;
            wave2.GetComponent<OscillatorWave>().InitWave(1, waveLauncher1);
            GameObject wave3 = Instantiate(wavePrefab, transform);
            wave3.transform.localPosition = new Vector3(0f, -3 * 16, 0f);
            wave3.transform.localRotation = Quaternion.Euler(Vector3.zero);
            wave3.GetComponent<OscillatorWave>().initialDelay = 2.666f;
            wave3.GetComponent<OscillatorWave>().InitWave(1, waveLauncher1);

            GameObject wave1Back = Instantiate(wavePrefab, transform);
            wave1Back.transform.localPosition = new Vector3(0f, 3 * 16, 0f);
            wave1Back.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
            wave1Back.GetComponent<OscillatorWave>().initialDelay = 0;
            wave1Back.GetComponent<OscillatorWave>().InitWave(0, waveLauncher2);
            GameObject wave2Back = Instantiate(wavePrefab, transform);
            wave2Back.transform.localPosition = new Vector3(0f, 3 * 16, 0f);
            wave2Back.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
            wave2Back.GetComponent<OscillatorWave>().initialDelay = 1.333f;
            wave2Back.GetComponent<OscillatorWave>().InitWave(0, waveLauncher2);
            GameObject wave3Back = Instantiate(wavePrefab, transform);
            wave3Back.transform.localPosition = new Vector3(0f, 3 * 16, 0f);
            wave3Back.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
            wave3Back.GetComponent<OscillatorWave>().initialDelay = 2.666f;
            wave3Back.GetComponent<OscillatorWave>().InitWave(0, waveLauncher2);
        }
        else {
            // Any other dir builds a row: the waves on the right use rotation 90, launcher 1 and
            // argument 3; the waves on the left use rotation -90, launcher 2 and argument 2.
            GameObject wave1 = Instantiate(wavePrefab, transform);
            wave1.transform.localPosition = new Vector3(3 * 16, 0f, 0f);
            wave1.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
            wave1.GetComponent<OscillatorWave>().initialDelay = 0;
            wave1.GetComponent<OscillatorWave>().InitWave(3, waveLauncher1);
            GameObject wave2 = Instantiate(wavePrefab, transform);
            wave2.transform.localPosition = new Vector3(3 * 16, 0f, 0f);
            wave2.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
            wave2.GetComponent<OscillatorWave>().initialDelay = 1.333f;
            wave2.GetComponent<OscillatorWave>().InitWave(3, waveLauncher1);
            GameObject wave3 = Instantiate(wavePrefab, transform);
            wave3.transform.localPosition = new Vector3(3 * 16, 0f, 0f);
            wave3.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
            wave3.GetComponent<OscillatorWave>().initialDelay = 2.666f;
            wave3.GetComponent<OscillatorWave>().InitWave(3, waveLauncher1);

            GameObject wave1Left = Instantiate(wavePrefab, transform);
            wave1Left.transform.localPosition = new Vector3(-3 * 16, 0f, 0f);
            wave1Left.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
            wave1Left.GetComponent<OscillatorWave>().initialDelay = 0;
            wave1Left.GetComponent<OscillatorWave>().InitWave(2, waveLauncher2);
            GameObject wave2Left = Instantiate(wavePrefab, transform);
            wave2Left.transform.localPosition = new Vector3(-3 * 16, 0f, 0f);
            wave2Left.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
            wave2Left.GetComponent<OscillatorWave>().initialDelay = 1.333f;
            wave2Left.GetComponent<OscillatorWave>().InitWave(2, waveLauncher2);
            GameObject wave3Left = Instantiate(wavePrefab, transform);
            wave3Left.transform.localPosition = new Vector3(-3 * 16, 0f, 0f);
            wave3Left.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
            wave3Left.GetComponent<OscillatorWave>().initialDelay = 2.666f;
            wave3Left.GetComponent<OscillatorWave>().InitWave(2, waveLauncher2);
        }
        // Same closing timing as the normal beam: stop sound at 3.4 s, finish at 3.6 s.
        Invoke("FinishAttack", 3.6f);
        Invoke("PlayEndWaveSound", 3.4f);
    }

    private void PlayEndWaveSound() {
        GetComponent<SoundsOscillator>().PlayOscillatorWaveStop();
    }

    /// <summary>
    /// Besides the discharge-stop sound, the corrupted variant shrinks all four portals over 0.35
    /// s, ending just before FinishAttack deactivates portals 1 and 2.
    /// </summary>
    private void PlayEndBeamSound() {
        if (isCorrupted) {
            portalParticle1.transform.DOScale(0f, 0.35f);
            portalParticle2.transform.DOScale(0f, 0.35f);
            portalParticle3.transform.DOScale(0f, 0.35f);
            portalParticle4.transform.DOScale(0f, 0.35f);
        }
        GetComponent<SoundsOscillator>().PlayOscillatorDischargeStop();
    }

    private void WhileAttacking() {
        MoveEnemy();
    }

    /// <summary>
    /// Resets everything whichever attack ran: all four animator flags, every beam and end cap, and
    /// both corrupted beams, which go back under the boss transform. Ending idle beams and hiding
    /// inactive objects is done regardless.
    /// </summary>
    private void FinishAttack() {
        enemyAnimator.SetBool("attackBeamX", false);
        enemyAnimator.SetBool("attackBeamY", false);
        enemyAnimator.SetBool("attackWaveX", false);
        enemyAnimator.SetBool("attackWaveY", false);
        CancelInvoke("AttackFinished");
        beamBot.EndBeamAttack();
        endBeamBot.SetActive(false);
        beamTop.EndBeamAttack();
        endBeamTop.SetActive(false);
        beamLeft.EndBeamAttack();
        endBeamLeft.SetActive(false);
        beamRight.EndBeamAttack();
        endBeamRight.SetActive(false);
        portalParticle1.SetActive(false);
        corruptedBeam1.EndBeamAttack();
        corruptedBeam1.transform.parent = transform;
        corruptedBeam1_endBeam.SetActive(false);
        portalParticle2.SetActive(false);
        corruptedBeam2.EndBeamAttack();
        corruptedBeam2.transform.parent = transform;
        corruptedBeam2_endBeam.SetActive(false);
        nucleusIdle.SetActive(true);
        // Setting EndAttack true and then false in the same call leaves the parameter false when
        // the animator next evaluates.
        nucleusIdle.GetComponent<Animator>().SetBool("EndAttack", true);
        nucleusIdle.GetComponent<Animator>().SetBool("EndAttack", false);
        originalNucleus.SetActive(false);
        // Idle makes the next MoveEnemy pick a new direction and lets ChooseAndApplyAction count
        // toward the next attack.
        enemyState = EnemyState.Idle;
        HeroMerchant.Instance.heroMerchantController.StopVibration();
    }

    /// <summary>
    /// Only resets the state, without the cleanup FinishAttack does; OnDeath uses it.
    /// </summary>
    public void AttackFinished() {
        enemyState = EnemyState.Idle;
    }

    /// <summary>
    /// Returns a unit axis vector toward the hero on the axis where the hero is farther away; ties
    /// choose vertical. Example: boss (0, 0), hero (-30, 10): xDist 30 is not the minimum, so the
    /// result is (-1, 0).
    /// </summary>
    public Vector2 GetAttackDirection() {
        Vector3 heroPos = heroMerchantTransform.position + playerOffset;

        float xDist = Mathf.Abs(transform.position.x - heroPos.x);
        float yDist = Mathf.Abs(transform.position.y - heroPos.y);
        // Mathf.Sign returns 1 for zero, so a hero exactly level with the boss on the chosen axis
        // gives +1.
        return Mathf.Min(xDist, yDist) != xDist ? Vector2.right * Mathf.Sign(heroPos.x - transform.position.x) : Vector2.up * Mathf.Sign(heroPos.y - transform.position.y);
    }

    /// <summary>
    /// True when either coordinate is within attackThreshold (16) of the hero's offset position.
    /// Example: xCord 100 with hero x 110 differs by 10 and passes.
    /// </summary>
    public bool AreTurretCordsAlineatedToTarget(float xCord, float yCord) {
        Vector3 heroPos = heroMerchantTransform.position + playerOffset;
        return Mathf.Abs(xCord - heroPos.x) < attackThreshold || Mathf.Abs(yCord - heroPos.y) < attackThreshold;
    }

    /// <summary>
    /// Timed vibration whose intensity and duration come from the constant table, separate from the
    /// indefinite vibration BeamAttack starts.
    /// </summary>
    public void DoBeamAttackVibrationFromAnimation() {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("oscilatorWaveAttacksVibrationIntensity"), Constants.GetFloat("oscilatorWaveAttacksVibrationDuration"));
    }
}
#endregion
