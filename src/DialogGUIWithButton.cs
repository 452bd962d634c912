using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A small prompt bubble with a text and a button icon (e.g. "Use" over a consumable in the bag).
/// The icon shown is chosen by index among buttonIcons.
/// </summary>
public class DialogGUIWithButton : MonoBehaviour
{
	public Text text;
	public List<GameObject> buttonIcons = new List<GameObject>();

	public bool Active { get; private set; }

	public void ShowDialog(string message, int buttonIndex)
	{
		gameObject.SetActive(true);
		Active = true;
		if (text)
		{
			text.text = message;
		}
		for (int i = 0; i < buttonIcons.Count; i++)
		{
			if (buttonIcons[i])
			{
				buttonIcons[i].SetActive(i == buttonIndex);
			}
		}
	}

	public void HideDialog()
	{
		Active = false;
		gameObject.SetActive(false);
	}
}
