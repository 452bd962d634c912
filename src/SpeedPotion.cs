/*
 * Consuming attaches a SpeedPotionEffect child to the hero with speedFactor and effectTime and
 * plays the potion sound; the effect handles the boost and its expiry.
 */
using UnityEngine;

public class SpeedPotion : MonoBehaviour
{
    [Header("Speed Potion")]
    public float speedFactor;
    public float effectTime;

    public void Consume()
    {
        GameObject copy = HeroMerchant.Instance.gameObject.AddChild ("SpeedPotionEffect", true);
        SpeedPotionEffect effect = copy.AddComponent<SpeedPotionEffect> ();
        effect.Init(speedFactor, effectTime);

        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
    }
}
