/*
 * Places a hazard area that jumps to target and then damages whatever stands in it until it fades
 * or its linked enemy dies. Spawn starts the jump and a repeating item-damage tick, and starts the
 * player-damage loop if the player is already inside; OnSpawn runs when the landing finishes and
 * schedules Fade after lifetime. Trigger entries add items to currentAffectedItems, boost enemies,
 * or start player damage, which repeats every 0.1 s while the player stays within the collider
 * bounds padded by boundOffset. Death unsubscribes from the enemy, kills the fade tween, and hands
 * the object to onShouldBeDestroyed or destroys it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

using Random = UnityEngine.Random;

[RequireComponent(typeof(BoxCollider2D))]
public class WandererObstacle : MonoBehaviour
{
    [HeaderAttribute("Components")]
    public Animator animator;
    public SpriteRenderer render;
    /// <summary>
    /// When set, this enemy supplies the damage multiplier and name for player hits, and its death
    /// ends this obstacle.
    /// </summary>
    public EnemyBehaviour enemyToAdvise;
    public ParticleSystem particlesWhenSpawned;
    public BoostEffect boostPrefab;
    [HeaderAttribute("Variables")]
    public bool affectsPlayer = true;
    public bool affectsItems = true;
    public bool affectsEnemies;
    public int spawnRadius = 100;
    public float damageTime = 3;
    public float lifetime = 30;
    public float damage = 3;
    public bool spawnAtStart;
    public bool stopParticles = true;
    public bool changeToBackgroundOnSpawn = true;
    [HideInInspector]
    public Vector3 target;
    private Rect bounds = new Rect();
    /// <summary>
    /// Padding added on every side of the collider when GetBounds builds the player-damage
    /// rectangle.
    /// </summary>
    private Vector2 boundOffset = Vector2.one * 16;
    private List<ItemStack> currentAffectedItems = new List<ItemStack>();
    private GameObject player;
    private Tween _fadeTween;
    public Action<GameObject> onShouldBeDestroyed;
    private Vector3 jumpEndPosition;
    private float jumpTime;
    private Action jumpCallback;
    
    // Start is called before the first frame update
    void Start()
    {
        if (spawnAtStart)
        {
            Spawn();
        }
    }

    private void OnEnable()
    {
        render.color = new Color(render.color.r, render.color.g, render.color.b, 1);
        // Cancels a Death scheduled by OnDisable, so an obstacle that is disabled and re-enabled
        // within 0.25 s survives.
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
        // Items take 1 damage first after 0.1 s and then every damageTime seconds.
        InvokeRepeating("ApplyDamageToItems", 0.1f, damageTime);

            var spawnAtRight = false;

            MakeJump(target, 60, 0.8f, OnSpawn);
            spawnAtRight = target.x - transform.position.x > 0;

            // The sprite starts rolled 90 degrees and swings to 0 when the target lies to the
            // right, or to 180 otherwise, in 0.4 s. It then returns to 0 over the next 0.4 s,
            // matching the 0.8 s jump.
            render.transform.localEulerAngles = Vector3.forward * 90;
            DOTween.To(() => render.transform.localEulerAngles.z, value => render.transform.localEulerAngles = Vector3.forward * value, spawnAtRight ? 0 : 180, 0.4f)
                .SetEase(Ease.Linear)
                .SetUpdate(false);
            DOTween.To(() => render.transform.localEulerAngles.z, value => render.transform.localEulerAngles = Vector3.forward * value, 0, 0.4f)
                .SetDelay(0.4f)
                .SetEase(Ease.Linear)
                .SetUpdate(false);

        // bounds is refreshed only by GetBounds inside ApplyDamageToPlayer, so this test uses the
        // rectangle from the last refresh.
        if (bounds.Contains(HeroMerchant.Instance.transform.position))
        {
            player = HeroMerchant.Instance.gameObject;
            OnPlayerEnter();
        }

        if (enemyToAdvise)
        {
            // Death removes this handler, so the subscription does not outlive the obstacle.
            enemyToAdvise.enemy.enemyStats.OnDeath += Death;
        }
    }

    private void OnSpawn()
    {
        _fadeTween = DOVirtual.DelayedCall(lifetime, Fade);
        animator.SetTrigger("spawn");

        if(particlesWhenSpawned != null)
        {
            particlesWhenSpawned.Play();
        }

        if (changeToBackgroundOnSpawn)
        {
            render.sortingLayerName = "Background";
        }

        render.sortingOrder = 5;
        render.color = new Color(render.color.r, render.color.g, render.color.b, 1);
    }

    private void GetBounds()
    {
        // For example, a collider min of (100, 50) and size of 64×32 give a rectangle at (84, 34)
        // of 96×64. The size is the collider's own size, not its scaled world bounds.
        bounds.position = (Vector2)GetComponent<BoxCollider2D>().bounds.min - boundOffset;
        bounds.size = GetComponent<BoxCollider2D>().size + boundOffset * 2;
    }
    
    private void ApplyDamageToItems()
    {
        if (affectsItems)
        {
            foreach (ItemStack itemStack in currentAffectedItems)
            {
                // Entries are cleared only by Spawn, so destroyed stacks stay in the list and are
                // skipped here.
                if(itemStack != null)
                {
                    itemStack.ApplyDamage(1, false);
                }
            }
        }
    }
    
    private void ApplyDamageToPlayer()
    {
        // Cancelling first keeps a single 0.1 s loop running even when OnPlayerEnter starts it
        // again.
        CancelInvoke("ApplyDamageToPlayer");
        if (affectsPlayer)
        {
            GetBounds();
            if(player != null && enemyToAdvise != null)
            {
                if(bounds.Contains(player.transform.position))
                {
                    if(HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat && HeroMerchant.Instance.heroMerchantController.GetIntangibleMode() ==false)
                    {
                        // For example, damage 3 with an enemy strength of 2 deals 6.
                        HeroMerchant.Instance.DealDamageToPlayer(enemyToAdvise != null? damage * enemyToAdvise.enemy.enemyStats.strength : damage, enemyToAdvise.enemy.name, HeroMerchant.DamageType.Normal);
                    }
                }
                else
                {
                    // Leaving the rectangle ends the loop without rescheduling. Otherwise the loop
                    // reschedules itself, even when affectsPlayer is false or no player is held.
                    OnPlayerExit();
                    return;
                }
            }
        }

        Invoke("ApplyDamageToPlayer", 0.1f);
    }

    private void ApplyEffectToEnemy(Enemy other)
    {
        if(affectsEnemies && boostPrefab != null)
        {
            var boostGameObject = Instantiate(boostPrefab.gameObject, other.transform.position, Quaternion.identity);
            var boost = boostGameObject.GetComponent<BoostEffect>();
            boost.ApplyBoostEffect(other);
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
        animator.SetTrigger("hide");
    }

    public void Death()
    {
        if(particlesWhenSpawned != null)
        {
            particlesWhenSpawned.Stop();
        }

        if (enemyToAdvise)
        {
            enemyToAdvise.enemy.enemyStats.OnDeath -= Death;
        }

        if(_fadeTween != null)
        {
            _fadeTween.Kill();
        }

        if (onShouldBeDestroyed != null)
        {
            onShouldBeDestroyed(gameObject);
        }
        else
        {
            Destroy(gameObject);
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
            // Re-entering adds the stack again, so it is damaged once per entry on each tick.
            currentAffectedItems.Add(collision.gameObject.GetComponent<ItemStack>());
        }
        else if(collision.CompareTag("HardEnemy") || collision.CompareTag("SoftEnemy"))
        {
            ApplyEffectToEnemy(collision.gameObject.GetComponent<Enemy>());
        }
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            OnPlayerExit();
        }
    }

    public virtual void MakeJump(Vector3 endPosition, float height, float time, Action callback, Ease xEase = Ease.Linear)
    {
        jumpTime = time;
        jumpEndPosition = endPosition;
        jumpCallback = callback;

        // Y rises to the midpoint height plus height in half the time, then ContinueJump falls to
        // the end height, while X moves over the whole time. For example, going from y 0 to 100
        // with height 60 peaks at 110.
        transform.DOMoveY((endPosition.y + transform.position.y) / 2 + height, time * 0.5f).SetEase(Ease.OutQuad).OnComplete(ContinueJump).SetUpdate(false);
        transform.DOMoveX(endPosition.x, time).SetEase(xEase).SetUpdate(false);
    }

    protected virtual void ContinueJump()
    {
        transform.DOMoveY(jumpEndPosition.y, jumpTime * 0.5f).SetEase(Ease.InQuad).OnComplete(EndJump).SetUpdate(false);
    }

    protected virtual void EndJump()
    {
        jumpCallback();
    }

    private Vector3 GetRandomJumpPosition(float radius)
    {
        Vector3 spawnPosition = Vector3.zero;

        // Returns an offset of length radius from the origin, not from the current position.
        float r = Random.Range(0, 360);

        spawnPosition = new Vector3(Mathf.Cos(r), Mathf.Sin(r), 0) * radius;

        return spawnPosition;
    }
}
