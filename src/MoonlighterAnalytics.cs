/*
 * Each public method is a fixed event that hands its category, action, and any label and value to
 * the private Log, the single path out to both analytics back ends. Methods with nothing to report
 * send string.Empty as the label and 0 as the value.
 */
using System.Collections.Generic;

/// <summary>
/// The game's analytics events. Each one goes to the Google Analytics manager, when one is in
/// the scene, as a category/action/label/value hit, and to AnalyticsManager under its own name
/// with the same values.
/// </summary>
public static class MoonlighterAnalytics
{
	public static void WandererLogEvent()
	{
		Log("Dungeon", "Wanderer", string.Empty, 0);
	}

	public static void GoToDungeonLogEvent()
	{
		Log("Dungeon", "GoToDungeon", string.Empty, 0);
	}

	public static void DungeonLoadedLogEvent(int floor)
	{
		// The floor goes out twice, as text in the label and as the number value: floor 3 sends
		// label "Floor 3" and value 3.
		Log("Dungeon", "DungeonLoaded", "Floor " + floor, floor);
	}

	public static void EnterBossRoomLogEvent()
	{
		Log("Dungeon", "EnterBossRoom", string.Empty, 0);
	}

	public static void EnemySpawnLogEvent(string enemyName)
	{
		Log("Enemy", "Spawn", enemyName, 0);
	}

	public static void EnemyKilledLogEvent(string enemyName)
	{
		Log("Enemy", "Killed", enemyName, 0);
	}

	public static void UnlockChest()
	{
		Log("Dungeon", "UnlockChest", string.Empty, 0);
	}

	public static void OpenInventory()
	{
		Log("GUI", "OpenInventory", string.Empty, 0);
	}

	public static void OpenBook()
	{
		Log("GUI", "OpenBook", string.Empty, 0);
	}

	public static void OpenOptionPanelLogEvent()
	{
		Log("GUI", "OpenOptionPanel", string.Empty, 0);
	}

	public static void OpenPausePanelLogEvent()
	{
		Log("GUI", "OpenPausePanel", string.Empty, 0);
	}

	public static void BlacksmithOpenPanelLogEvent()
	{
		Log("Blacksmith", "OpenPanel", string.Empty, 0);
	}

	public static void BlacksmithClosePanelLogEvent()
	{
		Log("Blacksmith", "ClosePanel", string.Empty, 0);
	}

	public static void BlacksmithCraftItemLogEvent(string itemName, int cost)
	{
		// The int cost widens to the long value that Log takes.
		Log("Blacksmith", "CraftItem", itemName, cost);
	}

	public static void WitchOpenPanelLogEvent()
	{
		Log("Witch", "OpenPanel", string.Empty, 0);
	}

	public static void WitchOpenEnchantmentPanelLogEvent()
	{
		Log("Witch", "OpenEnchantmentPanel", string.Empty, 0);
	}

	public static void WitchClosePanelLogEvent()
	{
		Log("Witch", "ClosePanel", string.Empty, 0);
	}

	public static void WitchCraftItemLogEvent(string itemName, int cost)
	{
		Log("Witch", "CraftItem", itemName, cost);
	}

	public static void WitchEnchantLogEvent(string itemName, int cost)
	{
		Log("Witch", "Enchant", itemName, cost);
	}

	public static void LeRetalierOpenPanelLogEvent()
	{
		Log("LeRetalier", "OpenPanel", string.Empty, 0);
	}

	public static void LeRetalierClosePanelLogEvent()
	{
		Log("LeRetalier", "ClosePanel", string.Empty, 0);
	}

	public static void LeRetalierCraftItemLogEvent(string itemName, int unitPrice)
	{
		Log("LeRetalier", "CraftItem", itemName, unitPrice);
	}

	private static void Log(string category, string action, string label, long value)
	{
		// The Google Analytics hit is skipped when no manager instance exists, but the
		// AnalyticsManager event below is still sent.
		if (GoogleAnalyticsManager.Instance != null)
		{
			GoogleAnalyticsManager.Instance.LogEvent(category, action, label, value);
		}
		// The action is not among these values; it only appears in the event name.
		// BlacksmithCraftItemLogEvent("Sword", 120) sends "Blacksmith_CraftItem" with category
		// "Blacksmith", label "Sword" and value 120.
		Dictionary<string, object> values = new Dictionary<string, object>();
		values.Add("category", category);
		values.Add("label", label);
		values.Add("value", value);
		AnalyticsManager.LogEvent(category + "_" + action, values);
	}
}
