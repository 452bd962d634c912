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
		internal static double levelLoadTime;
		internal static float frameDelta;
		internal static bool inFixedStep;

		public static float time { get { return inFixedStep ? (float)fixedTimeExact : (float)timeExact; } }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static float smoothDeltaTime { get { return frameDelta; } }
		public static float unscaledTime { get { return (float)unscaledExact; } }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedTime { get { return (float)fixedTimeExact; } }
		public static float fixedUnscaledTime { get { return (float)fixedTimeExact; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get { return (float)realtimeExact; } }
		public static double realtimeSinceStartupAsDouble { get { return realtimeExact; } }
		public static float timeSinceLevelLoad { get { return (float)(timeExact - levelLoadTime); } }
		public static int frameCount { get; internal set; }
		public static bool inFixedTimeStep { get { return inFixedStep; } }
		public static int captureFramerate { get; set; }

		internal static void Reset()
		{
			timeExact = unscaledExact = realtimeExact = fixedTimeExact = levelLoadTime = 0;
			frameDelta = 0f;
			unscaledDeltaTime = 0f;
			inFixedStep = false;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
			timeScale = 1f;
			frameCount = 0;
			captureFramerate = 0;
		}
	}
}
