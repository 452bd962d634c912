/*
 * Consuming records this decorative item's master name as discovered in the current game slot.
 */
using UnityEngine;

public class DecorativeItem : MonoBehaviour
{
    public DecorativeItemMaster decorativeMaster;

    public void Init(DecorativeItemMaster master)
    {
        decorativeMaster = master;
    }

    public void Consume()
    {
        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
        // Removing every match before adding keeps one entry per name and moves it to the end of
        // the list.
        currentGameSlot.decorativeItemsDiscovered.RemoveAll(x => x == decorativeMaster.name);
        currentGameSlot.decorativeItemsDiscovered.Add(decorativeMaster.name);
    }
}
