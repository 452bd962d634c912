// Stand-in for the Unity engine (UnityEngine.Input, KeyCode): there are no input devices
// here, so nothing is ever pressed, every axis reads 0 and the mouse stays at the screen origin.
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		B = 98,
		C = 99,
		H = 104,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		Y = 121,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		LeftShift = 304,
		LeftControl = 306,
		Mouse0 = 323
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }

		public static float GetAxisRaw(string axisName) { return 0f; }

		public static Vector3 mousePosition { get { return Vector3.zero; } }
	}
}
