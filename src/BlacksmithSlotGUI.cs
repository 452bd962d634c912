/// <summary>
/// The blacksmith panel's crafting slot: it shows the item the selected recipe makes, or nothing.
/// </summary>
public class BlacksmithSlotGUI : InventorySlotGUI
{
	public Recipe recipe;

	public void Init(Recipe recipe)
	{
		this.recipe = recipe;
		SetItem(recipe != null ? recipe.GetCraftedItem() : null, recipe != null ? 1 : 0, true);
	}
}
