/*
 * Drives a flying enemy that dashes at the hero in a repeating cycle. PrepareChargeAttack halts
 * the body, sets isCharging and fires the Attack trigger; MakeChargeAttack aims at a point up to
 * 150 units toward the hero, with up to 20 degrees of spread, at speed 300; EndCharge, 0.5 s
 * later, sets isReturning and tweens the velocity to zero; EnableCharge, 2 to 6 s after that,
 * clears isCharging so the next ChooseAndApplyAction starts over. In between, MoveEnemy steers
 * desiredDirection toward the hero unless isReturning is set.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class FlyingKamikazeGolemBehaviour : EnemyBehaviour
{
    [Header("Flying Kamikaze Golem")]
    public HeroMerchantController.Direction enemyDirection;

    public List<ParticleSystem> Trails;
    public GameObject Attack;

    bool isCharging;
    Vector3 chargePosition;
    /// <summary>
    /// Stays a zero Rect until the first MakeChargeAttack copies the room bounds, so the bounds
    /// checks skip clamping before the first dash.
    /// </summary>
    Rect bounds;
    float chargeDistance = 150f;
    float boundsBorder = 2f;

    Rigidbody2D _body;
    Collider2D _collider;

    float angle;
    Vector2 desiredDirection;

    /// <summary>
    /// Share of the previous heading kept on each MoveEnemy call; the other 0.02 is steered toward
    /// the hero.
    /// </summary>
    float positionPercent = 0.98f;
    float pursueaArea = 80f;

    bool isReturning = false;

    public override void Init()
    {
        _body = GetComponent<Rigidbody2D>();
        _collider = GetComponent<Collider2D>();
        base.Init();

        isCharging = false;
    }

    public override void EnemyRoom_OnRoomEnter()
    {
        base.EnemyRoom_OnRoomEnter();
        isCharging = false;
    }

    protected override void OnDeath()
    {
        HeroStatistics.Instance.RegisterFlyingKamikazeDeath();
        base.OnDeath();
    }

    public override void ChooseAndApplyAction()
    {
        if (canMove)
        {
            if (!isCharging)
            {
                PrepareChargeAttack();
            }
            else
            {

                if (!isReturning)
                {
                    MoveEnemy();
                }

                if (bounds.width > 0f)
                {
                    if (!bounds.Contains(transform.position))
                    {
                        _body.velocity = Vector2.zero;
                        desiredDirection = Vector2.zero;
                        angle = ((Vector2)Vector3.right).GetAngleFromVector((Vector2)(heroMerchantTransform.position - transform.position));

                        transform.position = new Vector3(
                            Mathf.Clamp(transform.position.x, bounds.xMin + boundsBorder, bounds.xMax - boundsBorder),
                            Mathf.Clamp(transform.position.y, bounds.yMin + boundsBorder, bounds.yMax - boundsBorder)
                            );
                    }
                }
            }
        }
    }

    public override void MoveEnemy()
    {
        // The velocity applied here is the heading from the previous call. Between
        // PrepareChargeAttack and MakeChargeAttack, desiredDirection starts at zero, so the body
        // only creeps toward the hero during the wind-up.
        _body.velocity = desiredDirection;

        Vector2 straightTarget = heroMerchantTransform.position;

        if (bounds.width > 0f)
        {
            straightTarget = new Vector3(
                Mathf.Clamp(straightTarget.x, bounds.x, bounds.x + bounds.width),
                Mathf.Clamp(straightTarget.y, bounds.y, bounds.y + bounds.height)
                );
        }

        // Example: a 300 heading with speed 50 becomes 300 × 0.98 = 294 plus 50 × 3 × 0.02 = 3
        // toward the hero, so a dash bends slowly and decays; repeated calls settle at 3 × speed
        // toward the target.
        desiredDirection = desiredDirection * positionPercent + (straightTarget - (Vector2)transform.position).normalized * enemy.enemyStats.speed * 3f * (1f - positionPercent);

        angle += Time.deltaTime * 3f;
    }

    void PrepareChargeAttack()
    {
        _body.velocity = Vector2.zero;
        isCharging = true;

        enemyAnimator.SetTrigger("Attack");
    }

    public void MakeChargeAttack()
    {
        MasterAudio.PlaySound("golem_dungeon_flyingkamikazegolem_attack");

        // Bounds are read from the room only once, on the first dash.
        if (bounds.height == 0f)
        {
            var roomCenter = enemy.enemyRoom.transform.position;
            bounds = enemy.enemyRoom.GetRoomBounds();
        }

        Attack.SetActive(true);
        _collider.enabled = true;
        isCharging = true;

        int diff = 20;
        chargePosition = transform.position;
        var chargeSide = (heroMerchantTransform.position - transform.position).normalized;
        {
            // The int overload of Random.Range excludes its max, so diff + 1 gives a whole-degree
            // spread of −20 to 20 inclusive; the next lines rotate chargeSide by that angle.
            // Example: with the hero due right and +10°, it becomes (0.985, 0.174).
            var angle2 = UnityEngine.Random.Range(-diff, diff + 1) * Mathf.Deg2Rad;
            var originalX = chargeSide.x;
            chargeSide.x = originalX * Mathf.Cos(angle2) - chargeSide.y * Mathf.Sin(angle2);
            chargeSide.y = originalX * Mathf.Sin(angle2) + chargeSide.y * Mathf.Cos(angle2);
        }

        chargePosition += chargeSide * chargeDistance;
        // Clamping to the room edges means that near a wall the dash direction can differ from
        // chargeSide.
        chargePosition = new Vector3(
            Mathf.Clamp(chargePosition.x, bounds.x, bounds.x + bounds.width),
            Mathf.Clamp(chargePosition.y, bounds.y, bounds.y + bounds.height)
            );

        LookToPosition(chargePosition - transform.position);

        EnableTrail();

        // 300 units per second over the 0.5 s before EndCharge is about chargeDistance, less the
        // per-call decay in MoveEnemy.
        desiredDirection = (chargePosition - transform.position).normalized * 300f;
        Invoke("EndCharge", 0.5f);
    }

    void EndCharge()
    {
        isReturning = true;

        DisableTrail();
        Attack.SetActive(false);

        // Eases the velocity to zero over 1.5 s; SetUpdate(false) keeps it on scaled time, like
        // the Invoke delays.
        DOTween.To(() => _body.velocity, value => _body.velocity = value, Vector2.zero, 1.5f)
            .SetEase(Ease.OutQuint)
            .OnComplete(() =>
            {
                _collider.enabled = false;
                desiredDirection = Vector2.zero;

                isReturning = false;
                Invoke("EnableCharge", UnityEngine.Random.Range(2f, 6f));
            })
            .SetUpdate(false);
    }

    void EnableCharge()
    {
        isCharging = false;
    }

    void EnableTrail()
    {
        foreach (var trail in Trails)
        {
            trail.Play();
        }
    }

    void DisableTrail()
    {
        foreach (var trail in Trails)
        {
            trail.Stop();
        }
    }

    void LookToPosition(Vector3 position)
    {
        // The larger offset axis picks the facing, with ties going to the vertical branch, and
        // each branch sets exactly one of the four animator bools. Example: (3, −5) gives Front
        // and DirectionDown; Mathf.Sign returns 1 for zero, so a zero offset gives Back.
        bool asideAttack = Mathf.Abs(position.x) > Mathf.Abs(position.y);
        float value = Mathf.Sign(asideAttack ? position.x : position.y);

        if (asideAttack)
        {
            if (value > 0)
            {
                enemyDirection = HeroMerchantController.Direction.Right;
                enemyAnimator.SetBool("DirectionRight", true);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Left;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", true);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", false);
            }
        }
        else
        {
            if (value > 0)
            {
                enemyDirection = HeroMerchantController.Direction.Back;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", true);
                enemyAnimator.SetBool("DirectionDown", false);
            }
            else
            {
                enemyDirection = HeroMerchantController.Direction.Front;
                enemyAnimator.SetBool("DirectionRight", false);
                enemyAnimator.SetBool("DirectionLeft", false);
                enemyAnimator.SetBool("DirectionUp", false);
                enemyAnimator.SetBool("DirectionDown", true);
            }
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        
    }

}
