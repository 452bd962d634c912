/*
 * Timed speed boost with at most one live instance, held in _actualEffect; drinking again while
 * one runs restarts the timer without stacking.
 */
using UnityEngine;

public class SpeedPotionEffect : MonoBehaviour
{
    private static SpeedPotionEffect _actualEffect;
    private float _factor;

    public void Init(float factor, float time)
    {
        this._factor = factor;

        if (_actualEffect == null)
        {
            Stat speed = HeroMerchant.Instance.heroMerchantStats.speed;

            speed.Value += factor;
        }
        else
        {
            _actualEffect.CancelInvoke("RevertEffect");
            // Example: an active +2 boost and a new +3 potion leave speed at +2, and the later
            // revert subtracts 2.
            this._factor = _actualEffect._factor;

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
            Stat speed = HeroMerchant.Instance.heroMerchantStats.speed;

            speed.Value -= _factor;

            Destroy(gameObject, 1);
            _actualEffect = null;
        }
    }
}
