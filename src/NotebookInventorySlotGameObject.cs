/*
 * Shows one notebook entry. A locked entry shows "???" and the unknown sprite, and an unlocked
 * entry shows its localized text and icon.
 */
using EvsaLin.Languages.I2;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class NotebookInventorySlotGameObject : MonoBehaviour, ISelectHandler {
	public Text name;
	public Text description;
	public Sprite iconSprite;
	public Sprite unknownIconSprite;
	public Image icon;
	public Image selectedIcon;
	public string nameKey;
	public string descriptionKey;
	public Text label;
	public bool unlocked;

	/// <summary>
	/// Runs each time the slot is enabled, so a change to unlocked shows only after the panel is
	/// enabled again.
	/// </summary>
	void OnEnable(){
		if(unlocked){
			name.text = Localization.Get(nameKey);
			icon.sprite = iconSprite;
		}
		else{
			name.text = "???";
			icon.sprite = unknownIconSprite;
		}
	}

	public void OnSelect(BaseEventData eventData){
		if(unlocked){
			selectedIcon.sprite = iconSprite;
			description.text = Localization.Get(descriptionKey);
		}
		else{
			selectedIcon.sprite = unknownIconSprite;
			description.text = "???";
		}
	}
}
