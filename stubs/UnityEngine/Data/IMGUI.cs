// Stand-in for the Unity engine (UnityEngine.Gizmos, GUI, GUILayout, GUILayoutOption, GUIStyle,
// GUIStyleState, GUISkin): the immediate-mode debug drawing API. Nothing is drawn and no
// control is ever clicked: buttons return false, fields and sliders return the value passed in.
using System;

namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public sealed class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		public Texture2D background { get; set; }
	}

	public sealed class GUIStyle
	{
		public GUIStyle() { }

		/// <summary>
		/// Copies only the normal state's text colour and background and the alignment; Unity's
		/// copy constructor takes over every setting of the other style.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			normal.textColor = other.normal.textColor;
			normal.background = other.normal.background;
			alignment = other.alignment;
		}

		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle label { get; set; } = new GUIStyle();
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly float value;

		internal GUILayoutOption(string kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin s_Skin;

		public static GUISkin skin
		{
			get
			{
				// The skin made here is an empty one with a default label style, not Unity's
				// built-in skin.
				if (s_Skin == null) s_Skin = new GUISkin();
				return s_Skin;
			}
			set { s_Skin = value; }
		}

		public static bool enabled { get; set; } = true;
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		// The window is not shown, so its contents (func) are not laid out; its rect stays as given.
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
		public static void DragWindow(Rect position) { }

		public static void Label(Rect position, string text) { }
	}

	public static class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }

		public static void Label(string text, params GUILayoutOption[] options) { }

		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return selected; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }

		public static void Space(float pixels) { }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
	}
}
