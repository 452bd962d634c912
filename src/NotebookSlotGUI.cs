using UnityEngine;

/// <summary>
/// A slot of the notebook's item list. Items the hero has not discovered yet are shown as dark
/// silhouettes.
/// </summary>
public class NotebookSlotGUI : InventorySlotGUI
{
	[Header("-Notebook Slot GUI")]
	public bool unlocked;
	public Color colorLocked = Color.black;

	public override bool SetItem(ItemMaster master, int howMany = 0, bool forInitialize = false)
	{
		bool result = base.SetItem(master, howMany, forInitialize);
		if (imageItem)
		{
			imageItem.color = master == null || unlocked ? Color.white : colorLocked;
		}
		return result;
	}
}
