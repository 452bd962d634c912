/*
 * Moving area effect that gives enemies entering its trigger a damage-over-time effect. Init must
 * supply its settings before Start, which detaches the object from its parent and schedules the
 * collider to switch on after startDamageTime and the effect to stop after lifeTime; FixedUpdate
 * moves it along movementDirection meanwhile.
 */
using UnityEngine;

public class TrickGasAreaEffect : MonoBehaviour
{
    [Header("Variables")]
    public MoonlighterEffect _combatEffect;
    [Range(0f, 1f)]
    public float applyEffectChance = 1f;

    private Vector3 movementDirection;
    private float movementSpeed;
    private float lifeTime;
    private float startDamageTime;
    private float percentHeroDamage;

    public void Init(float percentHeroDamageToApply, float gasLifeTime, float timeBeforeStartDamage, Vector3 directionMovement, float speedMovement)
    {
        percentHeroDamage = percentHeroDamageToApply;
        lifeTime = gasLifeTime;
        startDamageTime = timeBeforeStartDamage;
        movementSpeed = speedMovement;
        movementDirection = directionMovement;
    }

    private void Start()
    {
        // With lifeTime 4 and startDamageTime 1, the collider is on from 1 s to 4 s, particles
        // stop at 4 s and the object is destroyed at 8 s, since StopAreaEffect waits lifeTime
        // again.
        Invoke("StopAreaEffect", lifeTime);
        Invoke("StartAreaEffect", startDamageTime);
        transform.parent = null;
    }

    void FixedUpdate()
    {
        // Inside FixedUpdate Time.deltaTime returns the fixed timestep, so movementSpeed is in
        // units per second.
        transform.position += movementDirection * movementSpeed * Time.deltaTime;
    }

    private void ApplyDamageToEnemy(Enemy other)
    {
        if (other != null && Random.value < applyEffectChance)
        {
            // _combatEffect must create a DamageOverTimeEffect, since damagePerTick is set through
            // a cast whose result is not null-checked.
            var effect = MoonlighterEffect.Create(_combatEffect, other.gameObject, HeroMerchant.Instance.heroMerchantStats);
            (effect as DamageOverTimeEffect).damagePerTick = percentHeroDamage;
        }
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.GetComponent<Enemy>() != null)
        {
            ApplyDamageToEnemy(collision.gameObject.GetComponent<Enemy>());
        }
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("HardEnemy") || collision.CompareTag("SoftEnemy"))
        {
            OnEnemyExit();
        }
    }

    void StopAreaEffect()
    {
        GetComponentInChildren<ParticleSystem>().Stop();
        GetComponent<Collider2D>().enabled = false;
        Invoke("DestroyArea", lifeTime);
    }

    void StartAreaEffect()
    {
        GetComponent<Collider2D>().enabled = true;
    }

    void OnEnemyExit()
    {
        CancelInvoke("ApplyDamageToEnemy");
    }

    void DestroyArea()
    {
        Destroy(gameObject);
    }
}
