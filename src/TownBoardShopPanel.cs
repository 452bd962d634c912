using System;
using EvsaLin.Languages.I2;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shop page of the town board: upgrades of the shop (levels 1 to 4), bed, bed chest, cash machine
/// and sales box (levels 1 to 3). Entry tier i sells level i + 1, is on sale once
/// TownboardSaveInfo makes it available and can be bought only right after tier i - 1. Shop tiers
/// come with the bosses defeated (level L after L bosses); furniture tiers run one level behind the
/// shop (RefreshAvailability). Looking at an entry marks it as seen.
/// </summary>
public class TownBoardShopPanel : TownBoardPage<TownBoardShopPanel.TownBoardShopEntry>
{
	public enum Furniture { Shop, Bed, BedChest, CashMachine, SalesBox }

	public const int ShopTiers = 4;
	public const int FurnitureTiers = 3;

	[Serializable]
	public class TownBoardShopEntry : TownBoardEntry
	{
		public Furniture furniture;
		public int tier;
		public TownBoardShopData data;
	}

	[Header("Tooltip")]
	public Image imageTooltipPreview;
	public Text textTooltipShowcases;
	public Text textTooltipChests;

	#region Rules

	/// <summary>
	/// Puts on sale the tiers that progress allows: a shop level per boss defeated (Golem, Forest,
	/// Desert, Tech; bits 1 to 4 of culturesDefeated) and each furniture up to the shop level - 1.
	/// </summary>
	public static void RefreshAvailability(GameSlot slot)
	{
		TownboardSaveInfo info = slot.townboardSaveInfo;
		int bosses = 0;
		for (int bit = (int)ItemMaster.Culture.Golem; bit <= (int)ItemMaster.Culture.Tech; bit++)
		{
			if ((slot.culturesDefeated & (1 << bit)) != 0)
			{
				bosses++;
			}
		}
		info.UnlockShop(Mathf.Min(bosses, ShopTiers));

		int furnitureLevel = Mathf.Clamp(info.GetShopLevel() - 1, 0, FurnitureTiers);
		info.UnlockBed(furnitureLevel);
		info.UnlockBedChest(furnitureLevel);
		info.UnlockCashMachine(furnitureLevel);
		info.UnlockSalesBox(furnitureLevel);
	}

	public static int GetLevel(TownboardSaveInfo info, Furniture furniture)
	{
		switch (furniture)
		{
			case Furniture.Shop: return info.GetShopLevel();
			case Furniture.Bed: return info.GetBedLevel();
			case Furniture.BedChest: return info.GetBedChestLevel();
			case Furniture.CashMachine: return info.GetCashMachineLevel();
			case Furniture.SalesBox: return info.GetSalesBoxLevel();
		}
		return 0;
	}

	public static bool IsAvailable(TownboardSaveInfo info, Furniture furniture, int tier)
	{
		switch (furniture)
		{
			case Furniture.Shop: return info.IsShopAvailable(tier);
			case Furniture.Bed: return info.IsBedAvailable(tier);
			case Furniture.BedChest: return info.IsBedChestAvailable(tier);
			case Furniture.CashMachine: return info.IsCashMachineAvailable(tier);
			case Furniture.SalesBox: return info.IsSalesBoxAvailable(tier);
		}
		return false;
	}

	public static bool IsBought(TownboardSaveInfo info, Furniture furniture, int tier)
	{
		return GetLevel(info, furniture) > tier;
	}

	/// <summary>
	/// On sale and the next level in order.
	/// </summary>
	public static bool CanBuy(TownboardSaveInfo info, Furniture furniture, int tier)
	{
		return IsAvailable(info, furniture, tier) && GetLevel(info, furniture) == tier;
	}

	public static void MarkAsSeen(TownboardSaveInfo info, Furniture furniture, int tier)
	{
		switch (furniture)
		{
			case Furniture.Shop: info.MarkShopUnlockAsSeen(tier + 1); break;
			case Furniture.Bed: info.MarkBedUnlockAsSeen(tier + 1); break;
			case Furniture.BedChest: info.MarkBedChestUnlockAsSeen(tier + 1); break;
			case Furniture.CashMachine: info.MarkCashMachineUnlockAsSeen(tier + 1); break;
			case Furniture.SalesBox: info.MarkSalesBoxUnlockAsSeen(tier + 1); break;
		}
	}

	/// <summary>
	/// Records the purchase of a tier; false when it cannot be bought.
	/// </summary>
	public static bool Upgrade(TownboardSaveInfo info, Furniture furniture, int tier)
	{
		if (!CanBuy(info, furniture, tier))
		{
			return false;
		}
		int level = tier + 1;
		switch (furniture)
		{
			case Furniture.Shop: info.UpgradeShop(level); break;
			case Furniture.Bed: info.UpgradeBed(level); break;
			case Furniture.BedChest: info.UpgradeBedChest(level); break;
			case Furniture.CashMachine: info.UpgradeCashMachine(level); break;
			case Furniture.SalesBox: info.UpgradeSalesBox(level); break;
		}
		return true;
	}

	/// <summary>
	/// Builds the bought level in the shop; the shop itself is rebuilt by its cinematic.
	/// </summary>
	public static void ApplyToShop(Furniture furniture, int level)
	{
		ShopManager shop = ShopManager.Instance;
		if (!shop)
		{
			return;
		}
		switch (furniture)
		{
			case Furniture.Shop:
				shop.UpgradeShopTo(level);
				TownCinematics cinematics = FindObjectOfType<TownCinematics>();
				if (cinematics)
				{
					cinematics.PlayShopUpgradeAnimation();
				}
				break;
			case Furniture.Bed:
				shop.UpgradeBedTo(level);
				break;
			case Furniture.BedChest:
				shop.UpgradeBedChestTo(level);
				break;
			case Furniture.CashMachine:
				shop.UpgradeCashMachineTo(level);
				break;
			case Furniture.SalesBox:
				shop.UnlockSalesBoxIfAvailable();
				break;
		}
	}

	#endregion

	protected override void RefreshOffers()
	{
		RefreshAvailability(GameManager.Instance.currentGameSlot);
	}

	protected override bool CanBuy(TownBoardShopEntry entry)
	{
		return CanBuy(Info, entry.furniture, entry.tier);
	}

	protected override void RefreshEntry(TownBoardShopEntry entry)
	{
		TownboardSaveInfo info = Info;
		ShowEntry(entry, IsAvailable(info, entry.furniture, entry.tier), IsBought(info, entry.furniture, entry.tier), IsNew(info, entry));
	}

	private static bool IsNew(TownboardSaveInfo info, TownBoardShopEntry entry)
	{
		switch (entry.furniture)
		{
			case Furniture.Shop: return entry.tier >= info.GetShopSeen();
			case Furniture.Bed: return entry.tier >= info.GetBedSeen();
			case Furniture.BedChest: return entry.tier >= info.GetBedChestSeen();
			case Furniture.CashMachine: return entry.tier >= info.GetCashMachineSeen();
			case Furniture.SalesBox: return entry.tier >= info.GetSalesBoxSeen();
		}
		return false;
	}

	protected override void OnEntrySelected(TownBoardShopEntry entry)
	{
		TownboardSaveInfo info = Info;
		bool available = IsAvailable(info, entry.furniture, entry.tier);
		if (available)
		{
			MarkAsSeen(info, entry.furniture, entry.tier);
			if (entry.newMark)
				entry.newMark.SetActive(false);
		}

		if (!tooltip)
			return;
		tooltip.SetActive(true);
		if (entry.data && imageTooltipPreview && textTooltipTitle && textTooltipDescription && textTooltipShowcases && textTooltipChests)
		{
			entry.data.SetInfo(imageTooltipPreview, textTooltipTitle, textTooltipDescription, textTooltipShowcases, textTooltipChests);
			if (!available)
				textTooltipDescription.text = Localization.Get(entry.data.cannotUnlockKey);
		}
	}

	/// <summary>
	/// Pays, records the new level and builds it in the shop.
	/// </summary>
	public override bool Buy(TownBoardShopEntry entry)
	{
		if (HeroMerchant.Instance.heroMerchantStats.gold.Value < entry.cost || !Upgrade(Info, entry.furniture, entry.tier))
		{
			return false;
		}
		HeroMerchant.Instance.addGold(-entry.cost);
		RefreshEntry(entry);
		ApplyToShop(entry.furniture, entry.tier + 1);
		return true;
	}
}
