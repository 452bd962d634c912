/*
 * An NPCSlot that holds a recipe, its crafted item object and an icon image.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlacksmithSlot : NPCSlot
{
    public Recipe Recipe;
    public GameObject CraftedItem;

    public Image ItemImage;
}
