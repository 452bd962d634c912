/*
 * Runs a cutscene at the dungeon entrances: Start locks the hero, unlocks the dungeon doors, hides
 * the lock objects and signs, and places the camera at camPos1. Delayed calls fire the animator's
 * "pre" trigger at 1 s, start a 4-second camera move to camPos2 at 5 s, and fire "end" at 7 s.
 * ContinueFromEnd pans back to camPos1 and destroys the object after 20 s, which lets OnDestroy
 * return the hero, placed at camPos1, along with the GUI camera and debug panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class TrailerScene3 :MonoBehaviour
{
    public Animator animator;
    public Transform camPos1;
    public Transform camPos2;

    private HeroMerchantController will;

    // Start is called before the first frame update
    void Start()
    {
        float timeAfterParents = 2;
        TimeManagerV2.Instance.ChangeToMorning();
        FindObjectOfType<MoonlighterConsoleDebugPanel>().Disable();
        CameraManager.Instance._GUICamera.gameObject.SetActive(false);
        var gameObjectSigns = GameObject.Find("Signs");

        if (gameObjectSigns)
        {
            gameObjectSigns.SetActive(false);
        }

        will = HeroMerchant.Instance.heroMerchantController;
        will.ForbidMovement();
        will.DisableMoveInput();
        var dungeonRoomDoors = FindObjectsOfType<WorldDungeonDoor>();

        foreach(var door in dungeonRoomDoors)
        {
            // Doors whose culture is Unknown stay locked.
            if(door.dungeonType != ItemMaster.Culture.Unknown)
                door.UnlockDoor();
        }

        // The results are not null-checked, so each of these four objects must exist when the
        // scene starts.
        GameObject.Find("GolemLock").SetActive(false);
        GameObject.Find("ForestLock").SetActive(false);
        GameObject.Find("DesertLock").SetActive(false);
        GameObject.Find("TechLock").SetActive(false);
        CameraManager.Instance.SetDungeonEntrancesArea();
        CameraManager.Instance.MoveTo(camPos1.position, 0.1F);

        DOVirtual.DelayedCall(1, delegate
        {
            animator.SetTrigger("pre");
            DOVirtual.DelayedCall(4, () =>
            {
                CameraManager.Instance.MoveTo(camPos2.position, 4);
                DOVirtual.DelayedCall(timeAfterParents, () =>
                {
                    animator.SetTrigger("end");
                });
            });
        });
    }

    public void ContinueFromEnd()
    {
        float time = 20;
        CameraManager.Instance.MoveTo(camPos1.position, 2);
        DOVirtual.DelayedCall(time, () =>
        {
            Destroy(gameObject);
        });
    }

    private void OnDestroy()
    {
        will.gameObject.SetActive(true);
        will.AllowMovement();
        will.EnableHeroMerchantArt(true);
        will.EnableMoveInput();
        will.TeleportTo(camPos1.position);
        CameraManager.Instance._GUICamera.gameObject.SetActive(true);
        FindObjectOfType<MoonlighterConsoleDebugPanel>().Enable();
    }
}
