/*
 * Global singleton that gathers the system language and country on awake and sends analytics
 * events for launch, tutorial, dungeon and account milestones. Several of these events also start
 * a tracking request coroutine on the helper object. It reads the Android install referrer string,
 * stores it in the player cache and splits it into decoded key/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex.Extras;
using RalteNex.GA;
using UnityEngine;

namespace RalteNex
{
	public class PlatformExtrasManager : GlobalSingleton2<PlatformExtrasManager, PlatformExtrasManager.Helper>
	{
		public class Helper : GlobalSingletonHelper2<PlatformExtrasManager, Helper>
		{
		}

		private const string Category = "game";

		public PlatformExtrasData data { get; private set; }

		protected override string ResolveHelperName()
		{
			return "PPPlatformExtrasManager";
		}

		protected override void DoAwake()
		{
			data = new PlatformExtrasData
			{
				systemLanguage = PlatformUtilities.GetSystemLanguageCode(),
				systemCountry = GetCountry(),
			};
			CrashManager.Initialize();
		}

		private static string GetCountry()
		{
			try
			{
				// A region that cannot be resolved raises ArgumentException, which becomes an
				// empty country.
				return RegionInfo.CurrentRegion.TwoLetterISORegionName;
			}
			catch (System.ArgumentException)
			{
				return string.Empty;
			}
		}

		public Dictionary<string, string> GetReferrerParameters()
		{
			string raw;
			using (var utils = new AndroidJavaClass("com.belsafen.tech.util.Utilities"))
				raw = utils.CallStatic<string>("getInstallReferrer");
			var result = new Dictionary<string, string>();
			// A null or empty referrer returns an empty map without touching the cache.
			if (string.IsNullOrEmpty(raw))
				return result;
			Player.current.cache.trackingRawReferrer = new TrackingValue(raw, 1);
			foreach (var pair in raw.Split('&'))
			{
				var i = pair.IndexOf('=');
				// Pairs without '=' or with an empty key are skipped, '+' becomes a space in
				// values only, and a repeated key keeps its last value. For example, "a=1&b=x+y"
				// gives a→"1" and b→"x y".
				if (i > 0)
					result[Uri.UnescapeDataString(pair.Substring(0, i))] = Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
			}
			return result;
		}

		private void Track(WapSmsKeyRequest request)
		{
			// Tracking requests run as coroutines on the helper object.
			_helper.StartCoroutine(request);
		}

		public void LogLaunchGame()
		{
			GoogleAnalytics.current.LogEvent(Category, "launch", data.systemLanguage, 0);
			Track(WapSmsKeyTracking.Visit());
		}

		public void LogStartTutorial(string step)
		{
			GoogleAnalytics.current.LogEvent(Category, "tutorial_start", step, 0);
		}

		public void LogWinDungeon(string campaign, string dungeon)
		{
			GoogleAnalytics.current.LogEvent(Category, "dungeon_win", campaign + "/" + dungeon, 0);
		}

		public void LogSuccessfulTutorial(string step)
		{
			GoogleAnalytics.current.LogEvent(Category, "tutorial", step, 0);
			Track(WapSmsKeyTracking.Training());
		}

		public void TrackNewGame()
		{
			Player.current.cache.newGameTimeUtc = DateTime.UtcNow;
			GoogleAnalytics.current.LogEvent(Category, "new_game", data.systemCountry, 0);
			Track(WapSmsKeyTracking.Install());
		}

		public void TrackRegister()
		{
			GoogleAnalytics.current.LogEvent(Category, "register", data.systemCountry, 0);
			Track(WapSmsKeyTracking.Register());
		}
	}
}
