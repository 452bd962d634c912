// Stand-in for the InControl input plug-in (InControl.Logger): its log, written to the engine's log.
using UnityEngine;

namespace InControl
{
	public static class Logger
	{
		public static void LogError(string text)
		{
			Debug.LogError("InControl: " + text);
		}
	}
}
