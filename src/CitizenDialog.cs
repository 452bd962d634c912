/*
 * Shows a citizen's speech bubble on the GUI canvas. ShowDialog fills in parameters, sizes the
 * background from the measured text and an optional portrait, then types the text with a
 * speed-based tween while a dialogue sound plays. CheckOrientation mirrors the bubble toward the
 * screen center. IsAnimatingText and CompleteTextAnimation let a caller skip the typing, and
 * HideDialog fades the bubble out. The static conversationOpened holds the shown bubble from
 * ShowDialog until the hide fade completes.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CitizenDialog : MonoBehaviour
{
	private Tween _dialogTextTween;
	private Tween _dialogCanvasTween;
	private Text _dialogText;

	private CanvasGroup _dialogTextCanvas;
	private CanvasGroup _dialogCanvas;

	private Image _dialogPortrait;
	private Image _dialogNextButton;
	private RectTransform _dialogBackgroundRect;

	public bool stayFlippedH;
	public bool stayFlippedV;

	private bool _flippedH;
	private bool _flippedV;

	public bool IsFlippedHorizontal { get { return _flippedH; } set { if (_flippedH != value) FlipHorizontally(); } }
	public bool IsFlippedVertical { get { return _flippedV; } set { if (_flippedV != value) FlipVertically(); } }

	public bool Active { get; internal set; }

	private const string HIDE_TWEEN_ID = "HIDE_TWEEN_ID";

	/// <summary>
	/// True while the typing sound should be playing, so PauseUnpauseSounds can restart it on
	/// unpause.
	/// </summary>
	private bool isPlayedByUser = false;

	private void Awake()
	{
		GameManager.Instance.OnExitToMainMenu += OnExitToMainMenu;

		// Awake relies on child order: child 1 is the background, whose children 0 and 2 are the
		// portrait and next button, and root child 0 is what the flip methods mirror.
		transform.SetParent(GameObject.Find("Canvas - GUI").transform);

		transform.Reset();

		_dialogCanvas = GetComponent<CanvasGroup>();
		_dialogText = GetComponentInChildren<Text>();
		_dialogTextCanvas = _dialogText.GetComponent<CanvasGroup>();

		_dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
		_dialogPortrait = _dialogBackgroundRect.GetChild(0).GetComponent<Image>();
		_dialogNextButton = _dialogBackgroundRect.GetChild(2).GetComponent<Image>();

		GameManager.OnGamePaused += PauseUnpauseSounds;
	}

	void OnExitToMainMenu()
	{
		if(Active)
		{
			HideDialog();
			Destroy(gameObject, 0.2f);
		}
	}

	void OnDestroy()
	{
		if (GameManager.Instance)
		{
			GameManager.Instance.OnExitToMainMenu -= OnExitToMainMenu;
			GameManager.OnGamePaused -= PauseUnpauseSounds;
		}
	}

	public void ShowDialog(string text, Sprite portrait = null, Material portraitMaterial = null, params KeyValuePair<string, string>[] textParams)
	{
		// Completing pending hide tweens runs their OnComplete now, which clears
		// conversationOpened and shrinks the background to 32, so that late callback cannot undo
		// the show that follows.
		DOTween.Kill(HIDE_TWEEN_ID, true);

		conversationOpened = this;
		Active = true;

		if(!gameObject.activeInHierarchy)
			_dialogCanvas.alpha = 0;

		gameObject.SetActive(true);

		if(_dialogCanvasTween != null)
			_dialogCanvasTween.Kill(true);

		HeroMerchant.Instance.heroMerchantController.StopVibration();

		if(textParams != null)
		{
			// Each key replaces every {[key]} token, e.g. key name with value Bob turns Hi
			// {[name]} into Hi Bob; unescaping then turns sequences like \n into real characters.
			for(int i = 0; i < textParams.Length; i ++)
				text = text.Replace("{[" + textParams[i].Key + "]}", textParams[i].Value);
		}
		text = Regex.Unescape(text);

		if (colorTable)
		{
			text = colorTable.CheckTable(text);
		}

		text = string.Join("\n", text.SplitLines(20));

		// The text is set only for measuring: after the forced rebuild its preferred size drives
		// the background, then the field is cleared before typing starts.
		_dialogText.text = text;
		_dialogText.fontSize = 10;

		LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogText.rectTransform);

		Vector2 backgroundSize = new Vector2();
		
		// E.g. a preferred size of 100 by 40 gives 153 by 66 before any portrait.
		backgroundSize.x = _dialogText.preferredWidth + 13f + 15;
		backgroundSize.y = _dialogText.preferredHeight + 13f + 13;

		backgroundSize.x += 25;
		
		

		if(portrait)
		{
			if (portraitMaterial)
			{
				_dialogPortrait.material = portraitMaterial;
			}

			_dialogPortrait.sprite = portrait;
			_dialogPortrait.DOFade(1, 0.2f).SetDelay(0.2f).SetUpdate(false);

			_dialogPortrait.SetNativeSize();

			// A 40-wide portrait adds 48, so 153 becomes 201, the height is raised to at least 86
			// and the text moves right to 54.5.
			var size = portrait.rect.size.x +  8;
			backgroundSize.x += size;
			backgroundSize.y = Mathf.Max(86,backgroundSize.y);
			
			_dialogText.rectTransform.anchoredPosition = new Vector2(6.5f + size, -13);
		} 
		else
		{
			_dialogPortrait.sprite = null;
			_dialogPortrait.DOFade(0, 0);
			_dialogText.rectTransform.anchoredPosition = new Vector2(13, -13);
		}
		
		_dialogBackgroundRect.DOSizeDelta(backgroundSize, 0.2f, false).OnComplete(()=>
		{
			_dialogText.enabled = true;
		}).SetUpdate(false);
		_dialogTextCanvas.DOFade(1, 0.1f).SetDelay(0.2f).SetUpdate(false);
		_dialogCanvas.DOFade(1, 0.1f);

		_dialogText.text = string.Empty;

		_dialogNextButton.DOKill(true);
		_dialogNextButton.overrideSprite = null;

		PlayDialogInProgressSound();

		// Characters per second; the stored option must be 0, 1 or 2 to index this.
		float[] speeds = { 12, 24, 50 };	//slow, medium, fast

		float speed = speeds[OptionsManager.Get("GAME", "TextSpeed", 1)];


		// SetSpeedBased makes speed a rate, so 60 characters at 24 take 2.5 s; OnComplete stops
		// the sound and clears the reference IsAnimatingText reads.
		_dialogTextTween = _dialogText.DOText(text, speed, true).SetEase(Ease.Linear).SetSpeedBased().OnComplete(()=>
		{
			StopDialogInProgressSound();
			_dialogTextTween = null;
		}).SetUpdate(false);
	}

	public void CheckOrientation()
	{
		var screenPoint = Camera.main.WorldToViewportPoint(transform.position);


		bool flipH = _flippedH;
		bool flipV = _flippedV;

		flipH = screenPoint.x > 0.55f;
		if(stayFlippedH) flipH = !flipH;

		flipV = screenPoint.y > 0.55f;
		if(stayFlippedV) flipV = !flipV;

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
	/// Toggles the flag, mirrors root and background on x, and sets child 0's scale from both
	/// flags, so two calls restore the layout whichever axis flipped last.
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

	public bool IsAnimatingText()
	{
		return (_dialogTextTween != null);
	}

	/// <summary>
	/// Requires IsAnimatingText to be true; completing shows all text and runs the tween's
	/// OnComplete before the finishing sound.
	/// </summary>
	public void CompleteTextAnimation()
	{
		_dialogTextTween.Complete();
		_dialogTextTween = null;
		PlayCompleteDialogSound();
	}

	/// <summary>
	/// Text fades over 0.1 s, then the bubble over 0.2 s after a 0.1 s delay; Active drops at once,
	/// while conversationOpened, the callback and the size reset wait for the second fade.
	/// </summary>
	public void HideDialog(System.Action callback = null)
	{
		_dialogTextCanvas.DOFade(0, 0.1f).SetId(HIDE_TWEEN_ID).SetUpdate(false);
		_dialogNextButton.DOKill(true);
		_dialogNextButton.overrideSprite = null;


		Citizen.canTalk = true;


		if(_dialogCanvasTween != null)
			_dialogCanvasTween.Kill(true);

		_dialogCanvasTween = _dialogCanvas.DOFade(0, 0.2f).SetId(HIDE_TWEEN_ID).OnComplete(()=>
		{
			conversationOpened = null;
			if(callback != null)
				callback();

			_dialogBackgroundRect.sizeDelta = Vector2.one * 32;	//reset size
		}).SetDelay(0.1f);

		Active = false;
	}
	
	public void PlayCompleteDialogSound()
	{
		isPlayedByUser = false;
		
		DarkTonic.MasterAudio.MasterAudio.PlaySound("gui_citizen_dialogue");
		DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("gui_citizen_dialogue");
	}
	
	public void PlayDialogInProgressSound()
	{
		isPlayedByUser = true;
		DarkTonic.MasterAudio.MasterAudio.PlaySound("gui_citizen_dialogue");
	}

	public void StopDialogInProgressSound()
	{
		isPlayedByUser = false;
		DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("gui_citizen_dialogue");
	}

	void PauseUnpauseSounds(bool isGamePaused)
	{
		// Unpausing resumes the sound only if typing was in progress; every other case stops it.
		if (!isGamePaused && isPlayedByUser)
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("gui_citizen_dialogue");
		}
		else
		{
			DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("gui_citizen_dialogue");
		}
	}

	public static CitizenDialog conversationOpened;

	public RichTextColorTable colorTable;
}
