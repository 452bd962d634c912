/*
 * Picks which of a culture's three notes this object shows, and counts reading it toward
 * achievements. Start works out an index in a flat range with three slots per culture and takes
 * the first slot that is not yet in the save slot's read list. Interact opens the conversation for
 * that slot and adds the index to the read list once. It then reports the list's size as a
 * platform stat.
 */
using UnityEngine;
using UnityEngine.Events;

public class CrazyPeteNotes: MonoBehaviour
{
	public I2Conversation conversation;
	public int crazyPeteNoteIndex;
	public string[] cultureNames = {"Merchant","Golem","Forest", "Desert", "Tesla", "Unknown"};

	bool isRead;

	public void Start()
	{
		var culture = DungeonManager.Instance.culture;
		GameSlot gameSlot = GameManager.Instance.currentGameSlot;

		var notesRead = gameSlot.achievements.crazyPeteNotesRead;
        var indexesLenth = 3;
		// The range for a culture starts at three times its value minus one, so culture value 1
		// gives slots 0 to 2 and culture value 3 starts at 6.
		crazyPeteNoteIndex = indexesLenth * ((int)culture-1);
		for (int i = 0; i < indexesLenth; i++) {
            if(notesRead.IndexOf(crazyPeteNoteIndex) == -1)
            {
                break;
            }
            else
            {
                crazyPeteNoteIndex++;
            }
		}
        // When all three slots are already read, the loop leaves the index one past the range (9
        // for culture value 3), so a random slot that was already read is used instead.
        if(crazyPeteNoteIndex >= (int)culture*indexesLenth)
        {
            crazyPeteNoteIndex = indexesLenth * ((int)culture-1)+Random.Range(0,indexesLenth);
        }
	}
    public void Interact()
    {
        // After the first interaction, the conversation keeps the key it was given, and only
        // OnWillInteract runs again.
        if(!isRead)
        {
            var culture = DungeonManager.Instance.culture;
            GameSlot gameSlot = GameManager.Instance.currentGameSlot;
            // The key suffix is the slot within the culture, from 1 to 3: index 7 gives 7 % 3 + 1
            // = 2. The culture part comes from cultureNames, indexed by the culture value.
            conversation.Init("PETE_NOTES/PETE_NOTE_"+cultureNames[(int)culture].ToString().ToUpper() + "_" + (crazyPeteNoteIndex%3+1));
            Debug.Log("Trying to read crazy pete note: PETE_NOTES/PETE_NOTE_"+culture.ToString().ToUpper() + "_" + (crazyPeteNoteIndex%3+1));
            if(gameSlot.achievements.crazyPeteNotesRead.IndexOf(crazyPeteNoteIndex) == -1)
            {
                gameSlot.achievements.crazyPeteNotesRead.Add(crazyPeteNoteIndex);
                EvsaLin.Platforms.Platform.Achievements.SetStatValue ("CRAZY_PETE_READ_NOTES", gameSlot.achievements.crazyPeteNotesRead.Count);
                // Twelve read indexes unlock the all-notes achievement, which is four cultures at
                // three notes each.
                if(gameSlot.achievements.crazyPeteNotesRead.Count >= 12)
                {
                    EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("ALL_CRAZY_PETE_NOTES");
                }
            }
        }
		conversation.OnWillInteract();
        isRead = true;
    }
}
