using System.Collections;
using Random = UnityEngine.Random;
using UnityEngine;

/// <summary>
/// Damage over time (poison, burn, shock) dealt in ticks to the player or an enemy, scaled by the
/// attacker's strength.
/// </summary>
public class DamageOverTimeEffect : MoonlighterEffect
{
    #region Effect Type enum

    public enum EffectType { Venom, Burn, Electrical}

    #endregion
    public EffectType effectType;

    [Header("Damage Over Time")]
    [Range(0f, 1f)]
    public float damagePerTick;
    
    public int ticks;
    public float timeBetweenTicks;
    public bool isFirstTickInstantaneous;
    #region Private members

    /// <summary>Refers to the coroutine responsible of dealing the effect</summary>
    private Coroutine _activeEffect = default;
    /// <summary>Remembers the remaining ticks</summary>
    private int _remainingTicks;

    #endregion

    #region Effect control

    /// <summary>Returns the effect duration plus one extra tick in order to have time to prepare for the first tick</summary>
    public override float GetDuration()
    {
        // Example: 3 ticks every 1 second gives a duration of 4 seconds.
        return (ticks + 1) * timeBetweenTicks;
    }
    /// <summary>Resets the effect time</summary>
    protected override void ResetEffect()
    {
        base.ResetEffect();

        // Refreshing restores the full tick count of the running coroutine without starting a
        // second one.
        _remainingTicks = ticks;
    }
    /// <summary>Destroys the effect and stops the coroutine</summary>
    public override void Destroy()
    {
        // Guards against a second destroy, since both the room-exit event and the coroutine can
        // call this.
        if (_destroyed) return;

        if (DungeonManager.Instance != null && DungeonManager.Instance.currentDungeonRoom != null)
        {
            // Unsubscribed from room exit so a later room change does not call into a destroyed
            // effect.
            DungeonManager.Instance.currentDungeonRoom.OnRoomExit -= Destroy;
        }

        //Esto es para debugear
        if (this == null)
        {
            Debug.LogError("Trying to destroy null damageOverTimeEffect");
            return;
        }

        if (_activeEffect != null)
        {
            StopCoroutine(_activeEffect);
        }
        
        base.Destroy();
    }
    #endregion

    #region Player
    /// <summary>Creates and starts a coroutine that makes the hero merchant to recieve damage each [timeBetweenTicks] seconds</summary>
    public void ApplyDamageToHeroMerchant(HeroMerchant merchant)
    {
        ApplyToHeroMerchant(merchant);
    }

    /// <summary>Called when an effect geomDamager hits a hero merchant</summary>
    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        switch (effectType)
        {
            case EffectType.Venom:
                // Each element is cancelled by its matching amulet on the player before any damage
                // is dealt.
                if (MoonlighterEffectRegistry.GetEffect<AntiPoisonAmuletEffect>(EffectDamageTarget.Player))
                {
                    Destroy();
                    return;
                }
                break;
            case EffectType.Burn:
                if (MoonlighterEffectRegistry.GetEffect<AntiFireAmuletEffect>(EffectDamageTarget.Player))
                {
                    Destroy();
                    return;
                }
                break;
            case EffectType.Electrical:
                if (MoonlighterEffectRegistry.GetEffect<AntiElectricAmuletEffect>(EffectDamageTarget.Player))
                {
                    Destroy();
                    return;
                }
                break;
        }

        base.ApplyToHeroMerchant(merchant);

        // The handle is kept so Destroy can stop the ticking.
        _activeEffect = StartCoroutine(DamageHeroMerchant(merchant));
    }

    /// <summary>Coroutine to deal damage to player</summary>
    private IEnumerator DamageHeroMerchant(HeroMerchant merchant)
    {
        WaitForSeconds wait = new WaitForSeconds(timeBetweenTicks);

        _remainingTicks = ticks;

        // With isFirstTickInstantaneous, damage lands first and the wait follows, skipping the
        // wait after the last tick. Otherwise each tick waits first.
        while (_remainingTicks > 0)
        {
            if (!isFirstTickInstantaneous)
            {
                yield return wait;
            }

            //In case player dies in the middle of everything, kill it
            if (HeroMerchant.Instance.heroMerchantStats.isDead)
            {
                StopCoroutine(_activeEffect);
                yield return null;
            }

            // A tick is only counted while health can change, so ticks are delayed rather than
            // lost.
            if (HeroMerchant.Instance.heroMerchantStats.currentHealth.variableStat
            )
            {
                // While the hero has a shield, a single tick lands and then the effect and its
                // GameObject are destroyed.
                if (HeroMerchant.Instance.heroMerchantStats.shield.Value > 0)
                {
                    if (_enemyStats != null)
                    {
                        HeroMerchant.Instance.DealDamageToPlayer(
                            damagePerTick * _enemyStats.strength,
                            "DamageOverTime");
                    }
                   
                    PlaySound();
                    KillEffect();
                    yield return null;
                }
                else
                {
                    if (_enemyStats != null)
                    {
                        HeroMerchant.Instance.DealDamageToPlayer(
                            damagePerTick * _enemyStats.strength,
                            "DamageOverTime");
                    }

                    PlaySound();
                }

                _remainingTicks -= 1;
            }

            if (isFirstTickInstantaneous)
            {
                if (_remainingTicks > 0)
                {
                    yield return wait;
                }
            }
        }
        Destroy();
    }

    private void KillEffect()
    {
        Destroy();
        Destroy(gameObject);
    }
    #endregion

    #region Enemies

    /// <summary>Called when an effect geomDamager hits an enemy</summary>
    public void ApplyDamageToEnemy(Enemy enemy)
    {
        ApplyToEnemy(enemy);
    }

    /// <summary>Called when an effect geomDamager hits something wich it's not the player</summary>
    protected override void ApplyToEnemy(Enemy enemy)
    {
        if (enemy.enemyStats && enemy.enemyStats.isAlive)
        {
            base.ApplyToEnemy(enemy);
            
            _activeEffect = StartCoroutine(DamageToEnemy(enemy));
        }
    }

    /// <summary>Waits a <see cref="DamageOverTimeEffect.timeBetweenTicks"/> time to repeat the damageramount</summary>
    private IEnumerator DamageToEnemy(Enemy enemy)
    {
        // Strength is read at tick time, so changes to the hero's strength affect later ticks.
        if (!_heroMerchantStats)
        {
            _heroMerchantStats = HeroMerchant.Instance.heroMerchantStats;
        }


        WaitForSeconds wait = new WaitForSeconds(timeBetweenTicks);

        _remainingTicks = ticks;

        
        while (_remainingTicks > 0)
        {
            yield return wait;

            //In case the enemy dies in the middle of everything, destroy it
            if (!enemy.enemyStats.isAlive)
            {
                StopCoroutine(_activeEffect);
                yield return null;
            }

            // Marked as Effect damage so that on-hit amulets such as lifesteal or the wanderer
            // summon ignore these ticks.
            enemy.DealDamageToEnemy(damagePerTick * (float)_heroMerchantStats.strength.Value,
                null,
                Enemy.EnemyDamageReceivedType.Effect);

            PlaySound();
            _remainingTicks -= 1;
        }
        Destroy();
    }
    #endregion
}
