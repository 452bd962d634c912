// Stand-in for the Unity engine (UnityEngine.RectTransform): the transform of UI objects. Anchors, pivot,
// anchoredPosition and sizeDelta are stored; the local position and rect follow from them and from the
// parent's rect, as in the engine's layout rules. No layout system runs here.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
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
	}
}
