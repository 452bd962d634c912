/*
 * Runs a horizontal strip of images with one selected item and a localized label, through static
 * calls on the single scene instance. Init finds that instance and stores the off sprites, on
 * sprites and label keys, so it must run before Show or Hide. Show enables the panel if it is
 * inactive and both sprite arrays are set, then selects an index. Enable rebuilds the children to
 * match the off sprites, lays them out left to right, and slides the content in. Select then swaps
 * the on and off sprites, raises the chosen image and moves the label under it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SidePanelCarousel : Panel {

	static SidePanelCarousel _instance;

	[Header("Side Panel Carousel")]
	public RectTransform carouselImageHolder;
	public RectTransform sectionName;
	public Text          textSectionName;

	int _current;

	Sprite[] _spritesOn;
	Sprite[] _spritesOff;
	string[] _I2KeyNames;

	float   _spacing          = 2f;
	Vector2 _intitalSectionPos = Vector2.zero;
	Vector2 anchor             = new Vector2(0,.5f);

	public static void Init(Sprite[] spritesOn, Sprite[] spritesOff, string[] I2KeyNames)
	{
		if(!_instance) _instance = FindObjectOfType<SidePanelCarousel>();
		_instance._spritesOn  = spritesOn;
		_instance._spritesOff = spritesOff;
		_instance._I2KeyNames = I2KeyNames;
	}

	public static void Show(int index, bool instant = false)
	{
		// The panel is enabled only when it is inactive and both sprite arrays exist; otherwise
		// the selection runs on the layout already built.
		if (!_instance._isActive) if (_instance._spritesOn != null && _instance._spritesOff != null) _instance.Enable();
		_instance.Select(index, instant);
	}

	public static void Hide()
	{
		_instance.Disable();
	}

	public override void Enable()
	{
		base.Enable();
		int  count = carouselImageHolder.transform.childCount;
		GameObject goChild;
		RectTransform goRect;
		GameObject goImage;
		if (_spritesOff != null && _spritesOn != null) {
			// Adds or removes one child per pass until count equals the number of off sprites.
			// Count is tracked by hand because Unity's Destroy is deferred, so childCount does not
			// drop within the loop.
			while (count != _spritesOff.Length) {
				if (count < _spritesOff.Length) {
					goChild = carouselImageHolder.AddChild("Image - "+count, true, typeof(RectTransform));
					goChild.AddComponent<Image>();
					goRect = goChild.GetRectTransform();
					goRect.anchorMax = anchor;
					goRect.anchorMin = anchor;
					goRect.pivot     = anchor;
					count++;
				}
				if (count > _spritesOff.Length) {
					Destroy (carouselImageHolder.transform.GetChild (count - 1).gameObject);
					count--;
				}
			}
		} else {
			// Detaching each child before the deferred Destroy lowers childCount at once, which
			// lets this loop end.
			count = 0;
			while (carouselImageHolder.childCount > 0) {
				goImage = carouselImageHolder.GetChild (0).gameObject;
				goImage.SetActive (false);
				goImage.transform.SetParent (null);
				Destroy (goImage);
			}
		}
		float size     = 0f;
		float anchorPos = 0f;
		Image goIm;
		// Each child gets its off sprite at native size and is placed at a running x: widths of 32
		// with spacing 2 give x = 0, 34 and 68.
		for (int i = 0; i < count; ++i) {
			goIm = carouselImageHolder.GetChild(i).GetComponent<Image>();
			goIm.sprite = _spritesOff[i];
			goIm.SetNativeSize();

			Vector2 goSize = goIm.rectTransform.sizeDelta;
			size = goSize.x;

			goIm.rectTransform.anchoredPosition = new Vector2(anchorPos, 0);
			anchorPos += size + _spacing;
		}
		Vector2 sizeOff = carouselImageHolder.sizeDelta;;
		// Uses the last image's width for every slot: 3 images of 32 give 3*32 + 2*2 = 100.
		sizeOff.x = size * count + _spacing * (count - 1);
		carouselImageHolder.sizeDelta = sizeOff;
		RectTransform rectContent = Content.GetRectTransform();
		// The content is 64 wider than the strip, with a fixed height of 35.
		rectContent.sizeDelta = new Vector2(64 + sizeOff.x, 35);

		rectContent.DOAnchorPosY(0, 0.30f).SetEase (Ease.InSine);
		// A reset to -1 keeps the next Select from restoring an item from an earlier layout.
		_current = -1;
		// Centres the label under item 0: a strip of 100 with size 32 gives -50 + 16 = -34. It
		// sits size + 2 below.
		_intitalSectionPos.x = -sizeOff.x * 0.5f + size * 0.5f;
		_intitalSectionPos.y = -(size + 2f);
		sectionName.anchoredPosition = _intitalSectionPos;
	}

	public override void Disable()
	{
		base.Disable();
		RectTransform rectContent = Content.GetRectTransform();
		// Slides the content up by its own height to hide it.
		rectContent.DOAnchorPosY(rectContent.sizeDelta.y, 0.30f).SetEase (Ease.OutSine);
		_current = -1;
	}

	void Select(int index, bool instant = false)
	{
		RectTransform currentSelection;
		// Puts the previous item back to y 0 with its off sprite. SetUpdate(true) lets the tween
		// run while time is scaled.
		if (_current > -1 && _spritesOff != null && _current < _spritesOff.Length)
		{
			currentSelection = carouselImageHolder.GetChildRect(_current);
			currentSelection.DOAnchorPosY(0, 0.2f).SetUpdate(true);
			currentSelection.GetComponent<Image>().sprite = _instance._spritesOff[_current];
		}
		_current = index;
		// A negative or out-of-range index leaves nothing selected, and _current becomes -1.
		if (index > -1 && _spritesOn != null && index < _spritesOn.Length)
		{
			currentSelection = _instance.carouselImageHolder.GetChildRect(_current);
			Sprite _currentSprite = null;
			if (_spritesOn != null && _current < _spritesOn.Length) {
				_currentSprite    = _spritesOn[_current];
			}
			if ( _I2KeyNames != null && _current < _I2KeyNames.Length)
			{
				textSectionName.text = EvsaLin.Languages.I2.Localization.Get(_I2KeyNames[_current]);
				// Rebuilding first makes preferredWidth match the new text. The label box is then
				// sized to that width plus 14, with a height of at least 14.
				LayoutRebuilder.ForceRebuildLayoutImmediate(textSectionName.rectTransform);
				sectionName.DOSizeDelta(new Vector2(textSectionName.preferredWidth + 14, Mathf.Max(14,textSectionName.font.lineHeight)), 0.2f);
				if (_currentSprite) {
					// Offsets by the selected sprite's width plus spacing per index: a start of
					// -34 with width 32 gives -34 + 34*2 = 34 for index 2.
					float  x    = _intitalSectionPos.x + (_currentSprite.rect.size.x + _spacing) * _current;	
					if (instant) {
						sectionName.anchoredPosition = new Vector2(x,sectionName.anchoredPosition.y);
					} else {
						sectionName.DOAnchorPosX( x, 0.2f );
					}
				}
			}
			if (_currentSprite) {
				// Raises the selected image 2 units and swaps in its on sprite.
				currentSelection.DOAnchorPosY(2, 0.2f).SetUpdate(true);
				currentSelection.GetComponent<Image>().sprite = _currentSprite;
			}
		}
		else
		{
			_current = -1;
		}
	}
}
