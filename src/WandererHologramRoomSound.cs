/*
 * Fades out all music over half a second whenever the hero enters the parent DungeonRoom. It
 * subscribes to the room's enter and exit events once and unsubscribes when destroyed.
 */
using UnityEngine;

public class WandererHologramRoomSound : MonoBehaviour
{
	private DungeonRoom hologramRoom;

	private bool isInitialized;

	private void Awake()
	{
		hologramRoom = GetComponentInParent<DungeonRoom>();
		if (hologramRoom != null)
		{
			hologramRoom.OnRoomEnter += OnHologramRoomEnter;
			hologramRoom.OnRoomExit += OnHologramRoomExit;
			isInitialized = true;
		}
	}

	private void OnEnable()
	{
		hologramRoom = GetComponentInParent<DungeonRoom>();
		// The lookup is repeated here in case Awake found no parent room. The isInitialized flag
		// stops a second subscription when Awake already subscribed.
		if (hologramRoom != null && !isInitialized)
		{
			hologramRoom.OnRoomEnter += OnHologramRoomEnter;
			hologramRoom.OnRoomExit += OnHologramRoomExit;
			isInitialized = true;
		}
	}

	private void OnDestroy()
	{
		if (hologramRoom == null)
		{
			return;
		}

		hologramRoom.OnRoomEnter -= OnHologramRoomEnter;
		hologramRoom.OnRoomExit -= OnHologramRoomExit;
	}

	public void OnHologramRoomEnter()
	{
		PlaylistManager.Instance.FadeOutAllMusic(0.5f);
	}
	
	public void OnHologramRoomExit()
	{

	}
}
