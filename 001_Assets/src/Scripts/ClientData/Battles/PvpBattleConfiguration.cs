/*
 * Builds a networked duel from a server message. The constructor reads tuning values, cooldown
 * rules and seeds, reads each player record, may cap army sizes by leadership, picks the arena
 * scene and, when battle logging is on, sends a start record over the connection. The battle scene
 * then calls AwakeBattleScene to hand over the shared random, the log, the script and optional
 * armageddon and turn-time settings. It calls CreateBattlePlayer to attach a local or remote
 * player, whose message filter joins the list that ProcessMessage walks. ReportDisconnect records
 * who went offline and in which round; ShowOfflinePopup and ConfigureBattleResult later read that
 * state to pick a popup and the duel cooldown.
 */
using System;
using RalteNex;
using System.Collections.Generic;
using UnityEngine;
using BravelandOnline.Core;
using UnityEngine.SceneManagement;
using LitJson;

namespace BravelandOnline
{
	public class PvpBattleConfiguration : BattleConfiguration
	{
		public static readonly string[] ChatMessages =
		{
			"Hello",
			"GoodLuck",
			"ThankYou",
			"Destroy",
			"GoodGame",
			"!kinge_emoticon_smile",
			"!kinge_emoticon_cry",
			"!kinge_emoticon_anger",
			"!kinge_emoticon_ok",
			"#custom_message"
		};

		/// <summary>
		/// Defaults to true unless the message overrides it, and is copied into the script's
		/// medalsEnabled in AwakeBattleScene.
		/// </summary>
		protected bool _allowMedals = true;

		/// <summary>
		/// Indexed by team: CreateBattlePlayer maps the Left location to 0 and Right to 1, and
		/// _playerIndex selects the local entry.
		/// </summary>
		protected DuelsEnemy[] _players;

		protected int _playerIndex;
		/// <summary>
		/// Set to 1 when the local index is 0 and to 0 for any other local index, so with a local
		/// index of 1 the enemy is entry 0.
		/// </summary>
		protected int _enemyIndex;

		/// <summary>
		/// Seeded from the message's "random" value and handed to the scene. Its notDecide flag
		/// stays true except while InfernalPoints draws from it in AwakeBattleScene.
		/// </summary>
		BattleRandom _random;

		protected WebSocketConnection _connection;

		/// <summary>
		/// Filled by CreateBattlePlayer with each non-null filter the players return, and tried in
		/// insertion order by ProcessMessage.
		/// </summary>
		protected List<IWebSocketEventFilter> _messageFilters;

		
		/// <summary>
		/// Shared by both battle players; its own generator is seeded with a draw from _random.
		/// </summary>
		protected AILogicState _aiState;

		BattleLog _log;
		string _logId = null;


		/// <summary>
		/// Three states: null means not reported yet, true means a popup is pending, false means it
		/// was shown. ReportDisconnect sets true only from null, so each side's popup appears at
		/// most once.
		/// </summary>
		protected bool? _showLocalDisconnect = null;

		protected bool? _showRemoteDisconnect = null;

		/// <summary>
		/// Holds a value only when the message's "arenaObstacles" is an integer; otherwise it stays
		/// null and null is passed on to the script's arenaRandomSeed.
		/// </summary>
		int? _arenaObstaclesRandom;

		JObject _armageddon = null;
		JObject _turnTime = null;

		/// <summary>
		/// Sends each non-empty entry to the connection as a "log" command on the log queue,
		/// numbered by a counter that starts at 0 and rises by one per entry sent.
		/// </summary>
		class PvpLog : BattleLog
		{
			WebSocketConnection _connection;

			int counter = 0;

			public PvpLog(WebSocketConnection conection)
			{
				_connection = conection;
			}

			public override void Log(JObject item)
			{
				if (item == null || item.Count == 0) return;

				_connection.Send(new JObject(3)
				{
					{"c", "log"},
					{"n", counter++},
					{"d", item }
				}, WebSocketConnection.LogQueue);
			}
		}

		/// <summary>
		/// Order matters here: _random must exist before the AI generator takes its seed from it,
		/// and _players must be read before trimming, the league rating and the start log use them.
		/// </summary>
		public PvpBattleConfiguration(WebSocketConnection connection, JValue message)
		{
			_allowMedals = message.Bool("allowMedals", true);

			startTime = Time.unscaledTime;

			// When "cooldown" is absent, cooldown stays null. The surrender, drop and lose
			// cooldowns below then also fall back to null, while the win cooldowns fall back to 0.
			JValue value = message.Value("cooldown");
			if (value != null)
				cooldown = value.Float();

			escapeRound = message.Int("escapeRound", 3);
			offlineRound = message.Int("offlineRound", 6);

			primaryCheckTimeout = message.Float("primaryCheckTimeout", 5f);
			secondaryCheckTimeout = message.Float("secondaryCheckTimeout", 20f);

			defeatOnDisconnect = message.Bool("defeatOnDisconnect");
			defeatBeforeSeconds = message.FloatOrNull("defeatBeforeSeconds");
			defeatNoGold = message.Bool("defeatNoGold");
			defeatNoGoldBeforeSeconds = message.FloatOrNull("defeatNoGoldBeforeSeconds");
			resetLateCooldown = message.Bool("resetLateCooldown", true);
			// Each field falls back to the general cooldown when its own key is missing. For
			// example, with cooldown 600 and no "surrenderEarlyCooldown", surrenderEarlyCooldown
			// becomes 600, while a missing "winEarlyCooldown" gives 0.
			surrenderEarlyCooldown = (value = message.Value("surrenderEarlyCooldown")) == null ? cooldown : value.Float();
			surrenderLateCooldown = (value = message.Value("surrenderLateCooldown")) == null ? cooldown : value.Float();
			dropEarlyCooldown = (value = message.Value("dropEarlyCooldown")) == null ? cooldown : value.Float();
			dropLateCooldown = (value = message.Value("dropLateCooldown")) == null ? cooldown : value.Float();
			loseEarlyCooldown = (value = message.Value("loseEarlyCooldown")) == null ? cooldown : value.Float();
			loseLateCooldown = (value = message.Value("loseLateCooldown")) == null ? cooldown : value.Float();
			winEarlyCooldown = (value = message.Value("winEarlyCooldown")) == null ? 0f : value.Float();
			winLateCooldown = (value = message.Value("winLateCooldown")) == null ? 0f : value.Float();

			goldFactor = message.Float("goldFactor", 1f);
			xpFactor = message.Float("xpFactor", 1f);
			useWinCountFactor = message.Bool("useWinCountFactor", true);

			reportStateOnCheck = message.Bool("reportStateOnCheck", true);

			var log = message.Bool("logBattle");
			// State logging needs both "logBattle" and "logState"; with logging off, _log, _logId
			// and both generators' log stay null.
			logState = log && message.Bool("logState");

			_log = log ? new PvpLog(connection) : null;
			_logId = log ? message.String("logId") : null;

			_random = new BattleRandom(message.Int("random"));
			_random.logTag = "pvp";
			_random.log = log ? _log : null;

			_armageddon = message.Object("armageddon");
			_turnTime = message.Object("turnTime");

			_aiState = new AILogicState();
			// The AI seed is the first draw from _random, taken before notDecide is set to true.
			var random2 = new BattleRandom(_random.Range(int.MinValue, int.MaxValue));
			random2.logTag = "ai";
			random2.log = log ? _log : null;

			_aiState.random = random2;

			_random.notDecide = true;

			_playerIndex = message.Int("index");
			_enemyIndex = _playerIndex == 0 ? 1 : 0;

			var players = message.Array("players");
			_players = new DuelsEnemy[players.Count];
			for (int i = 0; i < players.Count; i++)
				this._players[i] = DuelsEnemy.Read(players[i], false);

			// isAll ends false if any player has "trimLeadership"; isSingle ends false if any
			// player lacks it. No flagged player means no trimming, all flagged runs
			// TrimLeadershipAll, and a mix runs TrimLeadershipSingle. An empty player list leaves
			// both true, so nothing is trimmed.
			bool isSingle = true;
			bool isAll = true;

			for (int i = 0; i < _players.Length; i++)
			{
				var isTrim = _players[i].extra.Bool("trimLeadership");

				if (isTrim)
				{
					isAll = false;
				}
				else
				{
					isSingle = false;
				}
			}

			if (!isAll)
			{
				if (isSingle == true)
				{
					TrimLeadershipAll();
				}
				else
				{
					TrimLeadershipSingle();
				}
			}

			// Takes the highest player rating, with 0 as the floor, and uses it to choose the
			// league.
			int rating = 0;
			for (int i = 0; i < _players.Length; i++)
			{
				if (_players[i].rating > rating)
					rating = _players[i].rating;
			}

			arenaLeague = Tables.GetPlayerLeague(rating);

			// The named arena is used only when it is non-empty and Unity reports it loadable;
			// otherwise the league's arena is used.
			var arena = message.String("arena");
			if (!string.IsNullOrEmpty(arena) && Application.CanStreamedLevelBeLoaded(arena))
				this.scene = arena;
			else
				this.scene = Tables.Leagues[arenaLeague].Arena;

			var arenaObstacles = message.Value("arenaObstacles");
			if (arenaObstacles != null && arenaObstacles.ValueType == JValueType.Int)
				this._arenaObstaclesRandom = arenaObstacles.Int();

			// The start record keeps slot positions: a player without an army adds null, and a
			// slot with an empty type adds null in its place.
			if (_log != null)
			{
				var armies = new JArray(_players.Length);
				for (int i = 0; i < _players.Length; i++)
				{
					var player = _players[i];
					if (player.army == null)
					{
						armies.Add(null);
						continue;
					}

					var cretList = new JArray(player.army.Length);
					for (int j = 0; j < player.army.Length; j++)
					{
						if (string.IsNullOrEmpty(player.army[j].type))
						{
							cretList.Add(null);
							continue;
						}

						cretList.Add(new JObject(2)
						{
						     {"id", player.army[j].type },
						     {"count", player.army[j].count }
						});
					}

					armies.Add(cretList);
				}

				_log.Log(new JObject(2)
				{
					{"t", "start"},
					{"armies", armies }
				});
			}

			this._messageFilters = new List<IWebSocketEventFilter>();
			this._connection = connection;
		}

		/// <summary>
		/// Fixed category "PvP" for every instance of this class.
		/// </summary>
		public override string category
		{
			get {
				return "PvP";
			}
		}

		/// <summary>
		/// Virtual so subclasses can change the action names "battle.{playerLogId}.start" and
		/// ".end" written in BattleStart and BattleEnd.
		/// </summary>
		public virtual string playerLogId
		{
			get
			{
				return "pvp";
			}
		}

		/// <summary>
		/// Null means the battle applies no duel cooldown; ConfigureBattleResult then resets the
		/// duel timer on a win and restores nothing on a loss.
		/// </summary>
		public float? cooldown
		{
			get;
			private set;
		}

		/// <summary>
		/// Compared with disconnectRound in ShowOfflinePopup: a local disconnect at or after this
		/// round gets the counted lost-connection message.
		/// </summary>
		public int offlineRound
		{
			get;
			private set;
		}

		/// <summary>
		/// Rounds at or after this value count as late when ConfigureBattleResult picks between
		/// early and late cooldowns.
		/// </summary>
		public int escapeRound
		{
			get;
			private set;
		}

		public bool useWinCountFactor
		{
			get;
			private set;
		}

		public float goldFactor
		{
			get;
			protected set;
		}
		public float xpFactor
		{
			get;
			private set;
		}

		public PvpBattleScriptBase script
		{
			get;
			private set;
		}

		public PvpBattleOfflineMode offlineModes
		{
			get;
			private set;
		}

		public bool isDisconnected
		{
			get;
			private set;
		}

		public int? disconnectRound
		{
			get;
			private set;
		}

		public int? remoteDisconnectRound
		{
			get;
			private set;
		}

		/// <summary>
		/// Publicly settable; when true, BattleEnd adds "offline": true to the end log.
		/// </summary>
		public bool battleFinishedOffline
		{
			get;
			set;
		}

		public bool reportStateOnCheck
		{
			get;
			private set;
		}

		public bool logState
		{
			get;
			private set;
		}

		public float primaryCheckTimeout
		{
			get;
			private set;
		}

		public float secondaryCheckTimeout
		{
			get;
			private set;
		}

		public int arenaLeague
		{
			get;
			private set;
		}

		public bool defeatOnDisconnect
		{
			get;
			private set;
		}

		public float? defeatBeforeSeconds
		{
			get;
			private set;
		}

		public bool defeatNoGold
		{
			get;
			private set;
		}

		public float? defeatNoGoldBeforeSeconds
		{
			get;
			private set;
		}

		public float? surrenderEarlyCooldown
		{
			get;
			private set;
		}

		public float? surrenderLateCooldown
		{
			get;
			private set;
		}

		public float? dropEarlyCooldown
		{
			get;
			private set;
		}

		public float? dropLateCooldown
		{
			get;
			private set;
		}

		public float? loseEarlyCooldown
		{
			get;
			private set;
		}

		public float? loseLateCooldown
		{
			get;
			private set;
		}

		public float? winEarlyCooldown
		{
			get;
			private set;
		}

		public float? winLateCooldown
		{
			get;
			private set;
		}

		public bool resetLateCooldown
		{
			get;
			private set;
		}

		public IPlayerProvider enemy
		{
			get
			{
				return _players[_enemyIndex];
			}
		}

		public int enemyId
		{
			get
			{
				return _players[_enemyIndex].id;
			}
		}

		public bool autoSurrender
		{
			get;
			private set;
		}

		public bool autoSurrenderNoGold
		{
			get;
			private set;
		}

		/// <summary>
		/// Set in the constructor and set again in AwakeBattleScene, so ReportDisconnect measures
		/// elapsed time from scene awake.
		/// </summary>
		public float startTime
		{
			get;
			private set;
		}

		/// <summary>
		/// Snapshot filled in BattleStart and BattleEnd and judged by IsManaCheating.
		/// </summary>
		PvpBattleManaCheating _manaCheating = new PvpBattleManaCheating();

		/// <summary>
		/// A message with "clanDuel" set yields the friendly subclass; any other message yields
		/// this class.
		/// </summary>
		public static PvpBattleConfiguration CreateConfiguration(WebSocketConnection connection, JValue message)
		{
			bool isClanDuel = message.Bool("clanDuel");
			if (isClanDuel)
				return new FriendlyPvpBattleConfiguration (connection, message);
			else
				return new PvpBattleConfiguration (connection, message);
		}

		/// <summary>
		/// Returns at most one popup per call. A recorded local surrender suppresses every popup,
		/// even pending ones. A pending local disconnect goes first, and a pending remote one waits
		/// for a later call. disconnectRound has a value here because ReportDisconnect sets it
		/// whenever it sets the local flag. For example, with offlineRound 6 and a drop in round 4,
		/// the non-counted message is shown.
		/// </summary>
		public virtual Popup ShowOfflinePopup()
		{
			if ((offlineModes & PvpBattleOfflineMode.LocalSurrender) != 0)
			{
				return null;
			}
			if (_showLocalDisconnect == true)
			{
				_showLocalDisconnect = false;
				if(autoSurrender)
					return AlertPopup.Create(Localization.GetMessage(autoSurrenderNoGold ? "PvpRemoteBattlePlayer.LostConnectionOfflineNoGold" :"PvpRemoteBattlePlayer.LostConnectionOffline"));
				return AlertPopup.Create(disconnectRound.Value >= offlineRound ? Localization.GetMessage("PvpRemoteBattlePlayer.LostConnection") : Localization.GetMessage("PvpBattleConfiguration.LostConnectionNonCounted"));
			}
			if (_showRemoteDisconnect == true)
			{
				_showRemoteDisconnect = false;
				return AlertPopup.Create(Localization.GetMessage("PvpBattleConfiguration.EnemyLeaveBeatHim"));
			}
			return null;
		}

		/// <summary>
		/// Modes accumulate in offlineModes through bitwise OR, so a battle can carry several at
		/// once. Only the first report on each side records the round and arms the popup.
		/// </summary>
		public void ReportDisconnect(PvpBattleOfflineMode mode)
		{
			if (mode == PvpBattleOfflineMode.LocalDisconnect || mode == PvpBattleOfflineMode.LocalSurrender)
			{
				if (mode == PvpBattleOfflineMode.LocalDisconnect)
				{
					if (_showLocalDisconnect == null) {
						_showLocalDisconnect = true;
					}
				}
				if (defeatOnDisconnect && mode == PvpBattleOfflineMode.LocalDisconnect)
				{
					// Recomputed on each local disconnect report. With defeatBeforeSeconds 30, a
					// drop 20 seconds after start sets autoSurrender, and one 40 seconds after
					// does not; a null limit always allows it.
					autoSurrender = defeatBeforeSeconds == null || Time.unscaledTime - startTime <= defeatBeforeSeconds.Value;
					if (autoSurrender)
					{
						// Gold is withheld only when defeatNoGold is on and the drop falls within
						// defeatNoGoldBeforeSeconds, or when that limit is null.
						autoSurrenderNoGold = defeatNoGold && (defeatNoGoldBeforeSeconds == null || Time.unscaledTime - startTime <= defeatNoGoldBeforeSeconds.Value);
					}
				}
				if (!disconnectRound.HasValue)
					disconnectRound = BattleScene.current.currentRound;
				isDisconnected = true;
			}

			if (mode == PvpBattleOfflineMode.RemoteDisconnect || mode == PvpBattleOfflineMode.RemoteSurrender)
			{
				if (_showRemoteDisconnect == null) {
					_showRemoteDisconnect = true;
				}
				if (!remoteDisconnectRound.HasValue)
					remoteDisconnectRound = BattleScene.current.currentRound;
			}

			offlineModes |= mode;
		}

		/// <summary>
		/// Finds the smallest average leadership among players without the trim flag, then caps
		/// every flagged player's creatures to fit it. The average counts army slots, not creature
		/// numbers: each slot with known metadata adds the player's attribute for its profession's
		/// leadership attribute, and the total is divided by the slot count using integer division.
		/// </summary>
		void TrimLeadershipSingle()
		{
			int minimumLeadership = int.MaxValue;
			for (int i = 0; i < _players.Length; i++)
			{
				var _player = _players[i];

				if (_player.army == null)
					continue;

				if (_player.extra.Bool("trimLeadership") == true)
					continue;

				// Sized by the leadership attribute list and indexed by profession, so each
				// profession value must fall inside that list.
				var _laidersArray = new int[CreatureMetadata.LeadershipAttributes.Length];
				int _totalCreaturesCount = 0;

				for (int j = 0; j < _player.army.Length; j++)
				{
					var meta = CreatureMetadata.Find(_player.army[j].type);
					if (!meta)
						continue;
					
					_laidersArray[(int)meta.profession]++;

					_totalCreaturesCount++;
				}

				if (_totalCreaturesCount == 0)
					continue;

				var ourAttributes = new int[Tables.PlayerAttributes.Length];
				Player.CalculateAttributesValues(_player, ourAttributes);

				var laidersLimit = 0;

				for (int j = 0; j < _laidersArray.Length; j++)
				{
					var ownerAttr = CreatureMetadata.LeadershipAttributes[j];
					int val = Array.IndexOf(Tables.PlayerAttributes, ownerAttr);

					if (val < 0)
						continue;
					
					laidersLimit += ourAttributes[val] * _laidersArray[j];
				}

				// Example: two slots with attribute 300 and one with 150 give (600 + 150) / 3 =
				// 250.
				laidersLimit /= _totalCreaturesCount;
				
				minimumLeadership = Math.Min(minimumLeadership, laidersLimit);
			}

			// Reached when no unflagged player has an army with a known creature; the armies are
			// then left untouched.
			if (minimumLeadership == int.MaxValue)
				return;

			for (int i = 0; i < _players.Length; i++)
			{
				var playerToTrim = _players[i];

				if (playerToTrim.extra.Bool("trimLeadership") == false || playerToTrim.army == null)
					continue;
				
				for (int j = 0; j < playerToTrim.army.Length; j++)
				{
					var meta = CreatureMetadata.Find(playerToTrim.army[j].type);

					if (!meta)
						continue;

					// The cap is the minimum divided by the creature's leadership, but never below
					// 1. With a minimum of 250, leadership 20 caps a count of 30 to 12 and leaves
					// 5 as it is, and leadership 400 allows 1.
					playerToTrim.army[j].count = Mathf.Min(playerToTrim.army[j].count, Mathf.Max(1, minimumLeadership / meta.leadership));
				}
			}
		}

		/// <summary>
		/// Takes the per-attribute minimum over all players' attributes, then caps each creature of
		/// every army at that attribute divided by its leadership, with at least 1.
		/// </summary>
		void TrimLeadershipAllOld()
		{
			var ourAttributes = new int[Tables.PlayerAttributes.Length];
			Player.CalculateAttributesValues(_players[0], ourAttributes);

			var enemyAttributes = new int[Tables.PlayerAttributes.Length];
			for (int i = 1; i < _players.Length; i++)
			{
				Player.CalculateAttributesValues(_players[i], enemyAttributes);
				for (int j = 0; j < ourAttributes.Length; j++)
					ourAttributes[j] = Mathf.Min(ourAttributes[j], enemyAttributes[j]);
			}

			for (int i = 0; i < _players.Length; i++)
			{
				var _player = _players[i];
				if (_player.army == null)
					continue;

				for (int j = 0; j < _player.army.Length; j++)
				{
					var meta = CreatureMetadata.Find(_player.army[j].type);
					if (!meta)
						continue;

					var ownerAttr = CreatureMetadata.LeadershipAttributes[(int)meta.profession];
					int val = Array.IndexOf(Tables.PlayerAttributes, ownerAttr);
					if (val < 0)
						continue;

					_player.army[j].count = Mathf.Min(_player.army[j].count, Mathf.Max(1, ourAttributes[val] / meta.leadership));
				}
			}
		}

		/// <summary>
		/// Same slot-averaged leadership as TrimLeadershipSingle, but every player with an army
		/// sets the minimum and every army is capped by it. The two work arrays are reused and
		/// cleared for each player.
		/// </summary>
		private void TrimLeadershipAll()
		{
			int minimumLeadership = int.MaxValue;

			var laidersArray = new int[CreatureMetadata.LeadershipAttributes.Length];
			var playerLeadershipArray = new int[Tables.PlayerAttributes.Length];

			for (int i = 0; i < _players.Length; i++)
			{
				var player = _players[i];

				if (player.army == null)
					continue;

				Array.Clear (laidersArray, 0, laidersArray.Length);
				int totalCreaturesCount = 0;
				 
				for (int j = 0; j < player.army.Length; j++)
				{
					var meta = CreatureMetadata.Find(player.army[j].type);
					if (!meta)
						continue;

					laidersArray[(int)meta.profession]++;

					totalCreaturesCount++;
				}

				if (totalCreaturesCount == 0)
					continue;

				Array.Clear(playerLeadershipArray, 0, playerLeadershipArray.Length);
				Player.CalculateAttributesValues(player, playerLeadershipArray);

				var laidersLimit = 0;

				for (int j = 0; j < laidersArray.Length; j++)
				{
					var ownerAttr = CreatureMetadata.LeadershipAttributes[j];
					int val = Array.IndexOf(Tables.PlayerAttributes, ownerAttr);

					if (val < 0)
						continue;

					laidersLimit += playerLeadershipArray[val] * laidersArray[j];
				}

				laidersLimit /= totalCreaturesCount;

				minimumLeadership = Math.Min(minimumLeadership, laidersLimit);
			}

			if (minimumLeadership == int.MaxValue)
				return;

			for (int i = 0; i < _players.Length; i++)
			{
				var player = _players[i];

				if (player.army == null)
					continue;

				for (int j = 0; j < player.army.Length; j++)
				{
					var meta = CreatureMetadata.Find(player.army[j].type);
					if (!meta)
						continue;

					player.army[j].count = Mathf.Min(player.army[j].count, Mathf.Max(1, minimumLeadership / meta.leadership));
				}
			}
		}

		/// <summary>
		/// Disposes the connection this configuration was given, when there is one.
		/// </summary>
		public override void Dispose()
		{
			if (_connection != null)
				_connection.Dispose();
		}

		public override string FillAutoBattleLog(JObject log)
		{
			return null;
		}

		/// <summary>
		/// The player record is passed by ref, so GetSlot reads the array element in place.
		/// </summary>
		public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
		{
			return GetSlot(ref _players[_playerIndex], index, out slot);
		}

		public override bool GetEnemySlot(int index, out BattleSlotConfiguration slot)
		{
			return GetSlot(ref _players[_enemyIndex], index, out slot);
		}

		/// <summary>
		/// Runs when the scene wakes. It hands over the shared random and log, then creates and
		/// fills the battle script before the UI, infernal points, armageddon hook and timer
		/// overrides are set up.
		/// </summary>
		public override void AwakeBattleScene(BattleScene scene)
		{
			scene.random = this._random;
			scene.log = _log;

			this.script = CreateBattleScript(scene);
			this.script.medalsEnabled = _allowMedals;
			this.script.configuration = this;
			this.script.connection = _connection;
			this.script.goldFactor = this.goldFactor;
			this.script.xpFactor = this.xpFactor;
			this.script.useWinCountFactor = useWinCountFactor;
			this.script.arenaRandomSeed = _arenaObstaclesRandom;

			if (_players != null)
				ConfigurateEnemyIcon (_enemyIndex, scene);

			// notDecide is switched off only for EnsureSet and switched back on right after.
			var points = scene.GetComponent<InfernalPoints>();
			if (points && this._random != null)
			{
				this._random.notDecide = false;
				points.EnsureSet(this._random);
				this._random.notDecide = true;
			}

			if(_armageddon != null)
				scene.loadScripts += LoadArmageddon;

			// Each timer field is overridden only when its key exists, because the current value
			// is passed as the default.
			if (this._turnTime != null)
			{
				var battleSceneTimer = scene.battleSceneTimer;

				battleSceneTimer.turnTime.Initial = this._turnTime.Int("initial", battleSceneTimer.turnTime.Initial);
				battleSceneTimer.turnTime.EarlyMin = this._turnTime.Int("earlyMin", battleSceneTimer.turnTime.EarlyMin);
				battleSceneTimer.turnTime.EarlyMax = this._turnTime.Int("earlyMax", battleSceneTimer.turnTime.EarlyMax);
				battleSceneTimer.turnTime.EarlyIncrement = this._turnTime.Int("earlyIncrement", battleSceneTimer.turnTime.EarlyIncrement);
				battleSceneTimer.turnTime.LateMin = this._turnTime.Int("lateMin", battleSceneTimer.turnTime.LateMin);
				battleSceneTimer.turnTime.LateMax = this._turnTime.Int("lateMax", battleSceneTimer.turnTime.LateMax);
				battleSceneTimer.turnTime.LateIncrement = this._turnTime.Int("lateIncrement", battleSceneTimer.turnTime.LateIncrement);
				battleSceneTimer.turnTime.LateRound = this._turnTime.Int("lateRound", battleSceneTimer.turnTime.LateRound);
				battleSceneTimer.turnTime.ArmageddonMin = this._turnTime.Int("armageddonMin", battleSceneTimer.turnTime.ArmageddonMin);
				battleSceneTimer.turnTime.ArmageddonMax = this._turnTime.Int("armageddonMax", battleSceneTimer.turnTime.ArmageddonMax);
				battleSceneTimer.turnTime.ArmageddonIncrement = this._turnTime.Int("armageddonIncrement", battleSceneTimer.turnTime.ArmageddonIncrement);
			}

			scene.isRaidbossBattle = false;

			// Restarts the clock that ReportDisconnect's early-defeat windows measure against.
			startTime = Time.unscaledTime;
		}

		/// <summary>
		/// The local function captures index, so the hero button opens the profile of that player
		/// record.
		/// </summary>
		protected void ConfigurateEnemyIcon(int index, BattleScene scene)
		{
			scene.ui.duelController.opacity = 1f;
			scene.ui.duelOnlineStatus.Play("lamp_on");
			scene.ui.duelEnemyName.text = _players[index].name;

			Utilities.ScaleTextWidth(scene.ui.duelEnemyName, 190);

			scene.ui.duelEnemyRating.text = _players[index].rating.ToString();
			scene.ui.duelEnemyTextMana.text = _players[index].runes.ToString();

			scene.ui.heroEnemyButton.IsEnabled = true;
			scene.ui.heroEnemyButton.Tap = Button_ShowProfile;

			void Button_ShowProfile(PPButtonBase button)
			{
				HeroProfilePopup.Create(_players[index]);
			}
		}

		/// <summary>
		/// Runs through scene.loadScripts only when the message had an "armageddon" object. The
		/// script's level is the lowest player level, or 0 with no players, and each round setting
		/// replaces the prefab's value only when its key is present.
		/// </summary>
		void LoadArmageddon(BattleScene scene, List<BattleSceneScriptBase> scripts)
		{
			var armaggedonScript = UnityEngine.Object.Instantiate(Resources.Load<ArmageddonBattleScript>("Prefabs/Armageddon"), scene.transform);
			armaggedonScript.gameObject.name = "Armageddon";

			int? refLevel = null;
			for (int i = 0; i < _players.Length; i++)
			{
				if (refLevel == null || (_players[i].level < refLevel.Value))
					refLevel = _players[i].level;
			}
			armaggedonScript.level = refLevel == null ? 0 : refLevel.Value;

			JValue temp;
			if (_armageddon.TryGetValue("roundsBeforeCheck", out temp))
				armaggedonScript.roundsBeforeCheck = temp.Int();
			if (_armageddon.TryGetValue("roundsWithoutDecrease", out temp))
				armaggedonScript.roundsWithoutDecrease = temp.Int();
			if (_armageddon.TryGetValue("roundsBeforeForced", out temp))
				armaggedonScript.roundsBeforeForced = temp.Int();
			if (_armageddon.TryGetValue("period", out temp))
				armaggedonScript.period = temp.Int();
			if (_armageddon.TryGetValue("levelIncrement", out temp))
				armaggedonScript.levelIncrement = temp.Int();
			if (_armageddon.TryGetValue("levelIncrementRounds", out temp))
				armaggedonScript.levelIncrementRounds = temp.Int();

			scripts.Add(armaggedonScript);
		}

		/// <summary>
		/// Left is team 0 and Right is team 1; any other location gets no player. The team matching
		/// _playerIndex gets a local player and the other gets a remote player that also configures
		/// the duel UI. Non-null filters are added in creation order, which fixes their order in
		/// ProcessMessage.
		/// </summary>
		public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
		{
			if (location != PlayerLocation.Left && location != PlayerLocation.Right)
				return null;

			var teamIndex = location == PlayerLocation.Left ? 0 : 1;

			bool isPlayer = teamIndex == this._playerIndex;
			if (isPlayer)
			{
				var p = host.AddComponent<PvpLocalBattlePlayer>();
				p.side = PlayerSide.Player;
				var filter = p.Setup(this, teamIndex, _players[teamIndex], _connection, _aiState);
				if (filter != null)
					_messageFilters.Add(filter);
				return p;
			}
			else
			{
				var p = host.AddComponent<PvpRemoteBattlePlayer>();
				p.side = PlayerSide.Enemy;
				var filter = p.Setup(this, teamIndex, _players[teamIndex], _players[teamIndex].id, _connection, _aiState);
				if (filter != null)
					_messageFilters.Add(filter);

				BattleScene.current.ui.ConfigureDuelUI(location);

				return p;
			}
		}

		public override void ConfigureBattleResult(BattleScene scene)
		{
			// Gold factor is 0 when the battle was cancelled and the disconnect withheld gold;
			// otherwise it is the script's factor, or 1 without a script.
			ConfigureBattleResultBase(scene, BattleResult.winMode == BattleWinMode.CancelBattle && autoSurrenderNoGold ? 0f : script ? script.goldFactor : 1f, script ? script.xpFactor : 1f);
			if (!script || script.useWinCountFactor)
				Player.current.duelSettings.ConfigurationBattleResult();

			float? value = null;
			if (BattleResult.win)
			{
				if (!cooldown.HasValue)
				{
					Player.current.chestDuels.ResetTimeDuel();
				}
				else
				{
					// Example: with escapeRound 3, a win in round 3 uses winLateCooldown and a win
					// in round 2 uses winEarlyCooldown.
					value = scene.currentRound >= escapeRound ? winLateCooldown : winEarlyCooldown;
				}
			}
			else
			{
				// A normal loss uses the lose cooldowns, a surrender the surrender ones, and any
				// other win mode the drop ones.
				if (BattleResult.winMode == BattleWinMode.Normal)
					value = scene.currentRound >= escapeRound ? loseLateCooldown : loseEarlyCooldown;
				else if (BattleResult.winMode == BattleWinMode.Surrender)
					value = scene.currentRound >= escapeRound ? surrenderLateCooldown : surrenderEarlyCooldown;
				else
					value = scene.currentRound >= escapeRound ? dropLateCooldown : dropEarlyCooldown;
			}

			// Restored only when both the general cooldown and the chosen value exist, so a
			// missing per-case value with a general cooldown changes nothing.
			if (this.cooldown.HasValue && value.HasValue)
				Player.current.chestDuels.RestoreCooldownDuel(this.cooldown, value);
		}

		/// <summary>
		/// Logs the opponent and both armies, and records starting mana and diamonds for the later
		/// mismatch check.
		/// </summary>
		public override void BattleStart(BattleScene scene)
		{
			var log = new JObject(5)
			{
				{ "enemy", _players[_enemyIndex].id },
				{ "enemyArmy", GetArmyLog(_enemyIndex) },
				{ "army", GetArmyLog(_playerIndex) },
			};
			if (!string.IsNullOrEmpty(_logId))
				log["logId"] = _logId;
			
			log["mana"] = _players[_playerIndex].runes;
			log["diamonds"] = Player.current.diamonds;
			
			_manaCheating.manaStart = _players[_playerIndex].runes;
			_manaCheating.diamondsStart = Player.current.diamonds;
			_manaCheating.cheatRefill = false;

			Player.current.LogAction($"battle.{playerLogId}.start", log);
		}

		public override void BattleEnd(BattleScene scene, bool win)
		{
			if (!scene.isRaidbossBattle)
				DuelBattleConfiguration.onReportDuelFinish.Fire(scene, win);

			var log = new JObject(11)
			{
				{ "enemy", _players[_enemyIndex].id },
			};

			if (script && script.medalsEnabled && script.medalsReported != 0)
				log["medals"] = script.medalsReported;

			if (battleFinishedOffline)
				log["offline"] = true;

			FillBattleEndLog(scene, log);

			if (!string.IsNullOrEmpty(_logId))
				log["logId"] = _logId;

			log["kills"] = script ? script.kills : 0;

			log["consumedMana"] = BattleScene.current.userPlayer.consumedRunes;
			log["diamondsBalance"] = Player.current.diamonds;

			_manaCheating.consumedMana = scene.userPlayer.consumedRunes;
			_manaCheating.diamondsEnd = Player.current.diamonds;
			// One free mana is assumed per round played before the current one: ending in round 5
			// gives 4.
			_manaCheating.freeMana = scene.currentRound - 1;
			_manaCheating.refillDiamonds = scene.userPlayer.refillDiamonds;
			_manaCheating.refillMana = scene.userPlayer.refillMana;

			Player.current.LogAction($"battle.{playerLogId}.end", log);
			var cheating = IsManaCheating();
			Player.current.isCheatMana = cheating;
			if (cheating)
			{
				var logg = new JObject(6)
				{
					{"manaStart", _manaCheating.manaStart},
					{"consumedMana", _manaCheating.consumedMana},
					{"freeMana", _manaCheating.freeMana},
					{"diamondsStart", _manaCheating.diamondsStart},
					{"diamondsEnd", _manaCheating.diamondsEnd},
					{"cheatRefill", _manaCheating.cheatRefill}
				};
				Player.current.LogAction($"cheat.mana", logg);
			}
		}

		/// <summary>
		/// Flags a mismatch in two stages. First, the refill at position i (from 0) must cost mana
		/// × (i + 1) diamonds, so 10-mana refills must cost 10, 20 and 30; a refill costing
		/// anything else sets cheatRefill. Second, the drop in diamonds must equal the total spent
		/// on refills, and consumed mana may not exceed starting mana plus refilled mana plus free
		/// mana. For example, 50 start, 20 refilled and 4 free allow up to 74.
		/// </summary>
		bool IsManaCheating()
		{
			int diff = 0;
			int allowedDiff = 0;
			for (int i = 0; i < _manaCheating.refillDiamonds.Count; i++)
			{
				var diamonds = _manaCheating.refillDiamonds[i];
				var mana = _manaCheating.refillMana[i];
				diff += diamonds;
				allowedDiff += mana;
				if (diamonds != mana * (i + 1))
				{
					_manaCheating.cheatRefill = true;
					return true;
				}
			}

			if (_manaCheating.diamondsStart - _manaCheating.diamondsEnd != diff ||
			    _manaCheating.consumedMana > _manaCheating.manaStart + allowedDiff + _manaCheating.freeMana)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Counts typed slots first to size the array, then adds only those slots, so empty slots
		/// are dropped here rather than logged as null; a missing army gives an empty array.
		/// </summary>
		JArray GetArmyLog(int index)
		{
			var army = _players[index].army;
			if (army == null)
				return new JArray(0);

			int cretCount = 0;
			for (int j = 0; j < army.Length; j++)
			{
				if (string.IsNullOrEmpty(army[j].type))
					continue;
				cretCount++;
			}

			var cretList = new JArray(cretCount);
			for (int j = 0; j < army.Length; j++)
			{
				if (string.IsNullOrEmpty(army[j].type))
					continue;
				
				cretList.Add(new JObject(2)
				{
				     {"id", army[j].type },
				     {"count", army[j].count }
				});
			}

			return cretList;
		}

		/// <summary>
		/// Subclasses override this to attach a different script; the base adds PvpBattleScript to
		/// the scene object.
		/// </summary>
		protected virtual PvpBattleScriptBase CreateBattleScript(BattleScene scene)
		{
			return scene.gameObject.AddComponent<PvpBattleScript>();
		}

		/// <summary>
		/// Stops at the first filter that returns true. The event is passed by ref, so an earlier
		/// filter can change what later filters see.
		/// </summary>
		public void ProcessMessage(ref WebSocketEvent e)
		{
			for (int i = 0; i < _messageFilters.Count; i++)
			{
				if (_messageFilters[i].Filter(ref e, this._connection))
					break;
			}
		}

		/// <summary>
		/// Sent as a "stats" command on the log queue without the counter that PvpLog adds.
		/// </summary>
		public void ReportStats(int currentKills, int consumedMana, int spendDiamonds, int currentRound, int boughtMana, float enemyLossFactor)
		{
			var stats = new JObject(6)
			{
				{ "currentKills", currentKills },
				{ "consumedMana", consumedMana },
				{ "spendDiamonds", spendDiamonds },
				{ "currentRound", currentRound },
				{ "boughtMana", boughtMana },
				{ "enemyLossFactor", enemyLossFactor }
			};

			this._connection.Send(new JObject(3)
			{
				{ "c", "stats" },
				{ "d", stats }
			}, WebSocketConnection.LogQueue);
		}

		/// <summary>
		/// Gives a default slot and false when the army is missing, the index is past its end, the
		/// creature type is unknown, or the count is zero or less; otherwise it fills the creature
		/// and count and returns true.
		/// </summary>
		protected bool GetSlot(ref DuelsEnemy enemy, int index, out BattleSlotConfiguration slot)
		{
			var army = enemy.army;

			if (army == null || index >= army.Length)
			{
				slot = new BattleSlotConfiguration();
				return false;
			}

			var meta = CreatureMetadata.Find(army[index].type);
			if (!meta || army[index].count <= 0)
			{
				slot = new BattleSlotConfiguration();
				return false;
			}
			slot = new BattleSlotConfiguration
			{
				creature = meta,
				count = army[index].count
			};

			return true;
		}
	}
}
