using DG.Tweening;
using EvsaLin.Languages.I2;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A culture tab of the notebook. Selecting it raises the tab and dresses the shared page (culture
/// name, ornaments, base colour, which the panel hands to every tab) from its tabInfo.
/// </summary>
public class NotebookTabHandler : MonoBehaviour
{
	public NotebookTabInfo tabInfo;
	public RectTransform tabGraphic;
	public float selectedOffset = 10f;

	[HideInInspector] public Text labelCultureName;
	[HideInInspector] public Image imageOrnament1Left;
	[HideInInspector] public Image imageOrnament2Left;
	[HideInInspector] public Image imageOrnament1Right;
	[HideInInspector] public Image imageOrnament2Right;
	[HideInInspector] public Image imageBaseColor;

	private bool _selected;

	/// <summary>
	/// True when the hero has discovered no item of the tab's culture.
	/// </summary>
	public bool isEmpty
	{
		get
		{
			CultureManager.CultureInfo info = CultureManager.Instance.GetCultureInfo(tabInfo.culture);
			return info == null || info.GetDiscoveredItems().Count == 0;
		}
	}

	public void Select()
	{
		if (labelCultureName)
			labelCultureName.text = Localization.Get(tabInfo.cultureName);
		SetSprite(imageOrnament1Left, tabInfo.ornament1);
		SetSprite(imageOrnament1Right, tabInfo.ornament1);
		SetSprite(imageOrnament2Left, tabInfo.ornament2);
		SetSprite(imageOrnament2Right, tabInfo.ornament2);
		if (imageBaseColor)
			imageBaseColor.color = tabInfo.backgroundColor;

		if (!_selected && tabGraphic)
		{
			tabGraphic.DOKill(true);
			tabGraphic.DOAnchorPosY(selectedOffset, 0.2f).SetRelative().SetUpdate(true);
		}
		_selected = true;
	}

	public void Deselect()
	{
		if (_selected && tabGraphic)
		{
			tabGraphic.DOKill(true);
			tabGraphic.DOAnchorPosY(-selectedOffset, 0.2f).SetRelative().SetUpdate(true);
		}
		_selected = false;
	}

	private static void SetSprite(Image image, Sprite sprite)
	{
		if (image && sprite)
		{
			image.sprite = sprite;
		}
	}
}
