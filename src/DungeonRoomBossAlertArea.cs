/*
 * Trigger that starts the boss awake animation when the player first enters.
 */
using UnityEngine;

public class DungeonRoomBossAlertArea : MonoBehaviour
{
    public DungeonBossRoom bossRoom;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            bossRoom.StartBossAwakeAnimation();
            // Deactivating the area keeps the animation from starting again on later entries.
            gameObject.SetActive(false);
        }
    }
}
