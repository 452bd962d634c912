// Stand-in for the Unity engine (UnityEngine.Canvas, CanvasGroup, RectTransformUtility): canvas
// settings and group alpha as plain data (nothing is drawn); FlipLayoutOnAxis does the real
// pivot/anchor/position mirroring on the RectTransform.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public Camera worldCamera { get; set; }
		// Set by a canvas scaler in the engine; none runs here, so the canvas keeps scale 1.
		public float scaleFactor { get; set; } = 1f;
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public sealed class RectTransformUtility
	{
		// Mirrors the rect on one axis (0 = x, 1 = y): pivot, and unless keepPositioning also the
		// anchored position and the anchors; recursive does the same to every RectTransform child.
		public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
		{
			if (rect == null)
				return;

			if (recursive)
			{
				for (int i = 0; i < rect.childCount; i++)
				{
					RectTransform child = rect.GetChild(i) as RectTransform;
					if (child != null)
						FlipLayoutOnAxis(child, axis, false, true);
				}
			}

			rect.pivot = Flip(rect.pivot, axis, v => 1f - v);
			if (keepPositioning)
				return;

			rect.anchoredPosition = Flip(rect.anchoredPosition, axis, v => -v);
			Vector2 anchorMin = rect.anchorMin;
			Vector2 anchorMax = rect.anchorMax;
			rect.anchorMin = Flip(anchorMin, axis, v => 1f - (axis == 0 ? anchorMax.x : anchorMax.y));
			rect.anchorMax = Flip(anchorMax, axis, v => 1f - (axis == 0 ? anchorMin.x : anchorMin.y));
		}

		private static Vector2 Flip(Vector2 v, int axis, System.Func<float, float> f)
		{
			if (axis == 0)
				v.x = f(v.x);
			else
				v.y = f(v.y);
			return v;
		}
	}
}
