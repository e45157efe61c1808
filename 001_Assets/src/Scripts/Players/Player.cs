/*
 * The player singleton owns identity, level, faction, units and squad presets. It runs the Reset,
 * Write and Read steps of every part, so a whole game can be reset, saved as one JSON object and
 * loaded again. The login coroutines wait on a remote request, load saved or remote data, and
 * yield a PlayerLoginResult. LoginOperation removes that result from the yielded stream and
 * exposes it as Result. Actions go into a text log that is dumped and later cleared by cookie.
 * Setting isOnline also sets Remote's online flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
	public partial class Player : GlobalSingleton<Player>
	{
		/// <summary>
		/// At login, a save with a higher version than this gives UpdateRequired.
		/// </summary>
		public const int DataVersion = 1;

		public const int PresetSlots = 5;

		public const int PresetCount = 9;

		private readonly StringBuilder _log = new StringBuilder();
		private int _logCookie;

		public bool isLoaded { get; private set; }

		private bool _isOnline;

		public bool isOnline
		{
			get { return _isOnline; }
			private set
			{
				_isOnline = value;
				Remote.current.isOnline = value;
			}
		}

		public PlayerCache cache { get; private set; }

		public int userId { get; private set; }

		public int level { get; private set; }

		public CreatureFaction faction { get; private set; }

		public DateTime lastTimeSaveUtc { get; private set; }

		public List<PlayerUnitData> unitsAvailable { get; private set; }

		private string[][] _presets;

		public int currentPreset { get; set; }

		public PlayerDuelSettings duelSettings { get; private set; }

		protected override void DoAwake()
		{
			// Reset leaves the cache alone; only Restart loads it again.
			cache = SaveManager.current.LoadCache();
			Reset();
			isLoaded = true;
		}

		private void Reset()
		{
			isOnline = false;
			userId = 0;
			level = 0;
			faction = CreatureFaction.Unknown;
			lastTimeSaveUtc = DateTime.MinValue;
			unitsAvailable = new List<PlayerUnitData>();
			// Nine presets of five slots each, all empty (null) at first.
			_presets = new string[PresetCount][];
			for (int i = 0; i < PresetCount; i++)
			{
				_presets[i] = new string[PresetSlots];
			}
			currentPreset = 0;
			duelSettings = new PlayerDuelSettings();
			// Battle's runes reset reads level, so level must already be 0 when this line runs.
			ResetBattle(); ResetDuels(); ResetMap(); ResetMeta(); ResetPlatform(); ResetEffects();
		}

		// The saved state of each part of the game, in Player.<Part>.cs: Reset* gives a new game's, Write*/Read* save it.
		partial void ResetBattle(); partial void WriteBattle(JObject data); partial void ReadBattle(JValue json);
		partial void ResetDuels(); partial void WriteDuels(JObject data); partial void ReadDuels(JValue json);
		partial void ResetMap(); partial void WriteMap(JObject data); partial void ReadMap(JValue json);
		partial void ResetMeta(); partial void WriteMeta(JObject data); partial void ReadMeta(JValue json);
		partial void ResetPlatform(); partial void WritePlatform(JObject data); partial void ReadPlatform(JValue json);
		partial void ResetEffects(); partial void WriteEffects(JObject data); partial void ReadEffects(JValue json);

		public PlayerUnitData GetAvaliableUnit(string name)
		{
			return unitsAvailable.Find(u => u.name == name);
		}

		public PlayerUnitData GetPickedUnit(int slot)
		{
			return GetPickedUnit(slot, currentPreset);
		}

		public PlayerUnitData GetPickedUnit(int slot, int preset)
		{
			// A slot past the preset size or an empty slot gives null. A name that is no longer
			// among the available units also gives null.
			var name = slot < PresetSlots ? _presets[preset][slot] : null;
			return name == null ? null : GetAvaliableUnit(name);
		}

		public IEnumerator StartNewGame(CreatureFaction faction)
		{
			Reset();
			this.faction = faction;
			level = 1;
			// the faction's first creature, as many as the hero leads (WorldMap gives the next one at level 2)
			var creatures = CreatureMetadata.FindFilterSortUnlocked(c => c.faction == faction && c.minLevel <= level,
				(a, b) => Utilities.IfZero(a.minLevel - b.minLevel, a.factionOrder - b.factionOrder));
			if (creatures.Count > 0)
			{
				// Gives the leadership base divided by the creature's leadership, and at least 1:
				// a base of 30 and a leadership of 12 give 2.
				AddUnits(creatures[0], Mathf.Max(1, GetAttributeValue(PlayerAttribute.LeadershipBase) / creatures[0].leadership));
				AddUnitToSquad(creatures[0]);
			}
			LogAction("game.new", new JObject { { "faction", faction.ToString() } });
			yield break;
		}

		public IPlayerLoginOperation Login(ISaveManagerLoadResult saveData, RemoteRequest request)
		{
			return new LoginOperation(LoginSaved(saveData, request));
		}

		public IPlayerLoginOperation Login(RemoteRequestAuth request)
		{
			return new LoginOperation(LoginRemote(request));
		}

		private IEnumerator LoginSaved(ISaveManagerLoadResult saveData, RemoteRequest request)
		{
			// Waits for the request first. If it failed, the saved data still loads and the player
			// stays offline.
			while (request.status == RemoteRequestStatus.Working)
			{
				yield return null;
			}

			var data = saveData.Data;
			if (data.Int("version") > DataVersion)
			{
				yield return PlayerLoginResult.UpdateRequired;
				yield break;
			}

			ReadJson(data);
			lastTimeSaveUtc = saveData.SavedUtc;
			// The saved session token is restored whether or not the request succeeded.
			Remote.current.SetRemoteSession(saveData.SessionToken);
			if (request.status == RemoteRequestStatus.Success)
			{
				userId = request.result.Int("userId", userId);
				isOnline = true;
			}
			yield return PlayerLoginResult.Success;
		}

		private IEnumerator LoginRemote(RemoteRequestAuth request)
		{
			while (request.status == RemoteRequestStatus.Working)
			{
				yield return null;
			}

			if (request.status != RemoteRequestStatus.Success)
			{
				// Only the invalid-version error asks for an update; any other failure reports
				// Failed.
				yield return request.error.code == Remote.ErrorInvalidVersion ? PlayerLoginResult.UpdateRequired : PlayerLoginResult.Failed;
				yield break;
			}

			var data = request.result.Object("data");
			// A successful answer without data keeps the current state, because ReadJson and its
			// Reset do not run.
			if (data != null)
			{
				if (data.Int("version") > DataVersion)
				{
					yield return PlayerLoginResult.UpdateRequired;
					yield break;
				}
				ReadJson(data);
			}
			userId = request.result.Int("userId");
			cache.userId = userId.ToString();
			// Fields missing from the answer keep their cached values.
			cache.registerType = (RegisterProviderType)request.result.Int("registerType", (int)cache.registerType);
			cache.remoteToken = request.result.String("token", cache.remoteToken);
			cache.name = request.result.String("name", cache.name);
			SaveManager.current.SaveCache(this);
			isOnline = true;
			yield return PlayerLoginResult.Success;
		}

		public IEnumerator Logout(RemoveMode mode)
		{
			Remote.current.ClearRemoteSession();
			// The session is cleared before the reset. SaveDelete also removes the local save.
			Reset();
			if (mode == RemoveMode.SaveDelete)
			{
				SaveManager.current.Delete();
			}
			yield break;
		}

		public IEnumerator Restart()
		{
			// isLoaded stays false while the player is reset and the cache is reloaded.
			isLoaded = false;
			var logout = Logout(RemoveMode.None);
			while (logout.MoveNext())
			{
				yield return logout.Current;
			}
			cache = SaveManager.current.LoadCache();
			isLoaded = true;
		}

		public void Save(bool wait)
		{
			lastTimeSaveUtc = DateTime.UtcNow;
			SaveManager.current.Save(this, wait);
		}

		public JObject WriteJson()
		{
			var units = new JArray(unitsAvailable.Count);
			foreach (var unit in unitsAvailable)
			{
				units.Add(new JObject { { "name", unit.name }, { "amount", unit.amount } });
			}
			// Every preset and every slot is written, empty slots as null, so the array shape
			// matches the constants.
			var presets = new JArray(PresetCount);
			foreach (var preset in _presets)
			{
				var slots = new JArray(PresetSlots);
				foreach (var name in preset)
				{
					slots.Add(name);
				}
				presets.Add(slots);
			}
			var data = new JObject
			{
				{ "version", DataVersion },
				{ "faction", faction.ToString() },
				{ "level", level },
				{ "units", units },
				{ "presets", presets },
				{ "currentPreset", currentPreset },
			};
			WriteBattle(data); WriteDuels(data); WriteMap(data); WriteMeta(data); WritePlatform(data); WriteEffects(data);
			return data;
		}

		private void ReadJson(JValue json)
		{
			// Starts from a reset game, so anything the JSON lacks takes the reset defaults, and
			// the part readers append to fresh lists.
			Reset();
			faction = (CreatureFaction)Enum.Parse(typeof(CreatureFaction), json.String("faction", CreatureFaction.Unknown.ToString()));
			level = json.Int("level");
			var units = json.Array("units");
			if (units != null)
			{
				foreach (var unit in units)
				{
					unitsAvailable.Add(new PlayerUnitData(unit.String("name"), unit.Int("amount")));
				}
			}
			var presets = json.Array("presets");
			// Extra presets or slots in the data are ignored, and missing ones stay empty.
			for (int i = 0; presets != null && i < presets.Count && i < PresetCount; i++)
			{
				var slots = presets[i].Array();
				for (int j = 0; slots != null && j < slots.Count && j < PresetSlots; j++)
				{
					_presets[i][j] = slots[j] == null ? null : slots[j].String();
				}
			}
			// The preset index is clamped to the range 0 to 8.
			currentPreset = Mathf.Clamp(json.Int("currentPreset"), 0, PresetCount - 1);
			ReadBattle(json); ReadDuels(json); ReadMap(json); ReadMeta(json); ReadPlatform(json); ReadEffects(json);
		}

		public void LogAction(string action, JObject data)
		{
			var entry = new JObject { { "a", action }, { "t", DateTime.UtcNow } };
			if (data != null)
			{
				entry.Add("d", data);
			}
			// One JSON entry per line, holding the action a, the UTC time t and the optional data
			// d.
			_log.Append(entry.ToJson()).Append('\n');
		}

		public string LogDump(out int cookie)
		{
			// Each dump gets a new cookie and records how much of the log it covered.
			cookie = ++_logCookie;
			_dumpedLength = _log.Length;
			return _log.ToString();
		}

		private int _dumpedLength;

		public void LogDumpClear(int cookie)
		{
			// Only the latest dump's cookie clears, and only the part that dump covered. If the
			// dump took 500 characters and 80 were added since, the clear removes 500 and keeps
			// the 80.
			if (cookie != _logCookie)
			{
				return;
			}
			_log.Remove(0, Math.Min(_dumpedLength, _log.Length));
			_dumpedLength = 0;
		}

		private sealed class LoginOperation : IPlayerLoginOperation
		{
			private readonly IEnumerator _routine;

			public LoginOperation(IEnumerator routine)
			{
				_routine = routine;
				Result = PlayerLoginResult.Failed;
			}

			public PlayerLoginResult Result { get; private set; }

			public object Current { get; private set; }

			public bool MoveNext()
			{
				// PlayerLoginResult values are stored in Result and not passed on; every other
				// value is yielded to the caller. If the routine ends without one, Result stays
				// Failed.
				while (_routine.MoveNext())
				{
					if (_routine.Current is PlayerLoginResult)
					{
						Result = (PlayerLoginResult)_routine.Current;
						continue;
					}
					Current = _routine.Current;
					return true;
				}
				return false;
			}

			public void Reset()
			{
			}
		}
	}
}
