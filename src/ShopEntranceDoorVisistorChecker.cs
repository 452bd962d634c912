/*
 * Triggers the shop door's visitor opening whenever a collider tagged ShopVisitor enters this
 * trigger.
 */
using UnityEngine;

public class ShopEntranceDoorVisistorChecker : MonoBehaviour
{
    public ShopEntranceDoor shopEntranceDoor;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("ShopVisitor"))
        {
            shopEntranceDoor.VisitiorOpenShop();
        }
    }
}
