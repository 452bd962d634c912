/*
 * Fields for one required-ingredient row: icon, required and owned quantity, check image,
 * ingredient, and discovered flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class RequiredIngredientSlotGUI : MonoBehaviour
{
	public Image RequiredItemImage;
	public Text RequiredQuantity;
	public Text OwnQuantity;
	public Image CheckRequired;
	public RecipeIngredient ingredient;
	public bool discovered;
}
