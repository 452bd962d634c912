using System;
using EvsaLin.Languages.I2;
using UnityEngine;

/// <summary>
/// Staff page of the town board: pay to bring a townsperson (blacksmith, witch, rival, banker,
/// hawker) to the village. The board offers a person once TownboardSaveInfo marks them available;
/// buying sets them unlocked and plays the building cinematic, after which VillageManager shows
/// them. Availability follows the shop level (RefreshAvailability); it is never taken back.
/// </summary>
public class TownBoardStaffPanel : TownBoardPage<TownBoardStaffPanel.TownBoardStaffEntry>
{
	[Serializable]
	public class TownBoardStaffEntry : TownBoardEntry
	{
		public enum Type { Blacksmith, Witch, Rival, Banker, Hawker }

		public Type type;
		/// <summary>
		/// The building the handyman walks to in the unlock cinematic.
		/// </summary>
		public GameObject building;
		[I2.Loc.TermsPopup] public string titleLocKey;
		[I2.Loc.TermsPopup] public string descriptionLocKey;
	}

	#region Rules

	/// <summary>
	/// Lowest shop level at which the board offers each person.
	/// </summary>
	public static int GetRequiredShopLevel(TownBoardStaffEntry.Type type)
	{
		switch (type)
		{
			case TownBoardStaffEntry.Type.Rival:
			case TownBoardStaffEntry.Type.Hawker:
				return 1;
			case TownBoardStaffEntry.Type.Banker:
				return 2;
		}
		return 0;
	}

	/// <summary>
	/// Puts on offer everyone the shop level allows.
	/// </summary>
	public static void RefreshAvailability(TownboardSaveInfo info)
	{
		int shopLevel = info.GetShopLevel();
		foreach (TownBoardStaffEntry.Type type in Enum.GetValues(typeof(TownBoardStaffEntry.Type)))
		{
			if (shopLevel >= GetRequiredShopLevel(type))
			{
				SetAvailable(info, type);
			}
		}
	}

	public static bool IsAvailable(TownboardSaveInfo info, TownBoardStaffEntry.Type type)
	{
		switch (type)
		{
			case TownBoardStaffEntry.Type.Blacksmith: return info.blacksmithAvailable;
			case TownBoardStaffEntry.Type.Witch: return info.witchAvailable;
			case TownBoardStaffEntry.Type.Rival: return info.rivalAvailable;
			case TownBoardStaffEntry.Type.Banker: return info.bankerAvailable;
			case TownBoardStaffEntry.Type.Hawker: return info.hawkerAvailable;
		}
		return false;
	}

	public static bool IsUnlocked(TownboardSaveInfo info, TownBoardStaffEntry.Type type)
	{
		switch (type)
		{
			case TownBoardStaffEntry.Type.Blacksmith: return info.blacksmithUnlocked;
			case TownBoardStaffEntry.Type.Witch: return info.witchUnlocked;
			case TownBoardStaffEntry.Type.Rival: return info.IsRivalUnlocked();
			case TownBoardStaffEntry.Type.Banker: return info.IsBankerUnlocked();
			case TownBoardStaffEntry.Type.Hawker: return info.IsHawkerUnlocked();
		}
		return false;
	}

	public static bool CanUnlock(TownboardSaveInfo info, TownBoardStaffEntry.Type type)
	{
		return IsAvailable(info, type) && !IsUnlocked(info, type);
	}

	/// <summary>
	/// Records the purchase; false when the person is not on offer or already in the village.
	/// </summary>
	public static bool Unlock(TownboardSaveInfo info, TownBoardStaffEntry.Type type)
	{
		if (!CanUnlock(info, type))
		{
			return false;
		}
		switch (type)
		{
			case TownBoardStaffEntry.Type.Blacksmith: info.blacksmithUnlocked = true; break;
			case TownBoardStaffEntry.Type.Witch: info.witchUnlocked = true; break;
			case TownBoardStaffEntry.Type.Rival: info.rivalUnlocked = true; break;
			case TownBoardStaffEntry.Type.Banker: info.bankerUnlocked = true; break;
			case TownBoardStaffEntry.Type.Hawker: info.hawkerUnlocked = true; break;
		}
		return true;
	}

	private static void SetAvailable(TownboardSaveInfo info, TownBoardStaffEntry.Type type)
	{
		switch (type)
		{
			case TownBoardStaffEntry.Type.Blacksmith: info.UnlockBlacksmith(); break;
			case TownBoardStaffEntry.Type.Witch: info.UnlockWitch(); break;
			case TownBoardStaffEntry.Type.Rival: info.UnlockRival(); break;
			case TownBoardStaffEntry.Type.Banker: info.UnlockBanker(); break;
			case TownBoardStaffEntry.Type.Hawker: info.UnlockHawker(); break;
		}
	}

	#endregion

	protected override void RefreshOffers()
	{
		RefreshAvailability(Info);
	}

	protected override bool CanBuy(TownBoardStaffEntry entry)
	{
		return CanUnlock(Info, entry.type);
	}

	protected override void RefreshEntry(TownBoardStaffEntry entry)
	{
		ShowEntry(entry, IsAvailable(Info, entry.type), IsUnlocked(Info, entry.type), true);
	}

	protected override void OnEntrySelected(TownBoardStaffEntry entry)
	{
		if (!tooltip)
			return;
		tooltip.SetActive(true);
		bool available = IsAvailable(Info, entry.type);
		if (textTooltipTitle)
			textTooltipTitle.text = available ? Localization.Get(entry.titleLocKey) : "???";
		if (textTooltipDescription)
			textTooltipDescription.text = available ? Localization.Get(entry.descriptionLocKey) : string.Empty;
	}

	/// <summary>
	/// Pays, records the unlock and plays the building cinematic (which closes the board).
	/// </summary>
	public override bool Buy(TownBoardStaffEntry entry)
	{
		if (HeroMerchant.Instance.heroMerchantStats.gold.Value < entry.cost || !Unlock(Info, entry.type))
		{
			return false;
		}
		HeroMerchant.Instance.addGold(-entry.cost);
		RefreshEntry(entry);

		TownCinematics cinematics = FindObjectOfType<TownCinematics>();
		if (cinematics && entry.building)
		{
			cinematics.PlayUnlockCharacterAnimation(entry.building, true, entry.type);
		}
		else if (VillageManager.Instance)
		{
			VillageManager.Instance.UpdateCharacters();
		}
		return true;
	}
}
