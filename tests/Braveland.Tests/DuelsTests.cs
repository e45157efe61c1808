/*
 * Plays the game in-process against a TestServer, with a second side driven over the wire. StartIn
 * loads a save into the city and StartDuel opens the duel popup and taps start. Join then pairs
 * the other side through the matchDuel HTTP call and opens its WebSocket, after which Next and
 * Send read and write messages keyed by their "c" command. Pump interleaves frames with short
 * sleeps so socket traffic can arrive, and the tests check BattleResult, Player.current and the
 * server's Store. Dungeon tests fire map events with FireOnTheMap and leave through
 * FightAndSurrender, while a few tests drive a timer or a squad configuration directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>Duels over the socket, the raid boss, the dungeons and their start popups.</summary>
	public class DuelsTests
	{
		/// <summary>The game of the player, signed in, in the city, with the units of the army (the first five in preset 1).</summary>
		static void StartIn(TestServer server, GameServerPlayer player, int level, params (string name, int amount)[] army)
		{
			// The save is built by concatenation: the level goes in as a bare number and the text
			// from TestEngine.Army is spliced between commas, so it has to be complete JSON
			// members. SeenUnits is appended so no battle pauses on a creature description.
			TestEngine.ContinueInTheCity(server, player, "{\"version\":1,\"faction\":\"Knights\",\"level\":" + level + "," + TestEngine.Army(army)
				+ ",\"seenUnits\":" + SeenUnits + "}");
		}

		/// <summary>Every creature, seen before: no battle stops to describe one.</summary>
		const string SeenUnits = "[\"Peasant\",\"Archer\",\"Swordsman\",\"Crossbowman\",\"Priest\",\"Knight\",\"Skeleton\",\"SkeletonArcher\",\"Ghost\"]";

		/// <summary>Frames with a little real time each, for the sockets.</summary>
		static bool Pump(Func<bool> condition, int maxFrames = 3000)
		{
			// Each frame sleeps 1 ms before testing the condition, so the default 3000 frames give
			// socket threads at least three seconds of wall time; the result is whatever RunUntil
			// reports, and callers assert it.
			return TestEngine.RunUntil(() =>
			{
				Thread.Sleep(1);
				return condition();
			}, maxFrames);
		}

		/// <summary>The other player: matchDuel over HTTP, then the duel socket, through the game's own socket class.</summary>
		static WebSocketConnection Join(TestServer server, GameServerPlayer player, string army, bool raidboss = false)
		{
			using (var http = new HttpClient())
			{
				// The opponent's form carries its own session, its army JSON and mode 0; for a
				// raid boss the isRaidbossDuel key is added with an empty value.
				var form = new Dictionary<string, string> { { "session", player.Session }, { "army", army }, { "mode", "0" } };
				if (raidboss)
					form["isRaidbossDuel"] = string.Empty;
				var answer = JValue.FromJson(http.PostAsync(server.Api + "matchDuel", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
				// The returned url is resolved against the API base, so a relative path keeps the
				// API's host and port, then the scheme is switched to ws and the query replaced by
				// the session.
				var url = new UriBuilder(new Uri(new Uri(server.Api), answer.String("url"))) { Scheme = "ws", Query = "session=" + player.Session };
				var socket = new WebSocketSharpConnection(url.Uri.ToString()).Connect();
				// The join command goes out only once the socket reports active; Pump fails the
				// test if that takes more than 3000 frames.
				Assert.True(Pump(() => socket.isActive));
				Send(socket, new JObject { { "c", "join" } });
				return socket;
			}
		}

		/// <summary>The socket's next message of the command, the others noted on the way.</summary>
		static JValue Next(WebSocketConnection socket, string command, List<JValue> seen = null, int maxFrames = 3000)
		{
			// Events are drained each frame until a message with the wanted command turns up.
			// Non-message events are dropped, and every message read, the match included, goes
			// into seen. The loop stops at the match, so later messages stay queued for the next
			// call, and on timeout the assert names the missing command.
			JValue found = null;
			Assert.True(Pump(() =>
			{
				WebSocketEvent e;
				while (found == null && socket.GetEvent(out e))
				{
					if (e.type != WebSocketEventType.Message)
						continue;
					if (seen != null)
						seen.Add(e.jsonValue);
					if (e.jsonValue.String("c") == command)
						found = e.jsonValue;
				}
				return found != null;
			}, maxFrames), "no \"" + command + "\" came");
			return found;
		}

		static void Send(WebSocketConnection socket, JObject message)
		{
			socket.Send(message, WebSocketConnection.MainQueue);
		}

		/// <summary>
		/// The opponent's army of ten level-1 peasants; the Armageddon test relies on that ten.
		/// </summary>
		const string PeasantArmy = "{\"army\":[{\"type\":\"Peasant\",\"count\":10}],\"level\":1,\"runes\":0,\"extra\":{\"trimLeadership\":false}}";

		/// <summary>Starts a duel from the duel start popup against the test's socket; both sides are in the battle.</summary>
		static WebSocketConnection StartDuel(TestServer server, GameServerPlayer other, List<JValue> seen)
		{
			// Order matters: the popup gets 30 frames before its start button is tapped, and the
			// server must hold the match before Join so the opponent is paired into it. The
			// opponent's start must give it index 1, leaving index 0 to the user. After the arena
			// loads, the game's ready is awaited and answered so the battle can begin; seen, if
			// given, receives every message up to that ready.
			DuelBattleConfiguration.OpenDuelStartPopup();
			EngineLoop.Frames(30);
			TestEngine.Tap("startButton");
			Assert.True(Pump(() => server.Store.DuelMatches.Count == 1));
			var socket = Join(server, other, PeasantArmy);
			Assert.Equal(1, Next(socket, "start").Int("index"));
			Assert.True(Pump(() => TestEngine.Scene == "arena"));
			Next(socket, "ready", seen);
			Send(socket, new JObject { { "c", "ready" } });
			return socket;
		}

		[Fact]
		public void DuelRelaysTheTurnsAndASurrenderInRoundOneRatesNeitherSide()
		{
			using (var server = new TestServer())
			{
				var user = server.AddPlayer();
				var other = server.AddPlayer();
				StartIn(server, user, 5, ("Knight", 4));
				var seen = new List<JValue>();
				var socket = StartDuel(server, other, seen);

				// The user's knights act first (initiative): the turn timer runs out and they defend, which the other side hears.
				var decision = Next(socket, "d", seen);
				Assert.Equal((int)BattleDecisionType.Defend, decision.Int("t"));
				// Chat index 1 must show the GoodLuck phrase over HeroRight, the other side's
				// hero.
				Send(socket, new JObject { { "c", "chat" }, { "i", 1 } });
				Assert.True(Pump(() => TestEngine.Find("HeroRight").GetComponentsInChildren<TextMesh>().Any(t => t.text == Localization("BattlePhrases.GoodLuck.Text"))),
					"the phrase shows over the other hero");
				Send(socket, new JObject { { "c", "d" }, { "r", 1 }, { "t", (int)BattleDecisionType.Exit } });

				// The surrendering side reports by endDuel, not "check": the user's result comes without waiting for it.
				Assert.True(Pump(() => BattleResult.isPvpBattle && TestEngine.Find("BattleEndDuelPopup(Clone)") != null, 150));
				Assert.True(BattleResult.win);
				Assert.Equal(BattleWinMode.Surrender, BattleResult.winMode);
				Assert.Equal(0, BattleResult.ratingDelta);
				Assert.Null(Player.current.pendingDuel);
				// Closing the socket is what marks side 1 as left on the server.
				socket.Dispose();
				Assert.True(Pump(() => server.Store.DuelMatches[0].Sides[1].Left));
				// Record 1 gains the win but stays at 1000, and record 2 stays at 1000 too.
				Assert.Equal((1000, 1), (server.Store.DuelRecords[1].Rating, server.Store.DuelRecords[1].Wins));
				Assert.Equal(1000, server.Store.DuelRecords[2].Rating);
			}
		}

		[Fact]
		public void SurrenderAfterRoundSixRatesBothSidesFromTheirRatingsBeforeTheDuel()
		{
			using (var server = new TestServer())
			{
				var user = server.AddPlayer();
				var other = server.AddPlayer();
				StartIn(server, user, 5, ("Knight", 4));
				var socket = StartDuel(server, other, null);
				Next(socket, "d");

				// the surrendering side settles by endDuel before the winner hears of it
				using (var http = new HttpClient())
					http.PostAsync(server.Api + "endDuel", new FormUrlEncodedContent(new Dictionary<string, string> { { "session", other.Session }, { "enemy", user.UserId.ToString() } })).Wait();
				// Round 7 is past the sixth, so this surrender is rated; Wait makes endDuel settle
				// on the server before the Exit reaches the game.
				Send(socket, new JObject { { "c", "d" }, { "r", 7 }, { "t", (int)BattleDecisionType.Exit } });
				Assert.True(Pump(() => BattleResult.isPvpBattle && TestEngine.Find("BattleEndDuelPopup(Clone)") != null, 150));
				Assert.Equal(16, BattleResult.ratingDelta);
				// Both start at 1000: the winner gains 16 and the loser drops 16, giving 1016 and
				// 984, and ratingDelta shows the same 16.
				Assert.Equal((1016, 984), (server.Store.DuelRecords[1].Rating, server.Store.DuelRecords[2].Rating));
				socket.Dispose();
			}
		}

		[Fact]
		public void ArmageddonFromTheServersSettingsComesWhenNoCreatureIsLost()
		{
			// The settings cut both the rounds before the Armageddon check and the rounds without
			// decrease to one, so by round 3 Armageddon must be on.
			using (var server = new TestServer("--GameServer:Armageddon=true", "--GameServer:ArmageddonRules:roundsBeforeCheck=1", "--GameServer:ArmageddonRules:roundsWithoutDecrease=1"))
			{
				StartIn(server, server.AddPlayer(), 5, ("Knight", 4));
				var socket = StartDuel(server, server.AddPlayer(), null);
				var scene = BattleScene.current;
				// Each decision the game sends is answered by the opponent's Defend, tagged with
				// the round the scene is in, until round 3.
				while (scene.currentRound < 3)
				{
					Next(socket, "d");
					Send(socket, new JObject { { "c", "d" }, { "r", scene.currentRound }, { "t", (int)BattleDecisionType.Defend } });
				}
				Assert.True(scene.battleSceneTimer.armageddonMode);
				// The peasants started at ten, from PeasantArmy.
				Assert.True(scene.cpuPlayer.totalArmy[0].count < 10, "the peasants lose creatures to it");
				socket.Dispose();
			}
		}

		[Fact]
		public void ServerLostEarlyInTheDuelSurrendersItWhenTheSettingsSaySo()
		{
			using (var server = new TestServer("--GameServer:DefeatOnDisconnect=true"))
			{
				StartIn(server, server.AddPlayer(), 5, ("Knight", 4));
				StartDuel(server, server.AddPlayer(), null);
				// Disposing the server cuts the game off mid-duel; with DefeatOnDisconnect set,
				// the lost-connection alert leads to a lost battle.
				server.Dispose();
				Assert.True(Pump(() => TestEngine.Find("AlertPopup(Clone)") != null));
				Assert.Equal(Localization("PvpRemoteBattlePlayer.LostConnectionOffline"), TestEngine.Text("message"));
				EngineLoop.Frames(15);
				TestEngine.Tap("okButton");
				Assert.True(Pump(() => TestEngine.Find("BattleEndPopup(Clone)") != null));
				Assert.False(BattleResult.win);
			}
		}

		[Fact]
		public void WonRatedDuelKeepsTheNewRatingThatTheClansResourceRequestsAsk()
		{
			using (var server = new TestServer())
			{
				var user = server.AddPlayer();
				// The user starts at 1040 and leads clan 1, so the clans screen later reads the
				// rating left by the duel.
				server.Store.DuelRecords[user.UserId] = new GameServerStore.DuelRecord { Rating = 1040 };
				server.Store.Clans.Add(new GameServerStore.ClanRecord { Id = 1, Name = "Lions", Roles = { [user.UserId] = (int)ClanRole.Leader } });
				StartIn(server, user, 5, ("Knight", 4));
				var socket = StartDuel(server, server.AddPlayer(), null);
				Next(socket, "d");
				Send(socket, new JObject { { "c", "d" }, { "r", 7 }, { "t", (int)BattleDecisionType.Exit } });
				Assert.True(Pump(() => TestEngine.Find("BattleEndDuelPopup(Clone)") != null, 150));
				// Winning from 1040 adds 14, less than the 16 of the even duel at 1000.
				Assert.Equal(1054, Player.current.cache.rating);
				socket.Dispose();

				EngineLoop.Frames(15);
				TestEngine.Tap("okButton");
				TestEngine.RunTo("main");
				TestEngine.Tap("clansButton");
				EngineLoop.Frames(30);
				TestEngine.Tap(TestEngine.Find("askButton"), 40);
				// Only items whose rating child is active are collected; their values, 1150 and
				// 1300, both exceed the new 1054, and string order sorts "1150" first.
				var refused = UnityEngine.Object.FindObjectsOfType<ClansAskResourcesItem>().Select(i => i.transform.Find("rating")).Where(r => r.gameObject.activeSelf);
				Assert.Equal(new[] { "1150", "1300" }, refused.Select(r => r.Find("value").GetComponent<TextMesh>().text).OrderBy(t => t));
				// The item whose label ends in " 5" is asked for, and the message confirms the
				// request.
				TestEngine.Tap(UnityEngine.Object.FindObjectsOfType<ClansAskResourcesItem>().Single(i => i.GetComponentInChildren<TextMesh>().text.EndsWith(" 5")).gameObject, 40);
				Assert.StartsWith(Localization("ClansAskResourcesItem.YouAsk"), TestEngine.Text("message"));
			}
		}

		[Fact]
		public void AutoBattleDuelLetsTheAiDecideForTheUser()
		{
			using (var server = new TestServer())
			{
				var user = server.AddPlayer();
				var other = server.AddPlayer();
				StartIn(server, user, 5, ("Knight", 4));
				var socket = StartDuel(server, other, null);
				BattleScene.current.SetAiBattle(true);

				var decision = Next(socket, "d", null, 300);
				// Only 300 frames are given, and a timed-out turn would have come as Defend, so
				// anything else shows the AI decided.
				Assert.NotEqual((int)BattleDecisionType.Defend, decision.Int("t"));
				Assert.True(BattleScene.current.aiBattleActivated);
				socket.Dispose();
			}
		}

		[Fact]
		public void RaidbossAllyRetreatingEarlyLowersTheReward()
		{
			using (var server = new TestServer())
			{
				var user = server.AddPlayer();
				var ally = server.AddPlayer();
				StartIn(server, user, 5, ("Knight", 2), ("Priest", 2), ("Archer", 5));
				DuelBattleConfiguration.OpenRaidbossStartPopup();
				// The popup is used only once it lists seven enemy stacks; the gold factor is the
				// last word of its label.
				Assert.True(Pump(() => TestEngine.Find("enemyUnits") is GameObject units && units.GetComponentsInChildren<BattleStartUnit>().Length == 7));
				EngineLoop.Frames(30);
				Assert.Equal("250%", TestEngine.Text("goldFactor").Split(' ').Last());
				TestEngine.Tap("startButton");
				Assert.True(Pump(() => server.Store.DuelMatches.Count == 1));

				var socket = Join(server, ally, PeasantArmy, true);
				var start = Next(socket, "start");
				// The ally's start lists three players, the third with the seven-stack army.
				Assert.Equal(3, start.Array("players").Count);
				Assert.Equal(7, start.Array("players")[2].Array("army").Count);
				Assert.True(Pump(() => TestEngine.Scene == "arena_raidboss"));
				Next(socket, "ready");
				Send(socket, new JObject { { "c", "ready" } });
				// The battle is awaited into round 1, with the enemy held by a BattleCpuPlayer
				// whose seven stacks stand on seven distinct tiles.
				Assert.True(Pump(() => BattleScene.current && BattleScene.current.currentRound == 1));
				Assert.True(BattleScene.current.isRaidbossBattle);
				Assert.IsType<BattleCpuPlayer>(BattleScene.current.cpuPlayer);
				Assert.Equal(7, BattleScene.current.cpuPlayer.totalArmy.Select(s => s.tile).Distinct().Count());

				// Disconnect, not Dispose: the ally leaving early brings the RetreatReward alert
				// and pushes record 1's raid boss availability into the future.
				socket.Disconnect();
				Assert.True(Pump(() => TestEngine.Find("AlertPopup(Clone)") != null));
				Assert.Equal(Localization("RaidbossBattleConfiguration.RetreatReward"), TestEngine.Text("message"));
				Assert.True(server.Store.DuelRecords[1].RaidbossAvailable > DateTime.UtcNow, "the raid boss cools down");
			}
		}

		[Fact]
		public void RaidbossVictoryDrawsResourcesFromTheServersTable()
		{
			using (var server = new TestServer())
			{
				StartIn(server, server.AddPlayer(), 5, ("Knight", 30), ("Archer", 40));
				DuelBattleConfiguration.OpenRaidbossStartPopup();
				Assert.True(Pump(() => TestEngine.Find("enemyUnits") is GameObject units && units.GetComponentsInChildren<BattleStartUnit>().Length == 7));
				EngineLoop.Frames(30);
				TestEngine.Tap("startButton");
				Assert.True(Pump(() => server.Store.DuelMatches.Count == 1));
				var socket = Join(server, server.AddPlayer(), PeasantArmy, true);
				Assert.True(Pump(() => TestEngine.Scene == "arena_raidboss"));
				Next(socket, "ready");
				Send(socket, new JObject { { "c", "ready" } });
				// Fifty Defend decisions with no round number are queued up front, so the joining
				// side has answers ready without the test reading the socket.
				for (int i = 0; i < 50; i++)
					Send(socket, new JObject { { "c", "d" }, { "t", (int)BattleDecisionType.Defend } });
				Assert.True(Pump(() => BattleScene.current && BattleScene.current.currentRound == 1));
				BattleScene.current.SetAiBattle(true);

				// The AI fights the whole battle, hence the 20000-frame allowance; the reward sums
				// to three item resources, with at least one shown as " x1".
				Assert.True(Pump(() => TestEngine.Find("BattleEndPopup(Clone)") != null, 20000));
				Assert.True(BattleResult.win);
				Assert.Equal(3, Player.current.itemResources.Sum(r => r.count));
				Assert.Contains(" x1", TestEngine.Text("resources"));
				socket.Dispose();
			}
		}

		/// <summary>
		/// Six kinds with counts, the army of both world-map dungeon tests.
		/// </summary>
		static readonly (string, int)[] Units = { ("Archer", 10), ("Crossbowman", 6), ("Peasant", 20), ("Swordsman", 8), ("Knight", 3), ("Priest", 3) };

		/// <summary>The world map with the player's units; the node event of the type fired, its start popup shown.</summary>
		static T FireOnTheMap<T>(TestServer server) where T : NodeEvent
		{
			// A level-10 save with Units is taken to the world map; the first event of type T
			// found is fired as a coroutine on WorldMap, and 30 frames let its start popup open.
			StartIn(server, server.AddPlayer(), 10, Units);
			TestEngine.Tap("mapButton");
			TestEngine.RunTo("adventure");
			var ev = UnityEngine.Object.FindObjectOfType<T>();
			WorldMap.current.StartCoroutine(ev.Fire());
			EngineLoop.Frames(30);
			return ev;
		}

		/// <summary>The player's log: what the server has, and what the game has not sent yet.</summary>
		static string Log(TestServer server)
		{
			int cookie;
			// The server's stored log is read under the store's lock and joined with what the game
			// still holds, so a line is found whether or not it has been uploaded; the dump's
			// cookie is not used.
			lock (server.Store.Sync)
				return server.Store.Players[0].Log + Player.current.LogDump(out cookie);
		}

		/// <summary>Starts the battle from the popup on its scene, checks its start was logged, then surrenders it.</summary>
		static void FightAndSurrender(TestServer server, string category, string scene)
		{
			TestEngine.Tap("startButton");
			TestEngine.RunTo(scene);
			Assert.True(Pump(() => BattleScene.current.currentRound == 1));
			Assert.Contains("battle." + category + ".start", Log(server));
			// Exit is tapped every frame until the confirmation's yes button exists, as the exit
			// only works on the user's turn.
			Assert.True(Pump(() =>
			{
				TestEngine.Tap("exitButton");
				return TestEngine.Find("yesButton") != null;
			}), "the user's turn comes, with the exit button");
			EngineLoop.Frames(15);
			TestEngine.Tap("yesButton");
			// The end line may show up only after upload, so the log is polled.
			Assert.True(Pump(() => Log(server).Contains("battle." + category + ".end")));
			Assert.False(BattleResult.win);
		}

		[Fact]
		public void RandomDungeonDrawsItsSquadFromThePlayersUnits()
		{
			using (var server = new TestServer())
			{
				var ev = FireOnTheMap<RandomDungeonEvent>(server);
				// Before the battle the popup promises a generated squad and 150% gold, and slot 0
				// shows no count.
				Assert.Equal(Localization("RandomDungeonBattleStartPopup.SquadWillCreated"), TestEngine.Text("refillText"));
				Assert.Equal(string.Format(Localization("RandomDungeonBattleStartPopup.GoldPercent"), 150), TestEngine.Text("rewardLabel"));
				Assert.Equal(string.Empty, TestEngine.Text("count", "slot0"));

				FightAndSurrender(server, "random_dungeon", "n5_dungeon");
				var squad = BattleScene.current.userPlayer.totalArmy;
				Assert.Equal(5, squad.Count);
				// The fought squad has five stacks, as many shooters as the event's data asks, and
				// at most 15 levels in all.
				Assert.Equal(ev.randomData.amountPlayerShooter, squad.Count(s => s.creature.metadata.creature.isShooter));
				Assert.True(squad.Sum(s => s.creature.metadata.level) <= 15);
			}
		}

		[Fact]
		public void RestrictedSquadDungeonFightsWithTheOpenSlotsOnly()
		{
			using (var server = new TestServer())
			{
				FireOnTheMap<RestrictedSquadDungeonEvent>(server);
				Assert.Equal(string.Format(Localization("RestrictedSquadDungeonBattleStartPopup.WinUsingOnly"), 3, Localization("Common.SquadGenitive")), TestEngine.Text("refillText"));
				// Slot 2 shows no lock and slot 3 a full one, so slots 0 to 2 are the open ones.
				Assert.Equal(0f, TestEngine.Find("slot2").transform.Find("lock").GetComponent<PPSprite>().opacity);
				Assert.Equal(1f, TestEngine.Find("slot3").transform.Find("lock").GetComponent<PPSprite>().opacity);
				TestEngine.Tap("slot0");
				Assert.Equal(CreatureMetadata.Find("Archer").title, TestEngine.Text("title", "UnitInfoShortPopup(Clone)"));
				EngineLoop.Frames(15);
				TestEngine.Tap("okButton");
				EngineLoop.Frames(15);

				FightAndSurrender(server, "restrictedSquad_dungeon", "n6_squad");
				// Only the three open slots' kinds fight, compared sorted by class name.
				Assert.Equal(new[] { "Archer", "Crossbowman", "Peasant" }, BattleScene.current.userPlayer.totalArmy.Select(s => s.creature.metadata.className).OrderBy(n => n));
			}
		}

		[Fact]
		public void StartPopupsPageThroughNinePresetsAndTheDuelsTogglesTheTrim()
		{
			using (var server = new TestServer())
			{
				StartIn(server, server.AddPlayer(), 5, ("Knight", 4), ("Peasant", 30));
				var popup = DuelBattleConfiguration.OpenDuelStartPopup();
				var started = false;
				popup.onStart = () => started = true;
				EngineLoop.Frames(30);

				Assert.Equal("1", TestEngine.Text("presetPage"));
				Assert.Contains(">4<", TestEngine.Find("units").transform.GetChild(0).GetComponentInChildren<TextMesh>().text);
				// Twelve taps from page 1 stop at page 9, preset index 8, with no wrap-around.
				for (int i = 0; i < 12; i++)
					TestEngine.Tap("rightArrow");
				Assert.Equal("9", TestEngine.Text("presetPage"));
				Assert.Equal(8, Player.current.currentPreset);
				// The ninth preset is empty, so start shows an alert and onStart is not called.
				TestEngine.Tap("startButton");
				Assert.Equal(Localization("ArmySelectPopup.EmptyPreset"), TestEngine.Text("message"));
				Assert.False(started);
				TestEngine.Tap("okButton");
				EngineLoop.Frames(15);

				Assert.False(Player.current.duelSettings.pvpTrimLeadership);
				TestEngine.Tap("trimLeadership");
				Assert.True(Player.current.duelSettings.pvpTrimLeadership);

				// a closed popup no longer lays out the units that the player picks
				popup.Close();
				EngineLoop.Frames(30);
				Player.current.AddUnitToSquad(CreatureMetadata.Find("Knight"));
				Assert.Empty(UnityEngine.Object.FindObjectsOfType<BravelandOnline.GUI.ArmySelectUnit>());

				// the world map's battle start popup stops at the same last preset
				var battlePopup = Popup.Spawn(Resources.Load<BattleStartPopup>("Prefabs/BattleStartPopup"));
				EngineLoop.Frames(30);
				TestEngine.Tap(battlePopup.transform.Find("rightArrow").gameObject);
				Assert.Equal("9", TestEngine.Text("presetLabel"));
			}
		}

		[Fact]
		public void TurnTimerAddsTheIncrementWithinTheLimitsOfTheRoundsAndArmageddon()
		{
			// Runs on the bare engine with a standalone BattleSceneTimer and no server.
			TestEngine.Start();
			var timer = new GameObject("Timer").AddComponent<BattleSceneTimer>();
			timer.currentRound = 1;
			Assert.Equal(30f, timer.Increment(20f));  // 19 left + 10
			Assert.Equal(16f, timer.Increment(1f));   // run out: the minimum
			Assert.Equal(50f, timer.Increment(50f));  // over the maximum: kept, not cut
			// From LateRound the same remainders earn less, 20 giving 25 instead of 30, and
			// Armageddon cuts further: 10 gives 13 and a run-out turn 6.
			timer.currentRound = Tables.TurnTime.LateRound;
			Assert.Equal(25f, timer.Increment(20f));
			Assert.Equal(31f, timer.Increment(27f));
			timer.armageddonMode = true;
			Assert.Equal(13f, timer.Increment(10f));
			Assert.Equal(6f, timer.Increment(1f));

			// Setting the timer's turnTime leaves Tables.TurnTime.Initial at 30, so a timer's
			// edits do not reach the shared table.
			timer.turnTime.Initial = 5;
			Assert.Equal(30, Tables.TurnTime.Initial);
		}

		[Fact]
		public void RandomDungeonSquadKeepsTheShooterQuotaAndTheStarBudget()
		{
			using (var server = new TestServer())
			{
				// Each call builds a fresh event and configuration, asks every preset slot through
				// GetPlayerSlot and keeps the creatures of the slots it fills.
				List<CreatureMetadata> Squad(int shooters)
				{
					var ev = new GameObject("dungeon").AddComponent<RandomDungeonEvent>();
					ev.randomData = new RandomDungeonData { amountPlayerShooter = shooters };
					var configuration = new RandomDungeonBattleConfiguration(new DungeonData(), ev, null);
					var squad = new List<CreatureMetadata>();
					for (int i = 0; i < Player.PresetSlots; i++)
					{
						BattleSlotConfiguration slot;
						if (configuration.GetPlayerSlot(i, out slot))
							squad.Add(slot.creature);
					}
					return squad;
				}

				var kinds = new[] { "Knight", "Priest", "Crossbowman", "Archer", "Swordsman", "Peasant", "SkeletonArcher" };
				StartIn(server, server.AddPlayer(), 10, kinds.Select(k => (k, 100)).ToArray());
				var shooterKinds = kinds.Count(k => CreatureMetadata.Find(k).creature.isShooter);
				foreach (var shooters in new[] { 0, 2, 3, 5 })
				{
					// Ten draws per request, as the squad is random.
					for (int n = 0; n < 10; n++)
					{
						var squad = Squad(shooters);
						Assert.Equal(5, squad.Count);
						// The request is capped by the shooter kinds on hand but raised to the
						// slots non-shooters cannot fill. For example, were three of the seven
						// kinds shooters, a request for 5 gives min(5, 3) = 3 against 5 − 4 = 1,
						// so 3, and a request for 0 still gives 1.
						Assert.Equal(Math.Max(Math.Min(shooters, shooterKinds), 5 - (kinds.Length - shooterKinds)), squad.Count(c => c.creature.isShooter));
						Assert.True(squad.Sum(c => c.level) <= 15);
						Assert.Equal(5, squad.Distinct().Count());
					}
				}

				// Many peasants, sorted first, weigh nothing in the draw of the one shooter.
				StartIn(server, server.AddPlayer(), 10, ("Peasant", 5000), ("Skeleton", 100), ("Crossbowman", 100), ("Swordsman", 100), ("Knight", 100), ("Priest", 100));
				// Over 40 squads both candidates must turn up at least once.
				var drawn = Enumerable.Range(0, 40).Select(n => Squad(1).Single(c => c.creature.isShooter).className).Distinct();
				Assert.Equal(new[] { "Crossbowman", "Priest" }, drawn.OrderBy(c => c));
			}
		}

		[Fact]
		public void RaidbossStartRefusesMoreThanNineStarsInTheFirstThreeUnits()
		{
			using (var server = new TestServer())
			{
				StartIn(server, server.AddPlayer(), 10, ("Knight", 2), ("Priest", 2), ("Crossbowman", 5), ("Archer", 5));
				var crossbowman = CreatureMetadata.Find("Crossbowman");
				// CreatureMetadata.Find returns data other tests read too, so the raised level is
				// set back to 2 in finally.
				crossbowman.level = 4;
				try
				{
					var popup = DuelBattleConfiguration.OpenRaidbossStartPopup();
					var started = false;
					popup.onStart = () => started = true;
					Assert.True(Pump(() => TestEngine.Find("enemyUnits") is GameObject units && units.GetComponentsInChildren<BattleStartUnit>().Length == 7));
					EngineLoop.Frames(30);
					TestEngine.Tap("startButton");
					Assert.Equal(Localization("DuelStartPopup.NineStars"), TestEngine.Text("message"));
					Assert.False(started);

					// The level is lowered while the alert is open; the next tap on start reads it
					// again and is accepted.
					crossbowman.level = 3;
					TestEngine.Tap("okButton");
					EngineLoop.Frames(15);
					TestEngine.Tap("startButton");
					Assert.True(started);
				}
				finally
				{
					crossbowman.level = 2;
				}
			}
		}

		[Fact]
		public void RaidbossCooldownSkippedWithDiamondsLeavesTheRaidReadyToStart()
		{
			using (var server = new TestServer())
			{
				var player = server.AddPlayer();
				// The raid boss is unavailable for four more hours, so opening the popup first
				// offers to skip the wait.
				server.Store.DuelRecords[player.UserId] = new GameServerStore.DuelRecord { RaidbossAvailable = DateTime.UtcNow.AddHours(4) };
				TestEngine.ContinueInTheCity(server, player, "{\"version\":1,\"faction\":\"Knights\",\"level\":5,\"diamonds\":50," + TestEngine.Army(("Knight", 2)) + "}");
				DuelBattleConfiguration.OpenRaidbossStartPopup();
				Assert.True(Pump(() => TestEngine.Find("yesButton") != null));
				EngineLoop.Frames(15);
				TestEngine.Tap("yesButton");
				Assert.True(Pump(() => TestEngine.Find("enemyUnits") is GameObject units && units.GetComponentsInChildren<BattleStartUnit>().Length == 7), "the raid is ready to start");
				// 50 diamonds down to 2 means the skip cost 48, and no exchange operation is left
				// pending in the save.
				Assert.Equal(2, Player.current.diamonds);
				Assert.Empty(Player.current.WriteJson().Array("exchangeOperations"));
			}
		}

		static string Localization(string key)
		{
			return RalteNex.Localization.GetMessage(key);
		}
	}
}
