/*
 * Shows a culture note whose conversation key is built from the dungeon culture and the level plus
 * one, so level 2 gives suffix 3. The level is read once in Start, and the culture is read on each
 * interaction.
 */
using UnityEngine;
using UnityEngine.Events;

public class CultureNotes: MonoBehaviour
{
	public I2Conversation conversation;
	public int notesIndex;

	bool isRead;
	DungeonRoom room;
	public void Start()
	{
		notesIndex = DungeonManager.Instance.level+1;
		room = DungeonManager.Instance.currentDungeonRoom;
	}
	public void Interact()
	{
		var culture = DungeonManager.Instance.culture;
		conversation.Init("SKELETONS/NOTE_"+culture.ToString().ToUpper()+"_"+notesIndex);
		conversation.OnWillInteract();
        isRead = true;
    }
}
