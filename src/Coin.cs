/*
 * Marks the object as always consumable; consuming it pays gold, then destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class Coin : MonoBehaviour
{
    public int Amount = 1;

    public void CanConsume(ConsumableChecker checker)
    {
        checker.canConsume = true;
    }

    public void Consume()
    {
        // The set Amount is overwritten, so a stack quantity of 4 pays 5 gold.
        this.Amount = GetComponent<ItemStack>().Quantity + 1;
        HeroMerchant.Instance.addGold(this.Amount);
        Destroy(gameObject);
    }
}
