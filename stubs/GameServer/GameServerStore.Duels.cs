// Stand-in for the game server: duels and the raid boss. The actions getDuelStatus, matchDuel, endDuel, getLadder and
// getRaidbossBattle, and the duel socket /duel/{match}: it pairs the two players that matchDuel matched, sends each the
// battle's start once both joined (their first message, {"c":"join"}), relays each one's messages to the other, keeps
// the battle log and stats, and settles the rating when both report the end ("check"); a side that surrenders reports
// its end by endDuel instead, and a duel surrendered before round 6 (the client's offlineRound) is not rated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

public sealed partial class GameServerStore
{
	public const int StartRating = 1000;
	public const int RatingFactor = 32;
	public const int OfflineRound = 6;
	public static readonly TimeSpan RaidbossCooldown = TimeSpan.FromHours(4);

	private static readonly string[] RaidbossBosses = { "Ghost" };
	private static readonly string[] RaidbossGuards = { "Skeleton", "SkeletonArcher", "Skeleton", "SkeletonArcher", "Peasant", "Archer" };

	public sealed class DuelRecord
	{
		public int Rating = StartRating, Wins, Losses, Kills;
		public DateTime RaidbossAvailable;
		public string[] RaidbossArmy;
	}

	public sealed class DuelSide
	{
		public GameServerPlayer Player;
		public JsonObject Army;
		public WebSocket Socket;
		public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
		public JsonObject Stats;
		public bool? Win;
		public int? SurrenderRound;
		public int Rating;
		public bool Joined, Left, Settled;
	}

	public sealed class DuelMatch
	{
		public int Id, Seed;
		public bool Raidboss;
		public string ClanDuelId;
		public string[] BossArmy;
		public readonly DuelSide[] Sides = new DuelSide[2];
		public bool Started;
		public readonly List<string> Log = new List<string>();
	}

	public readonly Dictionary<int, DuelRecord> DuelRecords = new Dictionary<int, DuelRecord>();
	public readonly List<DuelMatch> DuelMatches = new List<DuelMatch>();
	private readonly Random _duelRandom = new Random();

	private DuelRecord RecordOf(GameServerPlayer player)
	{
		if (!DuelRecords.TryGetValue(player.UserId, out var record))
			DuelRecords[player.UserId] = record = new DuelRecord();
		return record;
	}

	partial void HandleDuels(string action, GameServerSettings settings, IDictionary<string, string> form, IDictionary<string, byte[]> files, ref JsonObject answer)
	{
		switch (action)
		{
			case "getDuelStatus":
			case "matchDuel":
			case "endDuel":
			case "getLadder":
			case "getRaidbossBattle":
				var player = BySession(form);
				answer = player == null ? Error("not_authenticated") : Duels(action, player, form);
				break;
		}
	}

	private JsonObject Duels(string action, GameServerPlayer player, IDictionary<string, string> form)
	{
		var record = RecordOf(player);
		switch (action)
		{
			case "getDuelStatus":
				return new JsonObject
				{
					["rating"] = record.Rating, ["wins"] = record.Wins, ["losses"] = record.Losses, ["kills"] = record.Kills,
					["place"] = 1 + DuelRecords.Values.Count(r => r.Rating > record.Rating),
				};
			case "getLadder":
				var ladder = new JsonArray();
				foreach (var p in Players.OrderByDescending(p => RecordOf(p).Rating).ThenBy(p => p.UserId).Take(100))
					ladder.Add(new JsonObject { ["id"] = p.UserId, ["name"] = NameOf(p), ["rating"] = RecordOf(p).Rating });
				return new JsonObject { ["ladder"] = ladder };
			case "matchDuel":
				return MatchDuel(player, form);
			case "endDuel":
				if (!int.TryParse(Field(form, "enemy"), out var enemyId))
					return Error("invalid_input");
				int.TryParse(Field(form, "kills"), out var kills);
				var enemy = Players.Find(p => p.UserId == enemyId);
				var enemySide = DuelMatches.LastOrDefault(m => m.Sides.Any(s => s?.Player == player))?.Sides.FirstOrDefault(s => s?.Player == enemy);
				var delta = form.ContainsKey("noRating") ? 0 : RatingDelta(record.Rating, enemySide?.Rating ?? (enemy == null ? StartRating : RecordOf(enemy).Rating), form.ContainsKey("win"));
				Settle(record, delta, form.ContainsKey("win"), kills);
				return new JsonObject { ["ratingDelta"] = delta, ["prestigeDelta"] = kills, ["rating"] = record.Rating };
			default: // getRaidbossBattle
				return RaidbossBattle(player, record, form.ContainsKey("connected"));
		}
	}

	private static string NameOf(GameServerPlayer player) => string.IsNullOrEmpty(player.Name) ? "Player " + player.UserId : player.Name;

	/// <summary>Elo: the winner takes from the loser in proportion to how unlikely the win was.</summary>
	private static int RatingDelta(int rating, int enemyRating, bool win)
	{
		var expected = 1.0 / (1.0 + Math.Pow(10.0, (enemyRating - rating) / 400.0));
		return (int)Math.Round(RatingFactor * ((win ? 1.0 : 0.0) - expected));
	}

	private static void Settle(DuelRecord record, int delta, bool win, int kills)
	{
		record.Rating = Math.Max(0, record.Rating + delta);
		record.Kills += Math.Max(0, kills);
		if (win)
			record.Wins++;
		else
			record.Losses++;
	}

	private JsonObject RaidbossBattle(GameServerPlayer player, DuelRecord record, bool connected)
	{
		var now = DateTime.UtcNow;
		record.RaidbossArmy ??= NewRaidbossArmy();
		var data = new JsonObject { ["army"] = new JsonArray(record.RaidbossArmy.Select(n => (JsonNode)n).ToArray()) };
		var open = DuelMatches.Find(m => m.Raidboss && !m.Started && m.Sides.Any(s => s != null && s.Player == player));
		if (record.RaidbossAvailable > now && open == null)
		{
			var extra = new JsonObject
			{
				["currentTime"] = now.ToString("o"), ["availableTime"] = record.RaidbossAvailable.ToString("o"),
				["data"] = new JsonObject { ["army"] = data["army"].DeepClone(), ["goldFactor"] = 2.5 },
			};
			return Error(connected ? "cant_connect" : "cant_create", extra);
		}
		return new JsonObject { ["data"] = data, ["goldFactor"] = 2.5 };
	}

	/// <summary>A boss and six guards, drawn at random.</summary>
	private string[] NewRaidbossArmy()
	{
		var random = new Random(_duelRandom.Next());
		return new[] { RaidbossBosses[random.Next(RaidbossBosses.Length)] }
			.Concat(Enumerable.Range(0, 6).Select(i => RaidbossGuards[random.Next(RaidbossGuards.Length)])).ToArray();
	}

	/// <summary>Frees the raid boss at once (the cooldown bought with diamonds).</summary>
	public void ResetRaidbossCooldown(GameServerPlayer player) => RecordOf(player).RaidbossAvailable = DateTime.MinValue;

	private JsonObject MatchDuel(GameServerPlayer player, IDictionary<string, string> form)
	{
		var armyField = Field(form, "army");
		var army = ParseObject(GameServerCrypto.DecryptBase64(GameServerCrypto.K(player.Session), armyField)) ?? ParseObject(armyField);
		if (army == null || army["army"] is not JsonArray)
			return Error("invalid_input");
		var raidboss = form.ContainsKey("isRaidbossDuel");
		var clanDuelId = Field(form, "clanDuelId");
		// A match nobody joined is dropped when its player matches again or leaves it.
		DuelMatches.RemoveAll(m => !m.Started && m.Sides[1] == null && (m.Sides[0].Player == player || m.Sides[0].Left));
		var match = DuelMatches.Find(m => !m.Started && m.Sides[1] == null && m.Raidboss == raidboss && m.ClanDuelId == clanDuelId);

		// A raid boss battle is fought against the army of the one who opened it; the boss waits out its cooldown for both.
		string[] bossArmy = null;
		if (raidboss)
		{
			var record = RecordOf(player);
			bossArmy = match?.BossArmy ?? Field(form, "raidbossArmy")?.Split(',', StringSplitOptions.RemoveEmptyEntries) ?? record.RaidbossArmy ?? NewRaidbossArmy();
			record.RaidbossAvailable = DateTime.UtcNow + RaidbossCooldown;
			record.RaidbossArmy = null;
		}

		var side = new DuelSide { Player = player, Army = army, Rating = RecordOf(player).Rating };
		if (match == null)
		{
			match = new DuelMatch { Id = DuelMatches.Count == 0 ? 1 : DuelMatches.Max(m => m.Id) + 1, Seed = _duelRandom.Next(), Raidboss = raidboss, ClanDuelId = clanDuelId, BossArmy = bossArmy };
			match.Sides[0] = side;
			DuelMatches.Add(match);
		}
		else
			match.Sides[1] = side;
		return new JsonObject { ["match"] = match.Id, ["url"] = "/duel/" + match.Id };
	}

	private JsonObject PlayerEntry(DuelSide side)
	{
		return new JsonObject
		{
			["id"] = side.Player.UserId,
			["name"] = NameOf(side.Player),
			["rating"] = RecordOf(side.Player).Rating,
			["runes"] = side.Army["runes"]?.DeepClone() ?? 0,
			["spells"] = side.Army["spells"]?.DeepClone() ?? new JsonArray(),
			["level"] = side.Army["level"]?.DeepClone() ?? 1,
			["faction"] = side.Player.Faction,
			["army"] = side.Army["army"].DeepClone(),
			["extra"] = side.Army["extra"]?.DeepClone() ?? new JsonObject(),
		};
	}

	/// <summary>The start of the battle for one side: both players (and the boss), which is this one, the seed.</summary>
	private JsonObject StartMessage(DuelMatch match, int index, GameServerSettings settings)
	{
		var players = new JsonArray(PlayerEntry(match.Sides[0]), PlayerEntry(match.Sides[1]));
		var message = new JsonObject
		{
			["c"] = "start", ["index"] = index, ["random"] = match.Seed, ["arenaObstacles"] = match.Seed / 2,
			["logBattle"] = true, ["logId"] = "duel-" + match.Id, ["cooldown"] = 300, ["clanDuel"] = match.ClanDuelId != null,
			["defeatOnDisconnect"] = settings.DefeatOnDisconnect, ["defeatBeforeSeconds"] = settings.DefeatBeforeSeconds,
			["defeatNoGold"] = settings.DefeatNoGold, ["defeatNoGoldBeforeSeconds"] = settings.DefeatNoGoldBeforeSeconds,
		};
		if (settings.Armageddon)
			message["armageddon"] = JsonSerializer.SerializeToNode(settings.ArmageddonRules);
		if (match.Raidboss)
		{
			var level = match.Sides.Max(s => s.Army["level"] is JsonValue l && l.TryGetValue(out int v) ? v : 1);
			var boss = new JsonArray(match.BossArmy.Select((name, i) => (JsonNode)new JsonObject { ["type"] = name, ["count"] = i == 0 ? 1 + level / 5 : 2 + level }).ToArray());
			players.Add(new JsonObject { ["id"] = 0, ["name"] = "Raidboss", ["level"] = level, ["army"] = boss, ["extra"] = new JsonObject() });
			message["raidboss"] = true;
			message["reward"] = new JsonObject { ["params"] = new JsonObject { ["raidbossBattleGoldFactor"] = 2.5 }, ["resources"] = JsonSerializer.SerializeToNode(settings.RaidbossResources) };
		}
		message["players"] = players;
		return message;
	}

	/// <summary>Serves one player's duel socket (GET /duel/{match}?session=S, upgraded) until it closes.</summary>
	public async Task ServeDuelSocketAsync(HttpContext context, int matchId)
	{
		if (!context.WebSockets.IsWebSocketRequest)
		{
			context.Response.StatusCode = 400;
			return;
		}
		DuelMatch match;
		DuelSide side;
		lock (Sync)
		{
			var player = BySession(new Dictionary<string, string> { ["session"] = context.Request.Query["session"].ToString() });
			match = DuelMatches.Find(m => m.Id == matchId);
			side = match?.Sides.FirstOrDefault(s => s != null && s.Player == player);
		}
		if (side == null)
		{
			context.Response.StatusCode = 403;
			return;
		}
		var settings = GameServerSettings.Read(context.RequestServices.GetRequiredService<IConfiguration>());
		var socket = await context.WebSockets.AcceptWebSocketAsync();
		lock (Sync)
			side.Socket = socket;

		// The server stopping ends the socket too, rather than waiting for the player to leave.
		var stopping = context.RequestServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping;
		using var done = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, stopping);
		var buffer = new byte[8192];
		var text = new StringBuilder();
		try
		{
			while (socket.State == WebSocketState.Open)
			{
				var received = await socket.ReceiveAsync(buffer, done.Token);
				if (received.MessageType == WebSocketMessageType.Close)
					break;
				text.Append(Encoding.UTF8.GetString(buffer, 0, received.Count));
				if (!received.EndOfMessage)
					continue;
				var message = text.ToString();
				text.Clear();
				foreach (var (to, reply) in OnDuelMessage(match, side, message, settings))
					await SendAsync(to, reply);
			}
			if (socket.State == WebSocketState.CloseReceived)
				await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
		}
		catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
		{
		}
		foreach (var (to, reply) in OnDuelLeft(match, side))
			await SendAsync(to, reply);
	}

	private static async Task SendAsync(DuelSide to, string message)
	{
		var socket = to.Socket;
		if (socket == null || socket.State != WebSocketState.Open)
			return;
		await to.SendLock.WaitAsync();
		try
		{
			await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
		}
		catch (WebSocketException)
		{
		}
		finally
		{
			to.SendLock.Release();
		}
	}

	private static DuelSide Other(DuelMatch match, DuelSide side) => match.Sides[0] == side ? match.Sides[1] : match.Sides[0];

	/// <summary>One message from a side: the log and stats are kept, "check" reports the end, the rest goes to the other side.</summary>
	private List<(DuelSide, string)> OnDuelMessage(DuelMatch match, DuelSide side, string message, GameServerSettings settings)
	{
		var replies = new List<(DuelSide, string)>();
		var json = ParseObject(message);
		var command = json?["c"] is JsonValue c && c.TryGetValue(out string value) ? value : null;
		lock (Sync)
		{
			switch (command)
			{
				case "join":
					side.Joined = true;
					if (!match.Started && match.Sides.All(s => s != null && s.Joined))
					{
						match.Started = true;
						replies.Add((match.Sides[0], StartMessage(match, 0, settings).ToJsonString()));
						replies.Add((match.Sides[1], StartMessage(match, 1, settings).ToJsonString()));
					}
					break;
				case "log":
					match.Log.Add(side.Player.UserId + " " + json["d"]?.ToJsonString());
					side.Player.Log.Append(message).Append('\n');
					break;
				case "stats":
					side.Stats = json["d"] as JsonObject;
					break;
				case "check":
					side.Win = json["win"] is JsonValue w && w.TryGetValue(out bool win) && win;
					Check(match, replies);
					break;
				default:
					// Exit or CancelBattle (BattleDecisionType 4, 5): the side surrenders and settles by endDuel.
					if (command == "d" && json["t"] is JsonValue t && t.TryGetValue(out int type) && (type == 4 || type == 5))
					{
						side.Win = false;
						side.Settled = true;
						side.SurrenderRound = json["r"] is JsonValue r && r.TryGetValue(out int round) ? round : 0;
					}
					var other = Other(match, side);
					if (other != null && !other.Left)
						replies.Add((other, message));
					break;
			}
		}
		return replies;
	}

	private List<(DuelSide, string)> OnDuelLeft(DuelMatch match, DuelSide side)
	{
		var replies = new List<(DuelSide, string)>();
		lock (Sync)
		{
			side.Left = true;
			side.Socket = null;
			var other = Other(match, side);
			if (other != null && !other.Left)
			{
				replies.Add((other, new JsonObject { ["c"] = "leave" }.ToJsonString()));
				Check(match, replies);
			}
		}
		return replies;
	}

	/// <summary>Once every side still there reported its end, the duel (not a raid) is rated and each side hears its result.</summary>
	private void Check(DuelMatch match, List<(DuelSide, string)> replies)
	{
		var present = match.Sides.Where(s => s != null && !s.Left && !s.Settled).ToList();
		if (present.Count == 0 || present.Any(s => s.Win == null))
			return;
		var deltas = present.Select(side =>
		{
			var other = Other(match, side);
			var agreed = other == null || other.Win == null || other.Win != side.Win;
			return match.Raidboss || match.ClanDuelId != null || !agreed || other?.SurrenderRound < OfflineRound ? 0
				: RatingDelta(side.Rating, other == null ? StartRating : other.Rating, side.Win.Value);
		}).ToList();
		for (int i = 0; i < present.Count; i++)
		{
			var side = present[i];
			var record = RecordOf(side.Player);
			var kills = side.Stats?["currentKills"] is JsonValue k && k.TryGetValue(out int n) ? n : 0;
			if (!match.Raidboss && match.ClanDuelId == null)
				Settle(record, deltas[i], side.Win.Value, kills);
			side.Settled = true;
			replies.Add((side, new JsonObject { ["c"] = "result", ["rankDelta"] = deltas[i], ["prestigeDelta"] = kills, ["rating"] = record.Rating }.ToJsonString()));
		}
	}
}
