using UnityEngine;

/// <summary>
/// Trigger zone at a village exit: fades out, moves the hero to the dungeon entrances, remembers
/// this exit as the way back (VillageManager.lastVillageEntrancePoint) and tells the town. The
/// counterpart of TravelToVillageZone.
/// </summary>
public class TravelToDungeonZone : MonoBehaviour
{
	/// <summary>
	/// Where the hero lands at the dungeon entrances.
	/// </summary>
	public Transform dungeonEntrancesPoint;
	/// <summary>
	/// Where he appears in the village when he comes back through this exit.
	/// </summary>
	public Transform villageEntrancePoint;

	public void OnTriggerEnter2D(Collider2D other)
	{
		if (other.CompareTag("Player"))
		{
			GUIManager.Instance.canOpenPanels = false;
			GUIManager.Instance.canOpenPause = false;
			HeroMerchant.Instance.heroMerchantController.ForbidMovement();
			HeroMerchant.Instance.heroMerchantController.DisableMoveInput();

			GUIManager.Instance.FadeOut(GoToDungeonsEntrances, 0.5f);
		}
	}

	public void GoToDungeonsEntrances()
	{
		if (VillageManager.Instance && villageEntrancePoint)
		{
			VillageManager.Instance.lastVillageEntrancePoint = villageEntrancePoint;
		}

		if (dungeonEntrancesPoint)
		{
			HeroMerchant.Instance.heroMerchantController.TeleportTo(dungeonEntrancesPoint.position);
		}

		CameraManager.Instance.SetDungeonEntrancesArea();
		CameraManager.Instance.SetFollowTarget();
		AmbientSoundManager.PlayDungeonEntranceAmbient(true);

		if (TownManager.Instance)
		{
			TownManager.Instance.ThrowOnGoToDungeonsEntrancesEvent();
		}

		// The fade-in waits like TravelToVillageZone's, so the move happens behind the black screen.
		Invoke("FadeIn", 1.5f);
	}

	private void FadeIn()
	{
		GUIManager.Instance.FadeIn(() =>
		{
			HeroMerchant.Instance.heroMerchantController.AllowMovement();
			HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
			GUIManager.Instance.canOpenPanels = true;
			GUIManager.Instance.canOpenPause = true;
		}, 0.5f, true);
	}
}
