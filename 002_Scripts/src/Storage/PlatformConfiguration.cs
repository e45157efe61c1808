using UnityEngine;
using SimpleJSON;

namespace RalteNex {
	public enum PlayerPlatform {
		Unknown,
		IOS,
		Android,
		Steam
    }

	public enum PlatformConfigurationFps {
		Default,
		Normal,
		High
	}
}
