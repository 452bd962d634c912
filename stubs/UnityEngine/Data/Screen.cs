// Stand-in for the Unity engine (UnityEngine.Screen, Resolution, Cursor, QualitySettings):
// the display settings as plain values (a 1920x1080 window at 60 Hz unless the game sets another).
using System;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString()
		{
			return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate);
		}
	}

	public static class Screen
	{
		static int s_Width = 1920;
		static int s_Height = 1080;
		static bool s_FullScreen = true;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }

		public static Resolution currentResolution
		{
			get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = width;
			s_Height = height;
			s_FullScreen = fullscreen;
		}
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
