/*
 * Amulet effect that adds bonus damage to normal hits while a fully charged secondary attack is
 * being held, and the bonus grows with how long it is held. The weapon's fully-charged event
 * starts a timer, FixedUpdate advances it and raises a static event each time the tier changes,
 * and the release event resets it. GetPlayerExtraDamageValue reads the same tier and returns only
 * the added part of the damage.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChargedAttackAmuletEffect : AmuletMoonlighterEffect, IModifyPlayerDamage
{
    private delegate void ChargeIncreased(int stage, float seconds, float multiplier);

    static event ChargeIncreased OnChargeIncreased;

    bool _active;
    float _chargedTime;
    float _lastSecondsOfEffectLooked;

    /// <summary>
    /// Maps seconds held to a damage multiplier. The key 0 must stay, so that
    /// GetCurrentSecondsOfEffect always finds at least one threshold.
    /// </summary>
    Dictionary<float,float> _timeNeededForMultiplier;

    public ChargedAttackAmuletEffect()
    {
        // -1 is never a key, so the first active tick always counts as a tier change.
        _lastSecondsOfEffectLooked = -1;
        _timeNeededForMultiplier = new Dictionary<float, float> {
            {0f, 1.2f},
            {2f, 1.5f },
            {3f, 2 }
        };
    }

    private void FixedUpdate()
    {
        if (_active)
        {
            _chargedTime += Time.fixedDeltaTime;

            float secondsOfEffect = GetCurrentSecondsOfEffect();

            if (secondsOfEffect != _lastSecondsOfEffectLooked)
            {
                _lastSecondsOfEffectLooked = secondsOfEffect;
                // Stage is the tier's position in the key order. For example, 2 seconds gives
                // stage 1.
                int stage = _timeNeededForMultiplier.Keys.ToList().IndexOf(secondsOfEffect);
                float multiplier = _timeNeededForMultiplier[secondsOfEffect];

                OnChargeIncreased?.Invoke(stage, _chargedTime, multiplier);
                Debug.Log("Charged Attack Amulet --- Current seconds: " + secondsOfEffect + " ---- Current Multiplier: " + multiplier);
            }
        }
    }

    protected override void ApplyToHeroMerchant(HeroMerchant merchant)
    {
        base.ApplyToHeroMerchant(merchant);
        Weapon.OnSecondaryAttackFullyCharged += Weapon_OnSecondaryAttackFullyCharged;
        Weapon.OnSecondaryAttackReleased += Weapon_OnSecondaryAttackReleased;
        _active = false;
        OnEffectEnabled();
    }



    protected override void RemoveFromHeroMerchant()
    {
        base.RemoveFromHeroMerchant();
        Weapon.OnSecondaryAttackFullyCharged -= Weapon_OnSecondaryAttackFullyCharged;
        Weapon.OnSecondaryAttackReleased -= Weapon_OnSecondaryAttackReleased;
        _active = false;
        OnEffectDisabled();
    }

    public float GetPlayerExtraDamageValue(float actualAppliedDamage, Enemy.EnemyDamageReceivedType damageType)
    {
        // Charged or other damage types get no bonus, and there is none outside the active window.
        if (!_active || damageType != Enemy.EnemyDamageReceivedType.Normal)
            return 0f;

        var secondsOfEffect = GetCurrentSecondsOfEffect();
        var multiplier = _timeNeededForMultiplier[secondsOfEffect];

        // Returns only the extra damage. For example, 100 damage held 2.5 s falls in tier 2 with
        // multiplier 1.5, so this returns 150 - 100 = 50.
        return actualAppliedDamage * multiplier - actualAppliedDamage;
    }

    /// <summary>
    /// Picks the largest threshold not above the charged time, so 2.9 s gives 2. Max would throw on
    /// an empty sequence, but the 0 key prevents that.
    /// </summary>
    private float GetCurrentSecondsOfEffect() => _timeNeededForMultiplier.Keys
                                                    .Where(x => x <= _chargedTime)
                                                    .Max(x => x);

    private void Weapon_OnSecondaryAttackFullyCharged(Weapon weapon)
    {
        // Repeated fully-charged events while the attack is held do not restart the timer.
        if (_active)
            return;

        _chargedTime = 0;
        _active = true;
    }



    private void Weapon_OnSecondaryAttackReleased(Weapon obj)
    {
        _active = false;
        _chargedTime = 0f;
    }
}
