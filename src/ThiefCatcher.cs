/*
 * Lets the player catch a thief: a trigger contact from the player or its action area, while
 * either equipped ability is in use, plays a sound and messages the parent Thief.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class ThiefCatcher : MonoBehaviour
{
    public void CatchThief()
    {
        MasterAudio.PlaySound("shop_thief_caught");
        // The catcher sits on a child of the Thief, so the message goes to the parent's Thief
        // component.
        transform.parent.GetComponent<Thief>().SendAgentMessage<ThiefCaughtByWillMessage>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") || collision.CompareTag("ActionArea"))
        {
            if (HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability1).Ability.isInUse ||
                HeroMerchant.Instance.heroMerchantInventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.Ability2).Ability.isInUse)
                CatchThief();
        }
    }
}
