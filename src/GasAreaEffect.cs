using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drifting gas cloud spawned by an enemy. It waits startDamageTime before its collider turns on,
/// hurts the player every 1.5 seconds while they stay inside, and after its lifetime stops emitting
/// and is destroyed 3.5 seconds later.
/// </summary>
public class GasAreaEffect : MonoBehaviour
{
    [Header("Variables")]
    public bool affectsEnemies;
    public bool affectsPlayer = true;                                              //if the projectile should deal damage to the player it touches
    public bool affectsItems = true;                                               //if the projectile should damage items it touches
    public int spawnRadius = 100;
    public float damageTime = 3.0f;
    public float lifetimeMax = 30.0f;                                               //max time duration of the affect before it self destroys
    public float lifetimeMin = 30.0f;                                               //minimum time duration of the affect before it self destroys
    public float damage = 3.0f;
    public Vector3 movementDirection;
    public float movementSpeed;
    public float startDamageTime;
    public MoonlighterEffect effectOnAttack;
    private Rect bounds = new Rect();
    private Vector2 boundOffset = Vector2.one * 16.0f;
    private GameObject player = null;                                               //reference to the player object if this projectile affects them
    private List<ItemStack> currentAffectedItems = new List<ItemStack>();           //list of item stacks the projectile has touched, used for item damage if affectsItems = true
    [HideInInspector] public Vector3 target;
    public EnemyBehaviour enemyToAdvise;
    float _enemyStrength;
    string _enemyName;

    void Start()
    {
        // Float Range is inclusive of both ends, so with the default 30/30 every cloud lives
        // exactly 30 seconds.
        var lifetime = UnityEngine.Random.Range(lifetimeMin, lifetimeMax);
        Invoke("StopAreaEffect", lifetime);
        Invoke("StartAreaEffect", startDamageTime);
    }
    void FixedUpdate()
    {
        // Uses Time.deltaTime inside FixedUpdate, which Unity reports as the fixed step here, so
        // speed is in units per second.
        transform.position += movementDirection * movementSpeed * Time.deltaTime;
    }
    /// <summary>
    /// Caches strength and name now so the cloud can still deal and label damage if the spawning
    /// enemy is destroyed before the player walks in.
    /// </summary>
    public void InitEnemy(EnemyBehaviour enemy)
    {
        enemyToAdvise = enemy;
        if (enemy == null)
            return;

        // These cached values stay at 0 and null when enemy is null, so damage from such a cloud
        // is damage * 0.
        _enemyStrength = enemy.enemy.enemyStats.strength;
        _enemyName = enemy.enemy.name;
    }

    private void ApplyDamageToItems()
    {
        //if this projectile is supposed to damage item stacks it touches then apply item damage
        if (affectsItems)
        {
            foreach (ItemStack item in currentAffectedItems)
            {
                if (item != null)
                {

                    item.ApplyDamage(1, false);
                }
            }
        }
    }
    private void ApplyDamageToPlayer()
    {
        // Cancelling first keeps exactly one pending damage tick even if the player re-enters
        // before the previous tick fires.
        CancelInvoke(nameof(ApplyDamageToPlayer));
        //if affects player and player exists then deal them damage
        if (affectsPlayer && player != null){
            // Prefers the live enemy's current strength; falls back to the cached values once the
            // enemy reference is gone. Example: damage 3 and strength 2 deal 6 per tick.
            HeroMerchant.Instance.DealDamageToPlayer(enemyToAdvise == null ? damage * _enemyStrength : damage * enemyToAdvise.enemy.enemyStats.strength, enemyToAdvise == null ? _enemyName : enemyToAdvise.enemy.name, HeroMerchant.DamageType.Normal);
            // The effect needs the live enemy's stats, so no effect is applied after the enemy is
            // gone even though damage still is.
            if (effectOnAttack && enemyToAdvise != null)
                MoonlighterEffect.Create(effectOnAttack, HeroMerchant.Instance.gameObject, enemyToAdvise.enemy.enemyStats);

            // Reschedules itself, giving one hit every 1.5 seconds for as long as player stays
            // set; only exit clears it.
            Invoke(nameof(ApplyDamageToPlayer), 1.5f);
        }
    }
    private void ApplyEffectToEnemy(Enemy other)
    {
    }
    private void GetBounds()
    {
        

    }

    private void OnPlayerExit()
    {
        // Clearing player also stops an already queued tick from dealing damage, since the tick
        // checks player first.
        CancelInvoke(nameof(ApplyDamageToPlayer));
        player = null;
    }
    
    private void OnPlayerEnter()
    {
        ApplyDamageToPlayer();
    }

    private void StopAreaEffect()
    {
        GetComponentInChildren<ParticleSystem>().Stop();
        // Disabling the collider stops new hits while the particles fade; the object lives 3.5
        // seconds more so they can finish.
        GetComponent<Collider2D>().enabled = false;
        Invoke("DestroyArea", 3.5f);
    }

    private void StartAreaEffect()
    {
        GetComponent<Collider2D>().enabled = true;
    }

    private void DestroyArea()
    {
        Destroy(gameObject);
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
            // No duplicate check: an item that leaves and re-enters is listed twice and damaged
            // twice per ApplyDamageToItems call.
            currentAffectedItems.Add(collision.gameObject.GetComponent<ItemStack>());
        }
        else if (collision.CompareTag("HardEnemy") || collision.CompareTag("SoftEnemy"))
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
}
