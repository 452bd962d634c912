/*
 * Runs a miniboss enemy on top of EnemyBehaviour. ChooseAndApplyAction uses Time.deltaTime, so it
 * expects one call per frame. Each call it may roll when the hero swings a non-bow weapon nearby,
 * then counts down a decision timer and calls Decide when the timer expires or the hero crosses
 * closeRangeUpperLimit. Decide picks bow shots at far range, or a sword swing, sword slide or roll
 * at close range, and starts Animator triggers. Public callbacks such as AttackFinished,
 * RollComplete and DecideToContinueBigSwordCombo clear the shared attacking, rolling and
 * executingSpecialAttack flags and hand control back. A coroutine started in Init re-paths the nav
 * agent toward the hero while those flags allow it, and the boss health bar follows the enemy's
 * health events.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Sirenix.OdinInspector;
using EvsaLin.Platforms;

/// <summary>
/// Most state lives in private flags read by both the per-frame decision code and the approach
/// coroutine, so a new action must set or clear them in the same way as the existing ones.
/// </summary>
public class EvilWillBehaviour : EnemyBehaviour
{
    #region Constants

    /// <summary>
    /// Animator parameter names; they must match the parameters defined in the Animator controller,
    /// or the SetBool, SetTrigger and SetInteger calls here do not drive the intended transitions.
    /// </summary>
    private const string UP_BOOL_KEY = "Up";
    private const string LEFT_BOOL_KEY = "Left";
    private const string FACING_SIDE_BOOL_KEY = "FacingSide";

    private const string IDLE_TRIGG_KEY = "Idle";

    private const string ROLL_TRIGG_KEY = "Roll";

    private const string MOVING_BOOL_KEY = "Moving";

    private const string NORMAL_BOW_TRIGG_KEY = "BowNormal";
    private const string SPECIAL_BOW_TRIGG_KEY = "BowSpecial";

    private const string NORMAL_BIG_SWORD_TRIGG_KEY = "BigSwordNormal";
    private const string SPECIAL_BIG_SWORD_TRIGG_KEY = "BigSwordSpecial";
    private const string SPECIAL_SPEAR_CRASH_TRIGG_KEY = "SpearSpecialCrash";
    private const string CURRENT_COMBO_INT_KEY = "CurrentCombo";

    /// <summary>
    /// Used as the DOMove duration of the roll tween, so the movement ends after this many seconds
    /// whatever the roll clip length is.
    /// </summary>
    private const float ROLL_ANIM_DURATION = 0.6f;
    private const float SPEAR_RUN_DURATION = 2.16f;

    #endregion

    #region Outspector

    [HeaderAttribute("Evil Will")]
    public int closeRangeUpperLimit = 25;
    /// <summary>
    /// Serves both as the obstacle raycast length and as the length of the roll tween.
    /// </summary>
    public int rollDistance = 35;
    public int baseSpeed = 75;
    public int horizontalDifferenceToLookToASide = 100;
    public int verticalDifferenceToLookUpOrDown = 20;
    public float itemDamagePeriod = 1;
    /// <summary>
    /// Cooldown loaded into timeUntilNextRoll in Init and by the defensive roll in
    /// ChooseAndApplyAction.
    /// </summary>
    public float minTimeBetweenRolls = 0.8f;

    [HeaderAttribute("AI Parameters")]
    public float baseTimeBetweenDecisionWhenPlayerFar = 1f;
    public float baseTimeBetweenDecisionWhenPlayerClose = 0.2f;
    /// <summary>
    /// Chance that a far-range shot is a normal arrow; otherwise a special arrow fires unless the
    /// attack counters force a normal shot.
    /// </summary>
    public float farRangeNormalBowChance = 0.7f;
    public float farRangeSpecialBowChance = 0.3f;
    /// <summary>
    /// When the hero is aligned, this is the chance to shoot; otherwise the enemy chases instead.
    /// </summary>
    public float farRangeShootChanceIfPlayerInReach = 0.7f;
    public float closeRangeRollWhenAttackedChance = 0.2f;
    public float rollWhenExecutingComboChance = 0.3f;
    /// <summary>
    /// ApproachPlayer heads for a point this far from the hero along one of the four axes.
    /// </summary>
    public int offsetToHero = 10;

    [HeaderAttribute("Close range probabilities should sum 1")]
    public float closeRangeSpearNormalChance = 0.7f;
    public float closeRangeSpearSpecialAttack = 0.25f;
    public float closeRangeRollAndShootChance = 0.05f;

    [HeaderAttribute("Sword attacks")]
    public float attackMoveDistance = 10;
    public float attackMoveTime = 0.1f;
    /// <summary>
    /// Reach used by the special sword attack's alignment check, wider than the normal sword's
    /// closeRangeUpperLimit at the default values.
    /// </summary>
    public int swordSpecialRunDistance = 50;
    /// <summary>
    /// Nav agent max speed while swordSpecialChasing is set; ApproachPlayer and AttackFinished
    /// restore baseSpeed.
    /// </summary>
    public int swordSpecialRunSpeed = 150;
    /// <summary>
    /// How far SpearSpecialCrash pushes the enemy back from the walls it detects.
    /// </summary>
    public int swordSpecialCrashBounceDistance = 15;
    public int swordSpecialCrashBounceSpeed = 150;
    /// <summary>
    /// Spin count at which SpinCompleted fires the EndSpinning trigger, counted from
    /// currentNumberOfSpins.
    /// </summary>
    public int numberOfSpins = 4;
    /// <summary>
    /// Stop distance of the approach coroutine while swordSpecialChasing is set.
    /// </summary>
    public int aproachSpinDistance = 10;
    /// <summary>
    /// Starts at 1 and is reset to 1 each time a special sword attack begins.
    /// </summary>
    int currentNumberOfSpins = 1;

    public AnimationCurve rollCurve;
    /// <summary>
    /// Margin kept from the room bounds by ClampPosition.
    /// </summary>
    public float objectOffset;
    /// <summary>
    /// timeUntilNextAttack is set to this base plus a random fraction of randomAttackTimeOffset in
    /// Init and on room entry.
    /// </summary>
    public float baseTimeBetweenAttacks;
    public float randomAttackTimeOffset;
    public Ease attackMoveEaseType;
    /// <summary>
    /// OrientateCharacter mirrors this container with an x scale of -1 or 1, so child sword
    /// colliders follow the facing side.
    /// </summary>
    public GameObject swordColliderContainer;

    [HeaderAttribute("Bow attack")]
    public GameObject arrowPrefab;
    
#endregion

    #region Internals
    bool Chasing;
    bool rolling;
    bool Attacking;
    bool ExecutingSpecialAttack;
    bool executingCombo;

    bool swordSpecialChasing;
    List<ItemStack> stolenItems;
    HeroMerchant hero;
    SpriteRenderer spriteRenderer;

    float timeUntilNextDecission;
    float lastDistanceToPlayer;
    Vector2 attackDirection;
    Rect bounds;
    float timeUntilNextAttack;

    /// <summary>
    /// Set by the close-range roll-and-shoot choice; RollComplete calls Decide, which sees this
    /// flag and fires a normal arrow before making any other choice.
    /// </summary>
    bool bowShootAfterRollPending = false;
    /// <summary>
    /// The chasing, attacking and executingSpecialAttack properties wrap their backing fields and
    /// print each change.
    /// </summary>
    public bool chasing
    {
        get { return Chasing; }
        set
        {
            print("CHASE SET " + value);
            Chasing = value;
        }
    }

    public bool attacking
    {
        get { return Attacking; }
        set
        {
            print("SET " + value);
            Attacking = value;
        }
    }

    public bool executingSpecialAttack
    {
        get { return ExecutingSpecialAttack; }
        set
        {
            print("SPECIAL SET " + value);
            ExecutingSpecialAttack = value;
        }
    }

    /// <summary>
    /// Each successful attack increments its own counter and zeroes the others, so a counter holds
    /// how many of that kind happened in a row; Decide reads them to force variety, and the special
    /// bow branch increments specialSpearAttackCount.
    /// </summary>
    int normalBowAttackCount = 0;
    int specialBowAttackCount = 0;
    int normalSpearAttackCount = 0;
    int specialSpearAttackCount = 0;
    #endregion

    #region AnimationsParameters
    Animator animator;
    private bool animMoving;
    private bool lookingUp = false;
    private bool facingSide = false;
    private bool lookingLeft = false;
    private int currentCombo;
    #endregion

    /// <summary>
    /// Pool key combining the enemy name and the prefab name, so enemies with different names use
    /// separate arrow pools.
    /// </summary>
    string arrowPoolName
    {
        get
        {
            return enemy.name + "_" + arrowPrefab.name;
        }
    }
    float timeUntilNextRoll;

    #region  Velocities
    /// <summary>
    /// Last offset applied by the attack step tweens.
    /// </summary>
    float velX;
    float velY;
    #endregion
    #region Overriden Methods
    /// <summary>
    /// Steps after base.Init use enemy, its room and the hero, and the approach coroutine started
    /// here keeps running for the object's lifetime.
    /// </summary>
    public override void Init()
    {
        base.Init();
        AppearInRandomPosition();
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        hero = HeroMerchant.Instance;
        StartCoroutine(PlayerAproximationCoroutine());

        timeUntilNextAttack = baseTimeBetweenAttacks;
        currentCombo = 0;
        // Infinity makes the first distance check count as entering close range when the hero is
        // already near, which forces an immediate decision.
        lastDistanceToPlayer = float.PositiveInfinity;
        ResetDecissionTime();

        DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(arrowPoolName, arrowPrefab, 3, false);

        timeUntilNextRoll = minTimeBetweenRolls;

        enemy.IsMiniBoss = true;
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
        // OnHeroDie removes itself on its first call, so it runs once per subscription.
        HeroMerchant.OnDie += OnHeroDie;
    }

    void OnHeroDie ()
    {
        HeroMerchant.OnDie -= OnHeroDie;
        HUDManager.Instance.DisableBossHealthBar();
    }
    /// <summary>
    /// The base targeting start is delayed two seconds with DOVirtual, so the music, health bar and
    /// welcome scroll are set up before the base class starts targeting.
    /// </summary>
    public override void StartTargetingPlayer()
    {
        PlaylistManager.Instance.StartMinibossFightPlaylist();
        enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;

        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, "WANDERER_DLC/DARK_WILL_MINI_BOSS_SCROLL");
        DOVirtual.DelayedCall(2, () =>
        {
            base.StartTargetingPlayer();
        });
    }

    /// <summary>
    /// Unity calls OnDisable when the component or its object is disabled or destroyed, so the
    /// scroll and the boss bar are hidden on every exit path.
    /// </summary>
    public void OnDisable()
    {
        GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0);
        HUDManager.Instance.DisableBossHealthBarAndName();
    }
    public override void ChooseAndApplyAction()
    {
        if (!canMove)
        {
            enemy.navAgent.Stop();
            return;
        }
        if (!rolling && !attacking)
        {
            OrientateCharacter(hero.transform.position);
        }

        // The roll cooldown keeps counting down during rolls and attacks.
        timeUntilNextRoll -= Time.deltaTime;
        //Rolls away from the player while the player attacks
        if (!rolling)
        {
            // A defensive roll needs every condition: the hero is in a main or secondary attack
            // animation, is not holding a bow, the cooldown is over, the hero is inside
            // closeRangeUpperLimit, and a random draw succeeds.
            if (hero.heroMerchantController.IsPlayingMainAttackAnimation() || hero.heroMerchantController.IsPlayingSecondaryAttackAnimation())
            {
                if (hero.heroMerchantController.currentEquippedWeapon.weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
                {
                    if (timeUntilNextRoll <= 0)
                    {   
                        if (Vector3.Distance(hero.transform.position, transform.position) < closeRangeUpperLimit)
                        {
                            if (Random.value < closeRangeRollWhenAttackedChance)
                            {
                                timeUntilNextRoll = minTimeBetweenRolls;
                                // Roll(true) aims at the hero's position and reverses only when an
                                // obstacle lies within rollDistance in that direction.
                                Roll(true);
                                return;
                            }
                        }
                        
                    }
                }
            }
        }

        //Evaluate if taking the decision
        timeUntilNextDecission -= Time.deltaTime;
        float distanceToplayer = Vector3.Distance(hero.transform.position, transform.position);
        //If the player has left close range or entered the close range, make decission even if there is time left
        bool reactToRangeChange = false;
        // A crossing is seen only with strict comparisons on both sides. For example, with a limit
        // of 25, a last distance of 30 and a new one of 20 forces a decision; a distance of
        // exactly 25 counts as neither side.
        if (distanceToplayer < closeRangeUpperLimit && lastDistanceToPlayer > closeRangeUpperLimit)
        {
            reactToRangeChange = true;
        }
        else if (distanceToplayer > closeRangeUpperLimit && lastDistanceToPlayer < closeRangeUpperLimit)
        {
            reactToRangeChange = true;
        }

        lastDistanceToPlayer = distanceToplayer;


        // While attacking or rolling the timer keeps going negative, so Decide runs on the first
        // frame after the action clears.
        if (timeUntilNextDecission < 0 || reactToRangeChange)
        {
            if (!attacking && !rolling)
            {
                Decide();
                reactToRangeChange = false;
            }
            
        }
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        PlaylistManager.Instance.FadeOutAllMusic(0.5f);
        // Clears the room's music callback, which keeps the faded-out music from being restarted
        // through it.
        enemy.enemyRoom.OnMustPlayMusic = null;
        HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
        HUDManager.Instance.EnableBossHealthBar();
        HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);
        lastDistanceToPlayer = float.PositiveInfinity;
        currentCombo = 0;
        animator.SetInteger(CURRENT_COMBO_INT_KEY, currentCombo);
        AppearInRandomPosition();
        base.EnemyRoom_OnRoomEnter();
        // Adds a random part in the range [0, randomAttackTimeOffset] to the base attack time.
        timeUntilNextAttack = baseTimeBetweenAttacks + Random.value * randomAttackTimeOffset;
        executingSpecialAttack = false;
        attacking = false;
        ResetAttackCounter();
    }

    public override void OnPlayerLeaveRoom()
    {
        base.OnPlayerLeaveRoom();
    }

    /// <summary>
    /// Damage needs the enemy to be alive. The venom effect needs the hero to be alive after the
    /// damage and effectOnAttack to be set.
    /// </summary>
    public void AttackHit(GameObject other, bool venomous)
    {
        if (other.CompareTag("Player"))
        {
            if (enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }
            if (venomous && !HeroMerchant.Instance.heroMerchantStats.isDead)
            {
                print("VENEOMOUS ATTACK:" + venomous);
                if (effectOnAttack)
                {
                    MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemy.enemyStats);
                }
            }
        }
    }

    #region NavMesh Movement
    /// <summary>
    /// The target is the nearest of four points offsetToHero away from the hero along the axes,
    /// which leaves the enemy aligned horizontally or vertically, the only layout
    /// CheckIfPlayerInReach accepts. For example, with the hero at (0,0), an offset of 10 and the
    /// enemy at (30,5), the point (10,0) wins at about 20.6.
    /// </summary>
    void ApproachPlayer()
    {
        enemy.navAgent.Stop();
        if (swordSpecialChasing)
        {
            enemy.navAgent.maxSpeed = swordSpecialRunSpeed;
        }
        else
        {
            enemy.navAgent.maxSpeed = baseSpeed;
        }

        List<Vector2> directions = new List<Vector2> { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
        Vector3 destination = hero.transform.position;
        Vector3 candidate;
        float distance = float.PositiveInfinity;
        float candidateDistance;
        foreach (Vector2 dir in directions)
        {
            candidate = hero.transform.position + (Vector3)(dir.normalized * offsetToHero);
            candidateDistance = Vector3.Distance(transform.position, candidate); 
            if (candidateDistance < distance)
            {
                destination = candidate;
                distance = candidateDistance;
            }
        }

        // During the sword slide the agent runs straight at the hero instead of an aligned point.
        if (swordSpecialChasing)
        {
            enemy.navAgent.SetDestination(hero.transform.position);
        }
        else
        {
            enemy.navAgent.SetDestination(destination);

        }
        animMoving = true;
        animator.SetBool(MOVING_BOOL_KEY, animMoving);
    }


    /// <summary>
    /// Re-paths every 0.15 s while chasing with no roll, attack or special attack, or at any time
    /// during the sword slide; otherwise it polls every frame. Reaching close range clears chasing
    /// and stops the agent.
    /// </summary>
    IEnumerator PlayerAproximationCoroutine()
    {
        WaitForSeconds timeBetweenPathRequests = new WaitForSeconds(0.15f);
        while (true)
        {
            if ((chasing && !rolling && !attacking && !executingSpecialAttack) || swordSpecialChasing)
            {
                if (PlayerReachedCloseRange()) //Stop aproximation if near to hero
                {
                    chasing = false;
                    animMoving = false;
                    enemy.navAgent.Stop();
                    animator.SetBool(MOVING_BOOL_KEY, animMoving);
                }
                else //Aproximate
                {
                    ApproachPlayer();
                }

                yield return timeBetweenPathRequests;
            }
            else
            {
                yield return null;
            }
        }

    }
    #endregion

    /// <summary>
    /// The threshold shrinks to aproachSpinDistance during the sword slide, so the slide closes in
    /// further than normal chasing.
    /// </summary>
    bool PlayerReachedCloseRange()
    {
        int distance = swordSpecialChasing ? aproachSpinDistance : closeRangeUpperLimit;
        if (Vector3.Distance(transform.position, HeroMerchant.Instance.transform.position) < distance)
        {
            return true;
        }
        return false;
    }
    #region Actions
    /// <summary>
    /// Runs from ChooseAndApplyAction and directly from RollComplete. The branch uses
    /// lastDistanceToPlayer as cached by the last ChooseAndApplyAction call rather than measuring
    /// again.
    /// </summary>
    void Decide()
    {
        if (attacking || rolling || executingSpecialAttack)
        {
            return;
        }
        print("Decide");

        // A shot that is queued after a roll fires at the next decision, whatever the range.
        if (bowShootAfterRollPending)
        {
            bowShootAfterRollPending = false;
            StopEnemy();
            TryExecuteAttack(2000, NORMAL_BOW_TRIGG_KEY, true);
            ResetDecissionTime();
            return;
        }

        if (lastDistanceToPlayer > closeRangeUpperLimit)
        {
            //Far range
            #region Far Range
            if (CheckIfPlayerInReach(2000) != Vector2.zero)
            {
                if(Random.value < farRangeShootChanceIfPlayerInReach)
                {
                    chasing = false;
                    StopEnemy();
                    // A normal shot is forced until two have happened in a row, or once
                    // specialSpearAttackCount reaches two. So the first two far shots are always
                    // normal, and later ones are normal with probability farRangeNormalBowChance.
                    if(Random.value < farRangeNormalBowChance || normalBowAttackCount < 2 || specialSpearAttackCount >= 2)
                    {
                        //Normal bow shoot
                        StopEnemy();
                        if (TryExecuteAttack(2000, NORMAL_BOW_TRIGG_KEY, true))
                        {
                            normalBowAttackCount++;
                            normalSpearAttackCount = 0;
                            specialBowAttackCount = 0;
                            specialSpearAttackCount = 0;
                        }
                        else
                        {
                            // Returning here skips ResetDecissionTime, so the negative timer makes
                            // Decide retry on the next idle frame.
                            return;
                        }
                    }
                    else
                    {
                        //Special bow shoot
                        StopEnemy();
                        if (TryExecuteAttack(2000, SPECIAL_BOW_TRIGG_KEY, true))
                        {
                            specialSpearAttackCount++;
                            normalBowAttackCount = 0;
                            normalSpearAttackCount = 0;
                            specialBowAttackCount = 0;
                            // Set after TryExecuteAttack because that call runs StopEnemy, which
                            // clears the flag; it then blocks new decisions until StopEnemy runs
                            // again.
                            executingSpecialAttack = true;
                        }
                        else
                        {
                            return;
                        }
                        
                    }
                    //End special bow shoot
                }
                else
                {
                    //Go near and then decide
                    print("CHASE");
                    chasing = true;
                    ApproachPlayer();
                }
            }
            else
            {
                //Go near and then decide
                print("CHASE");
                chasing = true;
                ApproachPlayer();
            }
            #endregion
        }
        else
        {
            //Close range
            #region Close range
            StopEnemy();
            // A single draw is tested against each threshold in turn, not cumulatively. With the
            // defaults, below 0.05 rolls (if the cooldown allows), 0.05 to 0.25 gives the special
            // attack (a 20% share), and the rest gives the normal swing, unless the counters
            // override.
            float rangeProb = Random.value;
            if(rangeProb < closeRangeRollAndShootChance && timeUntilNextRoll <= 0)
            {
                bowShootAfterRollPending = true;
                // Roll(true) heads toward the hero; RollComplete then fires the queued arrow
                // through Decide.
                Roll(true);
            }
            else if((rangeProb < closeRangeSpearSpecialAttack && specialSpearAttackCount < 2) || normalSpearAttackCount >= 2)
            {
                //Special sword slide
                StopEnemy();
                if (TryExecuteAttack(swordSpecialRunDistance, SPECIAL_BIG_SWORD_TRIGG_KEY, true))
                {
                    normalBowAttackCount = 0;
                    normalSpearAttackCount = 0;
                    specialBowAttackCount = 0;
                    currentNumberOfSpins = 1;
                    specialSpearAttackCount++;
                    executingSpecialAttack = true;
                    print("SPECIAL SWORD");
                }
                else
                {
                    return;
                }
                //End special sword slide
            }
            else
            {
                //Close range big sword
                if(TryExecuteAttack(closeRangeUpperLimit, NORMAL_BIG_SWORD_TRIGG_KEY))
                {
                    normalSpearAttackCount++;
                    normalBowAttackCount = 0;
                    specialBowAttackCount = 0;
                    specialSpearAttackCount = 0;
                    print("SWORD NORMAL");
                }
                else
                {
                    return;
                }
            }
            #endregion
        }
        //Reset decission time
        ResetDecissionTime();
    }

    #endregion

    #region Animations
    /// <summary>
    /// Rolls toward the hero when asked, and away from the hero by default. If the raycast finds an
    /// obstacle within rollDistance, the direction is reversed without checking the reverse path.
    /// </summary>
    void Roll(bool towardsPlayer = false)
    {
        StopEnemy();
        print("ROLL");
        // Only risen obstacles, sunken obstacles and level boundaries can turn the roll around.
        LayerMask mask = (1 << LayerMask.NameToLayer("RisenObstacle")
            | 1 << LayerMask.NameToLayer("SunkenObstacle")
            | 1 << LayerMask.NameToLayer("LevelBoundary"));

        RaycastHit2D hitInfo;
        Vector2 rollDirection;
        if (towardsPlayer)
        {
            rollDirection = hero.transform.position - transform.position;
        }
        else
        {
            rollDirection = transform.position - hero.transform.position;
        }
        hitInfo = Physics2D.Raycast(transform.position, rollDirection, rollDistance, mask);
        if (hitInfo.transform != null)
        {
            rollDirection = -rollDirection;
        }

        rolling = true;
        attacking = false;
        executingSpecialAttack = false;
        OrientateCharacter(transform.position + (Vector3)(rollDirection.normalized * rollDistance));
        animator.SetTrigger(ROLL_TRIGG_KEY);
        // SetUpdate(false) keeps the tween on scaled time, so it slows or pauses with
        // Time.timeScale.
        transform.DOMove(transform.position + (Vector3)(rollDirection.normalized * rollDistance), ROLL_ANIM_DURATION).SetUpdate(false).SetEase(rollCurve);
        // The layer switch lasts for the whole roll; RollComplete sets it back to GroundEnemy.
        this.gameObject.layer = LayerMask.NameToLayer("ItemNoCollision");
    }

    /// <summary>
    /// Besides the base stop, clears chasing, the special-attack flag and the slide chase, and sets
    /// the Moving parameter to false. Any caller that wants those flags set must set them after
    /// this call.
    /// </summary>
    public override void StopEnemy()
    {
        base.StopEnemy();
        chasing = false;
        executingSpecialAttack = false;
        animMoving = false;
        swordSpecialChasing = false;
        animator.SetBool(MOVING_BOOL_KEY, animMoving);
    }
    /// <summary>
    /// Direction is one of four axes, taken from the facing flags last set by OrientateCharacter,
    /// so the arrow follows the current sprite facing rather than the hero's exact position.
    /// </summary>
    void FireArrow(bool special)
    {
        // instantiate the bullet
        EvilWillArrowBehaviour arrow = DungeonManager.Instance.poolManager.GetObject(arrowPoolName, true).GetComponent<EvilWillArrowBehaviour>();
        arrow.transform.position = transform.position;
        arrow.transform.parent = gameObject.transform;
        arrow.gameObject.SetActive(true);
        if (facingSide)
        {
            if (lookingLeft)
            {
                arrow.SetDirection(Vector2.left,special,this);
            }
            else
            {
                arrow.SetDirection(Vector2.right,special,this);
            }
        }
        else
        {
            if (lookingUp)
            {
                arrow.SetDirection(Vector2.up,special,this);
            }
            else
            {
                arrow.SetDirection(Vector2.down,special,this);
            }
        }
    }

    /// <summary>
    /// Probes the four axes for level boundaries within the collider width plus 5 and pushes the
    /// enemy opposite the sum over 0.5 s. For example, walls above and to the right give (1,1),
    /// which moves the enemy about (-10.6,-10.6) at a bounce of 15. Walls on opposite sides cancel
    /// out, and no hit leaves it in place.
    /// </summary>
    void SpearSpecialCrash()
    {
        RaycastHit2D hitInfo;
        LayerMask mask = (1 << LayerMask.NameToLayer("LevelBoundary"));

        float checkDistance;

        Vector2 otherSize = this.GetComponent<BoxCollider2D>().size;
        checkDistance = otherSize.x + 5;

        Vector2 crashAxes = Vector2.zero;



        hitInfo = Physics2D.Raycast(transform.position, Vector2.up, checkDistance, mask);
        if (hitInfo.transform != null)
        {
            crashAxes += Vector2.up;
        }

        hitInfo = Physics2D.Raycast(transform.position, Vector2.down, checkDistance, mask);
        if (hitInfo.transform != null)
        {
            crashAxes += Vector2.down;
        }

        hitInfo = Physics2D.Raycast(transform.position, Vector2.right, checkDistance, mask);
        if (hitInfo.transform != null)
        {
            crashAxes += Vector2.right;
        }

        hitInfo = Physics2D.Raycast(transform.position, Vector2.left, checkDistance, mask);
        if (hitInfo.transform != null)
        {
            crashAxes += Vector2.left;
        }

        transform.DOMove(transform.position + (Vector3)(-crashAxes.normalized * swordSpecialCrashBounceDistance), 0.5f);

    }
    /// <summary>
    /// Tries to excecute attack, only if player is near (exasctly horizontal or exactly vertical)
    /// </summary>
    /// <param name="distance">How far should the attack be</param>
    bool TryExecuteAttack(float distance,string key,bool noFlip=false)
    {
        // Stops the enemy first so no leftover chase movement carries into the attack animation.
        StopEnemy();
        attackDirection = CheckIfPlayerInReach(distance);
        if (attackDirection == Vector2.zero)
        {
            print("ATTACK NOT REACH");
            return false;
        }
        attacking = true;
        // noFlip is passed for bow attacks, which keeps the sprite and sword colliders unmirrored
        // while the direction flags still update.
        OrientateCharacter(hero.transform.position,noFlip);
        animator.SetTrigger(key);
        return true;
    }
    /// <summary>
    /// Side facing is chosen when the horizontal term is larger than the vertical one; both terms
    /// are differences of absolute coordinate values. When not facing a side, lookingLeft is false.
    /// Facing right sets flipX and gives the sword colliders an x scale of -1.
    /// </summary>
    void OrientateCharacter(Vector3 destiny,bool noFlip=false,bool forceWatch = false)
    {
        float horizontalDifference = Mathf.Abs(destiny.x) - Mathf.Abs(transform.position.x);
        float verticalDifference = Mathf.Abs(destiny.y) - Mathf.Abs(transform.position.y);
        if (Mathf.Abs(horizontalDifference) > Mathf.Abs(verticalDifference))
        {
            facingSide = true;
        }
        else
        {
            facingSide = false;
        }
        //look up
        if (transform.position.y < destiny.y)
        {
            lookingUp = true;
        }
        else
        {
            lookingUp = false;
        }
        animator.SetBool(UP_BOOL_KEY, lookingUp);

        animator.SetBool(FACING_SIDE_BOOL_KEY, facingSide);
        //look side
        if (transform.position.x < destiny.x || !facingSide)
        {

            lookingLeft = false;
            spriteRenderer.flipX = true;
            swordColliderContainer.transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            lookingLeft = true;
            spriteRenderer.flipX = false;
            swordColliderContainer.transform.localScale = new Vector3(1, 1, 1);
        }
        animator.SetBool(LEFT_BOOL_KEY, lookingLeft);
        if (noFlip)
        {
            spriteRenderer.flipX = false;
            swordColliderContainer.transform.localScale = new Vector3(1, 1, 1);
        }
    }
    //SLIDE SPECIAL
    public void SpinCompleted()
    {
        currentNumberOfSpins++;
        if(currentNumberOfSpins >= numberOfSpins)
        {
            animator.SetTrigger("EndSpinning");
        }
    }

    /// <summary>
    /// Setting this lets the approach coroutine run despite the attack flags, at
    /// swordSpecialRunSpeed.
    /// </summary>
    public void SwordSpecialStartMoving()
    {
        swordSpecialChasing = true;
    }
    /// <summary>
    /// Re-aims at the hero's current position with noFlip before the special arrow fires.
    /// </summary>
    public void BowSpecialCharged()
    {
        OrientateCharacter(hero.transform.position, true);
    }
    #endregion

    public void SetAttackingFalse()
    {
        attacking = false;
    }

    /// <summary>
    /// Restores speed and sets chasing after StopEnemy, which clears it, so the coroutine resumes
    /// the approach until the next decision.
    /// </summary>
    public void AttackFinished()
    {
        currentCombo = 0;
        animator.SetInteger(CURRENT_COMBO_INT_KEY, currentCombo);
        executingCombo = false;
        print("Attack finished");
        attacking = false;
        enemy.navAgent.maxSpeed = baseSpeed;
        StopEnemy();
        chasing = true;
        ResetDecissionTime();
    }

    /// <summary>
    /// If the hero is still close, it either rolls away by chance (cooldown permitting) or swings
    /// again with a higher combo index; if the hero has left close range, it ends the attack. Both
    /// close paths advance CurrentCombo.
    /// </summary>
    public void DecideToContinueBigSwordCombo()
    {
        if (Vector2.Distance(hero.transform.position, transform.position) < closeRangeUpperLimit)
        {
            if (Random.value < rollWhenExecutingComboChance && timeUntilNextRoll <= 0)
            {
                currentCombo++;
                animator.SetInteger(CURRENT_COMBO_INT_KEY, currentCombo);
                Roll();
            }
            else
            {
                currentCombo++;
                animator.SetInteger(CURRENT_COMBO_INT_KEY, currentCombo);
                executingCombo = true;
                TryExecuteAttack(closeRangeUpperLimit, NORMAL_BIG_SWORD_TRIGG_KEY);
            }
        }
        else
        {
            AttackFinished();
        }
    }

    public void FireNormalArrow()
    {
        FireArrow(false);
    }

    public void FireSpecialArrow()
    {
        FireArrow(true);
    }
    /// <summary>
    /// Restores the normal layer and decides at once instead of waiting for the timer, which is how
    /// a queued post-roll shot fires.
    /// </summary>
    public void RollComplete()
    {
        rolling = false;
        StopEnemy();
        this.gameObject.layer = LayerMask.NameToLayer("GroundEnemy");
        Decide();
    }

    /// <summary>
    /// Steps right unless lookingLeft is set, and lookingLeft is false whenever the enemy is not
    /// facing a side.
    /// </summary>
    public void StartMovingHorizontaly()
    {
        velX = !lookingLeft ? 1 * attackMoveDistance : - 1 * attackMoveDistance;
        transform.DOMoveX(transform.position.x + velX, attackMoveTime).SetEase(attackMoveEaseType).SetUpdate(false);
    }
    public void StartMovingUp()
    {
        velY = 1 * attackMoveDistance;
        transform.DOMoveY(transform.position.y + velY, attackMoveTime).SetEase(attackMoveEaseType).SetUpdate(false);
    }

    public void StartMovingDown()
    {
        velY = -1 * attackMoveDistance;
        transform.DOMoveY(transform.position.y + velY, attackMoveTime).SetEase(attackMoveEaseType).SetUpdate(false);
    }
    #endregion
    #region Utilities
    /// <summary>
    /// Checks in all diiferent directions if the player is in reach (exasctly horizontal or exactly vertical)
    /// </summary>
    /// <param name="distance">How far to look for the player</param>
    /// <returns></returns>
    Vector2 CheckIfPlayerInReach(float distance)
    {
        RaycastHit2D hitInfo;
        LayerMask mask = (1 << LayerMask.NameToLayer("Default"));
        hitInfo = Physics2D.Raycast(transform.position, Vector2.up, distance, mask);
        if (hitInfo.transform != null)
        {
            if (hitInfo.transform.CompareTag("Player") || hitInfo.transform.CompareTag("ActionArea"))
            {
                return Vector2.up;
            }
        }
        hitInfo = Physics2D.Raycast(transform.position, Vector2.down, distance, mask);
        if (hitInfo.transform != null)
        {
            if (hitInfo.transform.CompareTag("Player") || hitInfo.transform.CompareTag("ActionArea"))
            {
                return Vector2.down;
            }
        }

        hitInfo = Physics2D.Raycast(transform.position, Vector2.right, distance, mask);
        if (hitInfo.transform != null)
        {
            if (hitInfo.transform.CompareTag("Player") || hitInfo.transform.CompareTag("ActionArea"))
            {
                return Vector2.right;
            }
        }

        hitInfo = Physics2D.Raycast(transform.position, Vector2.left, distance, mask);
        if (hitInfo.transform != null)
        {
            if (hitInfo.transform.CompareTag("Player") || hitInfo.transform.CompareTag("ActionArea"))
            {
                return Vector2.left;
            }
        }

        // As a side effect, a failed check starts an approach toward an aligned point.
        ApproachPlayer();
        return Vector2.zero;
    }

    void ClampPosition(ref Vector2 pos)
    {
        pos.x = Mathf.Clamp(pos.x, bounds.xMin + objectOffset, bounds.xMax - objectOffset);
        pos.y = Mathf.Clamp(pos.y, bounds.yMin + objectOffset, bounds.yMax - objectOffset);
    }

    /// <summary>
    /// Draws random points in the room bounds until a 9 by 9 box cast at that point hits no
    /// obstacle or boundary, then clamps the point inside the bounds minus objectOffset. The loop
    /// has no attempt limit.
    /// </summary>
    private void AppearInRandomPosition()
    {
        bounds = enemy.enemyRoom.GetRoomBounds();

        //Gets a random position in the room and checks for a clear position
        Vector2 position;
        position = new Vector2();
        LayerMask mask = (1 << LayerMask.NameToLayer("RisenObstacle")
            | 1 << LayerMask.NameToLayer("SunkenObstacle")
            | 1 << LayerMask.NameToLayer("LevelBoundary"));

        bool clearPosition = false;
        while (!clearPosition)
        {
            position.x = Random.Range(bounds.xMin, bounds.xMax);
            position.y = Random.Range(bounds.yMin, bounds.yMax);

            var results = Physics2D.BoxCast(position, Vector2.one * 9, 0, Vector2.zero, 0, mask);

            if (results.collider == null)
            {
                clearPosition = true;
            }
        }

        if (bounds.height == 0)
        {
            bounds = enemy.enemyRoom.GetRoomBounds();
        }

        ClampPosition(ref position);
        transform.position = position;
    }
    #endregion
    public void OnTriggerEnter2D(Collider2D other)
    {
        // Contact damage is skipped when CheckForShieldImpact finds a shield along the last attack
        // direction.
        if (other.CompareTag("Player") && !CheckForShieldImpact())
        {
            DealDamage();
        }
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerProjectile"))
        {
        }
    }
    #region Death and damage
    /// <summary>
    /// The stinger and the achievement come before the base death handling.
    /// </summary>
    protected override void OnDeath()
    {
        PlaylistManager.Instance.PlayMinibossStingerDLC();
        Platform.Achievements.UnlockAchievement("IMPROVE_YOURSELF");
        
        base.OnDeath();
    }
    public void DealDamage()
    {
        HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, gameObject.name, HeroMerchant.DamageType.Normal, this.enemy);
    }

    #endregion

    /// <summary>
    /// The confusion response is used only during the sword slide, and UnStun is deferred by 0.01 s
    /// of scaled time.
    /// </summary>
    public override void OnAppliedConfusedEffect()
    {
        //Stop Spining
        if (swordSpecialChasing)
        {
            DOVirtual.DelayedCall(0.01f, UnStun, false);
        }
    }

    /// <summary>
    /// The condition is checked again because the slide may have ended during the delay; the
    /// animator speed is reset to 1 before EndSpinning is triggered.
    /// </summary>
    public void UnStun()
    {
        if (swordSpecialChasing)
        {
            animator.speed = 1;
            animator.SetTrigger("EndSpinning");
        }
    }

    public override void OnCancelConfusedEffect()
    {

    }


    /// <summary>
    /// Measures the live distance, so the interval matches the range at the moment of the reset,
    /// not the cached lastDistanceToPlayer.
    /// </summary>
    void ResetDecissionTime()
    {
        float timeBetweenDecisions;
        if (Vector3.Distance(transform.position, hero.transform.position) < closeRangeUpperLimit)
        {
            timeBetweenDecisions = baseTimeBetweenDecisionWhenPlayerClose;
        }
        else
        {
            timeBetweenDecisions = baseTimeBetweenDecisionWhenPlayerFar;
        }
        timeUntilNextDecission = timeBetweenDecisions;
    }

    /// <summary>
    /// Checks if there is a shield between shoot
    /// </summary>
    /// <returns></returns>
    bool CheckForShieldImpact()
    {
       if(attackDirection!= Vector2.zero)
        {
            RaycastHit2D[] hitInfo = new RaycastHit2D[5];
            LayerMask mask = (1 << LayerMask.NameToLayer("WeaponCollider") | 
                1 << LayerMask.NameToLayer("Default"));
            hitInfo = Physics2D.RaycastAll(transform.position, attackDirection, closeRangeUpperLimit, mask);
            foreach (RaycastHit2D hit in hitInfo)
            {
                if (hit.transform.CompareTag("Shield"))
                {
                    return true;
                }
                else if (hit.transform.CompareTag("Player"))
                {
                    return false;
                }
            }
        }
        return false;
    }

    void ResetAttackCounter()
    {
        normalBowAttackCount = specialBowAttackCount = normalSpearAttackCount = specialSpearAttackCount = 0;
    }

    /// <summary>
    /// Subscribed to OnHealthChanged, so the HUD follows every health change.
    /// </summary>
    public void UpdateBossHealthBar(float currentHealth)
    {
        HUDManager.Instance.SetBossHealth(currentHealth);
    }
    }
