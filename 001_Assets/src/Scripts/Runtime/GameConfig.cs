/*
 * Holds client-wide settings: build constants, values read from the bundled server asset and
 * platform helpers, a per-install id kept in PlayerPrefs, and limits received from the server.
 * Load copies the server's config object into the static fields. Restart puts the fields back to
 * the same defaults the field initializers use, so the two must be changed together.
 */
using System;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	public static class GameConfig
	{
		public const int CLIENT_API_VERSION = 7;

		private const string InstallationIdKey = "InstallationId";
		private const string InstallationTimeKey = "InstallationTime";

		private const int DefaultMinNameLength = 3;
		private const int DefaultMinPasswordLength = 6;

		/// <summary>
		/// Stays empty until Load runs, so callers see no server API versions before the server
		/// config arrives.
		/// </summary>
		private static int[] _serverApiVersions = new int[0];

		public static GameServerConfiguration server
		{
			get
			{
				// Calls Resources.Load on each access. A missing asset yields a fresh blank
				// instance, so serverId then reads as 0 and apiServers as null.
				var server = Resources.Load<GameServerConfiguration>("Configuration/GameServer");
				return server != null ? server : ScriptableObject.CreateInstance<GameServerConfiguration>();
			}
		}

		public static int[] serverApiVersions
		{
			get { return _serverApiVersions; }
		}

		public static int serverMinClientVersion { get; private set; }

		public static int serverId
		{
			get { return server.serverId; }
		}

		public static int minNameLength { get; private set; } = DefaultMinNameLength;

		public static int minPasswordLength { get; private set; } = DefaultMinPasswordLength;

		public static string appId
		{
			get { return PlatformUtilities.GetAppId(); }
		}

		public static int clientVersion
		{
			get
			{
				// Packs the first three dot-separated numbers into two decimal digits each:
				// "1.2.3" gives ((1)*100+2)*100+3 = 10203. Missing or unparsable parts count as 0,
				// so "1.2" gives 10200, and parts after the third are ignored.
				var parts = PlatformUtilities.GetVersion().Split('.');
				int result = 0;
				for (int i = 0; i < 3; i++)
				{
					int part = 0;
					if (i < parts.Length)
						int.TryParse(parts[i], out part);
					result = result * 100 + part;
				}
				return result;
			}
		}

		public static string installationId
		{
			get
			{
				var id = PlayerPrefs.GetString(InstallationIdKey, null);
				// The first read on an install creates the id and stores the current UTC ticks
				// beside it, saving both together.
				if (string.IsNullOrEmpty(id))
				{
					id = Guid.NewGuid().ToString("N");
					PlayerPrefs.SetString(InstallationIdKey, id);
					PlayerPrefs.SetString(InstallationTimeKey, DateTime.UtcNow.Ticks.ToString());
					PlayerPrefs.Save();
				}
				return id;
			}
		}

		public static DateTime installationTimeUtc
		{
			get
			{
				long ticks;
				// Reading installationId first makes sure the time key has been written. An
				// unparsable stored value yields DateTime.MinValue.
				if (installationId == null || !long.TryParse(PlayerPrefs.GetString(InstallationTimeKey, null), out ticks))
					return DateTime.MinValue;
				return new DateTime(ticks, DateTimeKind.Utc);
			}
		}

		public static bool needCheckLicense
		{
			get { return PlatformUtilities.GetPlatform() == PlayerPlatform.Android; }
		}

		public static string GetVersionString()
		{
			return "v" + PlatformUtilities.GetVersion();
		}

		public static void Load(JObject config)
		{
			// A missing apiVersions array leaves an empty array rather than null.
			var versions = config.Array("apiVersions");
			_serverApiVersions = new int[versions != null ? versions.Count : 0];
			for (int i = 0; i < _serverApiVersions.Length; i++)
				_serverApiVersions[i] = versions[i].Int();
			serverMinClientVersion = config.Int("minClientVersion");
			// Passes the built-in minimum as the fallback value.
			minNameLength = config.Int("minNameLength", DefaultMinNameLength);
			minPasswordLength = config.Int("minPasswordLength", DefaultMinPasswordLength);
		}

		public static void Restart()
		{
			_serverApiVersions = new int[0];
			serverMinClientVersion = 0;
			minNameLength = DefaultMinNameLength;
			minPasswordLength = DefaultMinPasswordLength;
		}
	}
}
