/*
 * Consuming records the familiar master's name in the current slot's discovered familiars through
 * AddUnique.
 */
using UnityEngine;

public class FamiliarItem : AutoConsumable
{
    public FamiliarItemMaster familiarMaster;

    public void Init(FamiliarItemMaster master)
    {
        familiarMaster = master;
    }

    public void Consume()
    {
        GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
        currentGameSlot.familiarsDiscovered.AddUnique(familiarMaster.name);
    }
}
