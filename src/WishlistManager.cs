using System.Collections.Generic;

/// <summary>
/// The recipes the hero has wishlisted at the blacksmith; bag slots mark the items that are
/// ingredients of them. Saved in GameSlot.willWishlistedRecipes as "name:plusLevel" entries joined
/// by ';'. An entry whose recipe is not loaded (yet) is kept as it is and saved again, so a
/// recipe of content loaded later (a DLC) is not lost; LoadFromString can be called again then.
/// </summary>
public class WishlistManager
{
	private const char EntrySeparator = ';';
	private const char LevelSeparator = ':';

	private readonly List<Recipe> _recipes = new List<Recipe>();
	private readonly List<string> _unresolvedEntries = new List<string>();

	public void AddRecipe(Recipe recipe)
	{
		if (recipe == null || ContainsRecipeFor(recipe.GetCraftedItem()))
		{
			return;
		}
		_recipes.Add(recipe);
	}

	public void Remove(ItemMaster item)
	{
		_recipes.RemoveAll(x => IsRecipeFor(x, item));
	}

	public bool ContainsRecipeFor(ItemMaster item)
	{
		return item != null && _recipes.Exists(x => IsRecipeFor(x, item));
	}

	/// <summary>
	/// True when the item is an ingredient of any wishlisted recipe.
	/// </summary>
	public bool IsIngredient(ItemMaster item)
	{
		if (item == null)
		{
			return false;
		}
		foreach (Recipe recipe in _recipes)
		{
			if (recipe.ingredients != null && recipe.ingredients.Exists(x => x.itemName == item.name))
			{
				return true;
			}
		}
		return false;
	}

	public void LoadFromString(string data)
	{
		_recipes.Clear();
		_unresolvedEntries.Clear();
		if (string.IsNullOrEmpty(data))
		{
			return;
		}

		foreach (string entry in data.Split(EntrySeparator))
		{
			if (string.IsNullOrEmpty(entry))
			{
				continue;
			}
			string name = entry;
			int plusLevel = 0;
			int separator = entry.LastIndexOf(LevelSeparator);
			if (separator >= 0 && int.TryParse(entry.Substring(separator + 1), out plusLevel))
			{
				name = entry.Substring(0, separator);
			}

			Recipe recipe = RecipeManager.Instance != null ? RecipeManager.Instance.GetRecipe(name, plusLevel) : null;
			if (recipe != null)
			{
				AddRecipe(recipe);
			}
			else
			{
				_unresolvedEntries.Add(entry);
			}
		}
	}

	public string SaveToString()
	{
		List<string> entries = new List<string>();
		foreach (Recipe recipe in _recipes)
		{
			entries.Add(recipe.craftedItemName + LevelSeparator + recipe.plusLevel);
		}
		entries.AddRange(_unresolvedEntries);
		return string.Join(EntrySeparator.ToString(), entries.ToArray());
	}

	private static bool IsRecipeFor(Recipe recipe, ItemMaster item)
	{
		if (item == null)
		{
			return false;
		}
		ItemMaster crafted = recipe.GetCraftedItem();
		if (crafted != null)
		{
			return crafted.name == item.name && crafted.plusLevel == item.plusLevel;
		}
		return recipe.craftedItemName == item.name && recipe.plusLevel == item.plusLevel;
	}
}
