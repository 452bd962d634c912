/*
 * Consuming turns the drop's stack into slime coins for the hero, plays the coin sound and
 * destroys the drop object.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using DarkTonic.MasterAudio;

public class SlimeDrop : MonoBehaviour
{
    public int Amount = 1;
    public int ValuePerSlimeDrop = 5;

    public void CanConsume(ConsumableChecker checker)
    {
        checker.canConsume = true;
    }

    public void Consume()
    {
        // Example: Quantity 2 gives Amount 3, so with ValuePerSlimeDrop 5 the hero gains 15 coins.
        this.Amount = GetComponent<ItemStack>().Quantity + 1;
        HeroMerchant.Instance.AddSlimeCoins(Amount * ValuePerSlimeDrop);
        PlaySlimeCoinSound();

        Destroy(gameObject);
    }

    void PlaySlimeCoinSound()
    {
        MasterAudio.PlaySound("wanderer_coin", 1);
    }
}
