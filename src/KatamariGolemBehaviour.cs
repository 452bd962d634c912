/*
 * Drives an enemy that rolls in a straight line across its room until something stops it, then
 * snaps onto a tile and waits for the next roll. Each ChooseAndApplyAction call starts a roll
 * through MakeMove when none is under way. During a roll it ends the roll early if the body leaves
 * the room rect. MakeMove picks the first open direction after currentMove and tweens toward the
 * far obstacle. FinishMove, reached from the tween, collisions or a shield hit, plays impact
 * feedback, snaps to the nearest tile and sets isJumping. OnFinishedMove clears isJumping and
 * isMoving so a new roll can begin. Taking damage points currentMove so the next scan tries the
 * hero's direction first.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;


public class KatamariGolemBehaviour : EnemyBehaviour
{

    [Header("Katamari Golem")]

    public LayerMask mask;

    /// <summary>
    /// Index into posibleMoves of the last chosen direction; starting at -1 makes the first scan
    /// test index (0+1-1)%4 = 0, moving right.
    /// </summary>
    int currentMove = -1;
    /// <summary>
    /// True for the whole cycle, from MakeMove until OnFinishedMove clears it.
    /// </summary>
    bool isMoving = false;
    /// <summary>
    /// Set once landing starts in FinishMove; it blocks a second landing and the out-of-bounds
    /// check until OnFinishedMove.
    /// </summary>
    bool isJumping = false;
    /// <summary>
    /// True only while the roll tween is meant to be running; AttackHit passes contact damage on
    /// only while it is set.
    /// </summary>
    bool isRolling = false;
    /// <summary>
    /// The scan in MakeMove walks this list in order, so the order sets which direction is tried
    /// after which.
    /// </summary>
    List<Vector3> posibleMoves = new List<Vector3>
                {
                    Vector3.right,
                    Vector3.up,
                    -Vector3.right,
                    -Vector3.up,
                };

    /// <summary>
    /// Length of the box cast that decides whether a direction is open.
    /// </summary>
    float moveCheckDistance = 30;
    Rigidbody2D _body;

    Collider2D _collider;

    float speed = 100;
    Tweener move;
    /// <summary>
    /// Room rect, fetched lazily on the first MakeMove; a height of 0 means it has not been fetched
    /// yet.
    /// </summary>
    Rect bounds;
    PlaySoundResult rollSound;
    /// <summary>
    /// Margin ClampPosition keeps between a target and each room edge.
    /// </summary>
    float objectOffset = 20;

    public override void Init()
    {
        canMove = true;
        base.Init();

        _body = gameObject.GetComponent<Rigidbody2D>();
        _collider = gameObject.GetComponent<Collider2D>();

    }

    /// <summary>
    /// Pausing the roll tween fires its OnPause handler, which kills it and queues FinishMove one
    /// second later. currentMove 0 makes the next scan start at index 1, moving up.
    /// </summary>
    public override void EnemyRoom_OnRoomEnter()
    {
        move.Pause();
        _body.velocity = Vector2.zero;

        canMove = true;
        isMoving = false;
        isJumping = false;
        isRolling = false;
        currentMove = 0;
    }

    public override void ChooseAndApplyAction()
    {


        if (canMove)
        {
            if (!isMoving)
            {

                MakeMove();

            }

            else
            {

                // Once landing has begun, position is left to the snap tween, so the bounds check
                // only applies while rolling.
                if (!isJumping && !bounds.Contains(transform.position))
                {
                    FinishMove(() =>
                    {
                        // Runs after the snap tween completes and clamps to the raw room rect,
                        // without objectOffset.
                        transform.position = new Vector2(Mathf.Min(bounds.xMax, Mathf.Max(bounds.xMin, transform.position.x)), Mathf.Min(bounds.yMax, Mathf.Max(bounds.yMin, transform.position.y)));
                    });
                }
            }
        }
    }

    public void MakeMove()
    {

        isMoving = true;

        if (bounds.height == 0) bounds = enemy.enemyRoom.GetRoomBounds();

        LayerMask moveCheckMask = (1 << LayerMask.NameToLayer("RisenObstacle")) | (1 << LayerMask.NameToLayer("SunkenObstacle")) | (1 << LayerMask.NameToLayer("LevelBoundary"));

        for (int i = 0; i < posibleMoves.Count; i++)
        {


            Vector3 targetPos = transform.position + posibleMoves[(i + 1 + currentMove) % posibleMoves.Count] * moveCheckDistance;

            // Example: with currentMove 1, i = 0..3 tests indexes 2, 3, 0, 1, so left, down,
            // right, then up. The first 9x9 box that travels 30 units without touching the mask
            // wins. If all four are blocked, currentMove keeps its value.
            RaycastHit2D hit = Physics2D.BoxCast(transform.position, Vector2.one * 9, 0, posibleMoves[(i + 1 + currentMove) % posibleMoves.Count], moveCheckDistance, moveCheckMask);

            if (hit.collider == null)
            {
                currentMove = (i + 1 + currentMove) % posibleMoves.Count;
                break;
            }
        }


        LookToDirection(posibleMoves[currentMove]);

        // A 1000-unit ray finds where the roll will stop; the stop point is backed off 5 units
        // from the hit so the body ends short of the obstacle.
        RaycastHit2D hit1 = Physics2D.Raycast(transform.position, posibleMoves[currentMove], 1000, moveCheckMask);
        Vector2 finalPos = transform.position + posibleMoves[currentMove] * 1000;

        if (hit1.collider != null)
        {

            finalPos = hit1.point - (Vector2)posibleMoves[currentMove] * 5;
        }

        ClampPosition(ref finalPos);
        // Snaps the target to a tile centre; the tile position is room-local, so the room's world
        // position is added.
        finalPos = enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(finalPos)) + (Vector2)enemy.enemyRoom.transform.position;

        // 0.003 s per unit, so a 200-unit roll takes 0.6 s, after the 0.8 s delay below.
        float speedTime = Vector2.Distance(transform.position, finalPos) * 0.003f;
        Debug.Log("Move");

        bool triggerActive = false;
        isRolling = true;

        // Stops any snap tween still on the transform so it cannot fight the new roll.
        transform.DOKill();
        // Pausing this tween, from FinishMove or room entry, kills it and calls FinishMove a
        // second later. If landing is still in progress by then, that call only clears isRolling.
        move = transform.DOMove(finalPos, speedTime).SetEase(Ease.InOutQuad).SetDelay(0.8f).OnPause(() =>
        {
            move.Kill();
            DOVirtual.DelayedCall(1, () => FinishMove()).SetTarget(this);
        }).OnComplete(new TweenCallback(FinishMove)).SetUpdate(false);
        enemyAnimator.SetTrigger("StartMove");

        // The result is kept so FinishMove, OnDisable, OnDestroy and OnDeath can stop the loop.
        rollSound = MasterAudio.PlaySound("desert_dungeon_katamari_roll");


    }

    /// <summary>
    /// Keeps objectOffset inside the room. For a room spanning x 0..200, x is clamped to 20..180.
    /// </summary>
    void ClampPosition(ref Vector2 pos)
    {
        pos.x = Mathf.Clamp(pos.x, bounds.xMin + objectOffset, bounds.xMax - objectOffset);
        pos.y = Mathf.Clamp(pos.y, bounds.yMin + objectOffset, bounds.yMax - objectOffset);
    }

    void FinishMove()
    {
        FinishMove(null);
    }

    /// <summary>
    /// Only the first call of a cycle lands; later calls while isJumping is set only clear
    /// isRolling. The callback runs after the snap tween completes.
    /// </summary>
    public void FinishMove(System.Action callback = null)
    {

        isRolling = false;

        if (!isJumping)
        {

            Debug.Log("Finished Move");


            // A static body is no longer moved by physics, so collisions cannot push it; the
            // transform tween below still places it.
            _body.bodyType = RigidbodyType2D.Static;

            CameraManager.Instance.Rumble(0.2f, 0.5f, Random.insideUnitSphere.normalized);

            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultStrongEnemyVibrationIntensity"), Constants.GetFloat("defaultStrongEnemyVibrationDuration"));

            if (rollSound != null) rollSound.ActingVariation.Stop();

            move.Pause();
            _body.velocity = Vector2.zero;
            enemyAnimator.SetTrigger("EndMove");
            // Set before the snap tween so collisions during it do not start a second landing.
            isJumping = true;

            int tilePos = enemy.enemyRoom.TranslatePositionToTile(transform.position);
            Vector2 targetPos = enemy.enemyRoom.TranslateTileToPosition(tilePos) + (Vector2)enemy.enemyRoom.transform.position;
            ClampPosition(ref targetPos);

            transform.DOKill();
            // Snaps in 0.35 s to the centre of the current tile, clamped by objectOffset. If this
            // tween is paused, the body jumps straight to the target instead.
            transform.DOMove(targetPos, 0.35f).SetEase(Ease.OutQuint).OnComplete(() =>
            {
                _body.velocity = Vector2.zero;
                callback?.Invoke();
            }).OnPause(() =>
            {
                transform.position = targetPos;
            }).SetUpdate(false);

        }
    }

    /// <summary>
    /// Closes the cycle, so the next ChooseAndApplyAction call starts a new roll.
    /// </summary>
    public void OnFinishedMove()
    {

        isJumping = false;
        isMoving = false;

        _body.velocity = Vector2.zero;
    }

    /// <summary>
    /// Takes a direction; the larger axis wins, and a tie such as (1,1) goes to the vertical
    /// branch.
    /// </summary>
    void LookToDirection(Vector3 position)
    {
        if (Mathf.Abs(position.x) > Mathf.Abs(position.y))
        {
            if (Mathf.Sign(position.x) > 0)
            {
                enemyAnimator.SetBool("DirectionRight", true);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", true);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
        }
        else
        {
            // Solo mirar hacia arriba o abajo
            if (Mathf.Sign(position.y) > 0)
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", true);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", true);
            }

        }

    }

    /// <summary>
    /// Any contact with these tags ends the roll.
    /// </summary>
    public virtual void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("Shield")
           || other.gameObject.CompareTag("LevelBoundary")
           || other.gameObject.CompareTag("Rock")
           || other.gameObject.CompareTag("Hole")
           || other.gameObject.CompareTag("ProyectileBoundary")
           || other.gameObject.CompareTag("SoftEnemy")
           || other.gameObject.CompareTag("HardEnemy"))
        {

            FinishMove();


        }
    }

    /// <summary>
    /// FinishMove clears isRolling before the check below, so a shield hit never passes damage to
    /// the base class.
    /// </summary>
    public override void AttackHit(GameObject other)
    {
        if (other.gameObject.CompareTag("Shield"))
        {
            FinishMove();
        }

        if (isRolling) base.AttackHit(other);
    }

    private void OnDisable()
    {
        if (rollSound != null) rollSound.ActingVariation.Stop();
    }


    private void OnDestroy()
    {
        if (rollSound != null) rollSound.ActingVariation.Stop();
    }

    protected override void OnDeath()
    {

        if (rollSound != null) rollSound.ActingVariation.Stop();
        HeroStatistics.Instance.RegisterKatamarisDeath();
        base.OnDeath();
    }

    /// <summary>
    /// Sets currentMove one before the hero's direction, because the scan starts at currentMove+1.
    /// Example: hero to the left gives index 2, so currentMove is 1 and the scan tries left first.
    /// Index 0 wraps to 3, so the scan starts at (3+1)%4 = 0.
    /// </summary>
    public override void HealthDecreasedWhenHit(float newValue)
    {
        currentMove = posibleMoves.IndexOf(((Vector2)(heroMerchantTransform.position - transform.position)).NormalizeOneDimensional());
        currentMove--;
        if (currentMove == -1) currentMove = posibleMoves.Count - 1;

        base.HealthDecreasedWhenHit(newValue);
    }

    /// <summary>
    /// Same steps as the roll tween's OnPause handler: kill the tween, then FinishMove after one
    /// second.
    /// </summary>
    void bch()
    {
        move.Kill();
        DOVirtual.DelayedCall(1, () => FinishMove()).SetTarget(this);
    }

  
}
