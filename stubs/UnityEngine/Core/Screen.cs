// Stand-in for UnityEngine.Screen and SystemInfo: the screen size comes from the settings; the device answers plain values.
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct Resolution
	{
		public int refreshRate;
	}

	public static class Screen
	{
		/// <summary>
		/// The refresh rate is fixed at 60, not the display's own.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { refreshRate = 60 }; } }

		public static int width { get { return EngineLoop.Settings.ScreenWidth; } }

		public static int height { get { return EngineLoop.Settings.ScreenHeight; } }

		public static bool fullScreen { get; set; } = true;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// These give fixed text and numbers where Unity reports the real hardware, and
		/// processorType gives the process architecture, not the CPU's name.
		/// </summary>
		public static string deviceModel { get { return "Stand-in device"; } }

		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }

		public static int processorCount { get { return System.Environment.ProcessorCount; } }

		public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }

		public static int systemMemorySize { get { return 2048; } }

		public static int graphicsMemorySize { get { return 512; } }

		public static string graphicsDeviceName { get { return "Stand-in renderer"; } }

		public static string graphicsDeviceVendor { get { return "none"; } }

		public static string graphicsDeviceVersion { get { return "OpenGL ES 3.0 (stand-in)"; } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}
}
