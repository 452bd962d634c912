/*
 * A drifting gas cloud used by a familiar. StartAreaEffect turns its Collider2D on after
 * startDamageTime, and FixedUpdate moves it along movementDirection at movementSpeed. After a
 * random lifetime between lifetimeMin and lifetimeMax, StopAreaEffect stops the particles, turns
 * the collider off and destroys the object 3.5 seconds later. While colliders stay inside the
 * trigger, hits are limited by a single timer: item-tagged colliders have their ItemStack added to
 * currentAffectedItems, and enemy-tagged colliders are passed to the GasSuitFamiliar on
 * projectileOwner.
 */
using System.Collections.Generic;
using UnityEngine;

public class GasAreaFamiliarEffect : MonoBehaviour
{
    [Header("Variables")]
    public bool affectsEnemies;
    public bool affectsPlayer = true;
    public bool affectsItems = true;                                                //if the projectile should damage items it touches
    public int spawnRadius = 100;
    public float damageTime = 3.0f;
    public float lifetimeMax = 30.0f;                                               //max time duration of the affect before it self destroys
    public float lifetimeMin = 30.0f;                                               //minimum time duration of the affect before it self destroys
    public float damage = 3.0f;
    public Vector3 movementDirection;
    public float movementSpeed;
    public float startDamageTime;
    float timeSinceLastHit;
    public float timeBetweenHits = 0.5f;

    public MoonlighterEffect effectOnAttack;

    private Rect bounds = new Rect();
    private Vector2 boundOffset = Vector2.one * 16.0f;
    private GameObject player = null;
    private List<ItemStack> currentAffectedItems = new List<ItemStack>();           //list of item stacks the projectile has touched, used for item damage if affectsItems = true
    [HideInInspector] public Vector3 target;
    [HideInInspector] public GameObject projectileOwner;

    void Start()
    {
        // Starting at the full interval lets the first qualifying contact hit at once instead of
        // waiting timeBetweenHits.
        timeSinceLastHit = timeBetweenHits;
        var lifetime = UnityEngine.Random.Range(lifetimeMin, lifetimeMax);
        Invoke("StopAreaEffect", lifetime);
        Invoke("StartAreaEffect", startDamageTime);
    }

    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer and the movement
        // advance by physics steps.
        timeSinceLastHit += Time.deltaTime;
        transform.position += movementSpeed * Time.deltaTime * movementDirection;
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
    /// <summary>
    /// Hands the enemy to the owner's GasSuitFamiliar component. It does nothing when the owner is
    /// unset or destroyed (Unity's object-to-bool check) or when the collider had no Enemy
    /// component.
    /// </summary>
    private void ApplyEffectToEnemy(Enemy other)
    {
        if (projectileOwner && other != null)
        {
            projectileOwner.GetComponent<GasSuitFamiliar>().OnProjectileHitEnemy(other);
        }
    }
    private void GetBounds()
    {
        

    }

    /// <summary>
    /// Disabling the collider ends all trigger callbacks before the object goes away, while the 3.5
    /// second delay lets the already emitted particles fade out.
    /// </summary>
    private void StopAreaEffect()
    {
        GetComponentInChildren<ParticleSystem>().Stop();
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

    public void OnTriggerStay2D(Collider2D collision)
    {
        // One timer is shared by every collider in the cloud, so one hit blocks all others until
        // timeBetweenHits passes. With the default 0.5 and a 0.02 fixed step, that is 25 steps.
        if (timeSinceLastHit < timeBetweenHits)
            return;
                if (collision.CompareTag("Item") || collision.CompareTag("Shield") || collision.CompareTag("ShortSword") || collision.CompareTag("BigSword") || collision.CompareTag("Spear") || collision.CompareTag("Gloves") || collision.CompareTag("Bow"))
                {
            // Only item and enemy contacts reset the timer, so other colliders in the cloud do not
            // use up the hit window.
            timeSinceLastHit = 0;
                    currentAffectedItems.Add(collision.gameObject.GetComponent<ItemStack>());
                }
                else if (collision.CompareTag("HardEnemy") || collision.CompareTag("SoftEnemy"))
                {
            timeSinceLastHit = 0;
            ApplyEffectToEnemy(collision.gameObject.GetComponent<Enemy>());
                }
            
        
    }

}
