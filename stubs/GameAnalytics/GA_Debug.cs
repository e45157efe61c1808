// Stand-in for the GameAnalytics SDK's log handler (GameAnalyticsSDK.Events.GA_Debug): the errors and exceptions the game
// logs become the error events the SDK would submit, kept here instead of being sent.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK.Events
{
	public static class GA_Debug
	{
		/// <summary>The error events submitted: severity and message.</summary>
		public static readonly List<KeyValuePair<string, string>> SubmittedErrors = new List<KeyValuePair<string, string>>();

		public static void HandleLog(string logString, string stackTrace, LogType type)
		{
			if (type == LogType.Log || type == LogType.Warning)
				return;
			var severity = type == LogType.Exception ? "critical" : "error";
			SubmittedErrors.Add(new KeyValuePair<string, string>(severity, logString + " " + stackTrace));
		}
	}
}
