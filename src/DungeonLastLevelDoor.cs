/*
 * Drives a dungeon door's animation and particle effect. On enable it applies the stored closed
 * state, hooks the initial room's enter and exit events, plays the effect and schedules a close
 * after 2.5 seconds. Closing stops the effect, fires the animator's Close trigger and detaches the
 * generator callback. Initialize swaps the animator controller by dungeon level. Leaving the
 * initial room marks the door closed, which stops the closing sound from playing afterwards.
 */
using System.Linq;
using UnityEngine;

public class DungeonLastLevelDoor : MonoBehaviour
{
    public ParticleSystem doorEffect;
    public Animator doorAnimator;

    public RuntimeAnimatorController level0Animator;
    public RuntimeAnimatorController level1Animator;
    public RuntimeAnimatorController level2Animator;

    bool isFromGeneration;

    bool isClosed;

    private void OnEnable()
    {
        // Sets the flag before re-running the setup, so a door re-enabled after the initial room
        // was exited starts in its closed animator state.
        doorAnimator.SetBool("IsClosed", isClosed);
        OnGeneratedDungeon();
    }

    private void OnDisable()
    {
    }

    public void Initialize()
    {
        int level = DungeonManager.Instance.level;
        // Levels 0 and 1 each get their own controller; any other level, such as 2 or 5, uses
        // level2Animator.
        if(level == 0)
        {
            doorAnimator.runtimeAnimatorController = level0Animator;
        }
        else if(level == 1)
        {
            doorAnimator.runtimeAnimatorController = level1Animator;
        }
        else
        {
            doorAnimator.runtimeAnimatorController = level2Animator;
        }

        if (doorAnimator.gameObject.activeSelf)
        {
            if (doorAnimator.parameters.Any(x => x.name.Contains("Floor")))
            {
                // Floor is one below the level, so level 2 sends 1.
                doorAnimator.SetInteger("Floor", level - 1);
            }
        }
    }

    public void OnGeneratedDungeon()
    {
        isFromGeneration = true;
        if(DungeonManager.Instance && DungeonManager.Instance.initialDungeonRoom)
        {
            DungeonManager.Instance.initialDungeonRoom.OnRoomEnter += CloseDoor;
            DungeonManager.Instance.initialDungeonRoom.OnRoomExit += OnRoomExit; 
        }

        Invoke(nameof(CloseDoor), 2.5f);

        if(doorEffect != null)
        {
            doorEffect.Play();
        }
    }

    void CloseDoor()
    {
        if (doorEffect != null)
        {
            doorEffect.Stop();
        }
            

        if(doorAnimator != null && doorAnimator.isActiveAndEnabled)
            doorAnimator.SetTrigger("Close");

        DungeonGenerator.OnGeneratedDungeon -= OnGeneratedDungeon;
    }

    void OnRoomExit()
    {
        isClosed = true;
    }

    public void OnClosedDoor()
    {
    }

    private void OnDestroy()
    {
        DungeonGenerator.OnGeneratedDungeon -= OnGeneratedDungeon;

        if (isFromGeneration && DungeonManager.Instance && DungeonManager.Instance.initialDungeonRoom)
        {
            DungeonManager.Instance.initialDungeonRoom.OnRoomEnter -= CloseDoor;
        }
    }

    void PlayCloseDoorSound()
    {
        if(!isClosed)
            SoundManager.Instance.PlayNormalDoorClosing(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);
    }
}
