// Stand-in for UnityEngine.Application: paths point at the settings' data folder; Debug messages reach logMessageReceived.
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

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

		public static bool isEditor { get { return false; } }

		public static bool isMobilePlatform { get { return true; } }

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static bool genuineCheckAvailable { get { return false; } }

		public static bool genuine { get { return true; } }

		public static SystemLanguage systemLanguage { get { return EngineLoop.Settings.Language; } }

		public static string version { get { return EngineLoop.Settings.Version; } }

		public static string identifier { get { return EngineLoop.Settings.AppId; } }

		public static string persistentDataPath { get { return EngineLoop.Settings.DataPath; } }

		public static string temporaryCachePath { get { return Path.Combine(EngineLoop.Settings.DataPath, "Cache"); } }

		public static string streamingAssetsPath { get { return Path.Combine(EngineLoop.Settings.DataPath, "StreamingAssets"); } }

		public static string dataPath { get { return EngineLoop.Settings.DataPath; } }

		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			var handler = logMessageReceived;
			if (handler != null) handler(condition, stackTrace, type);
		}
	}
}
