// Stand-in for the Unity engine (UnityEngine.Font, TextMesh, GUIText, TextAnchor,
// RectOffset): text holders that keep their values; nothing is drawn.
using System;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerRight = 8
	}

	public sealed class Font : Object
	{
		public Font() { }

		// Line height of the font at its own size, 16 (the engine reads it from the font file, not here).
		public int lineHeight { get { return Mathf.CeilToInt(16 * 1.15f); } }
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "Hello World";
	}

	public sealed class GUIText : Behaviour
	{
		public string text { get; set; } = "";
	}

	[Serializable]
	public class RectOffset
	{
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public override string ToString()
		{
			return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom);
		}
	}
}
