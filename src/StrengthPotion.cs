/*
 * Consuming attaches a StrengthPotionEffect child to the hero with strenghtFactor and effectTime
 * and plays the potion sound; the effect owns the timed strength change.
 */
using UnityEngine;

public class StrengthPotion : MonoBehaviour
{
    private static bool applied = false;

    [Header("Strength Potion")]
    public float strenghtFactor;
    public float effectTime;

    public void Consume()
    {
        GameObject copy = HeroMerchant.Instance.gameObject.AddChild ("StrengthPotionEffect", true);
        StrengthPotionEffect effect = copy.AddComponent<StrengthPotionEffect> ();
        effect.Init(strenghtFactor, effectTime);

        HeroMerchant.Instance.heroMerchantController.PlayPotionSound();
    }
}
