/*
 * Picks amulets for chests from those the player does not own yet, with a cap on how many one
 * dungeon can produce. The shared Instance is set up lazily on the first GetAmuletToGenerate call.
 * Init loads every amulet for the current game-plus level and reads the cap. GetAllAmuletsGot then
 * strips out each amulet found in the player's inventory, equipment, shop storage or boss drops,
 * and weights what is left. Each amulet handed out is removed from both the pool and the weighted
 * list. MarkToResetAmuletLists makes the next request rebuild everything.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AmuletUtility : ScriptableObject, ISerializationCallbackReceiver
{
	/// <summary>
	/// Every named amulet for the current game-plus level; it is copied into amuletsToGenerate on
	/// each rebuild.
	/// </summary>
	private List<AmuletEquipmentMaster> allAmuletsList;

	public WeightedList<AmuletEquipmentMaster> weightedAmuletsProb = new WeightedList<AmuletEquipmentMaster>();

	/// <summary>
	/// Amulets the player does not own yet; each pick is removed, so an amulet comes out at most
	/// once per rebuild.
	/// </summary>
	private List<AmuletEquipmentMaster> amuletsToGenerate;

	/// <summary>
	/// Remaining budget for GetAmuletToGenerate, refilled from constants each time Init runs.
	/// </summary>
	private int currentDungeonAmuletsRemainingToGenerate;

	private float probToSpawnAmulet;

	private bool isInitialized;

	private static AmuletUtility _instance;

	public static AmuletUtility Instance
	{
		get
		{
			// The instance is created on first access and left uninitialized; Init runs on the
			// first amulet request.
			if (_instance == null)
			{
				_instance = ScriptableObject.CreateInstance<AmuletUtility>();
				_instance.isInitialized = false;
			}
			return _instance;
		}
	}

	[ContextMenu("Init")]
	private void Init()
	{
		currentDungeonAmuletsRemainingToGenerate = Constants.GetInt("maxAmuletsGeneratedPerDungeon");
		probToSpawnAmulet = Constants.GetFloat("amuletProbabilityInPinkChest");
		allAmuletsList = new List<AmuletEquipmentMaster>();
		int currentGamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
		allAmuletsList = ItemDatabase.GetItems((ItemMaster x) => x is AmuletEquipmentMaster, currentGamePlusLevel).ConvertAll((ItemMaster item) => item as AmuletEquipmentMaster);
		// Amulets with an empty name are dropped, so later name-based checks never match them.
		allAmuletsList.RemoveAll((AmuletEquipmentMaster x) => string.IsNullOrEmpty(x.name));
		GetAllAmuletsGot();
		isInitialized = true;
	}

	private void GetAllAmuletsGot()
	{
		// Works on a fresh copy, so removals leave allAmuletsList intact for the next rebuild.
		amuletsToGenerate = new List<AmuletEquipmentMaster>(allAmuletsList);
		if (DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer)
		{
			int currentGamePlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
			// In the Wanderer culture, run-bound amulets from that content are added to the
			// weighted list with their appearProbability.
			ItemDatabase.GetDLCItems("WANDERER_DLC", (ItemMaster x) => x is AmuletEquipmentMaster && x.isDestroyedOnRunEnded, currentGamePlusLevel).Select((ItemMaster x) => x as AmuletEquipmentMaster).ForEach(delegate(AmuletEquipmentMaster x)
			{
				weightedAmuletsProb.AddItem(x, x.appearProbability);
			});
		}
		GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
		// Each owned source removes its amulets: the carried inventory, the will inventory and
		// equipment, every shop chest, the helper and bed chests, the sales box and the showcases.
		GetAmuletsFromWillInvntory();
		GetAmuletsFromSaveInfo(currentGameSlot.willInventory);
		GetAmuletsFromSaveInfo(currentGameSlot.willEquippedItems);
		for (int i = 0; i < currentGameSlot.shopSaveInfo.shopChests.Count; i++)
		{
			GetAmuletsFromSaveInfo(currentGameSlot.shopSaveInfo.shopChests[i].items);
		}
		GetAmuletsFromSaveInfo(currentGameSlot.shopSaveInfo.helperChest.items);
		GetAmuletsFromSaveInfo(currentGameSlot.shopSaveInfo.bedChest.items);
		GetAmuletsFromSaveInfo(currentGameSlot.shopSaveInfo.salesBox.items);
		GetAmuletsFromSaveInfo(currentGameSlot.shopSaveInfo.shopShowcases);
		// Boss drops are taken out of the pool, so chests do not produce them.
		amuletsToGenerate.RemoveAll((AmuletEquipmentMaster x) => x.bossDrop);
		// Weights are built in the same order as the pool, one appearProbability per amulet.
		weightedAmuletsProb.SetItems(amuletsToGenerate, amuletsToGenerate.ConvertAll((AmuletEquipmentMaster amulet) => amulet.appearProbability));
	}

	private void GetAmuletsFromWillInvntory()
	{
		foreach (ItemStack item in HeroMerchant.Instance.heroMerchantInventory.GetAllItems().FindAll((ItemStack x) => x.master is AmuletEquipmentMaster))
		{
			amuletsToGenerate.Remove(item.master as AmuletEquipmentMaster);
		}
	}

	private void GetAmuletsFromSaveInfo(List<ItemSaveInfo> itemSaveInfo)
	{
		for (int i = 0; i < itemSaveInfo.Count; i++)
		{
			if (itemSaveInfo[i] == null)
			{
				continue;
			}
			// A save entry is looked up by name and plus level; a result that is not an amulet
			// casts to null and is skipped.
			AmuletEquipmentMaster amuletEquipmentMaster = ItemDatabase.GetItemByName(itemSaveInfo[i].name, itemSaveInfo[i].plusLevel) as AmuletEquipmentMaster;
			if (amuletEquipmentMaster != null && !string.IsNullOrEmpty(amuletEquipmentMaster.name))
			{
				amuletsToGenerate.Remove(amuletEquipmentMaster);
			}
		}
	}

	public ItemMaster GetAmuletToGenerate(Chest.chestType chestType, ItemMaster.Culture culture)
	{
		// Setup also reruns here after MarkToResetAmuletLists has cleared the flag.
		if (!isInitialized)
		{
			Init();
		}
		ItemMaster result = null;
		// Only PURPLE and SLIME chests use up the budget; any other type gets null and leaves it
		// unchanged. With a budget of 2, two purple chests use it up and a third gets null. The
		// counter drops even when no amulet matched.
		if (currentDungeonAmuletsRemainingToGenerate > 0)
		{
			if (chestType == Chest.chestType.PURPLE)
			{
				result = GetRandomAmulet(culture);
				currentDungeonAmuletsRemainingToGenerate--;
			}
			else if (chestType == Chest.chestType.SLIME)
			{
				result = GetSpecificCultureAmulet(culture);
				currentDungeonAmuletsRemainingToGenerate--;
			}
		}
		return result;
	}

	private ItemMaster GetRandomAmulet(ItemMaster.Culture culture)
	{
		Debug.LogFormat("AmuletUtility.GetRandomAmulet({0})", culture);
		Debug.LogFormat(" amuletsToGenerate: [{0}]", string.Join(", ", amuletsToGenerate.ConvertAll((AmuletEquipmentMaster x) => x.name).ToArray()));
		Debug.LogFormat(" weightedAmuletsProb: [{0}]", string.Join(", ", weightedAmuletsProb.Weights().ConvertAll((float x) => x.ToString("N2")).ToArray()));
		// Accepts amulets of the chest's culture or of Merchant. The pick is then removed from the
		// pool and from the weighted list, so it cannot repeat.
		AmuletEquipmentMaster amuletEquipmentMaster = weightedAmuletsProb.GetRandom((WeightedList<AmuletEquipmentMaster>.WeightedListItem x) => x.item.culture == culture || x.item.culture == ItemMaster.Culture.Merchant);
		Debug.LogFormat(" selected is {0}", (amuletEquipmentMaster != null) ? amuletEquipmentMaster.name : "NULL");
		amuletsToGenerate.Remove(amuletEquipmentMaster);
		weightedAmuletsProb.RemoveItem(amuletEquipmentMaster);
		return amuletEquipmentMaster;
	}

	private ItemMaster GetSpecificCultureAmulet(ItemMaster.Culture culture)
	{
		Debug.LogFormat("AmuletUtility.GetRandomAmulet({0})", culture);
		// This filtered copy only feeds the log line. The pick comes from the weighted list
		// limited to exactly this culture, with no Merchant fallback.
		List<AmuletEquipmentMaster> list = amuletsToGenerate.ToList();
		list = list.FindAll((AmuletEquipmentMaster x) => x.culture == culture);
		Debug.LogFormat(culture + " amuletsToGenerate: [{0}]", string.Join(", ", list.ConvertAll((AmuletEquipmentMaster x) => x.name).ToArray()));
		Debug.LogFormat("ALL amuletsToGenerate: [{0}]", string.Join(", ", amuletsToGenerate.ConvertAll((AmuletEquipmentMaster x) => x.name).ToArray()));
		Debug.LogFormat(" weightedAmuletsProb: [{0}]", string.Join(", ", weightedAmuletsProb.Weights().ConvertAll((float x) => x.ToString("N2")).ToArray()));
		AmuletEquipmentMaster amuletEquipmentMaster = weightedAmuletsProb.GetRandom((WeightedList<AmuletEquipmentMaster>.WeightedListItem x) => x.item.culture == culture);
		amuletsToGenerate.Remove(amuletEquipmentMaster);
		Debug.LogFormat(" selected is {0}", (amuletEquipmentMaster != null) ? amuletEquipmentMaster.name : "NULL");
		weightedAmuletsProb.RemoveItem(amuletEquipmentMaster);
		return amuletEquipmentMaster;
	}

	[ContextMenu("SetDirty")]
	public void MarkToResetAmuletLists()
	{
		// Only clears the flag; the budget and the pool are rebuilt on the next request.
		isInitialized = false;
	}

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
	}
}
