using System;
using System.Collections.Generic;
using EvsaLin.Languages.I2;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Staff page of the town board: pay to bring a townsperson (blacksmith, witch, rival, banker,
/// hawker) to the village. The board offers a person once TownboardSaveInfo marks them available;
/// buying sets them unlocked and plays the building cinematic, after which VillageManager shows
/// them. Availability follows the shop level (RefreshAvailability); it is never taken back.
/// </summary>
public class TownBoardStaffPanel : MonoBehaviour
{
	[Serializable]
	public class TownBoardStaffEntry
	{
		public enum Type { Blacksmith, Witch, Rival, Banker, Hawker }

		public Type type;
		public int cost;
		/// <summary>
		/// The building the handyman walks to in the unlock cinematic.
		/// </summary>
		public GameObject building;
		[I2.Loc.TermsPopup] public string titleLocKey;
		[I2.Loc.TermsPopup] public string descriptionLocKey;

		[Header("GUI")]
		public SelectableEvents selectable;
		public Image image;
		public Text textCost;
		public GameObject newMark;
		public GameObject boughtMark;
	}

	public List<TownBoardStaffEntry> entries = new List<TownBoardStaffEntry>();

	[Header("Tooltip")]
	public GameObject tooltip;
	public Text textTooltipTitle;
	public Text textTooltipDescription;

	[Header("Confirmation")]
	public ShoperConfirmationPanel confirmationPanel;
	[I2.Loc.TermsPopup] public string confirmLocKey;

	private TownBoardStaffEntry _pending;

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

	private static TownboardSaveInfo Info
	{
		get { return GameManager.Instance.currentGameSlot.townboardSaveInfo; }
	}

	public void Enable()
	{
		gameObject.SetActive(true);
		RefreshAvailability(Info);

		foreach (TownBoardStaffEntry entry in entries)
		{
			TownBoardStaffEntry e = entry;
			if (e.selectable)
			{
				e.selectable.Init(() => OnEntrySelected(e), DisableTooltip, () => OnEntryClicked(e));
			}
			RefreshEntry(e);
		}

		if (entries.Count > 0 && entries[0].selectable && EventSystem.current)
		{
			EventSystem.current.SetSelectedGameObject(entries[0].selectable.gameObject);
		}
	}

	public void Disable()
	{
		_pending = null;
		if (confirmationPanel && confirmationPanel.IsActive())
		{
			confirmationPanel.Hide();
		}
		DisableTooltip();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// False while a confirmation is open (B closes it instead of leaving the page).
	/// </summary>
	public bool OnBPressed()
	{
		if (confirmationPanel && confirmationPanel.IsActive())
		{
			_pending = null;
			confirmationPanel.OnCancel();
			return false;
		}
		return true;
	}

	public void DisableTooltip()
	{
		if (tooltip)
		{
			tooltip.SetActive(false);
		}
	}

	private void RefreshEntry(TownBoardStaffEntry entry)
	{
		TownboardSaveInfo info = Info;
		bool available = IsAvailable(info, entry.type);
		bool unlocked = IsUnlocked(info, entry.type);

		if (entry.image)
			entry.image.material = available ? null : TownBoardPanel.materialLocked;
		if (entry.textCost)
			entry.textCost.text = available && !unlocked ? entry.cost.ToString("0.") : string.Empty;
		if (entry.newMark)
			entry.newMark.SetActive(available && !unlocked);
		if (entry.boughtMark)
			entry.boughtMark.SetActive(unlocked);
	}

	private void OnEntrySelected(TownBoardStaffEntry entry)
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

	private void OnEntryClicked(TownBoardStaffEntry entry)
	{
		if (!CanUnlock(Info, entry.type) || HeroMerchant.Instance.heroMerchantStats.gold.Value < entry.cost)
		{
			MasterAudio.PlaySound("gui_selector_error");
			return;
		}

		if (!confirmationPanel)
		{
			Buy(entry);
			return;
		}
		_pending = entry;
		confirmationPanel.Show(confirmLocKey, true, new KeyValuePair<string, string>("PRICE", entry.cost.ToString()));
		confirmationPanel.SetAcceptCallback(() =>
		{
			if (_pending != null)
			{
				Buy(_pending);
			}
			_pending = null;
		});
		confirmationPanel.SetCancelCallback(() => { _pending = null; });
	}

	/// <summary>
	/// Pays, records the unlock and plays the building cinematic (which closes the board).
	/// </summary>
	public bool Buy(TownBoardStaffEntry entry)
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
