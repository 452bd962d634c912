/*
 * Triggers a load of the next level when the hero falls into the special hole, but only while the
 * hero is in the room where this portal started. Start stores the current room and ties the
 * subscription to that room's enter and exit events.
 */
using UnityEngine;

public class NextLevelPortal : MonoBehaviour
{
    DungeonRoom room;

    public void Start()
    {
        room = DungeonManager.Instance.currentDungeonRoom;
        room.OnRoomEnter += Subscribe;
        room.OnRoomExit += UnSubscribe;
        // Subscribes at once, since the hero is already in the room when Start runs.
        Subscribe();
    }

    private void Subscribe()
    {
        HeroMerchantController.OnSpecialHoleFall += OnSpecialHoleFall;
    }
    private void UnSubscribe()
    {
        HeroMerchantController.OnSpecialHoleFall -= OnSpecialHoleFall;
    }

    private void OnDestroy()
    {
        if (room != null)
        {
            room.OnRoomEnter -= Subscribe;
            room.OnRoomExit -= UnSubscribe;
        }
        // Removing a handler that is not attached has no effect on a C# event, so this is fine
        // after an exit.
        UnSubscribe();
    }

    private void OnSpecialHoleFall()
    {
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
        HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
        // Unsubscribes before loading so another fall event cannot start a second load.
        UnSubscribe();
        
        HeroMerchant.Instance.LoadNextLevelDungeonScene(DungeonManager.Instance.culture, false);
    }
}
