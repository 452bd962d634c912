/*
 * Shows a short localized notice naming the inventory sort mode, with the text picked by sort type
 * and the cursed flag. Each call pops the box from 24x24 back to its Awake size and fades it in.
 * After one second it fades it out. A repeat call cancels the pending hide, so the notice stays up
 * one second after the last call.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SortInfoController : MonoBehaviour {

	[I2.Loc.TermsPopup("")]
	public string I2KeySortByPrice;
	[I2.Loc.TermsPopup("")]
	public string I2KeySortByCulture;
	[I2.Loc.TermsPopup("")]
	public string I2KeySortByPriceCursed;
	[I2.Loc.TermsPopup("")]
	public string I2KeySortByCultureCursed;
	public Text         sortInfoLabel;
	public CanvasGroup  canvasGroup;

	private Tween       delayedCallToHide;
	private Tween       showingTween;
	private RectTransform thisRectTransform;
	private Vector2       finalSize;

	// Use this for initialization
	void Awake () {

		// Starts invisible and records the designed size as the pop-in target.
		canvasGroup.alpha = 0f;
		thisRectTransform   = gameObject.GetRectTransform();
		finalSize           = thisRectTransform.sizeDelta;
	}

	public void ShowSortInfo(InventoryPanel.InventorySortingType sortType, bool cursed)
	{

		// Any sort type other than Priece uses the culture keys.
		if (sortType == InventoryPanel.InventorySortingType.Priece) {
			Debug.Log ("PRIECE SORT");
			sortInfoLabel.text = cursed ? EvsaLin.Languages.I2.Localization.Get (I2KeySortByPriceCursed) :
				EvsaLin.Languages.I2.Localization.Get (I2KeySortByPrice);
		} else {
			Debug.Log ("CULTURE SORT");
			sortInfoLabel.text = cursed ? EvsaLin.Languages.I2.Localization.Get (I2KeySortByCultureCursed) :
				EvsaLin.Languages.I2.Localization.Get (I2KeySortByCulture);
		}
		// Shrinks the notice to 24x24, then grows it back to the size stored in Awake.
		thisRectTransform.DOKill ();
		thisRectTransform.sizeDelta = Vector2.one * 24;
		thisRectTransform.DOSizeDelta (finalSize, 0.5f);
		Show ();
	}

	void Show()
	{
		delayedCallToHide.Kill ();

		// A fade-in is started only when none is playing, so repeated calls do not restart it.
		if(showingTween == null || (showingTween != null && !showingTween.IsPlaying ()))
		{
			showingTween = canvasGroup.DOFade(1, 0.5f);
        }
		// Runs on unscaled time, so the hide still fires when timeScale is 0.
		delayedCallToHide = DOVirtual.DelayedCall (1, Hide).SetUpdate (true);
    }

	void Hide()
	{
		canvasGroup.DOFade (0, 0.15f);
	}
}
