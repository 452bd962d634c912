using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The title menu of the main menu scene: its buttons lead to the slot menu (StartGamePanel, which
/// comes back here with Enable), the options pop-up, the credits and the exit. It opens by itself
/// when the main menu scene starts.
/// </summary>
public class MainMenuPanel : Panel
{
	[Header("Main Menu Panel")]
	public StartGamePanel startGamePanel;
	public List<Button> buttons = new List<Button>();

	private void Start()
	{
		Init();
		Enable();
	}

	public override void Enable()
	{
		base.Enable();

		receiveInput = true;
		GUIManager.Instance.currentInventory = this;
		SelectFirstButton();
	}

	public override void RegainFocus()
	{
		base.RegainFocus();
		SelectFirstButton();
	}

	public void GoToStartGame()
	{
		if (!receiveInput) return;

		if (!startGamePanel)
		{
			startGamePanel = FindObjectOfType<StartGamePanel>();
		}
		Disable();
		startGamePanel.Enable();
	}

	public void GoToOptions()
	{
		if (!receiveInput) return;

		GUIManager.Instance.ShowOptionsPopUp();
	}

	public void GoToCredits()
	{
		if (!receiveInput) return;

		CreditsPanel.ShowCredits(false);
	}

	public void ExitGame()
	{
		if (!receiveInput) return;

		GameManager.Instance.ExitGame();
	}

	private void SelectFirstButton()
	{
		Button first = buttons.Find(x => x && x.interactable);
		if (first)
		{
			first.Select();
		}
	}
}
