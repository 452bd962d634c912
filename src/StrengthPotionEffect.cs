/*
 * Timed strength boost with at most one live instance, held in _actualEffect; a new one takes over
 * the running boost and restarts the timer instead of stacking.
 */
using UnityEngine;

public class StrengthPotionEffect : MonoBehaviour
{
    private static StrengthPotionEffect _actualEffect;
    private float _factor;

    public void Init(float factor, float time)
    {
        this._factor = factor;

        if (_actualEffect == null)
        {
            Stat strength = HeroMerchant.Instance.heroMerchantStats.strength;

            strength.Value += factor;
        }
        else
        {
            // Example: an active +4 boost and a new +6 potion leave strength at +4, and the later
            // revert subtracts 4.
            this._factor = _actualEffect._factor;
            _actualEffect.CancelInvoke("RevertEffect");

            Destroy(_actualEffect.gameObject, 1);
        }
        _actualEffect = this;

        Invoke("RevertEffect", time);
    }

    private void RevertEffect()
    {
        // A replaced effect fails this check, so only the latest one removes the boost.
        if (_actualEffect == this)
        {
            Stat strength = HeroMerchant.Instance.heroMerchantStats.strength;

            strength.Value -= _factor;

            Destroy(gameObject, 1);
            _actualEffect = null;
        }
    }
}
