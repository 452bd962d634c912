/*
 * Shows a tutorial speech bubble whose background grows to fit the text, which is then typed out
 * character by character. ShowDialog stores the text and speed and runs InternalShowDialog at once
 * or after a delay, through a tween kept in _tweenShow. HideDialog kills that pending tween, fades
 * the bubble out and then shrinks the background. The flip methods mirror the layout on one axis
 * and keep the first child's scale signs in step with both flags. Most of its tweens are set to
 * ignore Time.timeScale.
 */
using System;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialDialog : MonoBehaviour
{
    public RichTextColorTable colorTable;
    private Text _dialogText;
    private CanvasGroup _dialogTextCanvas;
    private RectTransform _dialogBackgroundRect;

    private Tween _tweenShow;
    private string _textToShow;
    private float _speed;
    private bool _flippedH, _flippedV;

    public bool IsFlippedHorizontal
    {
        get { return this._flippedH;}
        // Assigning the current value does nothing; any other value toggles through the flip
        // method, so the flag and the layout stay in step.
        set
        {
            if (this._flippedH != value)
            {
                this.FlipHorizontally();
            }
        }
    }

    public bool IsFlippedVertical
    {
        get { return this._flippedV;}
        set
        {
            if (this._flippedV != value)
            {
                this.FlipVertically();
            }
        }
    }

    private void Awake()
    {
        transform.SetParent(GUIManager.Instance.dynamicForeground);
        _dialogText = GetComponentInChildren<Text>();
        _dialogTextCanvas = _dialogText.GetComponent<CanvasGroup>();
        // Child 1 is the background whose size is tweened; child 0 is the element mirrored by
        // scale in the flip methods.
        _dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
    }

    public void ShowDialog(string text, float delay, float speed = 24f)
    {
        // Cancels a delayed show still pending from an earlier call, so only the latest text
        // appears.
        if (this._tweenShow != null)
            this._tweenShow.Kill();
        this._tweenShow = null;
        this._textToShow = text;
        this._speed = speed;
        transform.localScale = Vector3.one;
        if (delay > 0f)
            this._tweenShow = DOVirtual.DelayedCall(delay, this.InternalShowDialog);
        else InternalShowDialog();
    }

    public void FlipHorizontally()
    {
        this._flippedH = !this._flippedH;
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 0, false, false);
        RectTransformUtility.FlipLayoutOnAxis(this._dialogBackgroundRect, 0, false, false);
        // Child 0 gets scale -1 on each flipped axis; for example, flipped horizontally only gives
        // (-1, 1, 0).
        transform.GetChild(0).localScale = new Vector3(!this._flippedH ? 1f : -1f,
            !this._flippedV ? 1f : -1f);
    }

    public void FlipVertically()
    {
        this._flippedV = !this._flippedV;
        RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 1, false, false);
        RectTransformUtility.FlipLayoutOnAxis(this._dialogBackgroundRect, 1, false, false);
        transform.GetChild(0).localScale = new Vector3(!this._flippedH ? 1f : -1f,
            !this._flippedV ? 1f : -1f);
    }

    private void InternalShowDialog()
    {
        gameObject.SetActive(true);
        gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        // Breaks the text into lines with SplitLines(25) and rejoins them with newlines, then
        // applies the color table, then turns escape sequences into real characters.
        this._textToShow = String.Join("\n", this._textToShow.SplitLines(25));
        if (this.colorTable)
            this._textToShow = this.colorTable.CheckTable(this._textToShow);
        this._textToShow = Regex.Unescape(this._textToShow);
        this._dialogText.text = this._textToShow;
        // The full text is set first so the rebuild yields its final preferred size. The
        // background adds 28 horizontally and 26 vertically, so a preferred size of 200x40 gives
        // 228x66.
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._dialogText.rectTransform);
        Vector2 size;
        size.x = this._dialogText.preferredWidth + 13f + 15f;
        size.y = this._dialogText.preferredHeight + 13f + 13f;
        this._dialogBackgroundRect.DOSizeDelta(size, 0.2f).OnComplete(() => this._dialogText.enabled = true)
            .SetUpdate(true);
        this._dialogTextCanvas.DOFade(1f, 0.1f).SetDelay(0.2f).SetUpdate(true);
        // Cleared again so DOText types it in from empty at _speed characters per second,
        // linearly.
        this._dialogText.text = String.Empty;
        // Stops any typing still running from an earlier show or hide.
        this._dialogText.DOKill();
        this._dialogText.DOText(this._textToShow, this._speed).SetSpeedBased().SetEase(Ease.Linear)
            .SetUpdate(true);
    }

    public void HideDialog(Action callback = null)
    {
        if (this._tweenShow != null)
            this._tweenShow.Kill();
        this._tweenShow = null;
        this._dialogTextCanvas.DOFade(0f, 0.1f);
        this._dialogText.DOKill();
        CanvasGroup cGroup = gameObject.GetComponent<CanvasGroup>();
        // Without a CanvasGroup on this object, the bubble itself is not faded and the callback
        // never runs.
        if (!cGroup) return;
        // The fade is stored in _tweenShow, so a ShowDialog during it kills it, and neither the
        // callback nor the size reset happens.
        this._tweenShow = cGroup.DOFade(0f, 0.2f).OnComplete(() =>
        {
            if (callback != null) callback();
            // After the fade, the background returns to 32x32, so the next show grows it from
            // there.
            this._dialogBackgroundRect.sizeDelta = Vector2.one * 32f;
        }).SetDelay(0.1f).SetUpdate(true);
    }
}
