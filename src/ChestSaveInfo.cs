using System;
using System.Collections.Generic;

/// <summary>
/// The content of one chest: one entry per slot, empty slots included.
/// </summary>
[Serializable]
public class ChestSaveInfo
{
	public List<ItemSaveInfo> items = new List<ItemSaveInfo>();

	public ChestSaveInfo()
	{
	}

	public ChestSaveInfo(Chest chest)
	{
		if (chest == null)
		{
			return;
		}

		for (int i = 0; i < chest.ChestContent.Count; i++)
		{
			items.Add(new ItemSaveInfo(chest.ChestContent[i]));
		}
	}
}
