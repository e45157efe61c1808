/*
 * Plays the game's city and world map end to end against a TestServer. Each test starts from a
 * JSON save, drives the game by tapping named objects and running the loop until a condition holds
 * or a limit runs out. It then checks Player.current, WorldMap.current, the server's saved data
 * and what the popups show. ContinueInCity and OpenMap bring each test to the city or the map.
 * CloseMessage and the RunUntil loops clear popups in the order they appear, so that later taps
 * reach the map.
 */
using System.IO;
using System.Linq;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>The city and the world map (the adventure view), from the game's start against the game server stand-in.</summary>
	public class MapTests
	{
		/// <summary>
		/// One node's state with its battle event done, for splicing into the worldMap nodes of a
		/// save.
		/// </summary>
		const string BattleWon = "\"n2_battle\":{\"events\":{\"battle\":{\"done\":true}}}";

		/// <summary>A signed-in player whose saved game (the save's own fields) continues in the city.</summary>
		static GameServerPlayer ContinueInCity(TestServer server, string data,
			RegisterProviderType account = RegisterProviderType.None, string faction = "Knights")
		{
			// The save is version 1 with the faction, and data is spliced in as further members,
			// so it must be comma-separated JSON members without braces. The action writes
			// cache.json with the account type as an integer.
			var player = server.AddPlayer();
			TestEngine.ContinueInTheCity(server, player, "{\"version\":1,\"faction\":\"" + faction + "\"," + data + "}",
				() => File.WriteAllText(Path.Combine(TestEngine.DataPath, "cache.json"), "{\"registerType\":" + (int)account + "}"));
			return player;
		}

		/// <summary>The city's way to the world map; with wait, until the map takes the player's taps.</summary>
		static WorldMap OpenMap(bool wait = true)
		{
			// Tapping mapButton loads the adventure scene. Without wait, the caller takes over
			// while start-up popups may still hold the map's controls.
			TestEngine.Tap("mapButton");
			TestEngine.RunTo("adventure");
			if (wait)
				Assert.True(TestEngine.RunUntil(() => WorldMap.current.mapControlsEnabled, 900), "the map takes the player's taps");
			return WorldMap.current;
		}

		static WorldMap OpenMap(TestServer server, string data, bool wait = true)
		{
			ContinueInCity(server, data);
			return OpenMap(wait);
		}

		static bool Plays(PPSprite sprite, string animation)
		{
			PPSpriteAnimation found;
			// Compares by reference with the bundle's animation of that name. A name the bundle
			// lacks gives false.
			return sprite.spriteBundle.FindAnimation(animation, out found) && sprite.currentAnimation == found;
		}

		static bool Shown(string name)
		{
			return TestEngine.Find(name) != null;
		}

		/// <summary>Taps the OK of the message on the screen and lets it close.</summary>
		static void CloseMessage()
		{
			// Fifteen frames let the message finish opening before OK is tapped, and fifteen more
			// let it close.
			EngineLoop.Frames(15);
			TestEngine.Tap("okButton");
			EngineLoop.Frames(15);
		}

		// Jobs

		[Fact]
		public void CityShowsTheTopBarsAndTheMenOfInvitedFriends()
		{
			using (var server = new TestServer())
			{
				// At level 8 with an FB account there is no task button yet.
				ContinueInCity(server, "\"level\":8", RegisterProviderType.FB);
				Assert.NotNull(TestEngine.Find("settingsButton"));
				Assert.Null(TestEngine.Find("taskButton"));
				var premium = TestEngine.Find("premiumLeft").GetComponent<PPSprite>();
				Assert.Equal(0f, premium.opacity);
				// Adding blessing time shows the premium indicator at once.
				Player.current.blessing.Add(3600);
				Assert.Equal(1f, premium.opacity);

				var men = TestEngine.Find("Main Camera").GetComponent<CityInvites>().mans;
				// Two of the three invite figures are active, and the first plays woman under a
				// bubble.
				Assert.Equal(new[] { true, true, false }, men.Select(m => m.gameObject.activeSelf).ToArray());
				Assert.True(Plays(men[0].figure, "woman"));
				var bubble = men[0].transform.Find("bubble");
				Assert.Equal(RalteNex.Localization.GetMessage("CityMan.Invite"), bubble.Find("text").GetComponent<TextMesh>().text);

				// Tapping the button shows the open-group message, and after 150 frames the bubble
				// is gone.
				TestEngine.Tap("button");
				Assert.Equal(RalteNex.Localization.GetMessage("FBRegisterProvider.OpenGroup"), TestEngine.Text("message"));
				EngineLoop.Frames(5 * 30);
				Assert.Null(men[0].transform.Find("bubble"));
			}
		}

		[Fact]
		public void MapRestoresTheHeroAndRunsTheTriggersOfSetVariables()
		{
			using (var server = new TestServer())
			{
				// firstVictory and mapUnlocked are set, a task slot asks for one OpenChests in
				// Diamonds, and the hero stands at n2_battle having come from n1_camp.
				var saved = ContinueInCity(server, "\"level\":8,\"variables\":{\"firstVictory\":true,\"mapUnlocked\":true},"
					+ "\"tasks\":{\"slots\":[{\"kind\":\"OpenChests\",\"level\":1,\"currency\":\"Diamonds\",\"value\":1}]},"
					+ "\"worldMap\":{\"heroNode\":\"n2_battle\",\"heroNodePrev\":\"n1_camp\",\"nodes\":{" + BattleWon + "}}");
				// No wait here, because the start triggers' popups keep the map's controls locked.
				OpenMap(false);

				// the first victory brings the hero the faction's spell, shown and saved
				Assert.True(TestEngine.RunUntil(() => Shown("InfoPopup(Clone)"), 600), "the start triggers' scripts run");
				Assert.Equal(Spell.Find(SpellTutorial.SpellKnights).title, TestEngine.Text("title"));
				// The spell reaches the server's save while the popup is still open.
				Assert.True(TestEngine.RunUntil(() => saved.Data["spells"].ToJsonString() == "[{\"name\":\"Courage.Cannon\",\"level\":0}]", 300));
				CloseMessage();
				Assert.True(TestEngine.RunUntil(() => Shown("AlertPopup(Clone)"), 600));
				var map = WorldMap.current;
				Assert.Equal("n2_battle", map.hero.node.name);
				Assert.Equal("n1_camp", map.hero.prevNode.name);
				Assert.Equal(new Vector2(600, -450), map.hero.position);
				Assert.NotNull(TestEngine.Find("taskButton"));
				Assert.True(Plays(TestEngine.Find("taskIcon").GetComponent<PPSprite>(), "diamond"));
				Assert.Equal(1f, TestEngine.Find("taskIndicator").GetComponent<PPSprite>().opacity);

				Assert.Equal(RalteNex.Localization.GetMessage("AdventureMapScript.firstVictory"), TestEngine.Text("message"));
				// The local save no longer has firstVictory set, so the next start will not tell
				// it again.
				Assert.False(SaveManager.current.Load().Data.Object("variables").Bool("firstVictory")); // the next start tells no news
				Assert.True(map.FindNode("n6_squad").isEnabled);
			}
		}

		[Fact]
		public void TappedNodeIsReachedAlongTheRoadsAndItsEventFires()
		{
			using (var server = new TestServer())
			{
				var map = OpenMap(server, "\"level\":3,\"worldMap\":{\"nodes\":{" + BattleWon + ",\"n3_gold\":{\"enabled\":true}}}");
				var gold = Player.current.gold;
				TestEngine.Tap("n3_gold");
				Assert.True(TestEngine.RunUntil(() => map.hero.node.name == "n3_gold", 600), "the hero walks to the tapped node");
				Assert.Equal("n2_battle", map.hero.prevNode.name);
				Assert.True(TestEngine.RunUntil(() => Shown("RewardPopup(Clone)"), 60), "the node's reward is given");
				// n3_gold's gold event adds 150 and is marked done, and the hero's node is stored
				// in worldMapData.
				Assert.Equal(gold + 150, Player.current.gold);
				Assert.True(map.FindEvent("n3_gold", "gold").isDone);
				Assert.Equal("n3_gold", Player.current.worldMapData.String("heroNode"));
			}
		}

		[Fact]
		public void NewPlayerWinsTheMapsFirstBattleWithTheStartingArmy()
		{
			using (var server = new TestServer())
			{
				TestEngine.StartGame(server.Api);
				TestEngine.NewGame("piratesButton");

				// the next start continues the new game, with the faction's first creature, as many as the hero leads
				TestEngine.RestartGame(server.Api);
				EngineLoop.LoadFirstScene("loader_android");
				TestEngine.RunTo("lobby");
				Assert.True(Player.current.isOnline);
				TestEngine.Tap("continueButton");
				TestEngine.RunTo("main");
				Assert.Equal(CreatureFaction.Pirates, Player.current.faction);
				Assert.Equal(1, Player.current.level);
				var army = Player.current.GetPickedUnit(0);
				var first = CreatureMetadata.Find(army.name);
				Assert.Equal((CreatureFaction.Pirates, 1), (first.faction, first.minLevel));
				// The army size is the level-1 base leadership divided by the creature's
				// leadership.
				Assert.Equal(Player.GetAttributeValue(PlayerAttribute.LeadershipBase, 1) / first.leadership, army.amount);

				var map = OpenMap();
				TestEngine.Tap("n2_battle");
				Assert.True(TestEngine.RunUntil(() => Shown("BattleStartPopup(Clone)"), 600), "the battle's start popup opens");
				EngineLoop.Frames(15);
				TestEngine.Tap("slot0");
				Assert.Equal(first.title, TestEngine.Text("title", "UnitInfoShortPopup(Clone)"));
				CloseMessage();
				TestEngine.Tap("startButton");
				TestEngine.RunTo("n2_battle");
				Assert.Equal("n2_battle", BattleScene.nodeName);
				Assert.Equal("battle", BattleScene.eventName);
				// Seeding with 1 makes the battle repeatable.
				TestEngine.Seed(1);
				// Each enemy seen for the first time opens its info popup. The loop closes these
				// until none opens within 60.
				while (TestEngine.RunUntil(() => Shown("UnitInfoFullPopup(Clone)"), 60))
					CloseMessage(); // the enemies, seen for the first time

				// the special tutorial asks for the shipboys' special shot at one enemy and takes nothing else
				var scene = BattleScene.current;
				var shipboys = scene.userPlayer.totalArmy[0];
				var skeletons = scene.cpuPlayer.totalArmy[0];
				var archers = scene.cpuPlayer.totalArmy[1];
				var skeletonHitPoints = skeletons.totalHitPoints;
				Assert.True(TestEngine.RunUntil(() => Shown("TutorialMessageWait(Clone)"), 600), "the special tutorial starts");
				Assert.Equal(RalteNex.Localization.GetMessage("Tutorial.Special.1"), TestEngine.Find("TutorialMessageWait(Clone)").GetComponentInChildren<TextMesh>().text);
				TestEngine.Tap("TutorialMessageWait(Clone)");
				EngineLoop.Frames(15);
				// Defense and an attack on the skeletons are both refused while the tutorial waits
				// for the special shot at the archers.
				TestEngine.Tap("defenseButton");
				TestEngine.Tap("specialButton0");
				EngineLoop.Frames(15);
				TestBattle.TapTile(skeletons.tile);
				EngineLoop.Frames(15);
				Assert.Null(shipboys.FindEffect("StandardDefense"));
				Assert.Equal(skeletonHitPoints, skeletons.totalHitPoints);
				TestBattle.TapTile(archers.tile);
				Assert.True(TestEngine.RunUntil(() => archers.FindEffect("ShipboyShot") != null, 300), "the special shot is taken");

				// Runs at most 300 rounds of 30 frames. Tutorial messages are tapped away, and on
				// the user's turn with no decision pending the first living enemy is attacked.
				for (var i = 0; i < 300 && !Shown("BattleEndPopup(Clone)"); i++)
				{
					if (Shown("TutorialMessageWait(Clone)"))
						TestEngine.Tap("TutorialMessageWait(Clone)");
					else if (scene.currentPlayer == scene.userPlayer && scene.decision.type == BattleDecisionType.None)
						TestBattle.TapTile(scene.cpuPlayer.aliveArmy[0].tile);
					EngineLoop.Frames(30);
				}
				Assert.True(BattleResult.win);
				Assert.True(TestEngine.RunUntil(() => TestEngine.Find("BattleEndPopup(Clone)").GetComponent<Popup>().isReady, 100));
				TestEngine.Tap("okButton");
				TestEngine.RunTo("adventure");
				Assert.True(TestEngine.RunUntil(() => Shown("AlertPopup(Clone)"), 600), "the battle's outcome is told");
				Assert.Equal(RalteNex.Localization.GetMessage("BattleNodeEvent.Win"), TestEngine.Text("message"));
				map = WorldMap.current;
				Assert.True(map.FindEvent("n2_battle", "battle").isDone);
				Assert.True(map.FindNode("n5_dungeon").isEnabled);
				Assert.True(BattleResult.xp > 0);
				Assert.Equal(BattleResult.xp, Player.current.xp);
				CloseMessage();
				// Closing the outcome message removes the battle's notifications from the saved
				// map data.
				Assert.Null(Player.current.worldMapData.Object("nodes").Object("n2_battle").Object("events").Object("battle").Value("notifications"));

				// the dungeon's battle, surrendered, is told to its own node only
				while (TestEngine.RunUntil(() => Shown("AlertPopup(Clone)") || Shown("InfoPopup(Clone)"), 300))
					CloseMessage(); // the first victory's spell and news
				Assert.True(TestEngine.RunUntil(() => map.mapControlsEnabled, 900), "the map takes the player's taps");
				TestEngine.Tap("n5_dungeon");
				Assert.True(TestEngine.RunUntil(() => Shown("RandomDungeonBattleStartPopup(Clone)"), 900), "the dungeon's popup opens");
				EngineLoop.Frames(15);
				TestEngine.Tap("startButton");
				TestEngine.RunTo("n5_dungeon");
				while (TestEngine.RunUntil(() => Shown("UnitInfoFullPopup(Clone)"), 60))
					CloseMessage();
				// The predicate taps exit on every check until the surrender prompt's yesButton
				// shows.
				Assert.True(TestEngine.RunUntil(() => { TestEngine.Tap("exitButton"); return Shown("yesButton"); }, 900), "the user's turn comes");
				EngineLoop.Frames(15);
				TestEngine.Tap("yesButton");
				Assert.True(TestEngine.RunUntil(() => Shown("BattleEndPopup(Clone)"), 900), "the dungeon's battle ends");
				var nodes = Player.current.worldMapData.Object("nodes");
				// The surrender's notification is kept on n5_dungeon alone.
				Assert.NotNull(nodes.Object("n5_dungeon").Object("events").Object("dungeon").Value("notifications"));
				Assert.Null(nodes.Object("n2_battle").Object("events").Object("battle").Value("notifications"));
			}
		}

		[Fact]
		public void NorthernNewPlayerWinsTheFirstBattleByTappingTheEnemies()
		{
			using (var server = new TestServer())
			{
				TestEngine.StartGame(server.Api);
				TestEngine.NewGame("academyButton");
				// The battle is started straight from a configuration of 6 Skeletons and 3
				// SkeletonArchers at n2_battle.
				BattleConfiguration.StartBattle(new WorldMapBattleConfiguration("n2_battle", new[]
				{
					new BattleSlotConfiguration { creature = CreatureMetadata.Find("Skeleton"), count = 6 },
					new BattleSlotConfiguration { creature = CreatureMetadata.Find("SkeletonArcher"), count = 3 },
				}));
				TestEngine.RunTo("n2_battle");
				TestEngine.Seed(1);
				var scene = BattleScene.current;
				for (var i = 0; i < 300 && !Shown("BattleEndPopup(Clone)"); i++)
				{
					if (Shown("UnitInfoFullPopup(Clone)"))
						CloseMessage();
					else if (scene.currentPlayer == scene.userPlayer && scene.decision.type == BattleDecisionType.None)
						TestBattle.TapTile(scene.cpuPlayer.aliveArmy[0].tile);
					EngineLoop.Frames(30);
				}
				Assert.True(BattleResult.win);
			}
		}

		[Fact]
		public void AnItemTheServerGiftsActsOnThePlayersStacksInBattle()
		{
			// The server is configured with one item gift, PeasantPitchfork, which is given when
			// the game continues.
			using (var server = new TestServer("--GameServer:Gifts:0:type=item", "--GameServer:Gifts:0:name=PeasantPitchfork"))
			{
				ContinueInCity(server, TestEngine.Army(("Peasant", 10)));
				Assert.True(Shown("RewardPopup(Clone)"));
				CloseMessage();
				BattleConfiguration.StartBattle(new WorldMapBattleConfiguration("n2_battle", new[]
				{
					new BattleSlotConfiguration { creature = CreatureMetadata.Find("Skeleton"), count = 6 },
				}));
				TestEngine.RunTo("n2_battle");
				var peasants = BattleScene.current.userPlayer.totalArmy[0];
				// With the item, the 10 peasants' stack reads speed 4 and 9 hit points.
				Assert.Equal(4, peasants.GetEffectiveAttributes().speed);
				Assert.Equal(9, peasants.hitPoints);
			}
		}

		[Fact]
		public void LevelUpsShowTheLevelUpPopupOneLevelAtATime()
		{
			using (var server = new TestServer())
			{
				// Level 1 with the XP of Levels[2] is two levels short. Each level-up gets its own
				// popup, and the second opens after the first closes.
				OpenMap(server, "\"level\":1,\"xp\":" + Tables.Levels[2].XP + ",\"variables\":{\"tutorial2\":true}", false);
				Assert.True(TestEngine.RunUntil(() => Shown("LevelUpPopup(Clone)"), 600), "the level-up popup opens");
				Assert.Equal(2, Player.current.level);
				Assert.Equal("2", TestEngine.Text("levelLabel"));
				CloseMessage();
				Assert.True(TestEngine.RunUntil(() => Shown("LevelUpPopup(Clone)"), 60), "the next level-up follows");
				Assert.Equal(3, Player.current.level);
				CloseMessage();
				Assert.True(TestEngine.RunUntil(() => WorldMap.current.mapControlsEnabled, 300));
				// Once both level-ups are taken, nothing is left to level up.
				Assert.Equal(0, Player.current.ShouldLevelUp());
			}
		}

		[Fact]
		public void FirstLevelUpBringsTheNextCreatureOfTheFaction()
		{
			using (var server = new TestServer())
			{
				OpenMap(server, "\"level\":1,\"xp\":" + Tables.Levels[1].XP, false);
				Assert.True(TestEngine.RunUntil(() => Shown("LevelUpPopup(Clone)"), 600), "the level-up popup opens");
				CloseMessage();
				Assert.True(TestEngine.RunUntil(() => Shown("RewardPopup(Clone)"), 60), "the new squad is shown");
				Assert.Equal(RalteNex.Localization.GetMessage("WorldMap.JoinNewSquad"), TestEngine.Text("text", "RewardPopup(Clone)"));
				// The new squad's size is the level-2 base leadership divided by a peasant's
				// leadership, and the level-up sets tutorial2.
				var peasants = Player.GetAttributeValue(PlayerAttribute.LeadershipBase, 2) / CreatureMetadata.Find("Peasant").leadership;
				Assert.Equal(peasants, Player.current.GetPickedUnit(0).amount);
				Assert.True(Player.current.variables.Bool("tutorial2"));
			}
		}

		[Fact]
		public void MapDecorationPlaysItsRareAnimationAndNewNodesFadeIn()
		{
			using (var server = new TestServer())
			{
				var map = OpenMap(server, "\"level\":3");
				var tree = TestEngine.Find("tree0").GetComponent<PPSprite>();
				// The rare tree animation shows within 9 × 30 frames and hands back to the plain
				// one within 30.
				Assert.True(TestEngine.RunUntil(() => Plays(tree, "tree_rare"), 9 * 30), "the rare animation plays");
				Assert.True(TestEngine.RunUntil(() => Plays(tree, "tree"), 30), "and goes back");

				var node = map.FindNode("n3_gold");
				var mesh = node.GetComponent<MeshFilter>().sharedMesh;
				// A locked node's mesh is drawn fully transparent. Enabling it and calling Refresh
				// fades it in to 255 over about 45 frames.
				Assert.Equal(0, mesh.colors32[0].a);
				node.isEnabled = true;
				map.Refresh();
				EngineLoop.Frames(15);
				Assert.InRange(mesh.colors32[0].a, 77, 178);
				EngineLoop.Frames(30);
				Assert.Equal(255, mesh.colors32[0].a);
			}
		}

		// Rules

		[Fact]
		public void UnbeatenArmyOnTheWayStopsTheHeroWhoCanThenOnlyGoBack()
		{
			using (var server = new TestServer())
			{
				// The army is 40 Peasants and 20 Archers, with n4_fork open but n2_battle not won.
				var map = OpenMap(server, "\"level\":3," + TestEngine.Army(("Peasant", 40), ("Archer", 20)) + ",\"worldMap\":{\"nodes\":{\"n4_fork\":{\"enabled\":true}}}");
				TestEngine.Tap("n4_fork");
				Assert.True(TestEngine.RunUntil(() => Shown("BattleStartPopup(Clone)"), 600), "the army's battle starts");
				// The hero stays at n2_battle, whose battle starts instead of the walk going on.
				Assert.Equal("n2_battle", map.hero.node.name);
				EngineLoop.Frames(15);
				TestEngine.Tap("closeButton");
				EngineLoop.Frames(30);

				// With the battle closed, n4_fork and n6_squad stay out of reach, and only the
				// road back to n1_camp is walked.
				TestEngine.Tap("n4_fork");
				TestEngine.Tap("n6_squad");
				EngineLoop.Frames(60);
				Assert.Equal("n2_battle", map.hero.node.name);
				TestEngine.Tap("n1_camp");
				Assert.True(TestEngine.RunUntil(() => map.hero.node.name == "n1_camp", 600), "the hero goes back the way he came");
			}
		}

		/// <summary>
		/// Opens every far node and marks n2_battle won, for the route tests.
		/// </summary>
		const string FarNodesOpen = ",\"worldMap\":{\"nodes\":{" + BattleWon + ",\"n3_gold\":{\"enabled\":true},\"n4_fork\":{\"enabled\":true},"
			+ "\"n5_dungeon\":{\"enabled\":true},\"n6_squad\":{\"enabled\":true}}}";

		[Fact]
		public void HeroWalksTheShortestRouteFasterTheLongerItIs()
		{
			using (var server = new TestServer())
			{
				var map = OpenMap(server, "\"level\":3" + FarNodesOpen);
				TestEngine.Tap("n6_squad");
				EngineLoop.Frames(3);
				// The long walk to n6_squad runs the hero's clip at 1.2 times its pace.
				Assert.Equal(1.2f, map.hero.GetComponent<FTRuntime.SwfClipController>().rateScale, 3);
				Assert.True(TestEngine.RunUntil(() => map.hero.node.name == "n6_squad", 900), "the hero reaches the node");
				Assert.Equal("n4_fork", map.hero.prevNode.name);
				Assert.True(TestEngine.RunUntil(() => Shown("RestrictedSquadDungeonBattleStartPopup(Clone)"), 60), "the dungeon's popup opens");
			}
		}

		[Fact]
		public void ReroutedHeroKeepsHisSkinsWalkingPace()
		{
			using (var server = new TestServer())
			{
				ContinueInCity(server, "\"level\":3" + FarNodesOpen, faction: "Northern");
				var map = OpenMap();
				var clip = map.hero.GetComponent<FTRuntime.SwfClipController>();
				TestEngine.Tap("n6_squad");
				EngineLoop.Frames(3);
				// The Northern skin's own factor of 1.5 multiplies the 1.2. Rerouted to n3_gold,
				// the hero turns back via n2_battle at the skin's 1.5 alone.
				Assert.Equal(1.2f * 1.5f, clip.rateScale, 3);
				TestEngine.Tap("n3_gold");
				Assert.True(TestEngine.RunUntil(() => map.hero.node.name == "n2_battle", 600));
				EngineLoop.Frames(3);
				Assert.Equal(1.5f, clip.rateScale, 3);
				Assert.True(TestEngine.RunUntil(() => map.hero.node.name == "n3_gold", 600), "the hero takes the new way");
			}
		}

		[Fact]
		public void DraggingScrollsTheCameraWithinTheOpenPartOfTheMap()
		{
			using (var server = new TestServer())
			{
				var map = OpenMap(server, "\"level\":3");
				var camera = Camera.main.transform;
				// h and w are the camera's half-height and half-width in world units, so the
				// expected positions put the view's edges against the limits of the open area.
				float h = Camera.main.orthographicSize, w = h * Camera.main.aspect;
				Near(new Vector2(w, -500), camera.position);
				// Dragging the finger left and up moves the camera right and down until it is held
				// at the limits. Dragging back returns it to the opposite corner.
				Drag(new Vector2(900, 300), new Vector2(100, 700));
				Near(new Vector2(600 + 900 - w, -1000 + h), camera.position);
				Drag(new Vector2(100, 700), new Vector2(1200, 100));
				Near(new Vector2(w, -h), camera.position);

				// Opening n5_dungeon widens the area, and over 200 frames the camera moves to an x
				// between 1480 and 1500.
				map.FindNode("n5_dungeon").isEnabled = true;
				map.Refresh();
				EngineLoop.Frames(200);
				Assert.InRange(camera.position.x, 1480f, 1500f);
			}
		}

		static void Near(Vector2 expected, Vector3 actual)
		{
			// The conversion to Vector2 drops z, so only x and y must lie within 0.01.
			Assert.True(Vector2.Distance(expected, actual) < 0.01f, "camera at " + actual + ", not " + expected);
		}

		/// <summary>
		/// Touch id 3 begins, moves in ten equal steps with a frame each, and ends. Two more frames
		/// then let the drag settle.
		/// </summary>
		static void Drag(Vector2 from, Vector2 to)
		{
			Input.FeedTouch(3, from, TouchPhase.Began);
			EngineLoop.Frame();
			for (int i = 1; i <= 10; i++)
			{
				Input.FeedTouch(3, Vector2.Lerp(from, to, i / 10f), TouchPhase.Moved);
				EngineLoop.Frame();
			}
			Input.FeedTouch(3, to, TouchPhase.Ended);
			EngineLoop.Frames(2);
		}

		[Fact]
		public void BattleOutcomeIsToldOnceAndALostBattleStaysToBeFought()
		{
			using (var server = new TestServer())
			{
				ContinueInCity(server, "\"level\":3");
				// Both notifications share battle id 5. Only the later one, lost in round 4, is
				// told, and it is told once.
				WorldMap.NotifyEvent("n2_battle", "battle", new LitJson.JObject { { "win", false }, { "round", 0 }, { "id", 5 } });
				WorldMap.NotifyEvent("n2_battle", "battle", new LitJson.JObject { { "win", false }, { "round", 4 }, { "id", 5 } });
				OpenMap(false);
				Assert.True(TestEngine.RunUntil(() => Shown("AlertPopup(Clone)"), 600), "the battle's outcome is told");
				Assert.Equal(string.Format(RalteNex.Localization.GetMessage("BattleNodeEvent.Lose"), 4), TestEngine.Text("message"));
				CloseMessage();
				Assert.True(TestEngine.RunUntil(() => WorldMap.current.mapControlsEnabled, 300));
				Assert.False(Shown("AlertPopup(Clone)"));
				// A lost battle stays undone and leaves n4_fork closed.
				Assert.False(WorldMap.current.FindEvent("n2_battle", "battle").isDone);
				Assert.False(WorldMap.current.FindNode("n4_fork").isEnabled);
			}
		}

		[Fact]
		public void PopupOverTheIdleMapLocksItsControlsUntilItCloses()
		{
			using (var server = new TestServer())
			{
				var map = OpenMap(server, "\"level\":3");
				TestEngine.Tap("settingsButton");
				EngineLoop.Frames(15);
				// The settings popup locks the map's controls until it closes.
				Assert.True(map.controlsLocked);
				Assert.False(map.mapControlsEnabled);
				TestEngine.Tap("closeButton");
				EngineLoop.Frames(15);
				Assert.False(map.controlsLocked);
				Assert.True(map.mapControlsEnabled);
			}
		}
	}
}
