/*
 * Runs a mini-boss that pursues the hero and, on a random cooldown, starts either a smash or a
 * sword attack with animator triggers. The smash grows a ring-shaped polygon collider, line and
 * particles outward from a placeholder. The sword attack opens a portal toward the hero, dashes
 * in, hides the golem and its colliders, then comes out of a second portal near the hero and
 * dashes again. A material clip square around the portal center shrinks and grows to match. It
 * also drives the boss health bar and keeps a flag that decides whether the perfect-kill
 * achievement unlocks at death.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;

/// <summary>
/// Golem Warrior behaviour.
/// </summary>
public class GolemWarriorCorruptedBehaviour : EnemyBehaviour
{
    #region UnityVariables

    [Header("Golem Warrior Corrupt")]
    [Range(0f, 1f)] public float ratioFirstSecondAttack = 0.5f;
    public float rangeToMeleeAttack;
    public float cooldownAttackMin;
    public float cooldownAttackMax;

    public Collider2D enemyCollider;
    public Collider2D enemyAttackCollider;
    public SpriteRenderer golemWarriorRenderer;
    public SpriteRenderer portalRenderer;

    [Header("Golem Warrior Corrupt - Sword Attack")]
    public GameObject portalGO;

    public float swordAttackDissapearTime;
    public float dashAttackForce;
    public float portalDistance;
    public float distanceFromHeroToAppearPortal;
    public Vector2 portalSpawnOffset;

    [Header("Golem Warrior Corrupt - Wave Attack")]

    //Wave attack
    public GameObject waveAttack;
    public Transform waveAttackPlaceholder;
    public float backPushForce;
    public float waveTime;
    public float torusSize;
    public float finalLenght;
    public int definition;
    public Ease waveAnimationEase;
    public PolygonCollider2D waveCircle;
    public List<ParticleSystem> waveEffects;

    public SpriteRenderer portalCenter;
    public SpriteAnimationData teleportEndAnimation;
    public LineRenderer waveLine;
    public GameObject waveAttackHelper;

    #endregion

    #region InternalVariables

    private Rigidbody2D enemyRigidbody;
    /// <summary>
    /// cooldownTime counts unscaled seconds since the last attack began, and an attack is allowed
    /// once it passes nextAttackTime.
    /// </summary>
    private float cooldownTime = 0f;
    private float nextAttackTime = 0f;
    private float distanceToHero;
    private Vector3 directionToHero;
    private float tileSize;
    private bool perfectMiniBoss;
    private Rect saveMarginBoundaries = default(Rect);

    #endregion

    #region UnityMethods

    /// <summary>
    /// It unsubscribes itself, so only the first event clears the perfect flag.
    /// </summary>
    private void OnHeroDamaged(float damage, Enemy enemy)
    {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        perfectMiniBoss = false;
    }

    private void OnHeroDie()
    {
        HeroMerchant.OnDie -= OnHeroDie;
        HUDManager.Instance.DisableBossHealthBar();
    }

    void OnDestroy()
    {
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0f);
        HUDManager.Instance.DisableBossHealthBarAndName();
    }

    #endregion

    #region Boss

    public override void Init()
    {
        base.Init();
        // This gives a first attack no sooner than 2 unscaled seconds after Init.
        nextAttackTime = 2f;
        canMove = true;
        enemyRigidbody = GetComponent<Rigidbody2D>();
        // Reparenting to the room stops the wave and portal from moving with the golem. It is also
        // why OnDeath destroys them explicitly.
        waveAttack.transform.SetParent(enemy.enemyRoom.transform);
        portalGO.transform.SetParent(enemy.enemyRoom.transform);
        // tileSize sets PushPlayerBack's reach of two tiles.
        tileSize = Constants.GetFloat("tileSize");
        ResetPortalBounds();
        enemy.IsMiniBoss = true;
        perfectMiniBoss = true;
        HeroMerchant.OnDealedDamage += OnHeroDamaged;
        HeroMerchant.OnDie += OnHeroDie;
    }

    public override void StartTargetingPlayer()
    {
        base.StartTargetingPlayer();

        // The HUD is set up with the maximum first, then enabled, then given the current health.
        // After that, health changes flow through UpdateBossHealthBar.
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, 2);
    }

    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }


    public override void ChooseAndApplyAction()
    {
        // The timer uses unscaled time and keeps running while the golem is stunned.
        cooldownTime += Time.unscaledDeltaTime;
        if (enemy.enemyBehaviour.enemyState != EnemyState.Stunned)
        {
            if (cooldownTime > nextAttackTime && enemyState != EnemyState.Attacking)
            {
                distanceToHero = Vector2.Distance(transform.position, heroMerchantTransform.position);
                // For example, with a ratio of 0.5, a Random.value of 0.3 gives a smash and 0.7
                // gives a sword attack. A hero beyond range always gets a smash.
                if (distanceToHero <= rangeToMeleeAttack)
                {
                    cooldownTime = 0f;
                    nextAttackTime = Random.Range(cooldownAttackMin, cooldownAttackMax);
                    if (Random.value <= ratioFirstSecondAttack)
                    {
                        DoFirstAttack();
                    }
                    else
                    {
                        DoSecondAttack();
                    }
                }
                else
                {
                    cooldownTime = 0f;
                    nextAttackTime = Random.Range(cooldownAttackMin, cooldownAttackMax);
                    DoFirstAttack();

                }
            }
            else if (canMove && distanceToHero > enemy.navAgent.stoppingDistance)
            {
                LookToPosition();
                MoveEnemy();
            }
            else
            {
                // Unity object checks skip the stop when the enemy or its agent is missing.
                if (enemy && enemy.navAgent)
                    enemy.navAgent.Stop();
            }
        }
    }

    public override void MoveEnemy()
    {
        // The pursuing state is set before the base movement runs.
        enemyState = EnemyState.PursuingPlayer;
        base.MoveEnemy();
    }

    #endregion

    #region Abilities

    public void EndAttack()
    {
        // Resetting both triggers keeps one that was set but never consumed from starting a second
        // attack later.
        enemyAnimator.ResetTrigger("SmashAttack");
        enemyAnimator.ResetTrigger("SwordAttack");
    }

    void DoFirstAttack()
    {
        enemyAnimator.SetTrigger("SmashAttack");
        AttackPlayer();
    }

    public void WaveAttack()
    {
        // The wave starts at the placeholder's current position but does not follow the golem
        // after that.
        waveAttack.transform.position = waveAttackPlaceholder.position;
        DoWave();
    }

    public void PushPlayerBack()
    {
        // The hero is pushed only within two tiles, along the golem-to-hero direction scaled to
        // backPushForce.
        if (Vector3.Distance(transform.position, heroMerchantTransform.position) <= tileSize * 2f)
            HeroMerchant.Instance.heroMerchantController.AddForce((heroMerchantTransform.position - transform.position).normalized * backPushForce);
    }

    void DoSecondAttack()
    {
        enemyAnimator.SetTrigger("SwordAttack");
        AttackPlayer();
    }

    public void CreatePortal()
    {
        SetEntryPortal();
    }

    public void DashToPortal()
    {
        // The dash reuses directionToHero from SetEntryPortal, so CreatePortal must run first. The
        // golem hides at 0.4 s, the clip square shrinks from 60 to 0 over 0.35 s, and the portal
        // sprite animation starts at 0.17 s. Because of SetUpdate(false), these tweens follow
        // scaled time.
        DoDashToPlayer();
        DOVirtual.DelayedCall(0.4f, EnterPortalAndDisableRenderers);
        DOTween.To((x) => SetPortalBounds(x), 60f, 0f, 0.35f).SetEase(Ease.Linear).SetUpdate(false);
        teleportEndAnimation.PlayOnSpriteRenderer(portalCenter).SetDelay(0.17f).SetUpdate(false).OnComplete(ClearPortalSprite);
    }

    void ClearPortalSprite()
    {
        portalCenter.sprite = null;
    }

    void ResetPortalBounds()
    {
        // A half-size of 6000 around the portal center is used as the resting clip square.
        SetPortalBounds(6000f);
    }

    void SetPortalBounds(float _size)
    {
        // The material receives a square of half-size _size centred on the portal center. For
        // example, size 60 at (100, 40) gives X from 40 to 160 and Y from -20 to 100.
        enemy.enemySprite.material.SetFloat("_MinWorldPosX", portalCenter.transform.position.x - _size);
        enemy.enemySprite.material.SetFloat("_MinWorldPosY", portalCenter.transform.position.y - _size);
        enemy.enemySprite.material.SetFloat("_MaxWorldPosX", portalCenter.transform.position.x + _size);
        enemy.enemySprite.material.SetFloat("_MaxWorldPosY", portalCenter.transform.position.y + _size);
    }

    public void EnterPortalAndDisableRenderers()
    {
        // With the renderer and both colliders off, the golem can neither hit nor be hit until
        // DoSwordAttakThroughPortal turns them back on.
        DisableEnemy();
        DisablePortal();
        DOVirtual.DelayedCall(swordAttackDissapearTime, DoSwordAttakThroughPortal);
        GetComponent<Sounds_GolemWarrior>().PauseGolemWarriorIdle();
    }

    void DoSwordAttakThroughPortal()
    {
        GetComponent<Sounds_GolemWarrior>().UnpauseGolemWarriorIdle();
        DOTween.To((x) => SetPortalBounds(x), 0f, 70, 0.15f).SetEase(Ease.Linear).OnComplete(ResetPortalBounds);
        // The exit portal must be placed before the next call, which moves the golem onto it.
        // directionToHero is then taken from that new position, so the second dash aims from the
        // exit.
        SetExitPortal();
        SetEnemyViewAndFinishSwordAttack();
        directionToHero = heroMerchantTransform.position - transform.position;
        DoDashToPlayer();

        // Half a second later the golem goes back to walking, clears its view bools, becomes Idle
        // and resumes pursuit.
        DOVirtual.DelayedCall(0.5f, () => {
            enemyAnimator.SetTrigger("ChangeToWalking");
            DisablePortal();
            ResetAllEnemyViewBool();
            enemyState = EnemyState.Idle;
            AllowEnemyMovement();
            MoveEnemy();
        });
    }

    protected override void OnDeath()
    {
        HeroMerchant.OnDealedDamage -= OnHeroDamaged;
        // The achievement unlocks only if the damage event never fired, since the first firing
        // clears the flag.
        if (perfectMiniBoss)
        {
            EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("GOLEM_WARRIOR_PERFECT");
        }
        HeroStatistics.Instance.RegisterGolemWarriorCorruptedDeath();
        // Both objects were reparented to the room, so destroying the golem alone would leave them
        // behind.
        if (portalGO != null)
            Destroy(portalGO);
        if (waveAttack != null)
            Destroy(waveAttack);
        HUDManager.Instance.DisableBossHealthBar();
        base.OnDeath();
    }

    public void DoWave()
    {
        // A dead golem starts no wave.
        if (enemy.enemyStats.isAlive)
        {
            //Visuals
            foreach (ParticleSystem effect in waveEffects)
            {
                // ShapeModule is a struct view onto the particle system, so setting radius on this
                // copy still changes the effect. Each effect restarts at radius 1.
                ParticleSystem.ShapeModule articleShape = effect.shape;
                effect.Stop();
                articleShape.radius = 1f;
                effect.Stop();
                effect.Play();
            }

            //Variables
            float currentRadius = 1f;

            //Shape instantiation
            ParticleSystem.ShapeModule waveShape = waveAttack.GetComponent<ParticleSystem>().shape;
            ParticleSystem.ShapeModule waveHelperShape = waveAttackHelper.GetComponent<ParticleSystem>().shape;

            // The radius tweens from 1 to finalLenght minus half of torusSize, so the outer edge
            // ends at finalLenght. For example, with finalLenght 10 and torusSize 2, the radius
            // ends at 9, with the inner edge at 8.
            DOTween.To(() => currentRadius, (value) => currentRadius = value, finalLenght - torusSize * 0.5f, waveTime).SetUpdate(false).SetEase(waveAnimationEase)
                .OnUpdate(() =>
                {
                    List<Vector2> innerPoints = new List<Vector2>();
                    List<Vector2> outterPoints = new List<Vector2>();

                    float currentAngle = 0f;
                    // This is integer division: a definition of 8 gives 45 degrees, but 7 gives
                    // 51, so the points cover 357 degrees. A definition of 0 makes the division
                    // throw.
                    float deltaAngle = 360 / definition;
                    waveShape.radius = currentRadius;
                    waveHelperShape.radius = currentRadius;

                    for (int i = 0; i < definition; i++)
                    {
                        // Inner points go forward and outer points are inserted at the front, so
                        // the outer ring runs in reverse. Joined together, they trace one closed
                        // polygon shaped like a ring, each loop closed with its first point.
                        innerPoints.Add(Extensions.GetVectorFromAngle(currentAngle) * (currentRadius - (torusSize * 0.5f)));
                        outterPoints.Insert(0, (Extensions.GetVectorFromAngle(currentAngle) * (currentRadius + (torusSize * 0.5f))));
                        currentAngle += deltaAngle;
                    }

                    innerPoints.Add(innerPoints[0]);
                    outterPoints.Add(outterPoints[0]);

                    innerPoints.AddRange(outterPoints);
                    waveCircle.points = innerPoints.ToArray();
                    // The line draws only the outer edge.
                    waveLine.positionCount = outterPoints.Count;
                    waveLine.SetPositions(ToVector3Array(outterPoints));

                    foreach (ParticleSystem effect in waveEffects)
                    {
                        ParticleSystem.ShapeModule articleShape = effect.shape;
                        articleShape.radius = currentRadius;
                    }
                }).OnComplete(() =>
                {
                    // Clearing the points removes the collider's shape. The state returns to Idle
                    // inside the loop, so it is reset here only when waveEffects has at least one
                    // entry.
                    waveCircle.points = null;
                    foreach (ParticleSystem effect in waveEffects)
                    {
                        ParticleSystem.ShapeModule articleShape = effect.shape;
                        effect.Stop();
                        articleShape.radius = 1f;
                        enemyState = EnemyState.Idle;
                    }
                });
        }
    }

    #endregion

    #region Sword Attack

    void SetEntryPortal()
    {
        directionToHero = heroMerchantTransform.position - transform.position;
        // The entry portal sits portalDistance along the direction from the golem to the hero.
        portalGO.transform.position = transform.position + directionToHero.normalized * portalDistance;
        SetPortalView();
        portalRenderer.enabled = true;
    }

    void SetExitPortal()
    {
        // The exit portal is placed distanceFromHeroToAppearPortal from the hero in a random
        // direction, then clamped into the room. For example, with the hero at x 0, a distance of
        // 5 and a room xMax of 3, the portal's x becomes 3.
        Vector3 portolExitPosition = heroMerchantTransform.position + (Vector3)UnityEngine.Random.insideUnitCircle.normalized * distanceFromHeroToAppearPortal;
        portolExitPosition = new Vector3(Mathf.Clamp(portolExitPosition.x, enemy.enemyRoom.GetRoomBounds().xMin, enemy.enemyRoom.GetRoomBounds().xMax),
                                      Mathf.Clamp(portolExitPosition.y, enemy.enemyRoom.GetRoomBounds().yMin, enemy.enemyRoom.GetRoomBounds().yMax), 0f);
        portalGO.transform.position = portolExitPosition;
        // This debug line shows only in the Scene view and lasts 2 seconds.
        Debug.DrawLine(heroMerchantTransform.position, portolExitPosition, Color.magenta, 2f);
        SetPortalView();
        portalRenderer.enabled = true;
    }

    public void OnDrawGizmos()
    {
    }

    public void DisablePortal()
    {
        portalRenderer.enabled = false;
    }

    void DisableEnemy()
    {
        golemWarriorRenderer.enabled = false;
        enemyCollider.enabled = false;
        enemyAttackCollider.enabled = false;
    }

    void SetPortalView()
    {
        distanceX = heroMerchantTransform.position.x - portalGO.transform.position.x;
        distanceY = heroMerchantTransform.position.y - portalGO.transform.position.y;
        // The larger offset picks the axis, and ties go horizontal. For example, an offset of (3,
        // -3) gives a horizontal portal rotated 90 degrees and flipped because the hero is to the
        // right.
        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            if (distanceX > 0f)
            {
                portalGO.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                portalRenderer.flipY = true;
            }
            else
            {
                portalGO.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
                portalRenderer.flipY = false;

            }
        }
        else
        {
            if (distanceY > 0f)
            {
                portalGO.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
                portalRenderer.flipY = false;
            }
            else
            {
                portalGO.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                portalRenderer.flipY = false;
            }
        }
    }

    void SetEnemyViewAndFinishSwordAttack()
    {
        // The golem teleports onto the exit portal. The same axis rule then sets exactly one
        // direction bool for the finishing animation.
        transform.position = portalGO.transform.position;
        distanceX = heroMerchantTransform.position.x - portalGO.transform.position.x;
        distanceY = heroMerchantTransform.position.y - portalGO.transform.position.y;
        if (Mathf.Abs(distanceX) >= Mathf.Abs(distanceY))
        {
            if (distanceX > 0f)
            {
                enemyAnimator.SetBool("Right", true);
                enemyAnimator.SetBool("Left", false);
                enemyAnimator.SetBool("Up", false);
                enemyAnimator.SetBool("Down", false);
            }
            else
            {
                enemyAnimator.SetBool("Right", false);
                enemyAnimator.SetBool("Left", true);
                enemyAnimator.SetBool("Up", false);
                enemyAnimator.SetBool("Down", false);
            }
        }
        else
        {
            if (distanceY > 0f)
            {
                enemyAnimator.SetBool("Right", false);
                enemyAnimator.SetBool("Left", false);
                enemyAnimator.SetBool("Up", true);
                enemyAnimator.SetBool("Down", false);
            }
            else
            {
                enemyAnimator.SetBool("Right", false);
                enemyAnimator.SetBool("Left", false);
                enemyAnimator.SetBool("Up", false);
                enemyAnimator.SetBool("Down", true);
            }
        }
        enemyAnimator.SetTrigger("FinishSwordAttack");
        golemWarriorRenderer.enabled = true;
        enemyCollider.enabled = true;
        enemyAttackCollider.enabled = true;
    }

    void ResetAllEnemyViewBool()
    {
        enemyAnimator.SetBool("Right", false);
        enemyAnimator.SetBool("Left", false);
        enemyAnimator.SetBool("Up", false);
        enemyAnimator.SetBool("Down", false);
    }

    void DoDashToPlayer()
    {
        // The impulse is scaled by dashAttackForce; a zero direction gives no dash.
        enemyRigidbody.AddForce(directionToHero.normalized * dashAttackForce, ForceMode2D.Impulse);
    }

    private Vector3[] ToVector3Array(List<Vector2> input)
    {
        // LineRenderer.SetPositions takes Vector3, so each point is widened with z set to 0.
        List<Vector3> vects = new List<Vector3>();

        foreach (Vector2 vect in input)
        {
            vects.Add(vect);
        }
        return vects.ToArray();
    }

    public void DoAttackVibrationFromAnimation()
    {
        // Intensity and duration are read from Constants on each call.
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("golemWarriorAttacksVibrationIntensity"), Constants.GetFloat("golemWarriorAttacksVibrationDuration"));
    }

    #endregion
}
