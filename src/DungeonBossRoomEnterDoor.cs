/*
 * Door into a boss room that, on the first entry, plays a special closing animation and locks the
 * hero and the menus until OnDoorClosed finishes the move. OnPlayerEnter reacts only to the hero.
 * When the boss room was visited before, or the hero is not in this door's room, it goes straight
 * to OnDoorClosed. OnDoorClosed gives back movement, art and menus, stops the music, records the
 * destination as the dungeon's boss room and runs the base room change.
 */
using EvsaLin;
using UnityEngine;
using UnityEngine.Events;

public class DungeonBossRoomEnterDoor : DungeonDoor
{
	public BossBehaviour Boss;

	public float cameraMoveDuration;
    public Sprite openedEyesSprite;
    
    public GameObject levelDoorArt;
    public GameObject bossRoomDoor;

    Animator doorAnimator;
    public DungeonRoom previousRoom = null;
    public PolyNav2D polyNavInstance = null;

    public bool isBossDefeated;
    public bool willChallengedBoss = false;
    
    internal DungeonBossRoom bossRoom;

	public float delayToStartCameraMove = 1.0f;

	// Use this for initialization
	void Start () 
	{
		doorAnimator = GetComponent<Animator>();
        polyNavInstance = FindObjectOfType<PolyNav2D>();
	}

    /// <summary>
    /// Close is reset first, so a pending Close trigger cannot override the Open.
    /// </summary>
    void OnBossDeath()
    {
        isBossDefeated = true;
        doorAnimator.ResetTrigger("Close");
        doorAnimator.SetTrigger("Open");
    }

    public override void OnPlayerEnter(GameObject player)
    {
        Debug.LogFormat("DungeonBossRoomEnterDoor.OnPlayerEnter({0})", player.name);
        if (player == HeroMerchant.Instance.gameObject)
        {
            // A boss room that was already visited skips the closing sequence; the first-entry
            // branch then sets this flag true itself.
            willChallengedBoss = destinationRoom.hasBeenVisited;
            if (!willChallengedBoss && DungeonManager.Instance.currentDungeonRoom == doorRoom)
            {
                Wanderer wanderer = FindObjectOfType<Wanderer>();
                if (wanderer)
                {
                    wanderer.OnPlayerLeaveRoom();
                }
                GUIManager.Instance.DisableCurrentPanel();
                GUIManager.Instance.canOpenPanels = false;
                GUIManager.Instance.canOpenPause = false;
                HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
                HeroMerchant.Instance.heroMerchantController.ForbidMovement();
                HeroMerchant.Instance.heroMerchantController.DisableHeroMerchantArt();
                // OnDoorClosed must be called after this trigger; until then the hero stays hidden
                // and frozen and the menus stay blocked.
                doorAnimator.SetTrigger("CloseSpecial");
                willChallengedBoss = true;
                return;
            }
            else
            {
                OnDoorClosed();
                return;
            }
        }
    }

    public void OnDoorClosed()
    {
        Debug.LogFormat("DungeonBossRoomEnterDoor.OnDoorClosed");
        HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        HeroMerchant.Instance.heroMerchantController.EnableHeroMerchantArt(true);
        PlaylistManager.Instance.StopAllMusic(false);
        GUIManager.Instance.canOpenPanels = true;
        GUIManager.Instance.canOpenPause = true;
        DungeonManager.Instance.bossRoom = destinationRoom as DungeonBossRoom;
        base.OnPlayerEnter(HeroMerchant.Instance.gameObject);
    }

	public void PlayClosingDoorSound()
	{
	}
}
