// Stand-in for the Unity engine (UnityEngine.Application, RuntimePlatform, SystemLanguage, ThreadPriority):
// paths, platform and player settings. persistentDataPath is $GAME_DATA_PATH when set, else
// ~/.local/share/game-stub; streamingAssetsPath and dataPath lie beside the running assembly.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		LinuxPlayer = 13,
		PS4 = 25
	}

	public enum SystemLanguage
	{
		Dutch = 6,
		English = 10,
		Unknown = 42
	}

	public enum ThreadPriority
	{
		Low = 0,
		Normal = 2,
	}

	public static class Application
	{
		public static string version { get { return "1.0"; } }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
				if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
				return lang == "nl" ? SystemLanguage.Dutch : SystemLanguage.English;
			}
		}

		public static string persistentDataPath
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				string path = !string.IsNullOrEmpty(env) ? env
					: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-stub");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); } }

		// The engine would close the player after this frame: here the quit messages run and the process
		// goes on (the start program or test decides when to stop).
		public static void Quit()
		{
			EngineLoop.SendToAll(ScriptMessages.Message.OnApplicationQuit);
		}
	}
}
