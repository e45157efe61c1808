/*
 * Frame-rate presets; DeviceLimit and Performance are aliases of Default and High.
 */
using UnityEngine;
using SimpleJSON;

namespace RalteNex {
	public enum PlatformConfigurationFps {
		Default,
		Normal,
		High,
		DeviceLimit = Default,
		Performance = High
	}
}
