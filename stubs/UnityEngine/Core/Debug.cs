// Stand-in for the Unity engine (UnityEngine.Debug): the log. Every message is
// written as a line to Console.Out (the engine's player log); warnings, errors and exceptions carry a
// prefix. Drawing calls have no effect.
using System;

namespace UnityEngine
{
	internal enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		static readonly object gate = new object();

		/// <summary>
		/// The context argument is taken but never used here. In Unity it links the log entry to
		/// that object in the editor.
		/// </summary>
		internal static void Write(LogType type, object message, Object context, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : type == LogType.Assert ? "Assertion failed: " : "Error: ";
			lock (gate)
			{
				Console.Out.WriteLine(prefix + text);
				if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Out.WriteLine(stackTrace);
			}
		}

		public static void Log(object message) { Write(LogType.Log, message, null, null); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null, null); }

		public static void LogWarning(object message) { Write(LogType.Warning, message, null, null); }

		public static void LogError(object message) { Write(LogType.Error, message, null, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, context, null); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null, null); }

		public static void LogException(Exception exception) { LogException(exception, null); }

		public static void LogException(Exception exception, Object context)
		{
			if (exception == null) { Write(LogType.Exception, "Null", context, null); return; }
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, context, exception.StackTrace);
		}

		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null, null); }

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

		// Pauses the editor; a player ignores it.
		public static void Break() { }
	}
}
