/*
 * Scrolls a ScrollRect so that the UI element selected through the EventSystem stays visible,
 * tweening with DOTween. It acts once for each new selection inside the content. An item with no
 * target below or above snaps the scroll to the bottom or top; otherwise the content shifts just
 * enough to bring the item into the viewport.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

[RequireComponent(typeof(ScrollRect))]
public class CenterOnChild : MonoBehaviour
{
	ScrollRect			m_ScrollRect;

	RectTransform		m_Content;
	RectTransform		m_Viewport;

	VerticalLayoutGroup	m_VerticalLayout;

	RectTransform		m_SelectedRect;

	void Awake()
	{
		m_ScrollRect = GetComponent<ScrollRect>();

		if (m_ScrollRect == null)
		{
			enabled = false;
		}
		else
		{
			m_Content = m_ScrollRect.content;
			m_Viewport = m_ScrollRect.viewport;
			m_VerticalLayout = m_Content.GetComponent<VerticalLayoutGroup>();
		}
	}

	void LateUpdate()
	{
		GameObject selected = EventSystem.current.currentSelectedGameObject;

		if (selected == null)
			return;

		RectTransform selectedTrans = selected.GetComponent<RectTransform>();
		if (selectedTrans == null || selectedTrans.IsChildOf(m_Content) == false || m_SelectedRect == selectedTrans)
			return;

		// Visible range in content space: with the content at y 200 and a viewport 300 tall, it
		// runs from -200 down to -500.
		float maxY =  -m_Content.anchoredPosition.y;
		float minY = maxY - m_Viewport.rect.size.y;

		Vector2 anchoredPos = selectedTrans.anchoredPosition;

		Navigation navigation = selectedTrans.GetComponent<Selectable>().navigation;
		if (navigation.selectOnDown == null)
		{
			m_ScrollRect.DOVerticalNormalizedPos(0f, 0.1f);
		}
		else if (anchoredPos.y - selectedTrans.rect.height <= minY)
		{
			// SetRelative adds the shift to the current position: with minY -500, an item at -480
			// that is 40 tall ends at -520, so the content moves by 20.
			float newPos_y = minY - (anchoredPos.y - selectedTrans.rect.height);
			m_Content.DOAnchorPosY(newPos_y, 0.1f).SetRelative();
		}

		navigation = selectedTrans.GetComponent<Selectable>().navigation;
		if (navigation.selectOnUp == null)
		{
			m_ScrollRect.DOVerticalNormalizedPos(1f, 0.1f);
		}
		else if (anchoredPos.y >= maxY)
		{
			float newPos_y = maxY - anchoredPos.y;
			m_Content.DOAnchorPosY(newPos_y, 0.1f).SetRelative();
		}

		// Remembering the item stops repeated scrolling while it stays selected.
		m_SelectedRect = selectedTrans;
	}
}
