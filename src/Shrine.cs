/*
 * A one-use shrine that opens all doors of the player's current room when pressed, and replays its
 * Close animation whenever the room is re-entered after use.
 */
using UnityEngine;
using EvsaLin;
using EvsaLin.Languages.I2;

public class Shrine : MonoBehaviour, IActionable
{
	DungeonRoom myRoom;

	Animator animator;

	bool used = false;

	// Use this for initialization
	void Start() {
		myRoom = DungeonManager.Instance.currentDungeonRoom;
		myRoom.OnRoomEnter += Reset;
		animator = GetComponent<Animator>();
	}

	private void Reset()
	{
		if (used)
		{
			animator.SetTrigger("Close");
		}
	}

	public void OnButtonPressed() {
		if (!used) {
			myRoom.OpenAllDoors();
			used = true;
			animator.SetTrigger("Open");
		}
	}

	#region IActionable implementation
	/// <summary>
	/// Pressing is blocked once the room's enemies are all defeated.
	/// </summary>
	public bool IsInstantActionBlocked() { return myRoom.AreAllEnemiesDefeated(); }
	public string GetInstantActionText() { return Localization.Get("GUI/ACTION_TRIGGER_USE"); }
	public string GetLongPressedActionText() { return string.Empty; }
	public bool IsLongPressedActionBlocked() { return false; }
		#endregion
}
