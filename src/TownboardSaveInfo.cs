using System;

/// <summary>
/// What the town board has offered and sold.
/// Staff: an *Available flag means the board offers that character (the Unlock* methods set it),
/// an *Unlocked flag means the player has paid for it and it is in town.
/// Shop and furniture: each has its bought level, the highest level the board may sell and the
/// highest unlocked level the player has seen. Levels start at 0; the shop goes up to 5, the bed,
/// bed chest, cash machine and sales box up to 3. Board entry i sells level i + 1, so
/// Is*Available(i) tells whether that entry is on sale and Get*Seen() is the first entry not seen.
/// </summary>
[Serializable]
public class TownboardSaveInfo
{
	public bool blacksmithAvailable;
	public bool witchAvailable;
	public bool rivalAvailable;
	public bool hawkerAvailable;
	public bool bankerAvailable;

	public bool blacksmithUnlocked;
	public bool witchUnlocked;
	public bool rivalUnlocked;
	public bool hawkerUnlocked;
	public bool bankerUnlocked;

	public bool blacksmithPlayedUnlockedText;
	public bool witchPlayedUnlockedText;
	public bool rivalPlayedUnlockedText;
	public bool hawkerPlayedUnlockedText;
	public bool bankerPlayedUnlockedText;

	public int shopLevel;
	public int shopUnlockedLevel;
	public int shopSeenLevel;

	public int bedLevel;
	public int bedUnlockedLevel;
	public int bedSeenLevel;

	public int bedChestLevel;
	public int bedChestUnlockedLevel;
	public int bedChestSeenLevel;

	public int cashMachineLevel;
	public int cashMachineUnlockedLevel;
	public int cashMachineSeenLevel;

	public int salesBoxLevel;
	public int salesBoxUnlockedLevel;
	public int salesBoxSeenLevel;

	#region Staff
	public void UnlockBlacksmith()
	{
		blacksmithAvailable = true;
	}

	public void UnlockWitch()
	{
		witchAvailable = true;
	}

	public void UnlockRival()
	{
		rivalAvailable = true;
	}

	public void UnlockHawker()
	{
		hawkerAvailable = true;
	}

	public void UnlockBanker()
	{
		bankerAvailable = true;
	}

	public bool IsRivalUnlocked()
	{
		return rivalUnlocked;
	}

	public bool IsHawkerUnlocked()
	{
		return hawkerUnlocked;
	}

	public bool IsBankerUnlocked()
	{
		return bankerUnlocked;
	}

	/// <summary>
	/// True while the board offers the character and it has not been bought yet.
	/// </summary>
	public bool HasBlacksmithUnlockToSee()
	{
		return blacksmithAvailable && !blacksmithUnlocked;
	}

	public bool HasWitchUnlockToSee()
	{
		return witchAvailable && !witchUnlocked;
	}

	public bool HasRivalUnlockToSee()
	{
		return rivalAvailable && !rivalUnlocked;
	}

	public bool HasHawkerUnlockToSee()
	{
		return hawkerAvailable && !hawkerUnlocked;
	}

	public bool HasBankerUnlockToSee()
	{
		return bankerAvailable && !bankerUnlocked;
	}
	#endregion

	#region Levels
	public int GetShopLevel()
	{
		return shopLevel;
	}

	public int GetBedLevel()
	{
		return bedLevel;
	}

	public int GetBedChestLevel()
	{
		return bedChestLevel;
	}

	public int GetCashMachineLevel()
	{
		return cashMachineLevel;
	}

	public int GetSalesBoxLevel()
	{
		return salesBoxLevel;
	}

	/// <summary>
	/// Sets the bought level; reaching a level also puts it on sale, so it is never above the
	/// unlocked level.
	/// </summary>
	public void UpgradeShop(int level)
	{
		shopLevel = level;
		shopUnlockedLevel = Math.Max(shopUnlockedLevel, level);
	}

	public void UpgradeBed(int level)
	{
		bedLevel = level;
		bedUnlockedLevel = Math.Max(bedUnlockedLevel, level);
	}

	public void UpgradeBedChest(int level)
	{
		bedChestLevel = level;
		bedChestUnlockedLevel = Math.Max(bedChestUnlockedLevel, level);
	}

	public void UpgradeCashMachine(int level)
	{
		cashMachineLevel = level;
		cashMachineUnlockedLevel = Math.Max(cashMachineUnlockedLevel, level);
	}

	public void UpgradeSalesBox(int level)
	{
		salesBoxLevel = level;
		salesBoxUnlockedLevel = Math.Max(salesBoxUnlockedLevel, level);
	}

	/// <summary>
	/// Puts every level up to the given one on sale. An unlock is never taken back.
	/// </summary>
	public void UnlockShop(int level)
	{
		shopUnlockedLevel = Math.Max(shopUnlockedLevel, level);
	}

	public void UnlockBed(int level)
	{
		bedUnlockedLevel = Math.Max(bedUnlockedLevel, level);
	}

	public void UnlockBedChest(int level)
	{
		bedChestUnlockedLevel = Math.Max(bedChestUnlockedLevel, level);
	}

	public void UnlockCashMachine(int level)
	{
		cashMachineUnlockedLevel = Math.Max(cashMachineUnlockedLevel, level);
	}

	public void UnlockSalesBox(int level)
	{
		salesBoxUnlockedLevel = Math.Max(salesBoxUnlockedLevel, level);
	}
	#endregion

	#region Board entries
	public bool IsShopAvailable(int entry)
	{
		return entry + 1 <= shopUnlockedLevel;
	}

	public bool IsBedAvailable(int entry)
	{
		return entry + 1 <= bedUnlockedLevel;
	}

	public bool IsBedChestAvailable(int entry)
	{
		return entry + 1 <= bedChestUnlockedLevel;
	}

	public bool IsCashMachineAvailable(int entry)
	{
		return entry + 1 <= cashMachineUnlockedLevel;
	}

	public bool IsSalesBoxAvailable(int entry)
	{
		return entry + 1 <= salesBoxUnlockedLevel;
	}

	public int GetShopSeen()
	{
		return shopSeenLevel;
	}

	public int GetBedSeen()
	{
		return bedSeenLevel;
	}

	public int GetBedChestSeen()
	{
		return bedChestSeenLevel;
	}

	public int GetCashMachineSeen()
	{
		return cashMachineSeenLevel;
	}

	public int GetSalesBoxSeen()
	{
		return salesBoxSeenLevel;
	}

	public void MarkShopUnlockAsSeen(int level)
	{
		shopSeenLevel = Math.Max(shopSeenLevel, level);
	}

	public void MarkBedUnlockAsSeen(int level)
	{
		bedSeenLevel = Math.Max(bedSeenLevel, level);
	}

	public void MarkBedChestUnlockAsSeen(int level)
	{
		bedChestSeenLevel = Math.Max(bedChestSeenLevel, level);
	}

	public void MarkCashMachineUnlockAsSeen(int level)
	{
		cashMachineSeenLevel = Math.Max(cashMachineSeenLevel, level);
	}

	public void MarkSalesBoxUnlockAsSeen(int level)
	{
		salesBoxSeenLevel = Math.Max(salesBoxSeenLevel, level);
	}
	#endregion
}
