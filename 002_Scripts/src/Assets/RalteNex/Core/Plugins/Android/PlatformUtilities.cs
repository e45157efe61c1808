/*
 * Android implementation of platform queries. Most calls go to static methods of one Java utility
 * class, reached through a lazily created bridge object. The save directory comes from the
 * activity's files folder and is resolved and cached once. The platform is fixed to Android, and
 * proxy settings are read defensively so that any bridge failure reports no proxy.
 */
using System;
using System.IO;
using System.Net.Sockets;
using UnityEngine;

namespace RalteNex
{
	public static class PlatformUtilities
	{
		private static string _saveDataDir;

		private static AndroidJavaObject _utils;

		private static AndroidJavaObject utils
		{
			// Created on first use and kept in the static field for later calls.
			get { return _utils ?? (_utils = new AndroidJavaClass ("com.belsafen.tech.util.Utilities")); }
		}

		public static string saveDataDirectory {
			get { return _saveDataDir ?? (_saveDataDir = GetSaveDataDirectory ()); }
		}

		public static bool OpenUrl (string url)
		{
			return utils.CallStatic<bool> ("openUrl", url);
		}

		public static string GetAppId ()
		{
			return utils.CallStatic<string> ("getPackageName");
		}

		public static string GetVersion ()
		{
			// A null from Java becomes an empty string.
			return utils.CallStatic<string> ("getVersionString") ?? string.Empty;
		}

		public static void Share (string imagePath, string message, string title = null)
		{
			utils.CallStatic ("share", imagePath, message, title);
		}

		public static double GetIntervalSinceReferenceDate (DateTime dateTime)
		{
			if (dateTime.Kind != DateTimeKind.Utc) {
				dateTime = dateTime.ToUniversalTime ();
			}
			// Seconds since 2001-01-01 UTC, with non-UTC input converted first; 2001-01-02 00:00
			// UTC gives 86400.
			return (dateTime - new DateTime (2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		public static string GetSystemLanguageCode ()
		{
			// Falls back to "en" when the code table has no entry for the language.
			return Localization.GetSystemLanguageCode (Application.systemLanguage) ?? "en";			
		}

		public static string GetPlatformCode ()
		{
			// "u" covers every platform other than iOS, Android and Steam; since GetPlatform here
			// returns Android, the result is "a".
			var code = "u";
			switch (GetPlatform ()) {
				case PlayerPlatform.IOS:
					code = "i";
					break;
				case PlayerPlatform.Android:
					code = "a";
					break;
				case PlayerPlatform.Steam:
					code = "s";
					break;
			}
			return code;
		}

		public static bool CheckIPhoneX()
		{
			return false;
		}

		public static PlayerPlatform GetPlatform ()
		{
			return PlayerPlatform.Android;
		}

		public static string GetSystemTimeZoneCode ()
		{
			return TimeZone.CurrentTimeZone.StandardName;
		}

		public static bool GetProxy (string url, out string proxyUrl)
		{
			proxyUrl = null;
			try {
				// OrNull turns a Java dummy null into a real null so the check below works, and
				// any bridge exception falls through to false.
				using (var settings = utils.CallStatic<AndroidJavaObject> ("getProxySettings").OrNull()) {
					if (settings == null) {
						return false;
					}
					var address = settings.Get<string> ("address");
					var port = settings.Get<int> ("port");
					if (string.IsNullOrEmpty (address) || port <= 0) {
						return false;
					} else {
						proxyUrl = "http://" + address + ":" + port;
						return true;
					}
				}
			} catch {
				return false;
			}
		}

		public static void SendBackgroundGetRequest(string url)
		{
			utils.CallStatic("addBackgroundRequest", url, null);
		}

		public static void SendBackgroundPostRequest(string url, WWWForm form)
		{
			utils.CallStatic("addBackgroundRequest", url, form.data);
		}

		private static string GetSaveDataDirectory()
		{
			string path;
			using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			using (var filesDir = currentActivity.Call<AndroidJavaObject>("getFilesDir")) {
				path = filesDir.Call<string>("getPath");
				// Appends a separator if one is missing, so callers can concatenate file names
				// directly.
				if (path[path.Length-1] != Path.DirectorySeparatorChar) {
					path = path + Path.DirectorySeparatorChar;
				}
			}
			if (!Directory.Exists (path)) {
				Directory.CreateDirectory (path);
			}
			return path;
		}

		/// <summary>
		/// Treats both a C# null and an object the Java helper reports as a dummy null as absent.
		/// </summary>
		public static bool IsDummyNull(AndroidJavaObject obj)
		{
			if (obj == null) {
				return true;
			}
			return utils.CallStatic<bool>("isDummyNull", obj);
		}

		public static AndroidJavaObject OrNull(this AndroidJavaObject obj)
		{
			if (!IsDummyNull (obj)) {
				return obj;
			}
			// The wrapper is disposed when it is reported as null, so callers only ever receive
			// live objects.
			obj?.Dispose ();
			return null;
		}
	}
}
