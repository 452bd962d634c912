/*
 * Runs one pooled bomb from launch to explosion. StartMove picks a landing point, either near the
 * hero or anywhere on the room floor, and MakeJump arcs the bomb there with DOTween while its
 * shadow slides along the ground. On landing, EndJump re-enables the collider and schedules
 * TriggerExplosion, which fires the Explode animator trigger. Explode damages the hero and other
 * enemies within two tiles, sets off nearby bombs, and returns the object through DestroyNow. A
 * hit from a weapon or player projectile knocks the bomb away and shortens its fuse to
 * timeToExplodeAfterHit.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using System;

public class ExplosiveArmedRobotProjectile : MonoBehaviour
{
    private const string EXPLODE_TRIGG_KEY = "Explode";
    [HideInInspector]
    public HeroMerchantController.Direction projectileDirection;
    private Tween destroy;
    [HideInInspector]
    public GameObject projectileOwner;
    public Action<GameObject> onShouldBeDestroyed;
    /// <summary>
    /// When true, the bomb is aimed near the hero; when false, it goes to a random point on
    /// dungeonRoomFloor.
    /// </summary>
    public bool randomDirection;
    /// <summary>
    /// Pending fuse tween. It is killed before any reschedule so at most one TriggerExplosion is
    /// queued.
    /// </summary>
    private Tween delayedExplosionCall;
    public GameObject projectileArt;
    public GameObject explosionParticles;
    public Rect dungeonRoomFloor;
    public SpriteDepthOrderRender projectileDepthOrderRenderer;
    public string mainEnemyName;

    public float explosionTime = 2f;
    public float timeToExplodeAfterHit = .5f;
    public float Speed = 300f;
    /// <summary>
    /// Landing point chosen in StartMove. The owner reads it right after StartMove to chase the
    /// bomb.
    /// </summary>
    public Vector2 destPos;

    private Animator projectileAnimator;
    private bool forceInit;
    private BoxCollider2D boxCollider;
    private CircleCollider2D circleCollider;
    /// <summary>
    /// Advanced by 0.5 per BlinkAnimation call and reset in Explode. With the default explosionTime
    /// of 2, the fifth call explodes.
    /// </summary>
    private float blinkTime;
    private Rigidbody2D body;
    private SpriteRenderer itemSpriteRenderer;
    private Transform shadow;
    /// <summary>
    /// Half-width, in tiles, of the square around the hero where an aimed bomb may land.
    /// </summary>
    public float randomFallTileArea = 1f;
    private Tweener flyingMove;
    /// <summary>
    /// Owner's strength, captured in Start, so hero damage still works if the owner is gone when
    /// the bomb explodes.
    /// </summary>
    private float dmg;
    public float timeToDestroyAfterCrash = .3f;
    public float timeWaitBeforeDestroy = .2f;

    // jump stuff
    private Vector3 jumpEndPosition;
    private float jumpTime;
    private Action jumpCallback;

    void Start()
    {
        projectileAnimator = GetComponent<Animator>();
        body = GetComponent<Rigidbody2D>();
        boxCollider = GetComponent<BoxCollider2D>();
        if (shadow == null)
        {
            // StartMove runs in the same frame the bomb leaves the pool, before Unity calls Start,
            // so both methods look up the shadow child lazily.
            shadow = transform.Find("ProjectileArt").Find("Shadow");
        }
        dmg = projectileOwner.GetComponent<Enemy>().enemyStats.strength;
        mainEnemyName = projectileOwner.GetComponent<Enemy>().name;
    }

    public Tweener StartMove()
    {
        if (shadow == null)
        {
            shadow = transform.Find("ProjectileArt").Find("Shadow");
        }
        shadow.gameObject.SetActive(true);
        boxCollider = GetComponent<BoxCollider2D>();
        Transform enemy = HeroMerchant.Instance.transform;
        // The collider stays off during flight so the bomb cannot collide mid-air; EndJump turns
        // it back on.
        boxCollider.enabled = false;
        destPos = (Vector2)HeroMerchant.Instance.transform.position;
        // Each axis is offset independently by up to randomFallTileArea tiles, so the landing area
        // is a square around the hero.
        destPos.x += UnityEngine.Random.Range(-Constants.GetFloat("tileSize") * randomFallTileArea, Constants.GetFloat("tileSize") * randomFallTileArea);
        destPos.y += UnityEngine.Random.Range(-Constants.GetFloat("tileSize") * randomFallTileArea, Constants.GetFloat("tileSize") * randomFallTileArea);
        if (!randomDirection)
        {
            // Floor origin plus integer offsets within its width and height; the hero-based point
            // above is discarded.
            destPos = new Vector2(
                UnityEngine.Random.Range(0, (int)dungeonRoomFloor.width),
                UnityEngine.Random.Range(0, (int)dungeonRoomFloor.height)
                )
                + dungeonRoomFloor.position;
        }
        // The arc peaks 60 units above the midpoint height and lasts 0.8 s; landing clears the
        // depth override.
        MakeJump(destPos, 60f, 0.8f, SetLayerBckground);

        return flyingMove;
    }

    void BlinkAnimation()
    {
        if (blinkTime >= explosionTime)
        {
            Debug.Log("Explode!");
            Explode();
            return;
        }
        blinkTime += .5f;
    }

    public void Explode()
    {
        // Disabling this collider first keeps the overlap query below from returning it, so
        // chained bombs cannot call Explode on this bomb again.
        transform.GetComponent<BoxCollider2D>().enabled = false;
        // Reattaches the shadow that MakeJump detached, so it returns to the pool with the bomb.
        shadow.parent = transform;
        shadow.gameObject.SetActive(false);
        // Stops flight and knockback tweens and resets the art's tint and scale so a reused bomb
        // starts from defaults.
        transform.DOKill();
        projectileArt.GetComponent<SpriteRenderer>().DOKill();
        projectileArt.GetComponent<SpriteRenderer>().color = Color.white;
        projectileArt.transform.localScale = Vector3.one;
        Instantiate(explosionParticles, transform.position, Quaternion.identity);
        DoVibrationAndScreenShake();
        if (projectileOwner != null)
        {
            projectileOwner.GetComponent<ExplosiveArmedRobotBehaviour>().SetIsAttacking(false);
        }
        blinkTime = 0;
        StartCoroutine(DestroyNow());
        // Hits everything within two tiles. The hero takes damage unless shielded or dead. Every
        // enemy except the owner takes the owner's current strength, or dmg if the owner is gone.
        // Any other bomb in range explodes at once.
        Collider2D[] enemiesInRange = Physics2D.OverlapCircleAll(transform.position, Constants.GetFloat("tileSize") * 2f);

        for (int i = 0; i < enemiesInRange.Length; i++)
        {
            if (enemiesInRange[i].CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject) && !HeroMerchant.Instance.heroMerchantStats.isDead)
            {
                HeroMerchant.Instance.DealDamageToPlayer(dmg, mainEnemyName, HeroMerchant.DamageType.Normal, projectileOwner != null ? projectileOwner.GetComponent<Enemy>() : null);
            }
            if (enemiesInRange[i].GetComponent<EnemyBehaviour>() != null)
            {
                if (enemiesInRange[i].gameObject == projectileOwner)
                {
                    continue;
                }
                float enemyDmg = projectileOwner != null ? projectileOwner.GetComponent<Enemy>().enemyStats.strength : dmg;
                enemiesInRange[i].GetComponent<Enemy>().DealDamageToEnemy(enemyDmg, null);
            }
            if (enemiesInRange[i].GetComponent<ExplosiveArmedRobotProjectile>() != null)
            {
                enemiesInRange[i].GetComponent<ExplosiveArmedRobotProjectile>().Explode();
            }
        }
    }

    public void TriggerExplosion()
    {
        projectileAnimator.SetTrigger(EXPLODE_TRIGG_KEY);
    }



    Vector2 GetVectorFromDirection()
    {
        Vector2 vectorDirection = Vector2.zero;
        switch (projectileDirection)
        {
            case HeroMerchantController.Direction.Back:
                vectorDirection = Vector2.up;
                break;
            case HeroMerchantController.Direction.Front:
                vectorDirection = Vector2.down;
                break;
            case HeroMerchantController.Direction.Right:
                vectorDirection = Vector2.right;
                break;
            case HeroMerchantController.Direction.Left:
                vectorDirection = Vector2.left;
                break;
        }
        return vectorDirection;
    }

    /// <summary>
    /// Hitting walls, chests, rocks, the hero or a shield stops any transform tween, such as the
    /// knockback push. The fuse is a separate DOVirtual tween and keeps running.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Chest") || other.gameObject.CompareTag("Rock") || other.gameObject.CompareTag("Player")
            || other.gameObject.CompareTag("Shield"))
        {
            shadow.parent = transform;
            transform.DOKill();
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("WeaponCollider") || other.gameObject.layer == LayerMask.NameToLayer("PlayerProjectile"))
        {
            shadow.parent = transform;
            transform.DOKill();
            // Pushes the bomb 80 units directly away from whatever hit it, over 0.5 s.
            transform.DOMove(transform.position + (transform.position - other.transform.position).normalized * 80, .5f);
            DarkTonic.MasterAudio.MasterAudio.PlaySound("tank_projectile_hit");
            forceInit = true;
            if (delayedExplosionCall != null)
            {
                delayedExplosionCall.Kill();
                delayedExplosionCall = null;
            }
            // Replaces any pending fuse, including the longer one set on landing, with the short
            // post-hit delay.
            delayedExplosionCall = DOVirtual.DelayedCall(timeToExplodeAfterHit, TriggerExplosion);
        }
    }

    public void DoVibrationAndScreenShake()
    {
        CameraManager.Instance.Rumble(Constants.GetFloat("enemyDefaultWeakAttackScreenShakeDuration"), Constants.GetFloat("enemyDefaultWeakAttackScreenShakeValue"), UnityEngine.Random.insideUnitSphere.normalized * 2, 5);
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("defaultEnemyWeakVibrationIntensity"), Constants.GetFloat("defaultEnemyWeakVibrationDuration"));
    }

    /// <summary>
    /// Waits timeWaitBeforeDestroy so the explosion can show, then returns the object through the
    /// owner's callback or straight to the pool.
    /// </summary>
    public IEnumerator DestroyNow()
    {
        yield return new WaitForSeconds(timeWaitBeforeDestroy);
        if (onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed(gameObject);
        }
        else
        {
            shadow.parent = transform;
            DungeonManager.Instance.poolManager.ReturnObject(gameObject);
        }
    }

    private void SetLayerBckground()
    {
        projectileDepthOrderRenderer.over = null;
    }

    #region jump code
    /// <summary>
    /// Splits the vertical move into two halves: a rise to the peak with OutQuad, then ContinueJump
    /// falls with InQuad, while X moves over the full time. For example, start y 0, end y 100 and
    /// height 60 peak at y 110 after half the time. The detached shadow slides straight to the
    /// landing point, shrinking then growing.
    /// </summary>
    public virtual void MakeJump(Vector3 endPosition, float height, float time, Action callback, Ease xEase = Ease.Linear)
    {
        jumpTime = time;
        jumpEndPosition = endPosition;
        jumpCallback = callback;

        transform.DOMoveY((endPosition.y + transform.position.y) / 2 + height, time * 0.5f).SetEase(Ease.OutQuad).SetUpdate(false).OnComplete(() => ContinueJump());
        transform.DOMoveX(endPosition.x, time).SetEase(xEase).SetUpdate(false);

        shadow.parent = transform.parent;
        shadow.DOMoveY(jumpEndPosition.y, time).SetEase(xEase).SetUpdate(false);
        shadow.DOMoveX(jumpEndPosition.x, time).SetEase(xEase).SetUpdate(false);
        shadow.DOScale(.4f, time);
    }

    protected virtual void ContinueJump()
    {
        // The fall uses the other half of jumpTime, so rise plus fall match the X tween's
        // duration.
        float newHalfTime = jumpTime * 0.5f;
        transform.DOMoveY(jumpEndPosition.y, newHalfTime).SetEase(Ease.InQuad).OnComplete(() => EndJump()).SetUpdate(false);

        shadow.DOScale(.81f, newHalfTime);
    }

    protected virtual void EndJump()
    {
        shadow.parent = transform;
        boxCollider.enabled = true;
        // Runs the landing callback before arming a fresh fuse of explosionTime seconds.
        jumpCallback();
        if (delayedExplosionCall != null)
        {
            delayedExplosionCall.Kill();
            delayedExplosionCall = null;
        }
        delayedExplosionCall = DOVirtual.DelayedCall(explosionTime, TriggerExplosion);
    }

    private Vector3 GetRandomJumpPosition(float radius)
    {
        Vector3 randomPosition = Vector3.zero;

        float angle = UnityEngine.Random.Range(0, 360);
        randomPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * radius;

        return randomPosition;
    }
    #endregion
}
