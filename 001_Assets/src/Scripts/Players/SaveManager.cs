/*
 * Persists the player to save.json and the player cache to cache.json in the platform save
 * directory. Save always writes the local file first, marked important. If the remote is
 * authenticated, it then uploads the data with the action log and consumed parcels. On success it
 * clears the sent log entries and rewrites the file as not important. Load reads the file back and
 * reports success even when no file exists.
 */
using System;
using System.IO;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	public class SaveManager : GlobalSingleton<SaveManager>
	{
		private const string SaveFile = "save.json";
		private const string CacheFile = "cache.json";

		private static string PathOf(string file)
		{
			return Path.Combine(PlatformUtilities.saveDataDirectory, file);
		}

		private sealed class LoadResult : ISaveManagerLoadResult
		{
			public bool IsCompleted { get; set; }
			public bool IsSuccessful { get; set; }
			public string SessionToken { get; set; }
			/// <summary>
			/// Data stays null when there is no file, so HasData tells "no save" apart from a
			/// loaded one, and IsSuccessful flags a file that failed to read.
			/// </summary>
			public bool HasData { get { return Data != null; } }
			public JObject Data { get; set; }
			public DateTime SavedUtc { get; set; }
			public bool Important { get; set; }

			public bool CheckImportant()
			{
				return Important;
			}
		}

		private sealed class SaveResult : ISaveManagerSaveResult
		{
			public bool IsCompleted { get; set; }
			public bool IsSuccessful { get; set; }
		}

		public ISaveManagerLoadResult Load()
		{
			var result = new LoadResult { IsCompleted = true, IsSuccessful = true };
			var path = PathOf(SaveFile);
			if (!File.Exists(path))
			{
				return result;
			}
			try
			{
				// The cast throws if the top level is not an object, and the catch turns that into
				// an unsuccessful result.
				var save = (JObject)JValue.FromJson(File.ReadAllText(path, Utilities.UTF8Encoding));
				result.SessionToken = save.String("session");
				result.Data = save.Object("data");
				// A save without a time reads as DateTime.MinValue.
				result.SavedUtc = save.DateTimeUtc("time", DateTime.MinValue);
				result.Important = save.Bool("important");
			}
			catch (Exception e)
			{
				Debug.LogWarning("Can't read the save: " + e.Message);
				result.IsSuccessful = false;
			}
			return result;
		}

		public event Action<RemoteRequestSecure> OnStatusChanged;

		public ISaveManagerSaveResult Save(Player player, bool wait = true)
		{
			var result = new SaveResult();
			var data = player.WriteJson();
			var remote = Remote.current;
			var session = remote.remoteSessionToken;
			// Written before the upload so the latest state is on disk even if the request fails.
			// The important flag stays true until a successful upload rewrites the file.
			Write(session, data, true);
			if (!remote.isAuthenticated)
			{
				result.IsCompleted = true;
				return result;
			}

			int cookie;
			// The cookie identifies the log entries in this dump, so only those are cleared after
			// a successful upload.
			var log = player.LogDump(out cookie);
			var request = remote.Save(data, log, player.ConsumedParcelsJson(), null, null);
			request.OnCompleted(r =>
			{
				if (r.status == RemoteRequestStatus.Success)
				{
					player.LogDumpClear(cookie);
					// Rewrites the session and data captured before the request, not the player's
					// state at callback time.
					Write(session, data, false);
				}
				result.IsSuccessful = r.status == RemoteRequestStatus.Success;
				result.IsCompleted = true;
				// Raised for success and failure alike.
				if (OnStatusChanged != null)
				{
					OnStatusChanged(request);
				}
			});
			// With wait false, the result reports success at once, before the upload finishes; the
			// callback later sets IsSuccessful to the real outcome.
			if (!wait)
			{
				result.IsSuccessful = true;
				result.IsCompleted = true;
			}
			return result;
		}

		private void Write(string session, JObject data, bool important)
		{
			var save = new JObject
			{
				{ "session", session },
				{ "time", DateTime.UtcNow },
				{ "important", important },
				{ "data", data },
			};
			// WriteAllText replaces the whole file in one call, with no temporary file or backup.
			File.WriteAllText(PathOf(SaveFile), save.ToJson(), Utilities.UTF8Encoding);
		}

		public void Delete()
		{
			var path = PathOf(SaveFile);
			if (File.Exists(path))
			{
				// Only the save is removed; cache.json is left in place.
				File.Delete(path);
			}
		}

		public PlayerCache LoadCache()
		{
			var cache = new PlayerCache();
			var path = PathOf(CacheFile);
			if (File.Exists(path))
			{
				try
				{
					cache.ReadJson(JValue.FromJson(File.ReadAllText(path, Utilities.UTF8Encoding)));
				}
				catch (Exception e)
				{
					// A corrupt cache is logged, and the PlayerCache is still returned with
					// whatever fields ReadJson set before the failure.
					Debug.LogWarning("Can't read the player cache: " + e.Message);
				}
			}
			return cache;
		}

		public ISaveManagerSaveResult SaveCache(Player player)
		{
			// Unlike Save, the cache is written locally only and reports success synchronously; IO
			// exceptions are not caught here.
			File.WriteAllText(PathOf(CacheFile), player.cache.WriteJson().ToJson(), Utilities.UTF8Encoding);
			return new SaveResult { IsCompleted = true, IsSuccessful = true };
		}
	}
}
