/// <summary>
/// The enchantment kind as saved in ItemSaveInfo.enchantmentType: the int value of
/// EnchantmentRecipe.EnchantmentType. EFFECT is the elemental enchantment, found again by its
/// saved effect name.
/// </summary>
public enum EnchantmentType
{
	EFFECT = (int)EnchantmentRecipe.EnchantmentType.Elemental
}
