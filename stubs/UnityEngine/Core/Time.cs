// Stand-in for the Unity engine (UnityEngine.Time): the clock of the stand-in's frames. FrameStepper
// advances it by a fixed step per frame (FrameStepper.FrameTime, scaled by timeScale); realtime advances by
// the same unscaled step so runs are repeatable.
namespace UnityEngine
{
	public static class Time
	{
		internal static double timeExact;
		internal static double unscaledExact;
		internal static double realtimeExact;
		internal static double fixedTimeExact;
		internal static float frameDelta;
		internal static bool inFixedStep;

		public static float time { get { return inFixedStep ? (float)fixedTimeExact : (float)timeExact; } }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static float unscaledTime { get { return (float)unscaledExact; } }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get { return (float)realtimeExact; } }
		public static int frameCount { get; internal set; }

		internal static void Reset()
		{
			timeExact = unscaledExact = realtimeExact = fixedTimeExact = 0;
			frameDelta = 0f;
			unscaledDeltaTime = 0f;
			inFixedStep = false;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
