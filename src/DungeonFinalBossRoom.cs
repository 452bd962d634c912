/*
 * Runs a two-phase final boss room on top of the base boss room. Each entry teleports the hero to
 * the room center, resets the phase-one boss to its starting position, and sends the hero to town
 * on death. ReplaceBoss swaps the room layout, moves the boss handlers to the phase-two boss and
 * starts its wake-up. The boss death handler only records the culture, with no chest, key or
 * portal.
 */
using System;
using DG.Tweening;
using EvsaLin;
using UnityEngine;
using Random = UnityEngine.Random;

public class DungeonFinalBossRoom : DungeonBossRoom
{
	[Header("DungeonFinalBossRoom")]
	public GameObject firstPhaseRoom;
	public GameObject secondPhaseRoom;

	private BossBehaviour bossPhase1;
	public BossBehaviour bossPhase2;
	private Vector2 bossInitialPosition;

	private void Awake()
	{
		// Saved once here and restored on each EnterRoom.
		bossInitialPosition = Boss.transform.position;

		gridSlicesX = (int)(roomFloorWidth / Constants.GetFloat("tileSize"));
		gridSlicesY = (int)(roomFloorHeight / Constants.GetFloat("tileSize"));
	}

    public override void EnterRoom()
    {
        CameraManager.Instance.followForwardPlayer = false;

        HeroMerchant.Instance.heroMerchantController.TeleportTo(transform.position);

        // Removing before adding keeps repeated entries from subscribing twice.
        HeroMerchant.OnDie -= OnWillDeath;
        HeroMerchant.OnDie += OnWillDeath;

        // Read before the base call, which sets hasBeenVisited to true. On a revisit the base
        // skips the alert area, so it is re-enabled below.
        var oldHasBeenVisited = hasBeenVisited;
        base.EnterRoom();

        CameraManager.Instance.StopFollowingTarget();
        CameraManager.Instance.SetFollowTarget(null);

        bossPhase1 = Boss;
        Boss.transform.position = bossInitialPosition;

        if (oldHasBeenVisited)
        {
            GetComponentInChildren<DungeonRoomBossAlertArea>(true).gameObject.SetActive(true);
        }

        CameraManager.Instance.nightFilter.nightEffect_v2.Amount = 0.8f;
    }

    /// <summary>
    /// new hides rather than overrides, so calls made through a DungeonBossRoom reference, such as
    /// the one in StartCameraFollowPlayer, still run the base framing.
    /// </summary>
    public new void CameraFollowPlayer()
	{
        CameraManager.Instance.SetFollowTarget(null);
	}

	public void ReplaceBoss()
	{
        CameraManager.Instance.followForwardPlayer = false;
        firstPhaseRoom.SetActive(false);
        secondPhaseRoom.SetActive(true);

        // Detaches the phase-one boss's events before the swap so that they no longer reach this
        // room.
        Boss.OnBossEndedStartAnimation -= BossStartAnimationEnded;
        Boss.OnBossDeath -= InternalOnBossDeath;
        Boss.gameObject.SetActive(false);
        Boss = bossPhase2;
        Boss.gameObject.SetActive(true);


        StartBossAwakeAnimation();

        Boss.OnBossEndedStartAnimation += BossStartAnimationEnded;
        Boss.OnBossDeath += InternalOnBossDeath;
    }

    public override void InternalOnBossDeath()
	{
		GameManager.Instance.bossDefeatedCulture = roomInfo.culture;
    }

	void OnWillDeath()
	{
        HeroMerchant.OnDie -= OnWillDeath;
        CameraManager.Instance.followForwardPlayer = false;
        CameraManager.Instance.RewindPixelatedEffect(.5f);
        GameManager.Instance.LoadTownSceneFromDungeon();
    }

    private void OnDestroy()
    {
        HeroMerchant.OnDie -= OnWillDeath;
        CameraManager.Instance.nightFilter.nightEffect_v2.Amount = 1;
        CameraManager.Instance.followForwardPlayer = false;
    }

    /// <summary>
    /// An empty override, so the base behavior does not run for this room.
    /// </summary>
    protected override void ResetHeroMerchantIsInCombat()
    {
    }
}
