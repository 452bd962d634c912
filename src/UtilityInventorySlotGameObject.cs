/*
 * Holds the sprite, name and description for one utility item slot.
 */
using UnityEngine;

public class UtilityInventorySlotGameObject : MonoBehaviour {
	public Sprite utilityItemSprite;
	public string utilityItemName;
	public string utilityItemDescription;

	public void OnSelected(){
	}
}
