// Stand-in for UnityEngine.Application: paths point at the settings' data folder; Debug messages reach logMessageReceived.
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4,
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static event System.Action quitting;

		internal static void RaiseQuitting()
		{
			var handler = quitting;
			if (handler != null) handler();
		}

		public static bool isPlaying { get; internal set; }

		public static int targetFrameRate { get; set; } = -1;

		public static bool CanStreamedLevelBeLoaded(string levelName) { return EngineLoop.Settings.Scenes.Contains(levelName); }

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		/// <summary>
		/// Always reports a local-area connection, while Unity reports the device's actual network
		/// state.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static bool genuineCheckAvailable { get { return false; } }

		public static bool genuine { get { return true; } }

		public static SystemLanguage systemLanguage { get { return EngineLoop.Settings.Language; } }

		public static string persistentDataPath { get { return EngineLoop.Settings.DataPath; } }

		public static string streamingAssetsPath { get { return Path.Combine(EngineLoop.Settings.DataPath, "StreamingAssets"); } }

		/// <summary>
		/// Only sets a flag for the engine loop, while Unity's Quit ends a built player.
		/// </summary>
		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}

		/// <summary>The application has ended: the handlers of its objects go with them (others, a test's, stay).</summary>
		internal static void ClearLogHandlers()
		{
			if (logMessageReceived == null) return;
			foreach (LogCallback handler in logMessageReceived.GetInvocationList())
				if (handler.Target is Object) logMessageReceived -= handler;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			var handler = logMessageReceived;
			if (handler != null) handler(condition, stackTrace, type);
		}
	}
}
