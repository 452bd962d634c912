using System;
using System.Collections.Generic;

/// <summary>
/// The shop's stored goods. Showcases keep one entry per item position and decorative items one
/// name per decorative slot (null for an empty one).
/// </summary>
[Serializable]
public class ShopSaveInfo
{
	public List<ChestSaveInfo> shopChests = new List<ChestSaveInfo>();
	public ChestSaveInfo salesBox = new ChestSaveInfo();
	public ChestSaveInfo bedChest = new ChestSaveInfo();
	public ChestSaveInfo helperChest = new ChestSaveInfo();
	/// <summary>
	/// Set once the helper's chest has been captured for the current run.
	/// </summary>
	public bool helperSoldItems;
	public List<ItemSaveInfo> shopShowcases = new List<ItemSaveInfo>();
	public List<string> shopDecorativeItems = new List<string>();
}
