/*
 * Flies the skeleton's bone. StartMove launches it along the owner's stored direction, steers its
 * velocity toward the hero for a while and schedules OnReturnedToOwner after 3 seconds. When it
 * hits a wall, chest, rock, player or shield, it reports the hit to the owner and may steal a
 * random item from the hero's inventory. It then plays Crash and homes back to the owner as a
 * trigger. OnReturnedToOwner hides the art, stops and recovers the owner, and 0.1 s later
 * DestroyNow hands the object to onShouldBeDestroyed or destroys it.
 */
using UnityEngine;
using System;
using DG.Tweening;


public class BoomerangSkeletonProjectile : MonoBehaviour
{
    [HideInInspector]
    public HeroMerchantController.Direction projectileDirection;
    Tween destroy;
    [HideInInspector]
    public GameObject projectileOwner;
    public GameObject projectileArt;
    public ItemStack targetItem;
    public Animator projectileAnimator;
    public float timeToDestroyAfterCrash = 0.3f;
    Rigidbody2D body;
    Tweener flyingMove;
    public Action<GameObject> onShouldBeDestroyed;
    private Color whiteTransparentColor = new Color(1, 1, 1, 0);
    private SpriteRenderer itemSpriteRenderer;
    public GameObject hitWallParticles;
    private SpriteRenderer spriteRenderer;
    private Tween returnTween;
    /// <summary>
    /// Weight of the toward-hero velocity in the blend: the new velocity is 0.17 × launch velocity
    /// + 0.83 × toward-hero velocity.
    /// </summary>
    private float directionLerp = 0.83f;
    public float speed = 300;

    private void Start()
    {
        body = GetComponent<Rigidbody2D>();
        itemSpriteRenderer = transform.Find("StolenItem").GetComponent<SpriteRenderer>();
        itemSpriteRenderer.enabled = false;
        spriteRenderer = transform.Find("ProjectileArt").Find("Projectile").GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Repeats the lookups from Start, because the owner calls this right after taking the object
    /// from the pool and Start may not have run yet.
    /// </summary>
    public Tweener StartMove()
    {
        Debug.Log("StartMoveBoomerang");
        if (itemSpriteRenderer == null)
        {
            itemSpriteRenderer = transform.Find("StolenItem").GetComponent<SpriteRenderer>();
        }
        itemSpriteRenderer.enabled = false;

        if (spriteRenderer == null)
        {
            spriteRenderer = transform.Find("ProjectileArt").Find("Projectile").GetComponent<SpriteRenderer>();
        }
        spriteRenderer.enabled = true;
        
        // The collider is solid on the way out so that OnCollisionEnter2D fires; ReturnToOwner
        // switches it to a trigger.
        gameObject.GetComponent<BoxCollider2D>().isTrigger = false;

        Transform merchantTransform = HeroMerchant.Instance.transform;

        float animationPercent = 0;
        float timeToReachPoint = 0.5f;
        float secondsForReturn = 3f;
        if (body == null)
        {
            body = GetComponent<Rigidbody2D>();
        }

        Vector2 originalVelocity = GetVectorFromDirection() * speed;
        bool firstMove = true;
        body.velocity = Vector2.zero;

        // Speed-based, so 0.5 means 0.5 units per second on the 0 to 1 range: the steering runs
        // for about 2 seconds.
        flyingMove = DOTween.To(() => animationPercent, value => animationPercent = value, 1, timeToReachPoint)
            .SetUpdate(false)
            .OnUpdate(() =>
            {
                // The target vector points from the owner to the hero, not from the projectile.
                Vector2 velocityToWill = (merchantTransform.position - projectileOwner.transform.position).normalized * speed;

                float angle = Extensions.GetAngleFromVector(originalVelocity, velocityToWill);
                // The first update applies the plain launch velocity. Later updates blend only
                // when GetAngleFromVector reports below 90 or above 270; otherwise the velocity is
                // left as it is.
                if (firstMove == true)
                {
                    Debug.Log("Body Vel is Zero, Original: " + originalVelocity);
                    firstMove = false;
                    body.velocity = originalVelocity;
                }
                else if (originalVelocity == Vector2.zero || angle < 90 || angle > 270)
                {
                    body.velocity = (1 - directionLerp) * originalVelocity + velocityToWill * directionLerp;
                }
            })
            .SetEase(Ease.InSine)
            .SetSpeedBased(true);
        // A fallback: after 3 s the bone counts as returned even if it never hit anything.
        // OnDestroy and DestroyNow kill this call.
        destroy = DOVirtual.DelayedCall(secondsForReturn, OnReturnedToOwner).SetUpdate(false);
        return flyingMove;
    }

    /// <summary>
    /// Stops the outward motion, becomes a trigger and moves in the owner's local space to its
    /// origin at speed units per second.
    /// </summary>
    void ReturnToOwner()
    {
        if (projectileOwner)
        {
            transform.DOKill();
            body.DOKill();
            flyingMove.Kill();
            body.velocity = Vector2.zero;
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
            transform.SetParent(projectileOwner.transform);
            returnTween = transform.DOLocalMove(Vector3.zero, speed)
                .SetSpeedBased(true)
                .OnUpdate(() =>
                {
                    // The spriteRenderer.enabled check lets this fire only once, because
                    // OnReturnedToOwner disables that renderer.
                    if (returnTween.ElapsedPercentage() > 0.8f && spriteRenderer.enabled)
                    {
                        OnReturnedToOwner();
                    }
                })
                .SetEase(Ease.OutSine)
                .SetUpdate(false);
        }
    }

    void OnReturnedToOwner()
    {
        spriteRenderer.enabled = false;
        itemSpriteRenderer.enabled = false;
        Debug.Assert(spriteRenderer.enabled == false);
        BoomerangSkeletonBehaviour rootEnemy = projectileOwner.GetComponent<BoomerangSkeletonBehaviour>();
        rootEnemy.ForbidEnemyMovement();
        rootEnemy.LookToPosition(transform.position);
        rootEnemy.StopMovement();
        rootEnemy.enemyAnimator.SetTrigger("Recover");
		rootEnemy.proyectileObject = null;
        Invoke("DestroyNow", 0.1f);
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Chest") || other.gameObject.CompareTag("Rock")
            || other.gameObject.CompareTag("Player") || other.gameObject.CompareTag("Shield"))
        {
            if (projectileOwner)
            {
                projectileOwner.GetComponent<BoomerangSkeletonBehaviour>().AttackHit(other.gameObject);
            }

            if (other.gameObject.CompareTag("Player"))
            {
                // Picks a random slot that holds an item. The item moves into the projectile,
                // which shows its sprite fading in and rising 18 units.
                int randomIndex = GetRandomIndex(HeroMerchant.Instance.heroMerchantInventory.slots, x => x.item != null);
                if (randomIndex != -1)
                {
                    print("Removing Item");
                    targetItem = HeroMerchant.Instance.heroMerchantInventory.GetItem(randomIndex);
                    HeroMerchant.Instance.heroMerchantInventory.SetItem(null, randomIndex);
                    projectileOwner.GetComponent<BoomerangSkeletonBehaviour>().SetLastItemStoled(targetItem);
                    targetItem.SetParent(transform, false);
                    itemSpriteRenderer.transform.localPosition = Vector3.zero;
                    itemSpriteRenderer.enabled = true;
                    itemSpriteRenderer.sprite = targetItem.itemImage.sprite;
                    itemSpriteRenderer.color = whiteTransparentColor;
                    itemSpriteRenderer.transform.DOLocalMoveY(18, 0.3f);
                    itemSpriteRenderer.DOColor(Color.white, 0.1f);
                }
            }
            else
            {
                // Wall particles appear only for hits on things other than the player.
                Instantiate(hitWallParticles, transform.position, Quaternion.identity);
            }

            projectileAnimator.SetTrigger("Crash");
            ReturnToOwner();
        }
    }

    private void OnDestroy()
    {
        destroy.Kill();
    }

    /// <summary>
    /// Prefers the owner's callback, which returns the object to the pool, over destroying it.
    /// </summary>
    public void DestroyNow()
    {
        destroy.Kill();
        if (onShouldBeDestroyed != null)
            onShouldBeDestroyed(gameObject);
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Returns -1 for an empty array or when no element matches. For slots [empty, A, empty, B],
    /// the filter gives [A, B]; choosing B returns 3. Array.IndexOf returns the first equal
    /// element, so equal duplicates all map to the first one's index.
    /// </summary>
    public static int GetRandomIndex<T>(T[] array, Predicate<T> predicate = null)
    {
        if (array.Length == 0)
            return -1;
        if (predicate != null)
        {
            T[] filteredArray = Array.FindAll(array, predicate);
            if (filteredArray.Length == 0)
                return -1;
            return Array.IndexOf(array, filteredArray[UnityEngine.Random.Range(0, filteredArray.Length)]);
        }
        return UnityEngine.Random.Range(0, array.Length);
    }

    /// <summary>
    /// Back maps to up and Front to down. Any other value also gives up.
    /// </summary>
    private Vector2 GetVectorFromDirection()
    {
        Vector2 toret = Vector2.zero;
        switch (projectileDirection)
        {
            case HeroMerchantController.Direction.Back:
                toret = Vector2.up;
                break;
            case HeroMerchantController.Direction.Front:
                toret = Vector2.down;
                break;
            case HeroMerchantController.Direction.Right:
                toret = Vector2.right;
                break;
            case HeroMerchantController.Direction.Left:
                toret = Vector2.left;
                break;
            default:
                toret = Vector2.up;
                break;
        }
        return toret;
    }
}
