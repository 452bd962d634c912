// Stand-in for the Unity engine (UnityEngine.UI layout and scrolling: LayoutGroup, Horizontal/
// VerticalLayoutGroup, LayoutElement, ContentSizeFitter, LayoutRebuilder, LayoutUtility,
// RectMask2D, ScrollRect): settings as data. No layout pass runs (rebuilds are no-ops);
// LayoutUtility sums preferred sizes from the layout elements, texts and groups it finds.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();

		public RectOffset padding
		{
			get { return m_Padding; }
			set { m_Padding = value; }
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildControlWidth = true;
		[SerializeField] protected bool m_ChildControlHeight = true;

		public float spacing
		{
			get { return m_Spacing; }
			set { m_Spacing = value; }
		}

		public bool childControlWidth
		{
			get { return m_ChildControlWidth; }
			set { m_ChildControlWidth = value; }
		}

		public bool childControlHeight
		{
			get { return m_ChildControlHeight; }
			set { m_ChildControlHeight = value; }
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class LayoutElement : UIBehaviour
	{
		[SerializeField] private float m_PreferredHeight = -1f;

		// -1 means "not set".
		public virtual float preferredHeight
		{
			get { return m_PreferredHeight; }
			set { m_PreferredHeight = value; }
		}
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode
		{
			Unconstrained = 0,
			PreferredSize = 2
		}

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		public FitMode horizontalFit
		{
			get { return m_HorizontalFit; }
			set { m_HorizontalFit = value; }
		}

		public FitMode verticalFit
		{
			get { return m_VerticalFit; }
			set { m_VerticalFit = value; }
		}
	}

	public class RectMask2D : UIBehaviour
	{
	}

	// No layout pass runs here, so there is nothing to rebuild.
	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}

		public static void MarkLayoutForRebuild(RectTransform rect)
		{
		}
	}

	public static class LayoutUtility
	{
		// A set LayoutElement height wins; else a vertical group stacks its active children (padding,
		// spacing, each child's preferred height or, when the group does not control it, its
		// height), a horizontal group takes the tallest child, and a Text gives its text height.
		public static float GetPreferredHeight(RectTransform rect)
		{
			if (rect == null || !rect.gameObject.activeInHierarchy)
				return 0f;

			LayoutElement element = rect.GetComponent<LayoutElement>();
			if (element != null && element.enabled && element.preferredHeight >= 0f)
				return element.preferredHeight;

			HorizontalOrVerticalLayoutGroup group = rect.GetComponent<HorizontalOrVerticalLayoutGroup>();
			if (group != null && group.enabled)
			{
				float total = 0f;
				int count = 0;
				for (int i = 0; i < rect.childCount; i++)
				{
					RectTransform child = rect.GetChild(i) as RectTransform;
					if (child == null || !child.gameObject.activeInHierarchy)
						continue;
					float h = group.childControlHeight ? GetPreferredHeight(child) : child.sizeDelta.y;
					total = group is VerticalLayoutGroup ? total + h : Mathf.Max(total, h);
					count++;
				}
				if (group is VerticalLayoutGroup && count > 1)
					total += group.spacing * (count - 1);
				RectOffset pad = group.padding;
				return total + (pad != null ? pad.top + pad.bottom : 0);
			}

			Text text = rect.GetComponent<Text>();
			if (text != null && text.enabled)
				return text.preferredHeight;

			return 0f;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private RectTransform m_Viewport;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		// Nothing scrolls here: the position is kept as set (0 = bottom/left, 1 = top/right).
		private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public RectTransform viewport
		{
			get { return m_Viewport; }
			set { m_Viewport = value; }
		}

		public ScrollRectEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set
			{
				if (m_NormalizedPosition == value)
					return;
				m_NormalizedPosition = value;
				m_OnValueChanged.Invoke(value);
			}
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
		}
	}
}
