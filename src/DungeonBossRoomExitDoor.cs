/*
 * Exit door of a boss room that stays closed until the boss dies, then moves the hero into the
 * destination room. Start subscribes to the death event of the dungeon's recorded boss room, so
 * that room must be set before this Start runs. Every OnPlayerEnter call, whatever object it gets,
 * runs OnDoorClosed. That method tells the boss room the player left, stops the camera following,
 * teleports the hero, switches the current room, moves the camera, prepares navigation for the
 * room and enters it.
 */
using EvsaLin;
using UnityEngine;
using UnityEngine.Events;

public class DungeonBossRoomExitDoor : DungeonDoor
{
	public BossBehaviour Boss;

	public float cameraMoveDuration;
    public Sprite openedEyesSprite;
    
    public GameObject levelDoorArt;
    public GameObject bossRoomDoor;

    Animator doorAnimator;
    public PolyNav2D polyNavInstance = null;

	public float delayToStartCameraMove = 1.0f;

	// Use this for initialization
	void Start () 
	{
		doorAnimator = GetComponent<Animator>();
        polyNavInstance = FindObjectOfType<PolyNav2D>();
        DungeonManager.Instance.bossRoom.Boss.OnBossDeath += OnBossDeath;
        doorAnimator.SetTrigger("Closed");
	}

    void OnBossDeath()
    {
        doorAnimator.ResetTrigger("Close");
        doorAnimator.SetTrigger("Open");
    }

    public override void OnPlayerEnter(GameObject player)
    {
        OnDoorClosed();
    }

    public void OnDoorClosed()
    {
        DungeonBossRoom currentBossRoom = DungeonManager.Instance.bossRoom;
        if (currentBossRoom.OnPlayerExitRoom != null)
        {
            currentBossRoom.OnPlayerExitRoom();
        }
        ResetCamera();

        HeroMerchant.Instance.heroMerchantController.TeleportTo(playerEnterDestinyRoomPoint.position);
        destinationRoom.DisableRoomDoorsColliders();
        DungeonManager.Instance.currentDungeonRoom = destinationRoom;

        CameraManager.Instance.MoveTo(destinationRoom.cameraObjective.position, 2.0f, true);
        // The navigation lookup is tried again here in case Start found none.
        if (polyNavInstance == null)
        {
            polyNavInstance = FindObjectOfType<PolyNav2D>();
        }
        destinationRoom.PreparePolyNavForRoom(polyNavInstance);
        destinationRoom.EnterRoom();
    }

    public void ResetCamera()
    {
        CameraManager.Instance.StopFollowingTarget();
    }

    public void StartBossAwakeAnimationWithDelay()
    {
        Invoke("StartBossAwakeAnimation", 1f);
    }

    public void CloseDoorAndOpenEyes()
    {
        doorAnimator.SetTrigger("Close");
    }

	public void PlayClosingDoorSound()
	{
	}
}
