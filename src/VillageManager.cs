using UnityEngine;

/// <summary>
/// The village of the town scene: where the hero appears when he comes back (the entrance he left
/// by, else the east one, or outside the shop door) and which townsfolk buildings stand, following
/// what the town board has unlocked.
/// </summary>
public class VillageManager : MonoBehaviour
{
	public static VillageManager Instance;

	[Header("Entrance points")]
	public Transform willShopOutdoorEntrancePoint;
	public Transform villageEntrancePointEast;
	/// <summary>
	/// Set by the TravelToDungeonZone the hero leaves through; null until he leaves once.
	/// </summary>
	public Transform lastVillageEntrancePoint;

	[Header("Characters")]
	public GameObject blacksmith;
	public GameObject witch;
	public GameObject rival;
	public GameObject banker;
	public GameObject hawker;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		UpdateCharacters();
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Shows the unlocked characters and hides the others. The rival, banker and hawker only stand
	/// in the village in the morning, as NightTownInstanceHandler also keeps them.
	/// </summary>
	public void UpdateCharacters()
	{
		TownboardSaveInfo info = GameManager.Instance.currentGameSlot.townboardSaveInfo;
		bool morning = TimeManagerV2.Instance == null || TimeManagerV2.Instance.CurrrentDayTime == DayTime.Morning;

		SetActive(blacksmith, info.blacksmithUnlocked);
		SetActive(witch, info.witchUnlocked);
		SetActive(rival, info.IsRivalUnlocked() && morning);
		SetActive(banker, info.IsBankerUnlocked() && morning);
		SetActive(hawker, info.IsHawkerUnlocked() && morning);
	}

	private static void SetActive(GameObject character, bool active)
	{
		if (character)
		{
			character.SetActive(active);
		}
	}
}
