/*
 * Controls a floor tile that falls once when the player steps on it and resets each time the room
 * is entered. On fall it triggers the animation, vibrates the controller, plays the culture's
 * sound, and marks its grid cell as a hole. It also raises a static event. Start picks a wall-case
 * animator from the room's spawn data and may mirror the tile at random.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class FallingFloor : MonoBehaviour
{
    public static Action OnFallingFloorFall;
    public RuntimeAnimatorController wallCaseAnimator;
    public bool randomFlip = true;
    private bool isFall;
    private Animator animator;
    private DungeonRoom myRoom;

    private void Start()
    {
        animator = GetComponent<Animator>();
        myRoom = DungeonManager.Instance.currentDungeonRoom;
        // Restart runs on every entry to the room, so a fallen floor is restored when the player
        // comes back.
        myRoom.OnRoomEnter += Restart;
        // Change Case-wall sprite with a case wall, if neccesary
        int x = 0, y = 0;
        myRoom.TranslatePositionToTile(transform.position, ref x, ref y);
        var spawnPack = myRoom.roomInfo.obstaclesSpawnPacks;
        if (spawnPack != null && spawnPack.Count > 0)
        {
            var tiles = spawnPack[0];
            var changeObstacle = true;
            foreach (var spawn in tiles.spawns)
            {
                // Checks the tile one row away in the same column: x = 3, y = 2 and 10 columns
                // give index 13. If that tile is not a hole or a falling floor, the wall-case
                // animator is used.
                if (spawn.index == x + (y - 1) * myRoom.gridSlicesX)
                {
                    if (spawn.tile == DungeonRoomInfo.DungeonTile.Holes ||
                        spawn.tile == DungeonRoomInfo.DungeonTile.FallingFloors)
                    {
                        changeObstacle = false;
                        break;
                    }
                }
            }

            if (changeObstacle)
            {
                GetComponentInChildren<Animator>().runtimeAnimatorController = wallCaseAnimator;
            }

            animator.SetTrigger("Reset");
        }

        if (randomFlip)
        {
            // About half of the floors are mirrored.
            if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
        }
    }

    private void Fall()
    {
        // isFall lets the floor fall only once until Restart clears it.
        if (!isFall)
        {
            isFall = true;
            animator.SetTrigger("Fall");

            HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("fallingFloorStartIntesity"),
                Constants.GetFloat("fallingFloorStartDuration"));

            SoundManager.Instance.PlayFallingFloor(DungeonManager.Instance.currentDungeonRoom.roomInfo.culture);

            int index = myRoom.TranslatePositionToTile(transform.position);
            // Marks the grid cell as a hole once fallen; Restart sets it back to a falling floor.
            myRoom.obstaclesGrid[index] = (int)DungeonRoomInfo.DungeonTile.Hole;

            OnFallingFloorFall?.Invoke();
        }
    }

    private void Restart()
    {
        isFall = false;
        animator.SetTrigger("Reset");
        int index = myRoom.TranslatePositionToTile(transform.position);
        myRoom.obstaclesGrid[index] = (int)DungeonRoomInfo.DungeonTile.FallingFloor;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            Fall();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            
        }
    }
}
