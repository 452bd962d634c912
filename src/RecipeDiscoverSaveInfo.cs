using System;

/// <summary>
/// A recipe or enchantment by item name, and whether the player has seen it.
/// </summary>
[Serializable]
public class RecipeDiscoverSaveInfo
{
	public string name;
	public bool seen;
}
