using UnityEngine;

namespace RalteNex
{
	/// <summary>
	/// Provides a single token combining the configuration with the specific platform
	/// </summary>
	public enum PlayerPlatform
	{
		/// <summary>
		/// The high byte groups platform families: 0x1 desktop, 0x2 store, 0x3 iOS, 0x5 Android.
		/// </summary>
		Unknown		= 0,

		MacOS		= 0x101,
		Windows		= 0x102,
		Steam		= 0x103,

		WinStore	= 0x201,

		IOS			= 0x301,
		IOSFree		= 0x302,

		iOSOld		= 0x309,

		Android		= 0x501,
		BuilkBN		= 0x502,
		BlackBazaar	= 0x503,
		Yandex		= 0x504,
		GooglePlay	= 0x505
	}
}
