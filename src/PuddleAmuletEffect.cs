/*
 * On each HeroMerchant.OnDealedDamage event, may spawn a pooled damaging puddle near the hero,
 * pushed toward the enemy passed with the event. A spawn needs a dungeon, an elapsed cooldown, a
 * random roll within spawnProbability and a non-null enemy. The puddle's AreaEffect is then
 * configured from this component's fields and hands itself back to the pool when done.
 * _spawnCooldown is a timer counted up in Update and reset on apply and after each spawn.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class PuddleAmuletEffect : AmuletMoonlighterEffect
{
    /// <summary>
    /// The suffix gives amulet puddles their own pool, separate from any pool keyed by the prefab's
    /// plain name.
    /// </summary>
    string puddlePrefabName => puddlePrefab.name + "_FromAmulet";
    public float spawnProbability = 0.2f;
    [PropertySpace, BoxGroup("Puddle")]
    public GameObject puddlePrefab;
    [BoxGroup("Puddle"), PropertyTooltip("How long puddle lasts")]
    public float lifeTime;
    [BoxGroup("Puddle"), PropertyTooltip("Max random position offset")]
    public float maxOffset;
    [BoxGroup("Puddle"), PropertyTooltip("Does the puddle damage the player?")]
    public bool affectPlayer;
    [BoxGroup("DamageOverTime"), PropertyTooltip("How many ticks triggers the effect")]
    public int ticks = 5;
    [BoxGroup("Puddle"), PropertyTooltip("How much % of Will damage does on contact")]
    public float damageModifierPercent = 20f;
    [BoxGroup("DamageOverTime"), PropertyTooltip("How much % of Will damage does per tick")]
    public float damageTickModifierPercent = 10f;
    [BoxGroup("DamageOverTime"), PropertyTooltip("How often the puddle ticks the effect")]
    public float timeBetweenTicks = .5f;

    [BoxGroup("Puddle"), PropertyTooltip("How Often spawns the puddle when Will receives damage")]
    public float puddleSpawnCooldown = 2;

    [BoxGroup("Puddle"), PropertyTooltip("How far from Will spawns the puddle")]
    public float puddleSpawnOffset = 1;
    [BoxGroup("Puddle"), PropertyTooltip("Does the puddle damage enemies?")]
    public bool affectEnemies = true;

    /// <summary>
    /// Seconds since the last spawn or apply; a spawn is allowed once this reaches
    /// puddleSpawnCooldown.
    /// </summary>
    private float _spawnCooldown = 0;

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        base.ApplyToHeroMerchant(merchant);
        HeroMerchant.OnDealedDamage += HeroMerchant_OnDealedDamage;
        _spawnCooldown = 0;

        OnEffectEnabled();

        print(GetType());

        if (puddlePrefab == null)
        {
            Debug.LogError("No puddle prefab for " + gameObject.name);
        }
    }

    protected override void RemoveFromHeroMerchant()
    {
        base.RemoveFromHeroMerchant();
        HeroMerchant.OnDealedDamage -= HeroMerchant_OnDealedDamage;

        OnEffectDisabled();
    }

    private void Update()
    {
        _spawnCooldown += Time.deltaTime;
    }

    void HeroMerchant_OnDealedDamage(float damageDealt, Enemy damageDealer)
    {
        // Checks run in order: dungeon present, cooldown elapsed, random roll, enemy present. With
        // the defaults 2 and 0.2, a spawn needs at least two seconds since the last one and then
        // succeeds on about one roll in five; a failed roll does not reset the timer.
        if (DungeonManager.Instance == null) return;
        // check cooldown
        if (_spawnCooldown < puddleSpawnCooldown) return;
        // check probability
        if (Random.value > spawnProbability) return;

        if (damageDealer == null) return;

        // spawn puddle
        float offset = Constants.GetFloat("tileSize") * puddleSpawnOffset;

        // If the pool yields nothing, it is created or topped up with three instances and asked
        // again; a puddle can still be null afterwards, which skips the spawn.
        var puddle = DungeonManager.Instance.poolManager.GetObject(puddlePrefabName);
        if (puddle == null)
        {
            DungeonManager.Instance.poolManager.CreateOrFillGameObjectPool(puddlePrefabName, puddlePrefab, 3);
            puddle = DungeonManager.Instance.poolManager.GetObject(puddlePrefabName);
        }

        HeroMerchant merchant = HeroMerchant.Instance;

        if (puddle)
        {
            puddle.transform.position = merchant.transform.position;
            puddle.transform.rotation = Quaternion.identity;
            puddle.transform.parent = DungeonManager.Instance.currentDungeonRoom.transform;
            var r = puddle.GetComponent<AreaEffect>();
            
            if (r)
            {
                Vector3 direction;
                if (damageDealer)
                {
                    Vector3 dealerDirection = damageDealer.transform.position - merchant.transform.position;
                    direction = dealerDirection.normalized;
                }
                else
                {
                    direction = merchant.heroMerchantController.move.normalized;
                }

                float damage = (float)merchant.heroMerchantStats.strength.Value;
                // The effect is handed back to the pool through this callback.
                r.onShouldBeDestroyed = DungeonManager.Instance.poolManager.ReturnObject;
                // Target point: the hero's position plus the unit direction toward the enemy
                // scaled by puddleSpawnOffset, then jittered by up to maxOffset per axis and
                // clamped into the room bounds, with z unchanged. For example, hero at (0,0),
                // enemy at (3,4) and offset 1 give (0.6,0.8) before jitter.
                r.target = merchant.transform.position + direction * puddleSpawnOffset;
                var bounds = DungeonManager.Instance.currentDungeonRoom.GetRoomBounds();
                r.target = new Vector3(
                    Mathf.Clamp(r.target.x + Random.Range(-maxOffset, maxOffset), bounds.xMin, bounds.xMax),
                    Mathf.Clamp(r.target.y + Random.Range(-maxOffset, maxOffset), bounds.yMin, bounds.yMax),
                    r.target.z);
                r.transform.parent = puddle.transform.parent;
                r.affectsEnemies = affectEnemies;
                r.affectsPlayer = affectPlayer;
                r.lifetime = lifeTime;
                // Contact damage is a percentage of strength: strength 50 with the default 20
                // gives 10.
                r.damage = damage * damageModifierPercent * 0.01f;
                // The per-tick value is the percentage written as a fraction, so 10 becomes 0.1,
                // and it is not multiplied by strength here.
                r.damageOverTime.damagePerTick = damageTickModifierPercent * 0.01f;
                r.damageOverTime.timeBetweenTicks = timeBetweenTicks;
                r.damageOverTime.ticks = ticks;
                r.Spawn();
                // The timer resets only when a puddle with an AreaEffect was spawned.
                _spawnCooldown = 0;
            }
        }
    }
}
