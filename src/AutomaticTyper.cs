/*
 * Types text into a dialog bubble. Write sizes the background to the text's preferred size, fades
 * the bubble and the text in, then reveals the characters with a speed-based tween whose rate
 * comes from the TextSpeed option, and calls the callback when typing finishes. Clear stops typing
 * and empties the text. Awake expects a child Text with its own CanvasGroup, and the background at
 * child index 1.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class AutomaticTyper : MonoBehaviour {
	private bool _isWriting;
	private string _textToType;
	private Action _callback;
	private Tween _dialogTextTween;
	private Tween _dialogCanvasTween;
	private Text _dialogText;
	CanvasGroup _dialogTextCanvas;
	CanvasGroup _dialogCanvas;
	RectTransform _dialogBackgroundRect;
	private const string HIDE_TWEEN_ID = "HIDE_TWEEN_ID";
	
	public bool IsWriting {
		get { return _isWriting; }
	}
	
	void Awake() {
		_dialogCanvas =  GetComponent<CanvasGroup>();
		_dialogText = GetComponentInChildren<Text>();
		_dialogTextCanvas = _dialogText.GetComponent<CanvasGroup>();
		_dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
	}
	
	public void Write(string text, Action callback = null) {
		this._callback = callback;
		this._textToType = text;

		Clear();
		
		DOTween.Kill(HIDE_TWEEN_ID, true);
		
		if (!gameObject.activeInHierarchy) {
			_dialogCanvas.alpha = 0;
		}
		
		gameObject.SetActive(true);

		if (_dialogCanvasTween != null) {
			_dialogCanvasTween.Kill(true);
		}
		
		_dialogText.text = text;
		// The layout is rebuilt so that preferredWidth and preferredHeight reflect the new text
		// before the background is sized.
		LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogText.rectTransform);
		Vector2 backgroundRect = new Vector2();
		// Padding is added to the text size; for example, a preferred size of 100 by 20 gives a
		// background of 153 by 46.
		backgroundRect.x = _dialogText.preferredWidth + 13 + 15 + 10 + 15;
		backgroundRect.y = _dialogText.preferredHeight + 13 + 13;
		
		_dialogBackgroundRect.DOSizeDelta(backgroundRect, 0.2f).SetUpdate(false).OnComplete(() => {
			_dialogText.enabled = true;
		});

		_dialogTextCanvas.DOFade(1, 0.1f).SetDelay(0.2f).SetUpdate(false);
		
		_dialogCanvas.DOFade(1, 0.1f);
		
		// The text is emptied after measuring, so DOText reveals it from nothing.
		_dialogText.text = string.Empty;
		
		float[] speeds = new float[] {12, 24, 50};
		// TextSpeed 0, 1 or 2 selects 12, 24 or 50 characters per second, since SetSpeedBased
		// turns the duration argument into a speed. Any other value is out of range for the array.
		float speed = speeds[OptionsManager.Get("GAME", "TextSpeed", 1)];

		// Write
		_isWriting = true;
		_dialogTextTween = _dialogText.DOText(text, speed, true, ScrambleMode.None, null).SetEase(Ease.Linear).SetSpeedBased().OnComplete(()=>{_dialogTextTween=null; _isWriting=false; if (callback != null) callback();}).SetUpdate(false);
	}
	
	public void Clear() {
		_isWriting = false;

		if (_dialogTextTween != null) {
			_dialogTextTween.Kill(true);
		}
		_dialogText.text = string.Empty;

		if (_dialogCanvasTween != null) {
			_dialogCanvasTween.Kill(true);
		}
	}
}
