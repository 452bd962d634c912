/*
 * A ground hazard that leaps to a target point, then damages or affects whatever stands in its
 * trigger until it fades away. Spawn starts the item-damage timer and launches the jump through
 * MakeJump, ContinueJump and EndJump; on landing, OnSpawn starts the lifetime countdown that leads
 * to Fade and then Death. Trigger callbacks sort colliders by tag: the player starts a
 * self-rescheduling damage loop, items join a list that is damaged on a timer, and enemies get
 * damage, damage over time or a boost. Death unhooks from the advised enemy's death event and
 * either hands the object to onShouldBeDestroyed or destroys it.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class AreaEffect : MonoBehaviour
{
    [Header("Components")]
    public Animator animator;

    public SpriteRenderer render;

    public EnemyBehaviour enemyToAdvise;

    public ParticleSystem particlesWhenSpawned;

    public DamageOverTimeEffect damageOverTime;

    public BoostEffect boostPrefab;

    [Header("Variables")]
    public bool affectsEnemies;

    public bool spawnAtStart;

    public bool affectsPlayer = true;

    public bool affectsItems = true;

    public int spawnRadius = 100;

    public float damageTime = 3f;

    public float lifetime = 30f;

    public float damage = 3f;

    public bool stopParticles = true;

    [HideInInspector] public Vector3 target;

    private GameObject player;

    private Tween _fadeTween;

    /// <summary>
    /// Player hit area, refilled by GetBounds on each damage tick. Until the first tick it is an
    /// empty default Rect, and that is the rect Spawn tests the player against.
    /// </summary>
    private Rect bounds = default(Rect);

    /// <summary>
    /// Margin added on every side of the collider, so the hit rect is 32 units wider and taller
    /// than the collider's size.
    /// </summary>
    private Vector2 boundOffset = Vector2.one * 16f;

    /// <summary>
    /// Items that entered the trigger. OnTriggerEnter2D adds to it and only Spawn empties it. An
    /// entry may be null when a tagged object has no ItemStack.
    /// </summary>
    private List<ItemStack> currentAffectedItems = new List<ItemStack>();

    /// <summary>
    /// When this is set, Death passes the object to it instead of destroying it.
    /// </summary>
    public System.Action<GameObject> onShouldBeDestroyed;

    private Vector3 jumpEndPosition;

    private float jumpTime;

    private System.Action jumpCallback;

    private void Start()
    {
        if (spawnAtStart)
        {
            Spawn();
        }
    }

    private void OnEnable()
    {
        // Restores full alpha after a Fade and cancels any Death that OnDisable queued, so
        // re-enabling within 0.25 seconds keeps the effect.
        render.color = new Color(render.color.r, render.color.g, render.color.b, 1f);
        CancelInvoke("Death");
    }

    private void OnDisable()
    {
        Invoke("Death", 0.25f);
    }

    public void SpawnAfterTime(float time)
    {
        Invoke("Spawn", time);
    }

    public void Spawn()
    {
        currentAffectedItems.Clear();
        // Items take damage every damageTime seconds, the first time after 0.1 s; with the default
        // of 3 the ticks fall at 0.1, 3.1, 6.1 seconds and so on.
        InvokeRepeating("ApplyDamageToItems", 0.1f, damageTime);
        bool targetIsToTheRight = false;
        // Jumps 60 units high over 0.8 s and runs OnSpawn on landing; the two 0.4 s rotation
        // tweens below together span the same 0.8 s.
        MakeJump(target, 60f, 0.8f, OnSpawn);
        // When the target lies to the right the sprite spins to 0 degrees, else to 180, and then
        // back to 0.
        targetIsToTheRight = target.x - base.transform.position.x > 0f;
        render.transform.localEulerAngles = Vector3.forward * 90f;
        DOTween.To(() => render.transform.localEulerAngles.z, delegate (float value)
        {
            render.transform.localEulerAngles = Vector3.forward * value;
        }, targetIsToTheRight ? 0f : 180f, 0.4f).SetEase(Ease.Linear).SetUpdate(isIndependentUpdate: false);
        DOTween.To(() => render.transform.localEulerAngles.z, delegate (float value)
        {
            render.transform.localEulerAngles = Vector3.forward * value;
        }, 0f, 0.4f).SetDelay(0.4f).SetEase(Ease.Linear)
            .SetUpdate(isIndependentUpdate: false);
        // A player who is already inside when the effect spawns starts taking damage without
        // waiting for a trigger enter.
        if (bounds.Contains(HeroMerchant.Instance.transform.position))
        {
            player = HeroMerchant.Instance.gameObject;
            OnPlayerEnter();
        }

        if ((bool)enemyToAdvise)
        {
            // Ties the effect's life to the advised enemy; Death removes this handler again.
            enemyToAdvise.enemy.enemyStats.OnDeath += Death;
        }
    }

    private void OnSpawn()
    {
        // The lifetime countdown (30 s by default) starts only on landing. The tween is kept so
        // that Fade and Death can kill it.
        _fadeTween = DOVirtual.DelayedCall(lifetime, Fade);
        animator.SetTrigger("spawn");
        if (particlesWhenSpawned != null)
        {
            particlesWhenSpawned.Play();
        }

        // Once landed, the sprite draws in the background layer; MakeJump had moved it to
        // FlyingEnemies for the flight.
        render.sortingLayerName = "Background";
        render.sortingOrder = 5;
        render.color = new Color(render.color.r, render.color.g, render.color.b, 1f);
    }

    private void GetBounds()
    {
        // Example: a collider whose world min is (0,0) and size is (10,10) gives a rect at
        // (-16,-16) of size (42,42).
        bounds.position = (Vector2)GetComponent<BoxCollider2D>().bounds.min - boundOffset;
        bounds.size = GetComponent<BoxCollider2D>().size + boundOffset * 2f;
    }

    protected virtual void ApplyDamageToItems()
    {
        if (!affectsItems)
        {
            return;
        }

        // On each tick, every non-null item loses 1, whatever the damage field holds.
        foreach (ItemStack currentAffectedItem in currentAffectedItems)
        {
            if (currentAffectedItem != null)
            {
                currentAffectedItem.ApplyDamage(1);
            }
        }
    }

    protected virtual void ApplyDamageToPlayer()
    {
        // Clearing any pending call first keeps a single 0.1 s loop running, even when
        // OnPlayerEnter calls this while a loop is already live.
        CancelInvoke("ApplyDamageToPlayer");
        if (affectsPlayer)
        {
            // Recomputed on every tick so the rect follows the collider's current position.
            GetBounds();
            // Damage needs both a tracked player and an advised enemy. If either is null, nothing
            // is dealt but the loop keeps rescheduling itself.
            if (player != null && enemyToAdvise != null)
            {
                if (bounds.Contains(player.transform.position))
                {
                    if ((bool)HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat && !HeroMerchant.Instance.heroMerchantController.GetIntangibleMode())
                    {
                        // Scaled by the enemy's strength: damage 3 with strength 2 deals 6 per 0.1
                        // s tick.
                        HeroMerchant.Instance.DealDamageToPlayer(enemyToAdvise != null ? damage * enemyToAdvise.enemy.enemyStats.strength : damage, enemyToAdvise.enemy.name);
                    }

                    if ((bool)damageOverTime)
                    {
                        // A new damage-over-time effect is created on every tick the player spends
                        // inside.
                        MoonlighterEffect.Create(damageOverTime, HeroMerchant.Instance.gameObject, HeroMerchant.Instance.heroMerchantStats);
                    }
                }
                else
                {
                    // Leaving the rect ends the loop; the return skips the Invoke below.
                    OnPlayerExit();
                    return;
                }
            }
        }

        Invoke("ApplyDamageToPlayer", 0.1f);
    }

    protected virtual void ApplyEffectToEnemy(Enemy other)
    {
        // Enemies are hurt only when the effect spares the player and a PuddleAmuletEffect is
        // registered. Otherwise, with affectsEnemies set and a boost prefab assigned, they are
        // boosted instead.
        if (affectsEnemies && !affectsPlayer && MoonlighterEffectRegistry.GetEffect<PuddleAmuletEffect>() != null)
        {
            other.DealDamageToEnemy(damage);
            if ((bool)damageOverTime && !other.enemyStats.Invencible)
            {
                MoonlighterEffect moonlighterEffect = MoonlighterEffect.Create(damageOverTime, other.gameObject, other.enemyStats);
                moonlighterEffect.Init(HeroMerchant.Instance.heroMerchantStats);
            }
        }
        else if (affectsEnemies && boostPrefab != null)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate(boostPrefab.gameObject, other.transform.position, Quaternion.identity);
            BoostEffect component = gameObject.GetComponent<BoostEffect>();
            component.ApplyBoostEffect(other);
        }
    }

    private void OnPlayerExit()
    {
        CancelInvoke("ApplyDamageToPlayer");
        player = null;
    }

    private void OnPlayerEnter()
    {
        ApplyDamageToPlayer();
    }

    public void Fade()
    {
        if (particlesWhenSpawned != null)
        {
            if (stopParticles)
            {
                particlesWhenSpawned.Stop();
            }
            else
            {
                // Detaching from this object lets the particles keep playing after it is
                // destroyed.
                particlesWhenSpawned.transform.SetParent(base.transform.parent);
            }
        }

        // Killing the lifetime tween stops it from calling Fade a second time when Fade runs
        // early. The fade tween then takes its place so that Death can kill it.
        _fadeTween?.Kill();
        _fadeTween = render.DOFade(0f, 1.5f).OnComplete(Death).SetUpdate(isIndependentUpdate: false);
    }

    public void Death()
    {
        if (particlesWhenSpawned != null)
        {
            particlesWhenSpawned.Stop();
        }

        if ((bool)enemyToAdvise)
        {
            enemyToAdvise.enemy.enemyStats.OnDeath -= Death;
        }

        _fadeTween?.Kill();
        if (onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed(base.gameObject);
        }
        else
        {
            Object.Destroy(base.gameObject);
        }
    }

    public void VibrateFromAreaPuddle()
    {
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            player = collision.gameObject;
            OnPlayerEnter();
        }
        else if (collision.CompareTag("Item") || collision.CompareTag("Shield") || collision.CompareTag("ShortSword") || collision.CompareTag("BigSword") || collision.CompareTag("Spear") || collision.CompareTag("Gloves") || collision.CompareTag("Bow"))
        {
            currentAffectedItems.Add(collision.gameObject.GetComponent<ItemStack>());
        }
        else if (collision.CompareTag("HardEnemy") || collision.CompareTag("SoftEnemy"))
        {
            ApplyEffectToEnemy(collision.gameObject.GetComponent<Enemy>());
        }
    }

    public void OnTriggerStay2D(Collider2D collision)
    {
        // While an enemy stays inside, damage over time is added only if none of its children has
        // a DamageOverTimeEffect, so one runs at a time. Unlike the enter handler, this does not
        // check affectsEnemies.
        if ((collision.CompareTag("HardEnemy") || collision.CompareTag("SoftEnemy")) && (bool)damageOverTime && collision.gameObject.GetComponentInChildren<DamageOverTimeEffect>() == null)
        {
            Enemy component = collision.gameObject.GetComponent<Enemy>();
            if (component != null && !component.enemyStats.Invencible)
            {
                MoonlighterEffect moonlighterEffect = MoonlighterEffect.Create(damageOverTime, component.gameObject, component.enemyStats);
                moonlighterEffect.Init(HeroMerchant.Instance.heroMerchantStats);
            }
        }
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            OnPlayerExit();
        }
    }

    public virtual void MakeJump(Vector3 endPosition, float height, float time, System.Action callback, Ease xEase = Ease.Linear)
    {
        jumpTime = time;
        jumpEndPosition = endPosition;
        jumpCallback = callback;
        render.sortingLayerName = "FlyingEnemies";
        // Rises to the midpoint height plus the jump height in half the time: from y 0 toward y
        // 100 with height 60, it peaks at 110 after 0.4 s, while x moves for the full time.
        base.transform.DOMoveY((endPosition.y + base.transform.position.y) / 2f + height, time * 0.5f).SetEase(Ease.OutQuad).OnComplete(ContinueJump).SetUpdate(isIndependentUpdate: false);
        base.transform.DOMoveX(endPosition.x, time).SetEase(xEase).SetUpdate(isIndependentUpdate: false);
    }

    protected virtual void ContinueJump()
    {
        // The second half drops to the end y with the easing reversed, so the arc looks like a
        // fall.
        base.transform.DOMoveY(jumpEndPosition.y, jumpTime * 0.5f).SetEase(Ease.InQuad).OnComplete(EndJump).SetUpdate(isIndependentUpdate: false);
    }

    protected virtual void EndJump()
    {
        // The callback runs before the layer reset; OnSpawn also sets the Background layer and
        // sorting order 5.
        jumpCallback();
        render.sortingLayerName = "Background";
    }

    private Vector3 GetRandomJumpPosition(float radius)
    {
        Vector3 zero = Vector3.zero;
        float angle = Random.Range(0, 360);
        return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
    }
}
