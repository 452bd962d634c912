/*
 * Both methods have empty bodies, so every call is accepted and nothing is recorded.
 */
using System.Collections.Generic;

public static class AnalyticsManager
{
	public static void LogEvent(string eventName, Dictionary<string, object> eventValues, Dictionary<int, string> dimensions = null, Dictionary<int, float> metrics = null)
	{
	}

	public static void LogSimpleEvent(string eventName)
	{
	}
}
