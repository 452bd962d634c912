using System;

/// <summary>
/// One saved inventory, chest or showcase slot. An empty slot is kept as an entry with an empty
/// name, so the index of every entry matches its slot on load.
/// </summary>
[Serializable]
public class ItemSaveInfo
{
	/// <summary>
	/// Every stack is built from this one prefab (see ItemStack.Create).
	/// </summary>
	public const string ITEM_STACK_PREFAB = "ItemStack";

	public string name = string.Empty;
	public string prefabName = string.Empty;
	public int quantity;
	public int plusLevel;
	public int sellingPrize;
	public int enchantmentLevel;
	/// <summary>
	/// The EnchantmentRecipe.EnchantmentType of the last enchantment, as an int (0 when none).
	/// </summary>
	public int enchantmentType;
	public string enchantmentEffectName = string.Empty;
	public string curseName = string.Empty;

	public ItemSaveInfo()
	{
	}

	public ItemSaveInfo(ItemStack stack)
	{
		if (stack == null || stack.master == null)
		{
			return;
		}

		name = stack.master.name;
		prefabName = ITEM_STACK_PREFAB;
		quantity = stack.Quantity;
		plusLevel = stack.master.plusLevel;
		sellingPrize = stack.unitSellingPrice;

		Equipment equipment = stack.GetComponent<Equipment>();
		if (equipment != null && equipment.enchantmentLevel > 0 && equipment.CurrentEnchantmentRecipe != null)
		{
			enchantmentLevel = equipment.enchantmentLevel;
			enchantmentType = (int)equipment.CurrentEnchantmentRecipe.enchantmentType;
			enchantmentEffectName = equipment.CurrentEnchantmentRecipe.enchantmentElementalName ?? string.Empty;
		}

		if (stack.effect != null)
		{
			// The curse is found again by its prefab's name, so the instance suffix is dropped.
			curseName = stack.effect.name.Replace("(Clone)", string.Empty).Trim();
		}
	}

	public ItemSaveInfo(ItemMaster master, int quantity)
	{
		if (master == null)
		{
			return;
		}

		name = master.name;
		prefabName = ITEM_STACK_PREFAB;
		this.quantity = quantity;
		plusLevel = master.plusLevel;
	}
}
