/*
 * Runs an enemy that waits outside the room, emerges once from beyond the wall opposite the hero
 * merchant's nearest wall, and then keeps attacking by jumping just past a random wall and
 * crossing the room in a straight or diagonal line. ChooseAndApplyAction is the per-tick driver:
 * it calls Appear until OnAppearAnimationFinished sets hasAppeared, then counts
 * timeUntilNextAttack down and starts an attack. An attack is a DOTween chain: StartAttack
 * launches a long move, MiddleAttack (reached by a boundary or door contact or by the move ending)
 * slows into the wall, and EndAttack rearms the timer. SetWormPosAndDir sets position, direction
 * and animator trigger together, and idle sound playback follows the game's pause event.
 */
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;

public class DimensionalWormBehaviour : EnemyBehaviour
{
    /// <summary>
    /// Animator trigger names; SetWormPosAndDir fires exactly one of the eight each time it places
    /// the worm, matching the sign pattern of currentDir.
    /// </summary>
    private const string MOVE_RIGHT_KEY = "MoveRight";
    private const string MOVE_LEFT_KEY = "MoveLeft";
    private const string MOVE_UP_KEY = "MoveUp";
    private const string MOVE_DOWN_KEY = "MoveDown";

    private const string MOVE_UP_RIGHT_KEY = "MoveUpRight";
    private const string MOVE_UP_LEFT_KEY = "MoveUpLeft";
    private const string MOVE_DOWN_RIGHT_KEY = "MoveDownRight";
    private const string MOVE_DOWN_LEFT_KEY = "MoveDownLeft";


    /// <summary>
    /// NullValue is the sentinel ChooseNewSpawnWall starts from; the other four values are the ints
    /// 0 to 3 it draws at random.
    /// </summary>
    private enum FromDirection
    {
        NullValue = -1,
        Up = 0,
        Down = 1,
        Left = 2,
        Right = 3
    }


    /// <summary>
    /// DimensionalWorm
    /// </summary>
    [Header("Dimensional worm")]
    public LayerMask mask;
    public float minTimeBetweenMovements;
    public float maxTimeBetweenMovements;
    /// <summary>
    /// World distance beyond a wall edge of bounds at which SetWormPosAndDir places the worm.
    /// </summary>
    public float apparitionOffsetToWall;
    /// <summary>
    /// Units per second for the long first leg of an attack; MiddleAttack divides it by
    /// fractionOfAttackSpeedAtWhichWormEntersTheWall.
    /// </summary>
    public float attackSpeed;
    /// <summary>
    /// The wait before each attack is drawn between these two, in seconds of Time.deltaTime.
    /// </summary>
    public float minTimeBetweenAttacks;
    public float maxTimeBetweenAttacks;

    public SpriteDepthOrderRender head;
    public SpriteDepthOrderRender tail1;
    public SpriteDepthOrderRender tail2;
    public SpriteDepthOrderRender tail3;
    public SpriteDepthOrderRender shadow;

    /// <summary>
    /// Local positions that ResetToOriginalPositionTailObjects restores before new bobbing tweens
    /// start, so relative moves never pile up.
    /// </summary>
    public Vector2 headOriginalPosition;
    public Vector2 tail1OriginalPosition;
    public Vector2 tail2OriginalPosition;
    public Vector2 tail3OriginalPosition;
    public Vector2 shadowOriginalPosition;

    public Transform soundTransform;


    private FromDirection nextWallToExitFrom;
    private bool hasAppeared;
    private SpriteRenderer wormSpriteRenderer;
    private float timeUntilNextAttack;
    private bool isAttacking;
    private bool appearing;
    /// <summary>
    /// Becomes true 0.35 s into an attack and false in MiddleAttack; only while it is true do
    /// boundary and door contacts cut the first leg short.
    /// </summary>
    private bool appearingToAttack;
    /// <summary>
    /// Not normalized: each axis is -1, 0 or 1, so a diagonal such as (1, -1) has length about
    /// 1.41.
    /// </summary>
    private Vector3 currentDir;
    /// <summary>
    /// Fetched from the enemy's room the first time a user finds its height still zero, then
    /// reused.
    /// </summary>
    private Rect bounds;
    private Tweener move;
    private Tweener tweenHead;
    private Tweener tweenTail1;
    private Tweener tweenTail2;
    private Tweener tweenTail3;
    private EnemyHealthBar _healthBar;
    private Transform _barSuggestedTransform;
    private bool isPlayedByUser;

    /// <summary>
    /// Inset from each room edge used only by the Vector2 ClampPosition, which OnDeath uses to
    /// place drops.
    /// </summary>
    public float objectOffset = 20f;
    /// <summary>
    /// Divisor on attackSpeed for the last 150-unit leg; with attackSpeed 300 and the default 5,
    /// that leg runs at 60 units/s and takes 2.5 s.
    /// </summary>
    public float fractionOfAttackSpeedAtWhichWormEntersTheWall = 5f;


    private void FixedUpdate()
    {
        // The bar is searched for until found; after that, each physics step keeps it unrotated
        // and pinned to the HealthBarPosition child, whatever the worm's own rotation.
        if (!_healthBar)
        {
            _healthBar = GetComponentInChildren<EnemyHealthBar>();
            _barSuggestedTransform = transform.Find("HealthBarPosition");
        }
        else
        {
            _healthBar.transform.rotation = Quaternion.identity;
            _healthBar.transform.position = _barSuggestedTransform.position;
        }
    }

    #region voids
    public override void Init()
    {
        base.Init();

        _healthBar = GetComponentInChildren<EnemyHealthBar>();
        _barSuggestedTransform = transform.Find("HealthBarPosition");

        isAttacking = false;
        appearingToAttack = false;
        // The first attack comes a random time after spawn, counted only once the worm has
        // appeared.
        timeUntilNextAttack = UnityEngine.Random.Range(minTimeBetweenAttacks, maxTimeBetweenAttacks);
        wormSpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        SetPortalBounds();
        // Starts parked beyond the room so nothing shows until Appear places it on a wall.
        MoveOutsideRoom();
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        // hasAppeared is left as it is, so a worm that already appeared goes straight to the
        // attack countdown on re-entry.
        timeUntilNextAttack = UnityEngine.Random.Range(minTimeBetweenAttacks, maxTimeBetweenAttacks);

        isAttacking = false;
        appearingToAttack = false;
        SetPortalBounds();
        MoveOutsideRoom();

    }

    public override void OnPlayerLeaveRoom()
    {
        // Stops any movement tween on the worm so it does not keep travelling while the player is
        // away.
        transform.DOKill();
        base.OnPlayerLeaveRoom();
    }

    public override void StartTargetingPlayer()
    {
        // Marks the appearance as done at once, so ChooseAndApplyAction moves to attack timing.
        OnAppearAnimationFinished();
        PlayIdleSound();
        base.StartTargetingPlayer();
    }

    public override void ChooseAndApplyAction()
    {
        // While the appear animation runs nothing happens; Appear itself sets appearing, so it is
        // called only once per appearance.
        if (!hasAppeared && !appearing)
        {
            Appear();
        }
        else if (!appearing)
        {
            // The timer keeps running down during an attack, but the !isAttacking check blocks a
            // second start and EndAttack redraws it.
            timeUntilNextAttack -= Time.deltaTime;

            if (timeUntilNextAttack <= 0 && !isAttacking)
            {
                StartAttack();
            }
        }

    }

    protected override void OnDeath()
    {
        // If the worm dies outside the inset room area, the drop offset is set to twice the way
        // back inside. Example: objectOffset 20, bounds.xMax 200, worm x 260 gives clamped x 180,
        // offset -80, dropOffset x -160. Inside the area the offset is left untouched.
        Vector2 closestPos = transform.position;
        ClampPosition(ref closestPos);


        if (closestPos != (Vector2)transform.position)
        {
            Vector2 dropOffset = closestPos - (Vector2)transform.position;
            dropOffset *= 2;
            GetComponent<Enemy>().dropOffset = dropOffset;
        }

        transform.DOKill();
        HeroStatistics.Instance.RegisterDimensionalWormDeath();
        StopIdleSound();
        base.OnDeath();
    }

    public override void HealthDecreasedWhenHit(float newValue)
    {
        base.HealthDecreasedWhenHit(newValue);
    }

    private void MoveOutsideRoom()
    {
        // Uses the room position as its centre and puts the worm 80 units past the top-left corner
        // of the room bounds.
        if (bounds.height == 0) bounds = enemy.enemyRoom.GetRoomBounds();
        transform.position = new Vector2(DungeonManager.Instance.currentDungeonRoom.transform.position.x - (bounds.width / 2) - 80,
            DungeonManager.Instance.currentDungeonRoom.transform.position.y + (bounds.height / 2) + 80);
    }

    /// <summary>
    /// Set the position of the worm based on the direction it will appear for or exit from
    /// </summary>
    /// <param name="wallFromWhichTheWormWillExit">The direction that the worm will exit (if headForWill is false)</param>
    /// <param name="headForWill">Is the worm heading for the merchant?</param>
    void SetWormPosAndDir(FromDirection wallFromWhichTheWormWillExit, bool headForWill = false)
    {
        // Picks a point beyond the given wall and a direction into the room. The sideways
        // component is 0 when heading for the hero merchant, otherwise 0 half the time and ±1 a
        // quarter each. Along the wall, the position is the hero merchant's coordinate or a random
        // point 20%–80% along it; with xMin -100, xMax 100 and 0.25, x is -50.
        if (bounds.height == 0) bounds = enemy.enemyRoom.GetRoomBounds();
        float randomValueBetween2Percents80Percents = UnityEngine.Random.Range(0.2f, 0.8f);
        bool bodyPartsDirectioning = UnityEngine.Random.value > 0.5f;

        Vector2 newWormPos = new Vector2();
        int bodyPartsUp = 0;

        switch (wallFromWhichTheWormWillExit)
        {
            case FromDirection.Up:
                {
                    bodyPartsUp = bodyPartsDirectioning && !headForWill ?
                         UnityEngine.Random.value > 0.5f ? 1 : -1 : 0;
                    if (bodyPartsUp == -1)
                    {
                        enemyAnimator.SetTrigger(MOVE_DOWN_LEFT_KEY);
                    }
                    else if (bodyPartsUp == 1)
                    {
                        enemyAnimator.SetTrigger(MOVE_DOWN_RIGHT_KEY);
                    }
                    else
                    {
                        enemyAnimator.SetTrigger(MOVE_DOWN_KEY);
                    }
                    // Coming in from the top, y is -1; bodyPartsUp supplies the sideways x.
                    currentDir = new Vector3(bodyPartsUp, -1, 0);
                    if (headForWill)
                    {
                        newWormPos.x = heroMerchantTransform.position.x;
                    }
                    else
                    {
                        newWormPos.x = bounds.xMin + ((bounds.xMax - bounds.xMin) * randomValueBetween2Percents80Percents);
                    }
                    newWormPos.y = bounds.yMax + apparitionOffsetToWall;
                    break;
                }
            case FromDirection.Down:
                {
                    bodyPartsUp = bodyPartsDirectioning && !headForWill ?
                         UnityEngine.Random.value > 0.5f ? 1 : -1 : 0;
                    if (bodyPartsUp == -1)
                    {
                        enemyAnimator.SetTrigger(MOVE_UP_LEFT_KEY);
                    }
                    else if (bodyPartsUp == 1)
                    {
                        enemyAnimator.SetTrigger(MOVE_UP_RIGHT_KEY);
                    }
                    else
                    {
                        enemyAnimator.SetTrigger(MOVE_UP_KEY);
                    }
                    currentDir = new Vector3(bodyPartsUp, 1, 0);
                    if (headForWill)
                    {
                        newWormPos.x = heroMerchantTransform.position.x;
                    }
                    else
                    {
                        newWormPos.x = bounds.xMin + ((bounds.xMax - bounds.xMin) * randomValueBetween2Percents80Percents);
                    }
                    newWormPos.y = bounds.yMin - apparitionOffsetToWall;
                    break;
                }
            case FromDirection.Left:
                {
                    bodyPartsUp = bodyPartsDirectioning && !headForWill ?
                         UnityEngine.Random.value > 0.5f ? 1 : -1 : 0;
                    if (bodyPartsUp == -1)
                    {
                        enemyAnimator.SetTrigger(MOVE_DOWN_RIGHT_KEY);
                    }
                    else if (bodyPartsUp == 1)
                    {
                        enemyAnimator.SetTrigger(MOVE_UP_RIGHT_KEY);
                    }
                    else
                    {
                        enemyAnimator.SetTrigger(MOVE_RIGHT_KEY);
                    }
                    // For the side walls the sideways component goes on y, so -1 here means down
                    // and 1 means up.
                    currentDir = new Vector3(1, bodyPartsUp, 0);
                    newWormPos.x = bounds.xMin - apparitionOffsetToWall;
                    if (headForWill)
                    {
                        newWormPos.y = heroMerchantTransform.position.y;
                    }
                    else
                    {
                        newWormPos.y = bounds.yMin + ((bounds.yMax - bounds.yMin) * randomValueBetween2Percents80Percents);
                    }
                    break;
                }
            case FromDirection.Right:
                {
                    bodyPartsUp = bodyPartsDirectioning && !headForWill ?
                         UnityEngine.Random.value > 0.5f ? 1 : -1 : 0;
                    if (bodyPartsUp == -1)
                    {
                        enemyAnimator.SetTrigger(MOVE_DOWN_LEFT_KEY);
                    }
                    else if (bodyPartsUp == 1)
                    {
                        enemyAnimator.SetTrigger(MOVE_UP_LEFT_KEY);
                    }
                    else
                    {
                        enemyAnimator.SetTrigger(MOVE_LEFT_KEY);
                    }
                    currentDir = new Vector3(-1, bodyPartsUp, 0);
                    newWormPos.x = bounds.xMax + apparitionOffsetToWall;
                    if (headForWill)
                    {
                        newWormPos.y = heroMerchantTransform.position.y;
                    }
                    else
                    {
                        newWormPos.y = bounds.yMin + ((bounds.yMax - bounds.yMin) * randomValueBetween2Percents80Percents);
                    }
                    break;
                }



        }
        // Tweens restart before the jump, from the original local positions of the parts.
        PlayBodyTween();
        transform.position = newWormPos;

    }

    private void PlayBodyTween()
    {

        if (tweenHead != null)
        {
            // Kill(true) completes each old looping tween before removing it, then the reset below
            // puts the parts back where they started.
            tweenHead.Kill(true);
        }

        if (tweenTail1 != null)
        {
            tweenTail1.Kill(true);
        }
        if (tweenTail2 != null)
        {
            tweenTail2.Kill(true);
        }
        if (tweenTail3 != null)
        {
            tweenTail3.Kill(true);
        }

        ResetToOriginalPositionTailObjects();

        // Head bobs 6 units up and back every 0.5 s forever; each tail segment starts the same
        // loop 0.2 s after the one before, so the bob runs down the body as a wave.
        tweenHead = head.transform.DOBlendableMoveBy(new Vector3(0, 6, 0), .5f)
            .SetUpdate(false).SetLoops(-1, LoopType.Yoyo).SetRelative(true).SetEase(Ease.Linear);

        DOVirtual.DelayedCall(.2f, () =>
       {
           tweenTail1 = tail1.transform.DOBlendableMoveBy(new Vector3(0, 6, 0), .5f)
            .SetUpdate(false).SetLoops(-1, LoopType.Yoyo).SetRelative(true).SetEase(Ease.Linear);
       });
        DOVirtual.DelayedCall(.4f, () =>
       {
           tweenTail2 = tail2.transform.DOBlendableMoveBy(new Vector3(0, 6, 0), .5f)
            .SetUpdate(false).SetLoops(-1, LoopType.Yoyo).SetRelative(true).SetEase(Ease.Linear);
       });
        DOVirtual.DelayedCall(.6f, () =>
       {
           tweenTail3 = tail3.transform.DOBlendableMoveBy(new Vector3(0, 6, 0), .5f)
           .SetUpdate(false).SetLoops(-1, LoopType.Yoyo).SetRelative(true).SetEase(Ease.Linear);
       });


    }

    void ResetToOriginalPositionTailObjects()
    {
        head.transform.localPosition = headOriginalPosition;
        tail1.transform.localPosition = tail1OriginalPosition;
        tail2.transform.localPosition = tail2OriginalPosition;
        tail3.transform.localPosition = tail3OriginalPosition;
        shadow.transform.localPosition = shadowOriginalPosition;
    }

    FromDirection ChooseNewSpawnWall()
    {
        FromDirection fromWall = FromDirection.NullValue;

        // Redraws until the result is neither the sentinel nor the wall used last time, so two
        // attacks in a row never start behind the same wall. Before the first attack the field
        // holds its default, Up.
        while (fromWall == FromDirection.NullValue || fromWall == nextWallToExitFrom)
        {
            fromWall = (FromDirection)(int)UnityEngine.Random.Range(0f, 4f);
        }

        return fromWall;
    }

    FromDirection ChooseOpositeWallToWill()
    {
        FromDirection currentWall = FromDirection.Up;
        float distanceToWall = float.PositiveInfinity;

        // Finds the wall nearest the hero merchant. Because each test uses <=, a tie goes to the
        // later check, in the order Right, Left, Up, Down. Example: hero 10 units from xMin and
        // far from the rest gives Left, so Right is returned.
        if (Mathf.Abs(bounds.xMax - heroMerchantTransform.position.x) <= distanceToWall)
        {
            distanceToWall = Mathf.Abs(bounds.xMax - heroMerchantTransform.position.x);
            currentWall = FromDirection.Right;
        }
        if (Mathf.Abs(bounds.xMin - heroMerchantTransform.position.x) <= distanceToWall)
        {
            distanceToWall = Mathf.Abs(bounds.xMin - heroMerchantTransform.position.x);
            currentWall = FromDirection.Left;
        }
        if (Mathf.Abs(bounds.yMax - heroMerchantTransform.position.y) <= distanceToWall)
        {
            distanceToWall = Mathf.Abs(bounds.yMax - heroMerchantTransform.position.y);
            currentWall = FromDirection.Up;
        }
        if (Mathf.Abs(bounds.yMin - heroMerchantTransform.position.y) <= distanceToWall)
        {
            // Last test, so the distance is not updated.
            currentWall = FromDirection.Down;
        }


        switch (currentWall)
        {
            case FromDirection.Up:
                return FromDirection.Down;
            case FromDirection.Down:
                return FromDirection.Up;
            case FromDirection.Left:
                return FromDirection.Right;
            case FromDirection.Right:
                return FromDirection.Left;
            default:
                Debug.LogError("Problems when finding nearest wall");
                return FromDirection.Up;
        }
    }
    /// <summary>
    /// Clamps the worms position so he stays inside the room
    /// </summary>
    /// <param name="pos"></param>
    void ClampPosition(ref Vector3 pos)
    {
        if (bounds.height == 0) bounds = enemy.enemyRoom.GetRoomBounds();
        // Clamps exactly to the room bounds, unlike the Vector2 overload, which insets by
        // objectOffset.
        pos.x = Mathf.Clamp(pos.x, bounds.xMin, bounds.xMax);
        pos.y = Mathf.Clamp(pos.y, bounds.yMin, bounds.yMax);
    }

    void StartAttack()
    {
        isAttacking = true;

        //set a wall to exit from, making sure that the worm will not appears on the same wall twice
        //in a row (so he doesn't pass the player)
        nextWallToExitFrom = ChooseNewSpawnWall();
        // Half the time the attack lines up with the hero merchant's x or y and runs straight,
        // with no sideways component.
        SetWormPosAndDir(nextWallToExitFrom, UnityEngine.Random.value > 0.5);

        // The 10000-unit target is normally not reached: a boundary or door contact calls
        // MiddleAttack and ends this leg first. Leg time is distance / attackSpeed, so diagonals
        // take longer but move at the same speed.
        Vector3 newPos = transform.position + (currentDir * 10000);
        // Clears any earlier movement tween on the worm before the new leg; child segment tweens
        // are on other transforms and keep running.
        transform.DOKill();

        float timeToReachNewPos = Vector2.Distance(newPos, transform.position) / attackSpeed;
        move = transform.DOMove(newPos, timeToReachNewPos)
            .OnComplete(MiddleAttack)
            .SetEase(Ease.Linear)
            .SetUpdate(false);

        // Contacts with walls or doors in the first 0.35 s of the run are ignored, so the worm can
        // enter from outside the room.
        StartCheckForCollision();
    }

    void MiddleAttack()
    {
        // Clearing this first makes later boundary contacts schedule no further calls while the
        // worm slows into the wall.
        appearingToAttack = false;
        // Continues 150 units along the same direction (about 212 on a diagonal) at the reduced
        // speed, easing in and out.
        Vector2 newPos = transform.position + currentDir * 150;
        float timeToReachNewPos = Vector2.Distance(newPos, transform.position) / (attackSpeed / fractionOfAttackSpeedAtWhichWormEntersTheWall);
        transform.DOKill();
        move = transform.DOMove(newPos, timeToReachNewPos)
            .OnComplete(EndAttack)
            .SetUpdate(false)
            .SetEase(Ease.InOutQuad);
    }

    void EndAttack()
    {
        isAttacking = false;
        timeUntilNextAttack = UnityEngine.Random.Range(minTimeBetweenAttacks, maxTimeBetweenAttacks);

    }

    void StartCheckForCollision()
    {
        // After the delay, boundary contacts start to count; the flag is cleared again in
        // MiddleAttack.
        DOVirtual.DelayedCall(.35f, () => appearingToAttack = true, true).SetUpdate(false);
    }

    public void OnAppearAnimationFinished()
    {
        appearing = false;
        hasAppeared = true;

    }

    private void ClampPosition(ref Vector2 pos)
    {
        if (bounds.height == 0) bounds = enemy.enemyRoom.GetRoomBounds();
        // Example: bounds xMin -200, xMax 200 and objectOffset 20 keep x within -180 to 180.
        pos.x = Mathf.Clamp(pos.x, bounds.xMin + objectOffset, bounds.xMax - objectOffset);
        pos.y = Mathf.Clamp(pos.y, bounds.yMin + objectOffset, bounds.yMax - objectOffset);
    }

    void Appear()
    {
        appearing = true;
        // The first appearance comes from beyond the wall opposite the one nearest the hero
        // merchant.
        SetWormPosAndDir(ChooseOpositeWallToWill());
    }

    public void OnTriggerStay2D(Collider2D other)
    {


        // Each physics step spent touching a wall or door during the first leg schedules
        // MiddleAttack 0.1 s later.
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("DungeonLevelDoor"))
        {
            if (appearingToAttack)
            {
                DOVirtual.DelayedCall(0.1f, MiddleAttack, false).SetUpdate(false);
            }
        }

    }

    public void ApplyDamageToPlayer(Collider2D other)
    {
        // Damage is dealt only when the player is unshielded against this worm, the hero merchant
        // is alive and the worm itself is alive.
        if (other.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject) && !HeroMerchant.Instance.heroMerchantStats.isDead && enemy.enemyStats.isAlive)
        {
            HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name,
              HeroMerchant.DamageType.Normal, enemy);

            if (effectOnAttack)
            {
                MoonlighterEffect.Create(effectOnAttack,
                    HeroMerchant.Instance.gameObject,
                    enemy.enemyStats);
            }
        }


        // Same boundary handling as OnTriggerStay2D, for contacts passed in through this method.
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("DungeonLevelDoor"))
        {
            if (appearingToAttack)
            {
                DOVirtual.DelayedCall(0.1f, MiddleAttack, false).SetUpdate(false);
            }
        }
    }
    #endregion

    #region portal shader stuff

    private void SetPortalBounds()
    {
        Rect roomBounds = DungeonManager.Instance.currentDungeonRoom.GetRoomBounds();
        Vector3 dungeonRoomPos = DungeonManager.Instance.currentDungeonRoom.transform.position;
        // Gives each sprite shader a world rectangle 30 units larger on every side than the
        // current room; for a room at x 0 and 400 wide, X runs from -230 to 230. Reading .material
        // gives each renderer its own material instance, so these values affect only this worm.
        foreach (SpriteRenderer spriteRenderer in aditionalSpriteRenderer)
        {
            spriteRenderer.material.SetFloat("_MinWorldPosX", dungeonRoomPos.x - roomBounds.width / 2 - 30);
            spriteRenderer.material.SetFloat("_MinWorldPosY", dungeonRoomPos.y - roomBounds.height / 2 - 30);
            spriteRenderer.material.SetFloat("_MaxWorldPosX", dungeonRoomPos.x + roomBounds.width / 2 + 30);
            spriteRenderer.material.SetFloat("_MaxWorldPosY", dungeonRoomPos.y + roomBounds.height / 2 + 30);
        }
        enemy.enemySprite.material.SetFloat("_MinWorldPosX", dungeonRoomPos.x - roomBounds.width / 2 - 30);
        enemy.enemySprite.material.SetFloat("_MinWorldPosY", dungeonRoomPos.y - roomBounds.height / 2 - 30);
        enemy.enemySprite.material.SetFloat("_MaxWorldPosX", dungeonRoomPos.x + roomBounds.width / 2 + 30);
        enemy.enemySprite.material.SetFloat("_MaxWorldPosY", dungeonRoomPos.y + roomBounds.height / 2 + 30);

    }

    #endregion

    #region depth render order
    public void ChangeDepthRenderOrder(int firstBodyPartUpInt)
    {

        // Any nonzero value, negative included, counts as up. Up puts tail1 over tail2 and tail2
        // over tail3; otherwise tail2 goes over tail1 and tail3 over tail2.
        bool firstPartIsUp = firstBodyPartUpInt != 0;
        tail1.SetOver(!firstPartIsUp ? null : tail2);
        tail2.SetOver(!firstPartIsUp ? tail1 : tail3);
        tail3.SetOver(!firstPartIsUp ? tail2 : null);

    }
    #endregion

    #region sound
    public void PlayIdleSound()
    {
        // Remembers that the idle loop should be playing, so PauseUnpauseSounds can start it again
        // after a pause.
        isPlayedByUser = true;
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("DimensionalWorm_idle", soundTransform);
    }

    public void StopIdleSound()
    {
        isPlayedByUser = false;
        DarkTonic.MasterAudio.MasterAudio.PauseAllSoundsOfTransform(soundTransform);
    }

    private void Start()
    {
        // The handler is removed in OnDestroy so the event does not keep calling a destroyed worm.
        GameManager.OnGamePaused += PauseUnpauseSounds;
    }

    private void OnDestroy()
    {
        GameManager.OnGamePaused -= PauseUnpauseSounds;

    }

    private void PauseUnpauseSounds(bool isGamePaused)
    {
        if (isGamePaused)
        {
            DarkTonic.MasterAudio.MasterAudio.PauseAllSoundsOfTransform(soundTransform);
        }
        else
        {
            if (isPlayedByUser)
            {
                // On resume, the idle sound is played again with PlaySound3DAtTransform rather
                // than resumed, and only if PlayIdleSound was the last of the two calls.
                DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransform("DimensionalWorm_idle", soundTransform);
            }
        }
    }

    #endregion
}
