/*
 * Runs the desert boss from setup to death. Init fills the fire-shot pool and records every piece
 * as alive; the wake animation locks panels and pause until the start animation ends. Each frame
 * ChooseAndApplyAction counts down a random pause, moving the boss meanwhile, then starts one
 * attack and sets isAttacking, which blocks further choices until EndAttack runs. Charge and
 * Bounce end later, through EndChargeMovement and EndBounce; Fire and Elementals end at once.
 * Piece health reports go through OnPieceValueChanged into a cache that feeds the boss bar, and
 * OnDeath stops every loop, piece and elemental.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvsaLin.Platforms;
using UnityEngine;

/// <summary>
/// The desert boss: a head (this enemy) trailed by a chain of body pieces. Only the pieces can be
/// hurt; the boss health bar shows their total and the boss dies when the last piece is destroyed.
/// Between pauses it picks one attack: a charge of the head until it hits a wall, the pieces
/// bouncing around the arena, a ring of fire shots from the pieces, or fire elementals.
/// </summary>
public class DesertBossBehaviour : BossBehaviour
{
    /// <summary>
    /// The attack is picked by casting a random index over the count of these values, so each value
    /// is one equal share; pieces also carry one of these to say which attack they take part in.
    /// </summary>
    public enum DesertBossAttacks
    {
        Charge,
        Bounce,
        Fire,
        Elementals
    }

    [Header("Desert boss")]
    public List<DesertBossBodyPiece> bodyPieces;

    public float minTimeBetweenAttacks = 2f;
    public float maxTimeBetweenAttacks = 4f;

    [Header("Charge")]
    public float chargeSpeedFactor = 4f;

    [Header("Bounce")]
    public float bounceDuration = 6f;

    [Header("Fire")]
    public GameObject fireProjectile;
    public int fireProjectilesPerPiece = 4;

    [Header("Elementals")]
    public GameObject elementalPrefab;
    public int maxSpawnedElementals = 3;

    /// <summary>
    /// Only pieces still in alivePieces are driven by attacks; destroyed ones leave it but stay in
    /// bodyPieces.
    /// </summary>
    private readonly List<DesertBossBodyPiece> alivePieces = new List<DesertBossBodyPiece>();
    /// <summary>
    /// The last health each piece reported, clamped at zero; it takes precedence over the piece's
    /// own stats when the bar is summed.
    /// </summary>
    private readonly Dictionary<DesertBossBodyPiece, float> piecesHealth = new Dictionary<DesertBossBodyPiece, float>();
    private readonly List<DesertBossElementalBehaviour> spawnedElementals = new List<DesertBossElementalBehaviour>();

    private Rigidbody2D body;
    /// <summary>
    /// Seconds left in the pause before the next attack.
    /// </summary>
    private float timeUntilNextAttack;
    private bool isAttacking;
    private bool isCharging;
    private bool isBouncing;

    /// <summary>
    /// Init and ShootFire both build the pool key here, so they always name the same pool.
    /// </summary>
    private string FireProjectilePooledName
    {
        get
        {
            return enemy.name + "_" + fireProjectile.name;
        }
    }

    public override void Init()
    {
        base.Init();
        body = GetComponent<Rigidbody2D>();
        if (fireProjectile != null)
        {
            // Twenty shots are made up front; ShootFire takes them from this pool and they are
            // handed back through onShouldBeDestroyed.
            DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(FireProjectilePooledName, fireProjectile, 20, true);
        }

        // Clearing both collections lets Init run again without stale pieces, and an empty cache
        // makes the bar read the pieces' stats.
        alivePieces.Clear();
        piecesHealth.Clear();
        foreach (var piece in bodyPieces)
        {
            piece.boss = this;
            alivePieces.Add(piece);
        }
    }

    public override void StartWakeAnimation()
    {
        GUIManager.Instance.canOpenPanels = false;
        GUIManager.Instance.canOpenPause = false;
        enemyAnimator.SetTrigger("StartWakeAnimation");
        // Setting the bar here shows the pieces' total from the start of the wake animation.
        SetBossHealthBar();
    }

    /// <summary>
    /// The head stays invincible after waking: damage goes to the pieces.
    /// </summary>
    public override void EndedBossStartAnimation()
    {
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.canOpenPause = true;
        // Invencible is set after the base call, so it overrides whatever value the base step
        // leaves.
        base.EndedBossStartAnimation();
        enemy.enemyStats.Invencible = true;
        GUIManager.Instance.AllowPanelChange();
    }

    public override void StartMovingEnemy()
    {
        foreach (var piece in alivePieces)
        {
            piece.Initialize();
        }
        isAttacking = false;
        // The first attack waits a random pause, between 2 and 4 seconds with the default range.
        timeUntilNextAttack = Random.Range(minTimeBetweenAttacks, maxTimeBetweenAttacks);
        AllowEnemyMovement();
        StartTargetingPlayer();
    }

    #region Health

    public override void SetBossHealthBar()
    {
        // Max health counts every piece in bodyPieces, destroyed ones included: three pieces of
        // 100 give a bar of 300.
        float maxHealth = 0f;
        float health = 0f;
        foreach (var piece in bodyPieces)
        {
            if (piece.enemy && piece.enemy.enemyStats)
            {
                maxHealth += piece.enemy.enemyStats.maxHealth;
            }
            health += GetPieceHealth(piece);
        }
        HUDManager.Instance.SetMaxBossHealth(maxHealth);
        HUDManager.Instance.SetBossHealth(health);
    }

    /// <summary>
    /// The head's own health changes are not shown: the bar follows the pieces.
    /// </summary>
    public override void UpdateBossHealtBar(float currentHealth)
    {
    }

    /// <summary>
    /// A piece's health changed. The index is the piece's place in bodyPieces; a negative index
    /// means the piece itself tells which one it is.
    /// </summary>
    public void OnPieceValueChanged(int index, float value, DesertBossBodyPiece piece)
    {
        // An index outside bodyPieces, such as -1, keeps the piece passed in.
        if (index >= 0 && index < bodyPieces.Count)
        {
            piece = bodyPieces[index];
        }
        // Clamping keeps an overkill hit from lowering the total below what the other pieces hold.
        piecesHealth[piece] = Mathf.Max(0f, value);

        float health = 0f;
        foreach (var bodyPiece in bodyPieces)
        {
            health += GetPieceHealth(bodyPiece);
        }
        HUDManager.Instance.SetBossHealth(health);
    }

    private float GetPieceHealth(DesertBossBodyPiece piece)
    {
        float health;
        if (piecesHealth.TryGetValue(piece, out health))
        {
            return health;
        }
        return piece.enemy && piece.enemy.enemyStats ? piece.enemy.enemyStats.CurrentHealth : 0f;
    }

    /// <summary>
    /// The chain closes over the destroyed piece; the last one kills the boss.
    /// </summary>
    public void OnPieceDestroyed(DesertBossBodyPiece piece)
    {
        // Remove is false for a piece already destroyed or never registered, so a repeated report
        // does nothing.
        if (!alivePieces.Remove(piece))
        {
            return;
        }
        piecesHealth[piece] = 0f;

        // Pieces follow a target; whoever followed the destroyed piece now follows its target. If
        // C follows B and B follows A, losing B makes C follow A.
        foreach (var other in alivePieces)
        {
            if (other.target == piece)
            {
                other.target = piece.target;
            }
        }

        // The isAlive check keeps this from running again once the head is dead.
        if (alivePieces.Count == 0 && enemy.enemyStats.isAlive)
        {
            enemy.enemyStats.Invencible = false;
            enemy.enemyStats.CurrentHealth = 0f;
        }
    }

    #endregion

    #region Attacks

    public override void ChooseAndApplyAction()
    {
        // While an attack runs, isAttacking stays set until EndAttack clears it.
        if (!canMove || !enemy.enemyStats.isAlive || isAttacking)
        {
            return;
        }

        // The pause shrinks by frame time; until it runs out the boss keeps its normal movement.
        timeUntilNextAttack -= Time.deltaTime;
        if (timeUntilNextAttack > 0f)
        {
            MoveEnemy();
            return;
        }

        DesertBossAttacks attack = (DesertBossAttacks)Random.Range(0, System.Enum.GetValues(typeof(DesertBossAttacks)).Length);
        // With the elemental cap reached, that roll becomes a charge, so Charge then comes up two
        // times in four.
        if (attack == DesertBossAttacks.Elementals && spawnedElementals.Count >= maxSpawnedElementals)
        {
            attack = DesertBossAttacks.Charge;
        }
        StartAttack(attack);
    }

    private void StartAttack(DesertBossAttacks attack)
    {
        isAttacking = true;
        enemyState = EnemyState.Attacking;
        // The boss is stopped before any attack so its normal movement doesn't mix with it.
        StopEnemy();
        switch (attack)
        {
            case DesertBossAttacks.Charge:
                StartChargeMovement();
                break;
            case DesertBossAttacks.Bounce:
                StartBounce();
                break;
            // Fire and Elementals happen in one call, so the attack ends at once and a new pause
            // starts.
            case DesertBossAttacks.Fire:
                ShootFire();
                EndAttack();
                break;
            case DesertBossAttacks.Elementals:
                SpawnElementals();
                EndAttack();
                break;
        }
    }

    private void EndAttack()
    {
        isAttacking = false;
        enemyState = EnemyState.PursuingPlayer;
        // Every attack end draws a fresh pause from the same range.
        timeUntilNextAttack = Random.Range(minTimeBetweenAttacks, maxTimeBetweenAttacks);
    }

    /// <summary>
    /// The head runs straight at where the hero stands; the pieces speed up to keep the chain.
    /// DesertBossHead ends it when the head meets a wall.
    /// </summary>
    private void StartChargeMovement()
    {
        isCharging = true;
        foreach (var piece in alivePieces)
        {
            piece.StartChargeAttack();
        }
        // The direction is taken once, so the charge goes straight and does not follow the hero.
        Vector2 direction = (heroMerchantTransform.position - transform.position).normalized;
        if (body)
        {
            // With speed 50 and the default factor 4, the head moves at 200.
            body.velocity = direction * enemy.enemyStats.speed * chargeSpeedFactor;
        }
        VibrateOnNajaAttack();
    }

    public void EndChargeMovement()
    {
        // A wall hit outside a charge is ignored, and the charge ends only once.
        if (!isCharging)
        {
            return;
        }

        isCharging = false;
        if (body)
        {
            body.velocity = Vector2.zero;
        }
        foreach (var piece in alivePieces)
        {
            piece.EndChargeAttack();
        }
        EndAttack();
    }

    private void StartBounce()
    {
        isBouncing = true;
        foreach (var piece in alivePieces)
        {
            // Only pieces assigned to Bounce take part; the rest keep their place in the chain.
            if (piece.attack == DesertBossAttacks.Bounce)
            {
                piece.StartRandomBounce();
            }
        }
        // EndBounce cancels this pending call first, so ending the bounce early leaves no second
        // run; OnDeath's CancelInvoke also drops it.
        Invoke("EndBounce", bounceDuration);
    }

    private void EndBounce()
    {
        CancelInvoke("EndBounce");
        if (!isBouncing)
        {
            return;
        }

        isBouncing = false;
        foreach (var piece in alivePieces)
        {
            if (piece.attack == DesertBossAttacks.Bounce)
            {
                piece.EndRandomBounce();
            }
        }
        EndAttack();
    }

    /// <summary>
    /// Every fire piece shoots a ring of pooled fire shots around itself.
    /// </summary>
    private void ShootFire()
    {
        if (fireProjectile == null)
        {
            return;
        }

        // Shots are spread evenly: 4 per piece gives 90 degrees, so directions 0, 90, 180 and 270.
        // Max keeps a count of zero from dividing by zero.
        float angleStep = 360f / Mathf.Max(1, fireProjectilesPerPiece);
        foreach (var piece in alivePieces)
        {
            if (piece.attack != DesertBossAttacks.Fire)
            {
                continue;
            }

            piece.StartEmberEffect();
            for (int i = 0; i < fireProjectilesPerPiece; i++)
            {
                Vector2 direction = (i * angleStep).GetVectorFromAngle();
                GameObject go = DungeonManager.Instance.poolManager.GetObject(FireProjectilePooledName);
                go.transform.SetParent(enemy.enemyRoom.transform);
                // Each shot starts 8 units out from the piece's centre along its direction.
                go.transform.position = piece.transform.position + (Vector3)direction * 8f;
                DesertBossFireProyectile projectile = go.GetComponent<DesertBossFireProyectile>();
                // When a shot is done, it goes back to the pool instead of being destroyed.
                projectile.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
                projectile.projectileDirection = direction;
                projectile.projectileOwner = gameObject;
                projectile.StartMove();
            }
        }
        VibrateOnNajaAttack();
    }

    private void SpawnElementals()
    {
        if (elementalPrefab == null)
        {
            return;
        }

        // Spawning tops up to the cap: with a cap of 3 and one elemental alive, two more are made.
        while (spawnedElementals.Count < maxSpawnedElementals)
        {
            GameObject go = Instantiate(elementalPrefab, transform.position, Quaternion.identity);
            DesertBossElementalBehaviour elemental = go.GetComponent<DesertBossElementalBehaviour>();
            elemental.SetParent(this);
            Enemy elementalEnemy = go.GetComponent<Enemy>();
            elementalEnemy.enemyRoom = enemy.enemyRoom;
            elementalEnemy.Init(elementalPrefab.name);
            spawnedElementals.Add(elemental);
        }
    }

    /// <summary>
    /// An elemental reports its death here, freeing a place under the cap.
    /// </summary>
    public void OnSpawnedElementalDeath(DesertBossElementalBehaviour elemental)
    {
        spawnedElementals.Remove(elemental);
    }

    #endregion

    public void VibrateOnNajaAttack()
    {
        // Intensity and duration are read from Constants by name.
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("najaAttackVibrationIntensity"), Constants.GetFloat("najaAttackVibrationDuration"));
    }

    #region Death

    protected override void OnDeath()
    {
        CancelInvoke();
        // isAttacking stays set so ChooseAndApplyAction never starts an attack after death.
        isAttacking = true;
        isCharging = false;
        isBouncing = false;
        canMove = false;
        if (body)
        {
            body.velocity = Vector2.zero;
        }

        foreach (var piece in bodyPieces)
        {
            if (piece)
            {
                piece.StopMovemment();
            }
        }
        // Looping over a copy keeps the loop valid if a dying elemental removes itself through
        // OnSpawnedElementalDeath.
        foreach (var elemental in spawnedElementals.ToArray())
        {
            if (elemental)
            {
                elemental.Die();
            }
        }
        spawnedElementals.Clear();

        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("najaDeathVibrationIntensity"), Constants.GetFloat("najaDeathVibrationDuration"));
        GameManager.Instance.SetGameSpeedForTime(Constants.GetFloat("bossKilledEffectTimeScale"), Constants.GetFloat("bossKilledEffectDuration"));
        MasterAudio.PlaySound("boss_kill_stinger");
        GUIManager.Instance.Flash(Color.white, 0.25f);

        enemyAnimator.speed = Constants.GetFloat("enemyAnimatorDefaultSpeed");
        enemyAnimator.SetTrigger("Death");

        // The hero's pendant, pause and movement are locked for the death sequence.
        HeroMerchant.Instance.canUsePendant = false;
        GUIManager.Instance.canOpenPause = false;
        GUIManager.Instance.PreventPanelChange();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        HeroStatistics.Instance.RegisterNajaDeath();

        FadeWhite(0.6f);
        // Unscaled, so the slowed death effect doesn't stretch it.
        DOVirtual.DelayedCall(0.125f, () => enemy.DropItemsOnDeath(), true).SetUpdate(false);

        // Music fades over half a second as the boss falls.
        PlaylistManager.Instance.FadeOutAllMusic(0.5f);
        Platform.Achievements.UnlockAchievement("DEFEAT_DESERT_BOSS");
    }

    #endregion
}
