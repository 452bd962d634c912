/*
 * Base door that links its room to a destination room; the hero passes through by colliding with
 * it while intangible and while the door is open. OnPlayerEnter raises a static leaving event and
 * teleports the hero. CloseDoor and OpenDoor drive the Animator and tell the owning room. The
 * sound methods choose which culture's door sound to play.
 */
using EvsaLin;
using UnityEngine;
using UnityEngine.Events;

public class DungeonDoor : MonoBehaviour
{
	public delegate void LeavingRoomWithDoor(DungeonRoom toRoom, DungeonDoor door);
	/// <summary>
	/// Raised without a null check in OnPlayerEnter, so it needs at least one subscriber before a
	/// door is used.
	/// </summary>
	public static event LeavingRoomWithDoor OnLeavingRoomWithDoor;

	public DungeonRoom doorRoom;
	public DungeonRoom destinationRoom;
	public Transform playerEnterDestinyRoomPoint;
	public bool isClosedAtStart;
    public GameObject closedPatriclesPrefab;

    bool _markClosed;
    Animator animator;
    Collider2D _collider;
    public bool isDisabled;
    public bool isOpened = true;
    
	// Use this for initialization
	void Start ()
	{
        animator = gameObject.GetComponent<Animator>();
        if(isClosedAtStart)
        {
            CloseDoor();
        }
		_collider = GetComponent<Collider2D>();
		// The collider is made solid, so a pass-through comes from OnCollisionEnter2D and not from
		// trigger events.
		_collider.isTrigger = false;
	}
	
	public virtual bool CanBeConnected
	{
		get {
			// A door can be linked only while it is not marked closed and has no destination yet.
			return !_markClosed && !destinationRoom;
		}
	}
	public void SetAsClosed()
	{
		_markClosed = true;
	}
	public virtual void OnPlayerEnter(GameObject player)
	{
        if(destinationRoom == null)
        {
            return;
        }
        // The hero is stopped and moved only when the door belongs to the current room, so the
        // door of a room the player is not in does nothing. Movement and input are given back
        // when the room change finishes.
        if (DungeonManager.Instance.currentDungeonRoom == doorRoom && doorRoom != null)
        {
            HeroMerchant.Instance.heroMerchantController.StopMovement();
            HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
            OnLeavingRoomWithDoor(destinationRoom, this);
            // Subscribers run before this teleport, while the hero is still at this door.
            HeroMerchant.Instance.heroMerchantController.TeleportTo(playerEnterDestinyRoomPoint.position);
        }
	}
    public void PlayClosedParticlesEffect()
    {
        if(!isDisabled && closedPatriclesPrefab != null)
        {
            Instantiate(closedPatriclesPrefab.gameObject,transform.position,transform.rotation,transform);
            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("doorClosingVibrationIntensity"),Constants.GetFloat("doorClosingVibrationDuration"));
        }
    }
    public void CloseDoorAfterTime(float time)
    {
        Invoke("CloseDoor",time);
    }

    public virtual void CloseDoor()
    {
        isOpened = false;
        // CloseDoor can run before Start has cached the Animator, so it is fetched here if it is
        // missing.
        if(animator == null)
        {
            animator = gameObject.GetComponent<Animator>();
        }
        // Resetting the opposite trigger stops a pending Open from firing after Close; OpenDoor
        // does the reverse.
        animator.ResetTrigger("Open");
        animator.SetTrigger("Close");
        doorRoom.OnDoorClosed(this);
    }

    public virtual void OpenDoor()
    {
        isOpened = true;
        Animator animator = gameObject.GetComponent<Animator>();
        animator.ResetTrigger("Close");
        animator.SetTrigger("Open");
        doorRoom.OnDoorOpened(this);
    }

    void OnCollisionEnter2D(Collision2D collider)
    {
        // A closed door, or a hero who is not intangible, just blocks like a wall.
        if(collider.gameObject.CompareTag("Player") && HeroMerchant.Instance.heroMerchantController.GetIntangibleMode() && isOpened)
        {
            OnPlayerEnter(collider.gameObject);
        }
    }
	public void EnableDoor()
	{
        // The log uses the grandparent's name, so the door must sit at least two levels deep in
        // the hierarchy.
        Debug.LogFormat("{0}.EnableDoor() - {1}", transform.parent.parent.name, name);
        isDisabled = false;
		GetComponent<Collider2D>().enabled = true;
		foreach (var spriteRenderer in gameObject.GetComponentsInChildren<SpriteRenderer>())
		{
			spriteRenderer.enabled = true;
		}
	}
	
	public void DisableDoor()
	{
        Debug.LogFormat("{0}.DisableDoor() - {1}", transform.parent.parent.name, name);
        isDisabled = true;
		GetComponent<Collider2D>().enabled = false;
		foreach (var spriteRenderer in gameObject.GetComponentsInChildren<SpriteRenderer>())
		{
			spriteRenderer.enabled = false;
		}
	}

	//Method called by animation to play opening sound
	public void PlayOpenDoorSound()
	{
        SoundManager.Instance.PlayNormalDoorOppening(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);
	}

	//Method called by animation to play closing sound
	public void PlayCloseDoorSound()
	{
		// The current room's culture wins if it differs from the dungeon's. Otherwise the
		// destination's culture is used if it differs from the current room's. Failing both, the
		// current room's culture is used, so a room of culture A in a dungeon of culture B plays
		// A.
		if(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture != DungeonManager.Instance.culture)
		{
			SoundManager.Instance.PlayNormalDoorClosing(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);
		}else if(destinationRoom && DungeonManager.Instance.currentDungeonRoom.roomInfo.culture != destinationRoom.roomInfo.culture)
		{
            SoundManager.Instance.PlayNormalDoorClosing(destinationRoom.roomInfo.culture);
		}else
		{
			SoundManager.Instance.PlayNormalDoorClosing(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);
		}
	}
}
