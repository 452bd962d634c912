/*
 * Runs a mini-boss that alternates between vanishing and reappearing at a random spot in its room,
 * and chooses between two attacks handled by separate portal and sphere behaviours. Init hands
 * those behaviours the tuning fields and room bounds. StartTargetingPlayer shows the boss HUD at
 * once and, two seconds later, starts targeting and the first disappearance. ChooseAndApplyAction
 * then counts the state timer down while startTimer is set and flips the state when it runs out.
 * isAttacking and the last two attack choices are shared by SelectNewAttack, the attack starters
 * and EndAttacks, and are mirrored into the animator.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class DimensionalWizardBehaviour : EnemyBehaviour
{
    public DimensionalWizardPortalAttackBehaviour portalAttackBehaviour;
    public DimensionalWizardSphereAttackBehaviour sphereAttackBehaviour;

    private WizardAnimationState currentState;

    [Header("Dimensional Wizard")]
    public float timeInvisible = 0.5f;
    private float currentStatTimer;
    public float timeIdle = 3f;
    private bool isAttacking;
    private bool startTimer;
    public float spriteOffset = 40f;
    private Rect bounds;
    /// <summary>
    /// Null means no attack has been chosen yet; the pair holds the last two choices so
    /// SelectNewAttack can avoid a third repeat.
    /// </summary>
    private bool? lastAttackWasFirstAttack = null;
    private bool? lastLastAttackWasFirstAttack = null;
    private Collider2D enemyCollider;

    [Header("Portal Attack Variables")]
    public int totalItemsFromPortal;
    public float itemsFromPortalLifetime;
    public float portalAttackLifetime;
    [Range(0, 1f)]
    public float portalAttackBombsRelationQuantity;
    public int numberOfObstaclesBeforeOneDirectToWill;
    public float itemFallDuration;

    [Header("Spheres Attack Variables")]
    public int greenSphereBounceNum;
    public int redSphereBounceNum;

    public event Action OnWizardDie;

    public override void Init()
    {
        base.Init();
        enemy.IsMiniBoss = true;
        portalAttackBehaviour.Init(this, totalItemsFromPortal, itemsFromPortalLifetime, portalAttackLifetime, portalAttackBombsRelationQuantity, enemy.enemyRoom.GetRoomBounds(), numberOfObstaclesBeforeOneDirectToWill, itemFallDuration);
        sphereAttackBehaviour.Init(this, greenSphereBounceNum, redSphereBounceNum);
        lastAttackWasFirstAttack = null;
        lastLastAttackWasFirstAttack = null;
        enemyCollider = GetComponent<Collider2D>();
        SetIsAttacking(false);
        // OnHeroDie removes itself, so each subscription made here fires at most once.
        HeroMerchant.OnDie += OnHeroDie;
    }

    private void OnHeroDie()
    {
        HeroMerchant.OnDie -= OnHeroDie;
        HUDManager.Instance.DisableBossHealthBar();
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        PlaylistManager.Instance.FadeOutAllMusic(0.5f);
        // Cleared before the base handler runs, so the room's music callback is no longer set
        // there.
        enemy.enemyRoom.OnMustPlayMusic = null;
        base.EnemyRoom_OnRoomEnter();
    }

    public override void StartTargetingPlayer()
    {
        PlaylistManager.Instance.StartMinibossFightPlaylist();
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, "WANDERER_DLC/DIMENSIONAL_WIZARD_MINI_BOSS_SCROLL");
        // A zero height marks bounds as not yet fetched from the room; Teleport uses the same
        // check.
        if (bounds.height == 0f)
        {
            bounds = enemy.enemyRoom.GetRoomBounds();
        }

        DOVirtual.DelayedCall(2f, () =>
        {
            base.StartTargetingPlayer();
            enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
            SetIsAttacking(false);
            Disappear();
        });
    }

    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }

    /// <summary>
    /// Counts down only while a player is targeted and startTimer is on. With the defaults, Appear
    /// gives 3 s visible, then Disappear gives 0.5 s hidden, then a teleported Appear follows.
    /// Before the timer first runs, currentStatTimer is 0 and currentState defaults to Appear, so
    /// any call goes straight to Disappear.
    /// </summary>
    public override void ChooseAndApplyAction()
    {
        if (targetPlayer && startTimer)
        {
            currentStatTimer -= Time.deltaTime;
        }

        if (currentStatTimer <= 0)
        {
            if (currentState == WizardAnimationState.Appear)
            {
                Disappear();
            }
            else
            {
                Appear();
            }
        }
    }

    public void Disappear()
    {
        enemyAnimator.SetTrigger("Disappear");
        currentState = WizardAnimationState.Disappear;
        currentStatTimer = timeInvisible;
    }

    public void Appear()
    {
        Teleport();
        enemyAnimator.SetTrigger("Appear");
        currentState = WizardAnimationState.Appear;
        currentStatTimer = timeIdle;
    }

    /// <summary>
    /// Sets the animator's DoFirstAttack flag. It is random when there is no history or the last
    /// two choices differ, and otherwise the opposite of the repeated choice. For example, first
    /// then first forces second, while first then second leaves a coin flip, so one kind never runs
    /// three times in a row. Ignored while an attack is running.
    /// </summary>
    public void SelectNewAttack()
    {
        if (isAttacking)
        {
            return;
        }

        bool selectFirstAttack;
        if (lastAttackWasFirstAttack == null)
        {
            selectFirstAttack = UnityEngine.Random.Range(0f, 1f) <= 0.5f;
            enemyAnimator.SetBool("DoFirstAttack", selectFirstAttack);
        }
        else
        {
            if (lastLastAttackWasFirstAttack != lastAttackWasFirstAttack)
            {
                selectFirstAttack = UnityEngine.Random.Range(0f, 1f) <= 0.5f;
                enemyAnimator.SetBool("DoFirstAttack", selectFirstAttack);
            }
            else
            {
                selectFirstAttack = !lastAttackWasFirstAttack.Value;
                enemyAnimator.SetBool("DoFirstAttack", selectFirstAttack);
            }
        }

        lastLastAttackWasFirstAttack = lastAttackWasFirstAttack;
        lastAttackWasFirstAttack = selectFirstAttack;
    }

    public void EndAttacks()
    {
        SetIsAttacking(false);
    }

    public void Teleport()
    {
        if (bounds.height == 0f)
        {
            bounds = enemy.enemyRoom.GetRoomBounds();
        }

        // Random.Range with ints excludes the maximum, so a 400-wide room gives x offsets 50 to
        // 349 from the room's corner, keeping a 50-unit margin.
        transform.position = bounds.position + new Vector2(UnityEngine.Random.Range(50, (int)bounds.width - 50), UnityEngine.Random.Range(50, (int)bounds.height - 50));
    }

    /// <summary>
    /// Damage is dealt through AttackHitSphere and by the falling items themselves; this override
    /// does nothing.
    /// </summary>
    public override void AttackHit(GameObject other)
    {
    }

    /// <summary>
    /// Damages only the player, and only when the player is not shielded, the hero is alive and the
    /// wizard is alive. Green spheres deal Magic damage and others deal Normal.
    /// </summary>
    public void AttackHitSphere(bool isGreenSphere, GameObject other)
    {
        if (other.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject) && !HeroMerchant.Instance.heroMerchantStats.isDead && enemy.enemyStats.isAlive)
        {
            HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, isGreenSphere ? HeroMerchant.DamageType.Magic : HeroMerchant.DamageType.Normal, enemy);
        }
    }

    public void PortalAttack()
    {
        SetIsAttacking(true);
        portalAttackBehaviour.StartAttack();
    }

    public void SpheresAttack()
    {
        SetIsAttacking(true);
        sphereAttackBehaviour.StartAttack();
    }

    protected override void OnDeath()
    {
        PlaylistManager.Instance.PlayMinibossStingerDLC();
        HeroStatistics.Instance.RegisterDimensionalWizardDeath();
        CancelAllAttacks();
        base.OnDeath();
    }

    private void OnDisable()
    {
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0f);
        HUDManager.Instance.DisableBossHealthBarAndName();
    }

    private void CancelAllAttacks()
    {
        portalAttackBehaviour.CancelAttack();
        sphereAttackBehaviour.CancelAttack();
    }

    private void SetIsAttacking(bool value)
    {
        isAttacking = value;
        enemyAnimator.SetBool("IsAttacking", value);
    }

    public void StartEnemyTimer()
    {
        startTimer = true;
    }

    public void StopEnemyTimer()
    {
        startTimer = false;
    }

    public void EneableCollider()
    {
        enemyCollider.enabled = true;
    }

    public void DisableCollider()
    {
        enemyCollider.enabled = false;
    }

    /// <summary>
    /// Called by falling items with their parent object.
    /// </summary>
    public void ReturnProjectileToPool(GameObject projectile)
    {
        DungeonManager.Instance.poolManager.ReturnObject(projectile);
    }

    public void DoWeakVibrationAndScreenShake()
    {
        CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultStrongtAttackScreenShakeValue"), Constants.GetFloat("enemyDefaultStrongAttackScreenShakeDuration"), UnityEngine.Random.insideUnitSphere.normalized, 15);
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultStrongEnemyVibrationIntensity"), Constants.GetFloat("defaultStrongEnemyVibrationDuration"));
    }

    private void OnEnable()
    {
        // Each enable lifts the wizard by spriteOffset, 40 units by default.
        transform.position += new Vector3(0, spriteOffset, 0);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Draws the room bounds shrunk by 75 units in each dimension; bounds stays empty until
        // first fetched.
        Gizmos.DrawWireCube(bounds.center, new Vector3(bounds.width - 75f, bounds.height - 75f, .1f));
    }

    /// <summary>
    /// Appear is the default value, so a new instance starts in the Appear state.
    /// </summary>
    public enum WizardAnimationState
    {
        Appear,
        Disappear
    }
}
