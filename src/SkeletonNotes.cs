/*
 * Shows a random skeleton note in the current room once all its enemies are defeated. On first
 * read it builds the conversation key from the dungeon culture and the note number.
 */
using EvsaLin;
using System;
using UnityEngine;

public class SkeletonNotes : MonoBehaviour
{
    public I2Conversation conversation;
    public ActionTrigger trigger;

    public int notesIndex = 0;

    public GameObject advisor;

    private bool isRead;
    private bool isEnable;
    private DungeonRoom room;

    // Start is called before the first frame update
    public void Start()
    {
        // Range with integers excludes the upper bound, so this yields 1 to 5.
        notesIndex = UnityEngine.Random.Range(0, 5) + 1;

        room = DungeonManager.Instance.currentDungeonRoom;

        room.OnAllEnemiesDefeated += EnableNotes;

        trigger.BlockInteraction();

        // Covers a room already cleared before Start, for which the event would not fire again.
        if (room.AreAllEnemiesDefeated()) EnableNotes();
    }

    public void EnableNotes()
    {
        room.OnAllEnemiesDefeated -= EnableNotes;

        isEnable = true;

        trigger.UnblockInteraction();
        advisor.SetActive(true);
    }

    public void Interact()
    {
        if (isEnable)
        {
            HeroMerchant.Instance.heroMerchantController.StopVibration();
            if (!isRead)
            {
                ItemMaster.Culture culture = DungeonManager.Instance.culture;
                GameSlot slot = GameManager.Instance.currentGameSlot;

                // For example, the Forest culture with note 3 gives SKELETONS/SKELETON_FOREST_3;
                // later reads reuse this conversation.
                conversation.Init("SKELETONS/SKELETON_" + culture.ToString().ToUpper() + "_" + notesIndex);
            }
            conversation.OnWillInteract();

            isRead = true;
        }
    }
}
