// Stand-in for the Unity engine (UnityEngine.RectTransform): the transform of UI objects. Anchors, pivot,
// anchoredPosition and sizeDelta are stored; the local position and rect follow from them and from the
// parent's rect, as in the engine's layout rules. No layout system runs here.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public enum Edge
		{
			Left = 0,
			Right = 1,
			Top = 2,
			Bottom = 3
		}

		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);
		Vector2 anchoredPositionValue = Vector2.zero;
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		float localZ;

		internal RectTransform() { }

		public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; hasChanged = true; } }
		public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; hasChanged = true; } }
		public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; hasChanged = true; } }
		public Vector2 anchoredPosition { get { return anchoredPositionValue; } set { anchoredPositionValue = value; hasChanged = true; } }
		public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; hasChanged = true; } }

		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(anchoredPositionValue.x, anchoredPositionValue.y, localZ); }
			set { anchoredPositionValue = new Vector2(value.x, value.y); localZ = value.z; hasChanged = true; }
		}

		Rect ParentRect()
		{
			RectTransform p = parentTransform as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// The point of the parent's rect that anchoredPosition is measured from.
		Vector2 AnchorReference()
		{
			Rect pr = ParentRect();
			float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
			float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
			return new Vector2(pr.xMin + pr.width * ax, pr.yMin + pr.height * ay);
		}

		public override Vector3 localPosition
		{
			get
			{
				Vector2 r = AnchorReference();
				return new Vector3(r.x + anchoredPositionValue.x, r.y + anchoredPositionValue.y, localZ);
			}
			set
			{
				Vector2 r = AnchorReference();
				anchoredPositionValue = new Vector2(value.x - r.x, value.y - r.y);
				localZ = value.z;
				hasChanged = true;
			}
		}

		internal override void AdoptLocalPosition(Vector3 p) { localPosition = p; }

		public Rect rect
		{
			get
			{
				Rect pr = ParentRect();
				float w = pr.width * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x;
				float h = pr.height * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y;
				return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
			}
		}

		public Vector2 offsetMin
		{
			get
			{
				return new Vector2(anchoredPositionValue.x - sizeDeltaValue.x * pivotValue.x,
					anchoredPositionValue.y - sizeDeltaValue.y * pivotValue.y);
			}
			set
			{
				Vector2 cur = offsetMin;
				float dx = value.x - cur.x, dy = value.y - cur.y;
				sizeDelta = new Vector2(sizeDeltaValue.x - dx, sizeDeltaValue.y - dy);
				anchoredPosition = new Vector2(anchoredPositionValue.x + dx * (1f - pivotValue.x),
					anchoredPositionValue.y + dy * (1f - pivotValue.y));
			}
		}

		public Vector2 offsetMax
		{
			get
			{
				return new Vector2(anchoredPositionValue.x + sizeDeltaValue.x * (1f - pivotValue.x),
					anchoredPositionValue.y + sizeDeltaValue.y * (1f - pivotValue.y));
			}
			set
			{
				Vector2 cur = offsetMax;
				float dx = value.x - cur.x, dy = value.y - cur.y;
				sizeDelta = new Vector2(sizeDeltaValue.x + dx, sizeDeltaValue.y + dy);
				anchoredPosition = new Vector2(anchoredPositionValue.x + dx * pivotValue.x,
					anchoredPositionValue.y + dy * pivotValue.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Rect pr = ParentRect();
			if (axis == Axis.Horizontal)
				sizeDelta = new Vector2(size - pr.width * (anchorMaxValue.x - anchorMinValue.x), sizeDeltaValue.y);
			else
				sizeDelta = new Vector2(sizeDeltaValue.x, size - pr.height * (anchorMaxValue.y - anchorMinValue.y));
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			bool vertical = edge == Edge.Top || edge == Edge.Bottom;
			bool fromMax = edge == Edge.Top || edge == Edge.Right;
			float anchor = fromMax ? 1f : 0f;
			Rect pr = ParentRect();
			if (!vertical)
			{
				anchorMinValue = new Vector2(anchor, anchorMinValue.y);
				anchorMaxValue = new Vector2(anchor, anchorMaxValue.y);
				sizeDeltaValue = new Vector2(size, sizeDeltaValue.y);
				float pos = fromMax ? -inset - size * (1f - pivotValue.x) : inset + size * pivotValue.x;
				anchoredPositionValue = new Vector2(pos, anchoredPositionValue.y);
			}
			else
			{
				anchorMinValue = new Vector2(anchorMinValue.x, anchor);
				anchorMaxValue = new Vector2(anchorMaxValue.x, anchor);
				sizeDeltaValue = new Vector2(sizeDeltaValue.x, size);
				float pos = fromMax ? -inset - size * (1f - pivotValue.y) : inset + size * pivotValue.y;
				anchoredPositionValue = new Vector2(anchoredPositionValue.x, pos);
			}
			hasChanged = true;
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}

		public void ForceUpdateRectTransforms() { }
	}
}
