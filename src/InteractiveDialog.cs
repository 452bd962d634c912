/*
 * Runs a two-button yes/no prompt. Init stores the cancel and accept actions. ShowDialog grows the
 * box from 32 by 32 and, once that finishes, fades in the buttons, selects No and starts accepting
 * input. The callbacks wired in Awake highlight a button, reset it, or, while a response is
 * awaited, run the matching action and hide the box. HideDialog fades out, clears the UI selection
 * and drops the pause subscription that ShowDialog added.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class InteractiveDialog : MonoBehaviour
{
	private CanvasGroup _dialogButtonCanvas;
	private Selectable _dialogNoSelectable;
	private Selectable _dialogYesSelectable;
	private Image _dialogNoAnimationImage;
	private Image _dialogYesAnimationImage;
	private Image _dialogNoAnimationImageBackground;
	private Image _dialogYesAnimationImageBackground;
	private Image _dialogNoSelector;
	private Image _dialogYesSelector;
	private Text _dialogNoText;
	private Text _dialogYesText;

	private RectTransform _dialogBackgroundRect;

	private bool _flippedH;
	private bool _flippedV;

	public bool IsFlippedHorizontal { get { return _flippedH; } set { if (_flippedH != value) FlipHorizontally(); } }
	public bool IsFlippedVertical { get { return _flippedV; } set { if (_flippedV != value) FlipVertically(); } }

	public bool IsWaitingForResponse {get; internal set;}

	public SpriteAnimationData noAnimation;
	public SpriteAnimationData yesAnimation;

	public Color colorSelected;
	public Color colorNormal;

	public Sprite spriteSelector;
	public Sprite spriteEmpty;

	private System.Action _OnAccept;
	private System.Action _OnCancel;

	private void Awake()
	{
		// The lookups below rely on child order: the background is child 1, and its child 0 holds
		// the buttons, No first and Yes second, each with its animated image as child 1 and a
		// child named Selector.
		transform.SetParent(GUIManager.Instance.dynamicForeground);
		transform.localScale = Vector3.one;

		_dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
		_dialogButtonCanvas = _dialogBackgroundRect.GetChild(0).GetComponent<CanvasGroup>();

		_dialogNoSelectable = _dialogButtonCanvas.transform.GetChild(0).GetComponent<Selectable>();
		_dialogYesSelectable = _dialogButtonCanvas.transform.GetChild(1).GetComponent<Selectable>();
		
		_dialogNoAnimationImageBackground = _dialogNoSelectable.GetComponent<Image>();
		_dialogYesAnimationImageBackground = _dialogYesSelectable.GetComponent<Image>();
		_dialogNoAnimationImage = _dialogNoSelectable.transform.GetChild(1).GetComponent<Image>();
		_dialogYesAnimationImage = _dialogYesSelectable.transform.GetChild(1).GetComponent<Image>();
		_dialogNoSelector = _dialogNoSelectable.transform.Find("Selector").GetComponent<Image>();
		_dialogYesSelector = _dialogYesSelectable.transform.Find("Selector").GetComponent<Image>();

		_dialogNoText = _dialogNoSelectable.GetComponentInChildren<Text>();
		_dialogYesText = _dialogYesSelectable.GetComponentInChildren<Text>();

		// The first callback highlights No with a looping animation, tint, selector, label, punch
		// and sound. The second undoes this, resting the image on frame 0. The third runs only
		// while a response is awaited, calling the cancel action, if any, and then hiding.
		_dialogNoSelectable.GetOrAddComponent<SelectableEvents>().Init(()=>
		{
			noAnimation.PlayOnImage(_dialogNoAnimationImage).SetLoops(-1);
			_dialogNoAnimationImageBackground.color = colorSelected;
			
			_dialogNoSelector.sprite = spriteSelector;
			_dialogNoText.DOFade(1, 0);			
			_dialogNoSelector.DOFade(1, 0);			

			PlaySelectedAnimation(_dialogNoSelector.rectTransform);
			PlayMovementSound();
		},
		()=>
		{
			_dialogNoAnimationImage.DOKill(true);			
			_dialogNoAnimationImage.sprite = noAnimation.sprites[0];
			_dialogNoAnimationImageBackground.color = colorNormal;
			_dialogNoSelector.sprite = spriteEmpty;
			_dialogNoSelector.DOFade(0, 0);
			_dialogNoText.DOFade(0, 0);
			
		}, () => 
			{
				if (!IsWaitingForResponse) {
					return;
				}

				if (_OnCancel != null)
					_OnCancel();
				HideDialog();
			});

		// The same three callbacks for Yes, with the accept action in the third.
		_dialogYesSelectable.GetOrAddComponent<SelectableEvents>().Init(()=>
		{
			yesAnimation.PlayOnImage(_dialogYesAnimationImage).SetLoops(-1);
			_dialogYesAnimationImageBackground.color = colorSelected;

			_dialogYesSelector.sprite = spriteSelector;
			_dialogYesText.DOFade(1, 0);			
			_dialogYesSelector.DOFade(1, 0);

			PlaySelectedAnimation(_dialogYesSelector.rectTransform);
			PlayMovementSound();
		},
		()=>
		{
			_dialogYesAnimationImage.DOKill();
			_dialogYesAnimationImage.sprite = yesAnimation.sprites[0];
			_dialogYesAnimationImageBackground.color = colorNormal;
			_dialogYesSelector.sprite = spriteEmpty;
			_dialogYesSelector.DOFade(0, 0);
			_dialogYesText.DOFade(0, 0);
			
		},  () => 
			{
				if (!IsWaitingForResponse) {
					return;
				}

				if (_OnAccept != null)
					_OnAccept();
				HideDialog();
			});
	}

	public void Init(System.Action OnCancel, System.Action OnAccept)
	{
		_OnCancel   = OnCancel;
		_OnAccept = OnAccept;
	}

	public void ShowDialog()
	{		
		gameObject.SetActive(true);
		gameObject.GetComponent<CanvasGroup>().DOFade(1, 0.2f);
		_dialogButtonCanvas.DOKill(true);

		// From() animates from 32 by 32 to the size set in the layout; input opens only when it
		// finishes.
		_dialogBackgroundRect.DOSizeDelta(Vector2.one * 32, 0.2f, false).From().OnComplete(()=>
		{
			_dialogButtonCanvas.DOFade(1, 0.2f);
			IsWaitingForResponse = true;
			_dialogNoSelectable.Select();
		});
		
		GameManager.OnGamePaused += OnGamePaused;
	}

	public void CheckOrientation()
	{
		var screenPoint = Camera.main.WorldToViewportPoint(transform.position);


		bool flipH = _flippedH;
		bool flipV = _flippedV;

		// Mirrors past 0.65 of the viewport on each axis; each flip rebuilds child 0's scale from
		// both flags, so the order of the two checks does not matter.
		flipH = screenPoint.x > 0.65f;

		flipV = screenPoint.y > 0.65f;

		if(flipV != _flippedV)
		{
			FlipVertically();
		}
		
		if(flipH != _flippedH)
		{
			FlipHorizontally();
		}
	}

	/// <summary>
	/// Toggles the flag and mirrors root and background on x; two calls restore the layout.
	/// </summary>
	public void FlipHorizontally()
	{
		_flippedH = !_flippedH;

		RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 0, false, false);
		RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 0, false, false);


		transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1,  _flippedV ? -1 : 1);
	}

	public void FlipVertically()
	{
		_flippedV = !_flippedV;
	
		RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 1, false, false);
		RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect, 1, false, false);	

		transform.GetChild(0).localScale = new Vector3(_flippedH ? -1 : 1,  _flippedV ? -1 : 1);
	}

	public bool IsAnimating()
	{
		// True while any tween targets the background rect, such as the grow animation.
		return DOTween.IsTweening(_dialogBackgroundRect);
	}

	public void CompleteAnimation()
	{
		// Background first: completing the grow runs its OnComplete, which starts the button fade,
		// and the next line then completes that fade too.
		_dialogBackgroundRect.DOComplete();
		_dialogButtonCanvas.DOComplete();
	}

	public void HideDialog(System.Action callback = null)
	{
		// IsWaitingForResponse stays true until the 0.2 s fade ends, while the selection is
		// cleared at once.
		_dialogButtonCanvas.DOFade(0, 0.1f);
		gameObject.GetComponent<CanvasGroup>().DOFade(0, 0.2f).OnComplete(()=>
		{
			gameObject.SetActive(false);
			if(callback != null)
				callback();
			IsWaitingForResponse = false;
		});

		EventSystem.current.SetSelectedGameObject(null);
		GameManager.OnGamePaused -= OnGamePaused;
	}

	public void PlayCompleteDialogSound()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySound("gui_citizen_dialogue");
		DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("gui_citizen_dialogue");
	}

	protected void PlaySelectedAnimation(RectTransform rect)
	{
		// Restart returns how many tweens on rect it restarted, and only when none exist is a new
		// punch built. E.g. with a value of 1.5, a 20 by 20 selector starts at 30 by 30 and
		// shrinks back over 0.3 s. OnKill puts back the stored size when the tween is killed.
		int restart = DOTween.Restart(rect, true);

		if(restart == 0)
		{
			Vector2 initialSize = rect.sizeDelta;
			rect.DOSizeDelta(rect.sizeDelta * Constants.GetFloat("inventorySlotSelectPunchValue"), 0.3f, false).From().OnKill(()=>
			{
				rect.sizeDelta = initialSize;
			});
		}
	}
	
	public void PlayMovementSound()
	{

		// Stays silent while the box is hidden or before input opens.
		if(gameObject.activeInHierarchy && IsWaitingForResponse)
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("gui_selector_movement");
	}

	/// <summary>
	/// On unpause the selection returns to No.
	/// </summary>
	public void OnGamePaused(bool isGamePaused){
		if(!isGamePaused ) {
			_dialogNoSelectable.Select();
		}
	}

	
}
