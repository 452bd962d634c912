/*
 * Climbable rope that takes the hero from one room up to another. Init subscribes to the room's
 * enter and exit events. On entry the rope moves 80 units from the room centre toward the hero,
 * and its trigger is unblocked and activated; on exit the trigger is blocked again. As an
 * IActionable it supplies its climb text and is blocked while the hero is in its room and enemies
 * remain, and GoUp performs the move to the upper room.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class DungeonRoomSecretRope : MonoBehaviour, IActionable
{
    public DungeonRoom _upsideRoom;
    public DungeonRoom _room;

    public ActionTrigger trigger;
    public Transform ropeTransform;

    public void Init(DungeonRoom room, DungeonRoom upsideRoom)
    {
        // Offsets the visual rope 2 units to the right of where it was.
        ropeTransform.transform.position += Vector3.right * 2.0f;

        _room = room;
        _upsideRoom = upsideRoom;

        trigger = GetComponentInChildren<ActionTrigger>();

        room.OnRoomEnter += OnRoomEnter;
        room.OnRoomExit += OnRoomExit;
    }

    private void OnRoomExit()
    {
        trigger.BlockInteraction();
    }

    public void OnRoomEnter()
    {
        var firstSpawnPosition = HeroMerchant.Instance.transform.position;
        var teleportPosition = _room.transform.position;

        // Equals the room centre plus the unit direction toward the hero times 80; for example, a
        // hero 200 below the centre puts the rope 80 below it. A hero exactly at the centre gives
        // a zero direction, so the rope sits at the centre.
        firstSpawnPosition = teleportPosition + (_room.transform.position - firstSpawnPosition).normalized * -80.0f;
        transform.position = firstSpawnPosition;

        trigger.UnblockInteraction();
        trigger.ActivateWithCollider();
    }
    private void OnDestroy()
    {
        // Relies on Init having set _room; detaches both handlers so events stop reaching the
        // destroyed rope.
        _room.OnRoomEnter -= OnRoomEnter;
        _room.OnRoomExit -= OnRoomExit;
    }

    public void GoUp()
    {
        MasterAudio.PlaySound("dungeon_general_climb_rope");
        DungeonManager.Instance.SpecialChangeRoomTo(_upsideRoom, true);
        // Turns the trigger off; OnRoomEnter is what turns it back on.
        trigger.DeactivateWithCollider();
    }

    public bool IsInstantActionBlocked()
    {
        // Unity's bool check on _room is false for a missing or destroyed room, and in that case
        // nothing is blocked.
        return _room && DungeonManager.Instance.currentDungeonRoom==_room 
            && !_room.AreAllEnemiesDefeated();
    }

    public string GetInstantActionText()
    {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_CLIMB");
    }

    public string GetLongPressedActionText()
    {
        // There is no long-press action: its text is empty and it is never blocked.
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        return false;
    }
}
