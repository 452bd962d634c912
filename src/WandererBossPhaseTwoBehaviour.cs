/*
 * Runs the second phase of a boss fight: the boss chases the player, smashes the ground when the
 * player is close, and on a timer picks one of four attacks (teleport smash, melt with eye beam,
 * jump then arm launch, projectile volley). FinishAttack sets the state to pursuing and schedules
 * StartAttack; StartAttack sets the state to Attacking and calls SelectAttackType; each attack
 * chain ends by calling FinishAttack again. Steps are chained through Invoke by method name,
 * animator parameters and arm-controller events, so renaming a method can silently break a string
 * Invoke. The wiped flag makes most entry points return at once, and bounds, tileSize,
 * teleportsDone and timeToAppear are shared across several attacks.
 */
using System;
using System.Collections;
using DG.Tweening;
using EvsaLin.Platforms;
using UnityEngine;
using Moonlighter.DLC.WandererDungeon;

public class WandererBossPhaseTwoBehaviour : BossBehaviour
{
    /// <summary>
    /// Public, but Init overwrites it with the BoxCollider2D found on this same GameObject.
    /// </summary>
    public BoxCollider2D bodyCollision;

  #region Editor
  [Header("General Attack")]
  public float timeBetweenAttacks;
  public float backPushForce;
  [Range(0f, 1f)]
  public float yBoundOffset;
  [Range(0f, 1f)]
  public float xBoundOffset;
  [Header("Dimensional Energy Projectile")]
  public GameObject projectilePrefab;
  /// <summary>
  /// Number of Shoot triggers StartShooting issues before its next call schedules FinishAttack.
  /// </summary>
  public int numberOfProjectiles;
  public Transform projectilePosition;
  [Header("Melt Attack")]
  public GameObject meltArea;
  /// <summary>
  /// Seconds that Melting and NotMelting take to ramp the material's _Cutoff between 0 and 1.
  /// </summary>
  public float meltTime;
  /// <summary>
  /// Compared against the float counter teleportsDone in CheckIfFinishMelt.
  /// </summary>
  public float eyeTeleportRepetitions;
  public float eyeTeleportTimeToAppear;
  public float beamTime;
  /// <summary>
  /// Extra seconds that CallDisappear waits after the beam ends before calling Disappear.
  /// </summary>
  public float vulnerableTime;
  public DynamicWaterBeam beam;
  [Header("Teleport Attack")]
  public float teleportRepetitions;
  public float teleportTimeToAppear;
  /// <summary>
  /// Teleport distances are given in tiles and multiplied by tileSize in GetTeleportPosition.
  /// </summary>
  public float minDistanceFromWill;
  public float maxDistanceFromWill;
  public float shoutTime;
  [Header("Teleport Smash")]
  public float groundSmashRadius;
  [Header("Launch Arms")]
  public WandererArmsController wandererArmsController;
  public float launchingTime;
  public float stuckTime;
  public float launchDelay;
  /// <summary>
  /// Upper limit on the raycast distance that LaunchArms hands to the arms controller.
  /// </summary>
  public float maxLaunchDistance = 1024;
  [Header("Jump")]
  public float maxJumpHeight;
  public float verticalJumpReduction;
  public float jumpingTime;
  /// <summary>
  /// Caps the length of the jump offset before the random jitter is added.
  /// </summary>
  public float jumpMaxDistance = 100;
  /// <summary>
  /// Each axis of the jump offset is jittered by plus or minus this amount.
  /// </summary>
  public float jumpPositionOffset = 1;

  #endregion

  #region General Variables
  private Vector2 jumpPosition;
  private Rigidbody2D body;
  /// <summary>
  /// Read from constants in Init; turns the tile-unit fields into world distances.
  /// </summary>
  private float tileSize;
  /// <summary>
  /// Room rectangle captured once in Init. All clamps and room-center positions use it.
  /// </summary>
  private Rect bounds;

  /// <summary>
  /// Pool key built from the enemy's name and the prefab name, e.g. "Boss" and "Orb" give
  /// "Boss_Orb".
  /// </summary>
  private string projectilePooledName => $"{enemy.name}_{projectilePrefab.name}";

  #endregion

    #region Projectile Attack Variables
    
    /// <summary>
    /// Flipped after every projectile. When true the boss faces the player, and when false it faces
    /// away.
    /// </summary>
    private bool aimToWill = true;
    
    /// <summary>
    /// Shoot triggers issued in the current volley; reset to 0 when the volley ends.
    /// </summary>
    private int projectilesDone;

    /// <summary>
    /// Streak counter: SelectAttackType increments the chosen attack's counter and zeroes the other
    /// three.
    /// </summary>
    private int successiveProjectileAttacks;
    public int maxSuccessiveProjectileAttacks = 1;

    #endregion

    #region Melt Attack Variables
    
    public  LayerMask armsMask;
    
    /// <summary>
    /// Delay used by Appear and StartTeleportSmash. StartTeleportAttack and StartEyeTeleport each
    /// set it, so both sequences share it.
    /// </summary>
    private float timeToAppear;

    
    /// <summary>
    /// Incremented by every Disappear and reset when a teleport or eye sequence starts; both
    /// sequences read it.
    /// </summary>
    private float teleportsDone;

    /// <summary>
    /// Taken from Renderer.material, which gives this renderer its own material instance, so
    /// _Cutoff changes affect only the melt area.
    /// </summary>
    private Material meltMaterial;

    private int successiveMeltAttacks;
    public int maxSuccessiveMeltAttacks = 1;

    #endregion

    #region Teleport Variables
    
    private int  successiveTeleportAttacks;
    public int maxSuccessiveTeleportAttacks = 1;

    #endregion
    
    #region Launch Arms Variables
    
    /// <summary>
    /// Set by the arm controller's hit event. It decides between retracting at once and staying
    /// stuck, and FinishLaunchArms clears it.
    /// </summary>
    private bool willHit;
    
    /// <summary>
    /// Vector from the landing spot to the player, taken when the jump ends. It aims the arms,
    /// picks the animation trigger and sets the raycast direction.
    /// </summary>
    private Vector2 launchDirection;

    private int successiveLaunchArmsAttacks;
    public int maxSuccessiveLaunchArmsAttacks = 1;

    #endregion

    #region State Machine Variables
    
    /// <summary>
    /// True from GroundSmash until FinishGroundSmash. While true it blocks attack selection and
    /// pursuit, and player hits also drain items.
    /// </summary>
    private bool smashing;
    /// <summary>
    /// Set only by Wipe. Most entry points check it and return early.
    /// </summary>
    private bool wiped;

    #endregion

    /// <summary>
    /// Order matters: the pool must exist before any ShootProjectile, and tileSize and bounds must
    /// be set before any distance check. meltArea is reparented to the room so it stays put while
    /// the boss moves. The arm event handlers added here are removed in OnEnemyDestroyed.
    /// </summary>
    public override void Init()
    {
        base.Init();
        enemy.enemyStats.Invencible = false;
        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(projectilePooledName, projectilePrefab, 3, false);
        tileSize = Constants.GetFloat("tileSize");
        body = GetComponent<Rigidbody2D>();
        bodyCollision = GetComponent<BoxCollider2D>();
        bounds = GetCurrentRoomBounds();
        meltArea.transform.parent = enemy.enemyRoom.transform;
        meltMaterial = meltArea.GetComponent<Renderer>().material;
        wandererArmsController.onArmsHitWall += ArmsHitWall;
        wandererArmsController.onHitWill += ArmsHitWill;
        wandererArmsController.onArmsLaunchedFinished += FinishLaunchArms;
        wandererArmsController.InitArms();
    }

    /// <summary>
    /// Kills DOTween tweens such as the StartMelting move, stops coroutines and ends the beam.
    /// Invokes already scheduled are not cancelled, and those targets that check wiped return
    /// early.
    /// </summary>
    public void Wipe()
    {
        wiped = true;
        transform.DOKill();
        StopAllCoroutines();
        beam.EndBeamAttack();
    }

    public override void StartWakeAnimation()
    {
        // Snaps the boss to its parent's origin and keeps it invincible during the intro.
        transform.localPosition = Vector3.zero;
        enemy.enemyStats.Invencible = true;
    }

    public override void EndedBossStartAnimation()
    {
        enemy.enemyStats.Invencible = false;
         
       GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, 1, true, false, true);
       PlaylistManager.Instance.StartDLCBossPlaylist(false);

         
        // FinishAttack runs last, so the first StartAttack is scheduled only after the intro ends
        // and the player can move.
        base.EndedBossStartAnimation();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        enemyAnimator.SetBool("IntroFinished",true);
        FinishAttack();
    }

    public override void StartMovingEnemy()
    {
        StartTargetingPlayer();
        // The maximum is set before the current value so the bar starts scaled correctly.
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.canOpenPause = true;
    }

    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    private void OnEnable()
    {
        // Resets to Idle so ChooseAndApplyAction treats the boss as free to pursue or smash rather
        // than mid-attack.
        enemyState = EnemyState.Idle;
    }

    private void OnDisable()
    {
        HUDManager.Instance.DisableBossHealthBar();
    }

    /// <summary>
    /// Chooses and applies the right action depending on the context.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        if (wiped)
        {
            return;
        }
        
        // When not attacking or smashing, the boss smashes if the player is inside
        // groundSmashRadius * tileSize, otherwise it pursues. With radius 2 and tile size 16, a
        // smash starts under 32 units and ends beyond 128. While attacking without smashing,
        // nothing happens here.
        if (enemyState != EnemyState.Attacking && !smashing)
        {
            if (Vector2.Distance(heroMerchantTransform.position, transform.position) < groundSmashRadius * tileSize)
            {
                LookToPosition();
                GroundSmash();
            }
            else
            {
                MoveEnemy();
            }
        }
        else if (smashing && Vector2.Distance(heroMerchantTransform.position, transform.position) >
                 4f * groundSmashRadius * tileSize)
        {
            // Player is far enough away during a smash, so the smash ends one second later.
            enemyAnimator.SetBool("Smashing",false);
            InvokeFinishGroundSmash(1f);
        }
    }

    public void StartAttack()
    {
        if (wiped)
        {
            return;
        }
        // Drops any other pending StartAttack so that FinishAttack and FinishGroundSmash cannot
        // both start an attack.
        CancelInvoke("StartAttack");
        enemyState = EnemyState.Attacking;
        // During a smash the state still becomes Attacking, and FinishGroundSmash then re-invokes
        // StartAttack to make the actual choice.
        if (!smashing)
        {
            SelectAttackType();
        }
    }

    /// <summary>
    /// One roll in [0,1] is split into quarter bands; a band whose streak is at its maximum falls
    /// through to the next check. For example, a roll of 0.1 with teleport maxed passes the melt
    /// test, since 0.1 &lt; 0.5. If every check is refused, arms are launched regardless of their
    /// streak limit. With a max of 1, an attack cannot follow itself except through that fallback.
    /// </summary>
    private void SelectAttackType()
    {
        float randomRange = UnityEngine.Random.Range(0f, 1f);

        if (randomRange < 0.25f && successiveTeleportAttacks < maxSuccessiveTeleportAttacks)
        {
            // Teleport attack
            successiveTeleportAttacks++;
            successiveMeltAttacks = 0;
            successiveLaunchArmsAttacks = 0;
            successiveProjectileAttacks = 0;
            StartTeleportAttack();
        }
        else if (randomRange < 0.50f && successiveMeltAttacks < maxSuccessiveMeltAttacks)
        {
            successiveMeltAttacks++;
            successiveTeleportAttacks = 0;
            successiveLaunchArmsAttacks = 0;
            successiveProjectileAttacks = 0;
            // Melt attack
            StartMelting();
        }
        else if (randomRange < 0.75f && successiveLaunchArmsAttacks < maxSuccessiveLaunchArmsAttacks)
        {
            successiveLaunchArmsAttacks++;
            successiveMeltAttacks = 0;
            successiveTeleportAttacks = 0;
            successiveProjectileAttacks = 0;
            // Arms attack
            StartLaunchArms();
        }
        else if (successiveProjectileAttacks < maxSuccessiveProjectileAttacks)
        {
            successiveProjectileAttacks++;
            successiveMeltAttacks = 0;
            successiveTeleportAttacks = 0;
            successiveLaunchArmsAttacks = 0;
            // Shoot attack
            StartShooting();
        }
        else
        {
            successiveLaunchArmsAttacks++;
            successiveMeltAttacks = 0;
            successiveTeleportAttacks = 0;
            successiveProjectileAttacks = 0;
            StartLaunchArms();
        } 
    }

    #region Projectile Attack
    
  /// <summary>
  /// Each call issues one Shoot trigger until numberOfProjectiles is reached. The next call resets
  /// the count and schedules FinishAttack in two seconds, so with 3 projectiles the fourth call
  /// ends the volley.
  /// </summary>
  public void StartShooting()
  {
    if (wiped)
    {
      return;
    }
    if (projectilesDone < numberOfProjectiles)
    {
      if (aimToWill)
      {
        LookToPosition();
      }
      else
      {
        // position + (position - player) is the player's point mirrored through the boss.
        // LookToGivenDiretion subtracts the boss position again, which leaves it facing directly
        // away from the player.
        LookToGivenDiretion(transform.position + (transform.position - heroMerchantTransform.position));

      }

      enemyAnimator.SetTrigger("Shoot");
      projectilesDone++;
    }
    else
    {
      projectilesDone = 0;
      Invoke("FinishAttack", 2);
    }
  }

  /// <summary>
  /// Takes a pooled instance, parents it to the room, places it at the muzzle and copies the boss
  /// scale. It then gives the projectile the pool's return callback and starts it with the current
  /// aim flag, flipping the flag for the next shot.
  /// </summary>
  public void ShootProjectile()
  {
    if (wiped)
    {
      return;
    }
    GameObject projectile = DungeonManager.Instance.poolManager.GetObject(projectilePooledName, true);
    projectile.transform.SetParent(enemy.enemyRoom.transform);
    projectile.transform.position = projectilePosition.position;
    projectile.transform.rotation = Quaternion.identity;
    projectile.transform.localScale = transform.localScale;
    WandererDimensionalEnergyProjectile wandererProjectile = projectile.GetComponent<WandererDimensionalEnergyProjectile>();
    wandererProjectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
    wandererProjectile.projectileOwner = gameObject;
    wandererProjectile.StartMove(aimToWill);
    aimToWill = !aimToWill;
  }
  #endregion



  #region Melt, Eyes aand Beam
  public void StartMelting()
  {
    if (wiped)
    {
      return;
    }
    Vector2 roomCenter = new Vector2(bounds.position.x + bounds.width * .5f,
      bounds.position.y + bounds.height * .5f);

    // Travel time is distance / (speed * 10), the same speed scale MoveEnemy uses. Distance 50 at
    // speed 5 gives 1 second.
    float animTime = Vector2.Distance(transform.position, roomCenter) / (enemy.enemyStats.speed * 10);

    transform.DOMove(roomCenter, animTime, false).SetEase(Ease.Linear)
      .OnComplete(() =>
      {
        // The dissolve and the Melted flag start only after the boss reaches the center.
        StartCoroutine(Melting());
        enemyAnimator.SetBool("Melted",true);
      }).SetUpdate(false).OnUpdate(() =>
      {
        LookToGivenDiretion(roomCenter - (Vector2)transform.position);
      });
  }

  /// <summary>
  /// Ramps _Cutoff from 0 to 1 over meltTime. Mathf.Lerp clamps its t, so an overshoot on the last
  /// frame still writes exactly 1. With meltTime 0 the first frame's division gives infinity and
  /// the loop ends at 1.
  /// </summary>
  private IEnumerator Melting()
  {
    var meltPercentage = 0f;
    var elapsedTime = 0f;
    while (meltPercentage < 1f)
    {
      elapsedTime += Time.deltaTime;
      meltPercentage = elapsedTime / meltTime;
      meltMaterial.SetFloat("_Cutoff", Mathf.Lerp(0f, 1f, meltPercentage));
      yield return null;
    }

    yield return null;
  }

  public void FinishMelt()
  {
    StartCoroutine(NotMelting());
  }

  /// <summary>
  /// Mirror of Melting: the value falls from 1 to 0, and Lerp clamps a negative t to 0.
  /// </summary>
  private IEnumerator NotMelting()
  {
    var meltPercentage = 1f;
    var elapsedTime = 0f;
    while (meltPercentage > 0f)
    {
      elapsedTime += Time.deltaTime;
        
      meltPercentage = 1 - elapsedTime / meltTime;
      meltMaterial.SetFloat("_Cutoff", Mathf.Lerp(0f, 1f, meltPercentage));
      yield return null;
    }
    yield return null;
  }

  /// <summary>
  /// Resets the counter and uses the eye delay before Appear. When the Teleport animator bool is
  /// false, GetTeleportPosition puts the boss on a wall edge and sets the beam angle.
  /// </summary>
  public void StartEyeTeleport()
  {
    if (wiped)
    {
      return;
    }
    teleportsDone = 0;
    timeToAppear = eyeTeleportTimeToAppear;
    InvokeAppear();
  }

  public void CheckIfFinishMelt()
  {
    if (wiped)
    {
      return;
    }

    // Keeps reappearing until Disappear has counted eyeTeleportRepetitions. After that it returns
    // the boss upright to the room center and clears Melted.
    if (teleportsDone < eyeTeleportRepetitions)
    {
      InvokeAppear();
    }
    else
    {
      transform.position = new Vector2(bounds.position.x + bounds.width * .5f,
        bounds.position.y + bounds.height * .5f);
      transform.up = Vector3.up;
      enemyAnimator.SetBool("Melted",false);
    }
  }

  private void StartBeam()
  {
    if (wiped)
    {
      return;
    }
    beam.StartBeamAttack();
    MeltAttackRayScreenShake();
    // The boss stays exposed for beamTime plus vulnerableTime before disappearing, e.g. 2 + 3 = 5
    // seconds.
    Invoke("CallDisappear", beamTime);
  }

  public void StopBeam()
  {
    beam.EndBeamAttack();
  }

  private void CallDisappear()
  {
    Invoke("Disappear", vulnerableTime);
  }
  #endregion

  #region Teleport
  /// <summary>
  /// Setting Teleport makes GetTeleportPosition use the ring around the player and makes Appear
  /// fire TeleportAppear. The Disappear call here counts as the first teleport.
  /// </summary>
  public void StartTeleportAttack()
  {
    teleportsDone = 0;
    timeToAppear = teleportTimeToAppear;
    enemyAnimator.SetBool("Teleport",true);
    Disappear();
  }

  public void Disappear()
  {
    enemyAnimator.SetTrigger("Disappear");
    teleportsDone++;
  }

  /// <summary>
  /// With teleportRepetitions 3, counts 1 and 2 lead to Appear and count 3 leads to the smash.
  /// </summary>
  public void CheckIfAttackOrTeleport()
  {
    if (wiped)
    {
      return;
    }
    LookToPosition();
    if (teleportsDone < teleportRepetitions)
    {
      InvokeAppear();
    }
    else
    {
      InvokeTeleportSmash();
    }
  }
  public void InvokeAppear()
  {
    Invoke("Appear", timeToAppear);
  }
  /// <summary>
  /// Faces the player before moving. Only the teleport attack fires TeleportAppear; in the eye
  /// sequence, SetEyeRotation fires the Appear triggers instead.
  /// </summary>
  private void Appear()
  {
    if (wiped)
    {
      return;
    }
    LookToPosition();
    transform.position = GetTeleportPosition();

    if (enemyAnimator.GetBool("Teleport"))
    {
      enemyAnimator.SetTrigger("TeleportAppear");
    }
  }
  public void InvokeTeleportSmash ()
  {
    Invoke("StartTeleportSmash", timeToAppear);
  }

  private void StartTeleportSmash()
  {
    if (wiped)
    {
      return;
    }

    // Teleport is still true here, so the position comes from the ring around the player.
    // teleportsDone has reached the limit, so the distance is exactly minDistanceFromWill tiles.
    transform.position = GetTeleportPosition();
    LookToPosition();

    // Guarantees a nonzero DistanceX for the smash animation.
    if (enemyAnimator.GetFloat("DistanceX") == 0f)
    {
      enemyAnimator.SetFloat("DistanceX",0.1f);
    }
    
    // Cleared after the position is chosen, so later GetTeleportPosition calls take the wall-edge
    // branch.
    enemyAnimator.SetBool("Teleport",false);
    enemyAnimator.SetTrigger("TeleportSmash");
  }

  /// <summary>
  /// In teleport mode the angle is a whole degree from 0 to 359. The distance is random between the
  /// min and max tiles while repetitions remain, and exactly the minimum on the last one: with 3
  /// and 6 tiles of 16, that is 48 to 96 units, then 48.
  /// </summary>
  private Vector2 GetTeleportPosition()
  {
    Vector2 newTargetPosition = Vector2.zero;

    if (enemyAnimator.GetBool("Teleport"))
    {
      // Random second position
      int randomAngle = UnityEngine.Random.Range(0, 360);
      Vector2 newPositionNormalized = Extensions.GetVectorFromAngle(randomAngle, false).normalized;
      float distance = teleportsDone < teleportRepetitions ? UnityEngine.Random.Range(minDistanceFromWill * tileSize, maxDistanceFromWill * tileSize) : minDistanceFromWill * tileSize;

      newTargetPosition = (Vector2) heroMerchantTransform.position + newPositionNormalized * distance;
    }
    else
    {
      // Launch arms
      int horizontal = UnityEngine.Random.Range(0f, 1f) > 0.5f ? 1 : 0;
      int bottomOrLeft = UnityEngine.Random.Range(0f, 1f) > 0.5f ? 1 : 0;

      Vector2 heroMerchantPosition = heroMerchantTransform.position;
      float teleportToX = heroMerchantPosition.x * (1 - horizontal) + (bounds.x + bounds.width * (1 - bottomOrLeft)) *
        horizontal;
      float teleportToY = heroMerchantPosition.y * horizontal + (bounds.y + bounds.height * (1 - bottomOrLeft)) *
        (1 - horizontal);

      SetEyeRotation(horizontal, bottomOrLeft);

      newTargetPosition = new Vector2(teleportToX, teleportToY);
    }

    // The final clamp pulls edge positions inward by the bound offsets, except at the top.
    float x = Mathf.Clamp(newTargetPosition.x, bounds.position.x + bounds.width * xBoundOffset,
      bounds.width + bounds.position.x - bounds.width * xBoundOffset);
    float y = Mathf.Clamp(newTargetPosition.y, bounds.position.y + yBoundOffset * bounds.height,
      bounds.height + bounds.position.y);
    return new Vector2(x, y);
  }
  
  /// <summary>
  /// After a 0.2 second pause, FinishTeleportSmashSmash decides how long the boss waits.
  /// </summary>
  public void InvokeFinishTeleportSmash ()
  {
    Invoke("FinishTeleportSmashSmash", 0.2f);
  }

  /// <summary>
  /// Invoke after teleport smash attack.
  /// If will got damaged finishes the attack shortly. If will hasn't got damaged waits for the shout and then finishes the attack.
  /// </summary>
  private void FinishTeleportSmashSmash()
  {
    if (wiped)
    {
      return;
    }

    // WillDamaged is set by AttackHit and cleared in FinishAttack.
    if (enemyAnimator.GetBool("WillDamaged"))
    {
      Invoke("FinishAttack", 0.2f);
    }
    else
    {
      Invoke("FinishAttack", shoutTime);
    }
  }
  #endregion
  
  #region Launch Arms
  /// <summary>
  /// The arms attack starts with a jump. The arms leave later, in LaunchArms, once OnJumpFinished
  /// has fixed the direction.
  /// </summary>
  private void StartLaunchArms()
  {
    LookToPosition();
    DoJumpAttack();
  }

  public void DoJumpAttack()
  {
    if(!enemy.enemyStats.isAlive)
    {
      return;
    }
    enemyAnimator.SetTrigger("Jump");
    // This offset is boss minus player. Adding it to the boss position lands the boss on the side
    // away from the player, the same distance again. For example, with the boss at (0,0) and the
    // player at (3,4), the landing spot is about (-3,-4) after jitter, then clamped.
    Vector3 distanceToPlayer = transform.position - HeroMerchant.Instance.transform.position;

    if (distanceToPlayer.magnitude > jumpMaxDistance)
    {
      distanceToPlayer = distanceToPlayer.normalized * jumpMaxDistance;
    }

    distanceToPlayer = new Vector2(UnityEngine.Random.Range(distanceToPlayer.x - jumpPositionOffset, distanceToPlayer.x + jumpPositionOffset),
      UnityEngine.Random.Range(distanceToPlayer.y - jumpPositionOffset, distanceToPlayer.y + jumpPositionOffset));    

    Vector3 jumpToPosition = transform.position + distanceToPlayer;
    jumpToPosition = new Vector3(Mathf.Clamp(jumpToPosition.x, bounds.position.x + bounds.width * xBoundOffset,
      bounds.width + bounds.position.x - bounds.width * xBoundOffset),
      Mathf.Clamp(jumpToPosition.y, bounds.position.y + yBoundOffset*bounds.height,  bounds.height + bounds.position.y));
    // For the offset above, normalized (-0.6,-0.8), with maxJumpHeight 10 and reduction 0.5, the
    // height is 14. The arc passed on is |dy| + 14, about 18.
    float jumpingHeight = ReturnJumpHeight(distanceToPlayer.normalized);
    MakeJump(jumpToPosition, Mathf.Abs(jumpToPosition.y-transform.position.y) + jumpingHeight, jumpingTime,
      OnJumpFinished, Ease.OutCubic);
    jumpPosition = jumpToPosition;
  }

  private void OnJumpFinished()
  {
    // Direction from the landing spot to the player. The arm controller's up is set to its
    // opposite, since zero minus v is -v.
    launchDirection = heroMerchantTransform.position - transform.position;
    wandererArmsController.transform.up = Vector2.zero - launchDirection.normalized;
    SetArmsDirection();
  }

  /// <summary>
  /// A horizontal trigger wins when |x| &gt;= 0.5. For example, (0.6,0.8) gives Right, (0.3,0.95)
  /// gives Up, and (0.3,-0.95) or a zero vector gives Down.
  /// </summary>
  private void SetArmsDirection()
  {
    if(launchDirection.normalized.x >= 0.5f)
    {
      enemyAnimator.SetTrigger("ArmsAttackRight");
    }
    else if(launchDirection.normalized.x <= -0.5f)
    {
      enemyAnimator.SetTrigger("ArmsAttackLeft");
    }
    else if(launchDirection.normalized.y >= 0.5f)
    {
      enemyAnimator.SetTrigger("ArmsAttackUp");
    }
    else
    {
      enemyAnimator.SetTrigger("ArmsAttackDown");
    }
  }

  /// <summary>
  /// Gives maxJumpHeight * r for a vertical jump and maxJumpHeight * (2r + 1) for a horizontal one.
  /// With max 10 and r 0.5, that ranges from 5 to 20.
  /// </summary>
  float ReturnJumpHeight(Vector2 normalizedDirection)
  {
    float height = 0;

    float x = Mathf.Abs(normalizedDirection.x);

    height = maxJumpHeight * (verticalJumpReduction + verticalJumpReduction * x + x);

    return height;
  }

  /// <summary>
  /// Casts along launchDirection against armsMask with an effectively unlimited range. On a hit,
  /// the arms extend the clamped distance. On a miss, no launch happens and FinishLaunchArms runs
  /// after 3 seconds.
  /// </summary>
  public void  LaunchArms()
  {
    if (wiped || !enemy.enemyStats.isAlive)
    {
      return;
    }
    wandererArmsController.gameObject.SetActive(true);
    RaycastHit2D hit = Physics2D.Raycast(transform.position, launchDirection,
      9999999f, armsMask);
    Debug.DrawRay(transform.position, launchDirection);

    if (hit.collider)
    {
      float distance = Vector3.Distance(hit.point, transform.position);
      distance = Mathf.Clamp(distance, 0, maxLaunchDistance);

      wandererArmsController.LaunchArms(distance, launchingTime);
      LaunchArmsWallScreenShake();
    }
    else
    {
      Invoke("FinishLaunchArms", 3f);
    }
  }

  private void ArmsHitWill()
  {
    willHit = true;
    Debug.Log("WILL TOUCHED");
  }

  /// <summary>
  /// If the player was already hit, the arms retract at once; otherwise they stay stuck for
  /// stuckTime first.
  /// </summary>
  public void ArmsHitWall()
  {
    wandererArmsController.launchingArms = false;
    if (willHit)
    {
      HideArms();
    }
    else
    {
      StuckArms();
    }
  }

  private void StuckArms()
  {
    Invoke("HideArms", stuckTime);
    LaunchArmsStuckScreenShake();
  }

  /// <summary>
  /// The attack ends when the controller raises onArmsLaunchedFinished, which Init wired to
  /// FinishLaunchArms.
  /// </summary>
  private void HideArms()
  {
    enemyAnimator.SetTrigger("FinishArmsAttack");
    wandererArmsController.HideArms();
  }

  /// <summary>
  /// Also reached through Invoke when the raycast missed. It resets willHit and hides the arms
  /// before ending the attack.
  /// </summary>
  private void FinishLaunchArms()
  {
    if(!enemy.enemyStats.isAlive)
    {
      return;
    }
    willHit = false;
    wandererArmsController.launchingArms = false;
    wandererArmsController.gameObject.SetActive(false);
    FinishAttack();
  }
  #endregion

  #region Ground Smash
  /// <summary>
  /// Stops the body so the smash happens in place. The trigger plays the smash, and the bool keeps
  /// the smashing animation held.
  /// </summary>
  public void GroundSmash()
  {
    smashing = true;
    body.velocity = Vector2.zero;
    enemyAnimator.SetTrigger("Smash");
    enemyAnimator.SetBool("Smashing",true);
  }

  public void InvokeFinishGroundSmash(float time)
  {
    enemyAnimator.SetBool("Smashing", false);
    Invoke("FinishGroundSmash", time);
  }

  /// <summary>
  /// Drops duplicate scheduled finishes. If StartAttack arrived during the smash and skipped
  /// selection, a fresh StartAttack runs 0.5 seconds later.
  /// </summary>
  private void FinishGroundSmash()
  {
    CancelInvoke("FinishGroundSmash");
    smashing = false;
    if (enemyState == EnemyState.Attacking)
    {
      CancelInvoke("StartAttack");
      Invoke("StartAttack", .5f);
    }
  }
  #endregion

  /// <summary>
  /// Clears WillDamaged so the next teleport smash waits for the shout unless the player is hit
  /// again.
  /// </summary>
  private void FinishAttack()
  {
    enemyState = EnemyState.PursuingPlayer;
    MoveEnemy();
    enemyAnimator.SetBool("WillDamaged", false);
    Invoke("StartAttack", timeBetweenAttacks);
  }

  public override void MoveEnemy()
  {
    if (wiped)
    {
      return;
    }
    LookToPosition();
    // Velocity is the unit direction times speed * 10; speed 3 gives 30 units per second.
    body.velocity = (heroMerchantTransform.position - transform.position).normalized * enemy.enemyStats.speed * 10;
  }

  /// <summary>
  /// Replaces exact zeros with 0.001 on both axes, so the animator never gets a zero distance after
  /// this call.
  /// </summary>
  public override void LookToPosition()
  {
    base.LookToPosition();

    if (enemyAnimator.GetFloat("DistanceX") == 0f)
    {
      enemyAnimator.SetFloat("DistanceX", 0.001f);
    }
    
    if (enemyAnimator.GetFloat("DistanceY") == 0f)
    {
      enemyAnimator.SetFloat("DistanceY", 0.001f);
    }
  }

  /// <summary>
  /// The argument is treated as a point, and the boss position is subtracted from it. The larger
  /// axis is kept and the other set to 0, with ties going to X. An offset of (3,-5) gives DistanceY
  /// -5 and DistanceX 0.
  /// </summary>
  private void LookToGivenDiretion(Vector2 direction)
  {
    distanceX = direction.x - transform.position.x;
    distanceY = direction.y - transform.position.y;
    if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
    {
      enemyAnimator.SetFloat("DistanceX", distanceX);
      enemyAnimator.SetFloat("DistanceY", 0f);
    }
    else if (Mathf.Abs(distanceY) > Mathf.Abs(distanceX))
    {
      enemyAnimator.SetFloat("DistanceY", distanceY);
      enemyAnimator.SetFloat("DistanceX", 0f);
    }
  }
        
  /// <summary>
  /// Left edge gives AppearRight with the beam at 0 degrees, right edge AppearLeft at 180, bottom
  /// edge AppearUp at 90, and top edge AppearDown at 270. Each beam points into the room.
  /// </summary>
  public void SetEyeRotation(int horizontal, int bottomOrLeft)
  {
    if (horizontal == 1)
    {
      if (bottomOrLeft == 1)
      {
        enemyAnimator.SetTrigger("AppearRight");
        beam.angle = 0f;
      }
      else
      {
        enemyAnimator.SetTrigger("AppearLeft");
        beam.angle = 180f;
      }
    }
    else
    {
      if (bottomOrLeft == 1)
      {
        enemyAnimator.SetTrigger("AppearUp");
        beam.angle = 90f;
      }
      else
      {
        enemyAnimator.SetTrigger("AppearDown");
        beam.angle = 270f;
      }
    }
  }

  /// <summary>
  /// Each shake helper pairs a controller vibration with a camera rumble in a random direction.
  /// This one and JumpAttackScreenShake read the strong intensity and duration constants.
  /// </summary>
  public void GroundSmashScreenShake()
  {
    HeroMerchant.Instance.heroMerchantController.VibrateForTime(
      Constants.GetFloat("defaultEnemyVibrationIntensity"),
      Constants.GetFloat("defaultEnemyVibrationDuration"));


    CameraManager.Instance.Rumble(
      Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"),
      Constants.GetFloat("enemyDefaultAttackScreenShakeValue"),
      UnityEngine.Random.insideUnitSphere.normalized,
      Constants.GetInt("enemyDefaultScreenShakeVibration")
    );
  }

  /// <summary>
  /// Strong intensity, but a weak vibration duration and weak rumble strength.
  /// </summary>
  public void TeleportAttackScreenShake()
  {
    HeroMerchant.Instance.heroMerchantController.VibrateForTime(
      Constants.GetFloat("defaultEnemyVibrationIntensity"),
      Constants.GetFloat("defaultEnemyWeakVibrationDuration"));

    CameraManager.Instance.Rumble(
      Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"),
      Constants.GetFloat("enemyDefaultWeakAttackScreenShakeValue"),
      UnityEngine.Random.insideUnitSphere.normalized,
      Constants.GetInt("enemyDefaultScreenShakeVibration")
    );
  }

  /// <summary>
  /// Weak durations for both vibration and rumble, with strong vibration intensity and rumble
  /// strength.
  /// </summary>
  public void LaunchArmsWallScreenShake()
  {
    HeroMerchant.Instance.heroMerchantController.VibrateForTime(
      Constants.GetFloat("defaultEnemyVibrationIntensity"),
      Constants.GetFloat("defaultEnemyWeakVibrationDuration"));

    CameraManager.Instance.Rumble(
      Constants.GetFloat("enemyDefaultWeakAttackScreenShakeDuration"),
      Constants.GetFloat("enemyDefaultAttackScreenShakeValue"),
      UnityEngine.Random.insideUnitSphere.normalized,
      Constants.GetInt("enemyDefaultScreenShakeVibration")
    );
  }

  /// <summary>
  /// Uses only the weak constants.
  /// </summary>
  public void LaunchArmsStuckScreenShake()
  {
    HeroMerchant.Instance.heroMerchantController.VibrateForTime(
      Constants.GetFloat("defaultEnemyWeakVibrationIntensity"),
      Constants.GetFloat("defaultEnemyWeakVibrationDuration"));

    CameraManager.Instance.Rumble(
      Constants.GetFloat("enemyDefaultWeakAttackScreenShakeDuration"),
      Constants.GetFloat("enemyDefaultWeakAttackScreenShakeValue"),
      UnityEngine.Random.insideUnitSphere.normalized,
      Constants.GetInt("enemyDefaultScreenShakeVibration")
    );
  }
  
  /// <summary>
  /// The vibration lasts beamTime and the rumble twice that, so both follow the beam length.
  /// </summary>
  public void MeltAttackRayScreenShake()
  {
    HeroMerchant.Instance.heroMerchantController.VibrateForTime(
      Constants.GetFloat("defaultEnemyWeakVibrationIntensity"),
      beamTime);

    CameraManager.Instance.Rumble(
      beamTime * 2,
      Constants.GetFloat("enemyDefaultWeakAttackScreenShakeValue"),
      UnityEngine.Random.insideUnitSphere.normalized,
      Constants.GetInt("enemyDefaultScreenShakeVibration")
    );
  }

  public void JumpAttackScreenShake()
  {
    HeroMerchant.Instance.heroMerchantController.VibrateForTime(
      Constants.GetFloat("defaultEnemyVibrationIntensity"),
      Constants.GetFloat("defaultEnemyVibrationDuration"));

    CameraManager.Instance.Rumble(
      Constants.GetFloat("enemyDefaultAttackScreenShakeDuration"),
      Constants.GetFloat("enemyDefaultAttackScreenShakeValue"),
      UnityEngine.Random.insideUnitSphere.normalized,
      Constants.GetInt("enemyDefaultScreenShakeVibration")
    );
  }

  /// <summary>
  /// Only objects tagged Player count. WillDamaged shortens the teleport-smash wait, and during a
  /// ground smash an extra zero-damage ItemDrain call follows the normal hit.
  /// </summary>
  public override void AttackHit(GameObject other)
  {
    if (other.gameObject.CompareTag("Player"))
    {
      Debug.Log("WillDamaged");
      enemyAnimator.SetBool("WillDamaged",true);
      base.AttackHit(other);
      if (smashing)
      {
        Debug.Log("Drop some items!");
        HeroMerchant.Instance.DealDamageToPlayer(0f, enemy.name, HeroMerchant.DamageType.ItemDrain, enemy);
      }
    }
  }

    public override void OnEnemyDestroyed()
    {
        base.OnEnemyDestroyed();

        // Removes the arm handlers added in Init and the room-exit handler.
        wandererArmsController.onArmsHitWall -= ArmsHitWall;
        wandererArmsController.onHitWill -= ArmsHitWill;
        wandererArmsController.onArmsLaunchedFinished -= FinishLaunchArms;
        enemy.enemyRoom.OnRoomExit -= OnPlayerLeaveRoom;
    }

  /// <summary>
  /// The rumble runs along x, signed by localScale.x, with vibration 0.
  /// </summary>
  public void DoScreenShake()
  {
    CameraManager.Instance.Rumble(Constants.GetFloat("wandererShakeTime"), Constants.GetFloat("wandererShakeForce"),
      Vector3.right * transform.localScale.x, 0);
  }

    public void PushPlayerBack()
    {
    // The direction runs from the boss to the player, so the player is shoved away with magnitude
    // backPushForce.
    HeroMerchant.Instance.heroMerchantController.AddForce((heroMerchantTransform.position - transform.position).normalized * backPushForce);
    }

    /// <summary>
    /// Reads the dungeon's current room rather than enemy.enemyRoom; Init calls it only once.
    /// </summary>
    private Rect GetCurrentRoomBounds()
    {
        DungeonRoom room = DungeonManager.Instance.currentDungeonRoom;
        Vector3 bottomLeftCorner = room.transform.position;
        return room.GetRoomBounds();
    }
    
    /// <summary>
    /// Gets fresh bounds from enemy.enemyRoom. Here the offsets are added as raw world distances,
    /// not as fractions of the room size.
    /// </summary>
    private bool CheckIfInsideRoom()
    {
        Rect newBounds = enemy.enemyRoom.GetRoomBounds();
       

        if (transform.position.x + xBoundOffset > newBounds.xMax)
        {
            return false;
        }
     
        if (transform.position.x - xBoundOffset < newBounds.xMin)
        {
            return false;
        }

        if (transform.position.y + yBoundOffset > newBounds.yMax)
        {
            return false;
        }

        if (transform.position.y - yBoundOffset < newBounds.yMin)
        {
            return false;
        }

        return true;
    }

    public void SwitchRoomArt()
    {
        // Casts the room to the boss room type, then swaps the phase art and hides the HUD.
        DungeonWandererBossRoom currentRoom = enemy.enemyRoom as DungeonWandererBossRoom;
    
        currentRoom.artPhaseOne.SetActive(false);
        currentRoom.artPhaseTwo.SetActive(true);
    
        HUDManager.Instance.ShowAll(false);
    }

  protected override void OnDeath()
  {
    PlaylistManager.Instance.StopAllPlaylists();
    wandererArmsController.gameObject.SetActive(false);
    beam.EndBeamAttack();
    EndedBossDieAnimation();
    // Disabling the component, cancelling every Invoke and stopping coroutines keeps any scheduled
    // attack step from running after death.
    enabled = false;
    CancelInvoke();
    PlayDamagedEffect();
    StopAllCoroutines();
    Platform.Achievements.UnlockAchievement("GREED_IS_OVER");
    GUIManager.Instance.canOpenPanels = false;
    GUIManager.Instance.canOpenPause = false;
  }
}
