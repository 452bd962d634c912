/*
 * Pause menu panel that freezes the game, animates a masked frame open and closed, and routes the
 * menu button actions. Awake creates two selector images under the mask and hooks each button's
 * select event so the selectors move to that button, which is also remembered for RegainFocus.
 * Enable stops the hero's animators, pauses the game and turns GUI input off. Two frames later it
 * plays the open animation, and when that ends it selects the first button and turns input back
 * on. ResumeGame reverses this by playing the close animation and then unpausing and disabling the
 * panel; receiveInput gates each menu action so presses during the animations are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EvsaLin.Languages.I2;
using DG.Tweening;
using Sirenix.OdinInspector;

public class PausePanel : Panel
{
	[Header("Pause Panel")]
	public CanvasGroup canvasGroup;

	public RectTransform rectTop;
	public RectTransform rectBot;
	public RectTransform rectMask;

	public float animationStepDuration = 0.25f;
	public Sprite spriteSelector;
	public List<Button> buttons = new List<Button>();


	/// <summary>
	/// These ids are attached to the delayed calls in Enable and ResumeGame, so those tweens can be
	/// found by id.
	/// </summary>
	private string _seqEnableTweenId = "PausePanel-Enable";
	private string _seqDisableTweenId = "PausePanel-Disable";

	private Image _imageSelectorRight;
	private Image _imageSelectorLeft;
	/// <summary>
	/// Set by the button select handlers; it stays null until a button has been selected.
	/// </summary>
	private Selectable _lastSelectable;


	public override void RegainFocus()
	{
		receiveInput = true;
		_lastSelectable.Select();
	}

	public override void LostFocus()
	{
		base.LostFocus();
		receiveInput = false;
	}


	private void Awake()
	{
		// The selectors start under the mask and are later reparented to whichever button is
		// selected.
		_imageSelectorRight = rectMask.AddChild("SelectorRight", true, new Type[] { typeof(RectTransform), typeof(Image) }).GetComponent<Image>();
		_imageSelectorLeft = rectMask.AddChild("SelectorLeft", true, new Type[] { typeof(RectTransform), typeof(Image) }).GetComponent<Image>();

		RectTransform rect = _imageSelectorRight.rectTransform;
		rect.pivot = new Vector2(1, 0.5f);
		rect.anchorMin = new Vector2(1, 0.5f);
		rect.anchorMax = new Vector2(1, 0.5f);
		rect.anchoredPosition = Vector2.zero;
		// A negative X scale mirrors the right selector horizontally against the left one.
		rect.localScale = new Vector3(-1, 1);
		_imageSelectorRight.sprite = spriteSelector;
		_imageSelectorRight.color = Constants.GetColor("greenMoonlighter");
		rect.sizeDelta = spriteSelector.bounds.size;

		rect = _imageSelectorLeft.rectTransform;
		rect.pivot = new Vector2(1, 0.5f);
		rect.anchorMin = new Vector2(0, 0.5f);
		rect.anchorMax = new Vector2(0, 0.5f);
		rect.anchoredPosition = Vector2.zero;
		_imageSelectorLeft.sprite = spriteSelector;
		_imageSelectorLeft.color = Constants.GetColor("greenMoonlighter");
		rect.sizeDelta = spriteSelector.bounds.size;

		// Zero-duration fades hide both selectors at once until the open sequence fades them in.
		_imageSelectorRight.DOFade(0, 0);
		_imageSelectorLeft.DOFade(0, 0);

		for (int i = 0; i < buttons.Count; ++i)
		{
			Button btn = buttons[i];
			if(!btn) continue;
			SelectableEvents events = btn.GetOrAddComponent<SelectableEvents>();
			// btn is declared inside the loop, so each handler captures its own button. The
			// selectors start 10 units out on either side (offset 5 times 2) and slide to 5 units
			// in 0.2 s; SetUpdate(true) uses unscaled time, so the tween still runs while the game
			// is paused.
			events.OnSelectEvent += () => 
			{
				_imageSelectorRight.rectTransform.SetParent(btn.GetRectTransform());
				_imageSelectorLeft.rectTransform.SetParent(btn.GetRectTransform());
				Vector2 offset = new Vector2(5, 0);
				_imageSelectorRight.rectTransform.anchoredPosition = offset * 2;
				_imageSelectorLeft.rectTransform.anchoredPosition = -offset * 2;
				_imageSelectorRight.rectTransform.DOAnchorPos(offset, 0.2f).SetUpdate(true);
				_imageSelectorLeft.rectTransform.DOAnchorPos(-offset, 0.2f).SetUpdate(true);
				_lastSelectable = btn;
			};
		}
	}


	public override void Enable()
	{
		base.Enable();

		// A speed of zero freezes the hero's animators; Disable sets them back to 1.
		foreach(Animator anim in HeroMerchant.Instance.GetComponentsInChildren<Animator>())
			anim.speed = 0.0f;

		GameManager.Instance.PauseGame(0.0f);
		// GUI input stays off until the delayed call after the open animation turns it back on.
		GUIManager.Instance.input.Enabled = false;

		canvasGroup.alpha = 0.0f;

		StartCoroutine(WaitFrames(2, () => 
			{
				float animationLength = PlayOpenAnimation();
				// Selection is cleared first, so the later buttons[0].Select starts from no
				// selection.
				EventSystem.current.SetSelectedGameObject(null);
				DOVirtual.DelayedCall(animationLength, () => 
					{
						buttons[0].Select();
						// The list needs at least three buttons; the third can be pressed only
						// when no TutorialManager exists or a TutorialScene3 exists.
						buttons[2].interactable = !(FindObjectOfType<TutorialManager>()) || FindObjectOfType<TutorialScene3>();
						_imageSelectorRight.DOFade(1, animationStepDuration).SetUpdate(true);
						_imageSelectorLeft.DOFade(1, animationStepDuration).SetUpdate(true);
						receiveInput = true;
						GUIManager.Instance.input.Enabled = true;
					}).SetId(_seqEnableTweenId);
				MoonlighterAnalytics.OpenPausePanelLogEvent();
			}));
	}

	/// <summary>
	/// Yields one frame per count, then invokes the action; with 2, it runs two frames after the
	/// coroutine starts.
	/// </summary>
	private IEnumerator WaitFrames(int frames, Action p)
	{
		while(frames > 0)
		{
			yield return null;
			frames--;
		}
		p?.Invoke();
	}

	private float PlayOpenAnimation()
	{
		float maskSizeY;
		// The target mask height is the first child's height plus 15 above and 15 below; a child
		// 100 high gives 130, so the bars move to +65 and -65.
		Vector2 originalScale = rectMask.transform.GetChild(0).GetRectTransform().sizeDelta;
		maskSizeY = originalScale.y + 15 + 15;

		canvasGroup.DOFade(1f, animationStepDuration).SetUpdate(true);
		// The bars and mask wait one step for the fade to finish, so the total is two steps, as
		// returned: 0.5 s at the default 0.25.
		rectTop.DOAnchorPosY(maskSizeY * 0.5f, animationStepDuration).SetDelay(animationStepDuration).SetUpdate(true);
		rectBot.DOAnchorPosY(-maskSizeY * 0.5f, animationStepDuration).SetDelay(animationStepDuration).SetUpdate(true);
		rectMask.DOSizeDelta(new Vector2(rectMask.sizeDelta.x, maskSizeY), animationStepDuration).SetDelay(animationStepDuration).SetUpdate(true);

		return animationStepDuration * 2;
	}

	private float PlayCloseAnimation()
	{
		// The bars and mask close in half a step, and the fade starts at that half-step mark.
		canvasGroup.DOFade(0f, animationStepDuration).SetDelay(animationStepDuration * 0.5f).SetUpdate(true);
		rectTop.DOAnchorPosY(0, animationStepDuration * 0.5f).SetUpdate(true);
		rectBot.DOAnchorPosY(0, animationStepDuration * 0.5f).SetUpdate(true);
		rectMask.DOSizeDelta(new Vector2(rectMask.sizeDelta.x, 0.1f), animationStepDuration * 0.5f).SetUpdate(true);

		return animationStepDuration;
	}

	public override void Disable()
	{
		base.Disable();

		foreach(Animator anim in HeroMerchant.Instance.GetComponentsInChildren<Animator>())
			anim.speed = 1.0f;
	}
	
	public void ExitGame()
	{
		if (!receiveInput) return;

		string message = Localization.Get("GUI/CONFIRM_EXIT");
		// A line break is inserted after each period, then the SplitLines(35) pieces are joined
		// with newlines.
		message = string.Join("\n", message.Replace(".", ".\n").SplitLines(35));

		InfoPopUp.Show(message, (bool b) =>
		{
			if (b)
			{
				GameManager.Instance.ExitGame();
			}
		});


	}

	public void GoToOptions()
	{
		if (!receiveInput) return;

		GUIManager.Instance.ShowOptionsPopUp();
	}

	public void GoToMenu()
	{
		if (!receiveInput) return;

		string message = Localization.Get("GUI/CONFIRM_EXIT");
		message = string.Join("\n", message.Replace(".", ".\n").SplitLines(35));

		InfoPopUp.Show(message, (bool b) => 
		{
			if (b)
			{
				// The game is unpaused before returning to the main menu.
				GameManager.Instance.UnpauseGame();
				GameManager.Instance.ReturnToMainMenu();
			}
		});
	}

	public void ResumeGame()
	{
		if (!receiveInput) return;

		float animationDuration = PlayCloseAnimation();
		_imageSelectorRight.DOFade(0, animationStepDuration);
		_imageSelectorLeft.DOFade(0, animationStepDuration);
		// Runs after the close animation: it hides the panel, unpauses, disables the current panel
		// and clears the current inventory.
		DOVirtual.DelayedCall(animationDuration, () => 
			{
				canvasGroup.alpha = 0;

				GameManager.Instance.UnpauseGame();
				GUIManager.Instance.DisableCurrentPanel();
				GUIManager.Instance.currentInventory = null;

			}).SetId(_seqDisableTweenId);
		EventSystem.current.SetSelectedGameObject(null);

		// Input is cut at once, so repeated presses during the close animation do nothing.
		receiveInput = false;
	}

	public override bool OnStartButtonPressed()
	{
		// Resumes only when the base handler reports the press as handled; the B and Y overrides
		// do the same.
		if (base.OnStartButtonPressed())
		{
			ResumeGame();
			return true;
		}
		return false;
	}

	public override bool OnBButtonPressed()
	{
		if (base.OnBButtonPressed())
		{
			ResumeGame();
			return true;
		}
		return false;
	}

	public override bool OnYButtonPressed()
	{
		if (base.OnYButtonPressed())
		{
			ResumeGame();
			return true;
		}
		return false;
	}
}
