/*
 * Plays whole battles through taps and frame steps and checks their outcome: an arena battle
 * fought in initiative order, with its rewards computed and saved to the test server; a surrender;
 * the spell tutorial's rune costs; and the tutorial battle that opens a new game. Battles are
 * started from a saved player continued into the city, except for the tutorial battle, which loads
 * its first scene directly. Helpers wait until it is a stack's turn and no message is open, tap
 * tiles and messages, and read the clip and count each stack shows. A further test writes every
 * kind of battle decision to JSON and reads it back.
 */
using System.Linq;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>The battle: the tutorial battle, an ordinary battle against the CPU on the arena, the decisions' wire format.</summary>
	public class BattleTests
	{
		static BattleSlotConfiguration Slot(string creature, int count)
		{
			return new BattleSlotConfiguration { creature = CreatureMetadata.Find(creature), count = count };
		}

		static BattleScene Scene { get { return BattleScene.current; } }

		static CreatureStack Current()
		{
			// Scene's truth test is Unity's, so a destroyed or missing scene gives null instead of
			// throwing.
			return Scene ? TestBattle.Current(Scene) : null;
		}

		static CreatureStack Stack(BattlePlayerBase player, string name)
		{
			// Looks stacks up by their creature's object name, not by class name, so the
			// tutorial's "Peasant2" and "SkeletonClose" stacks can be found.
			return player.totalArmy.First(s => s.creature.name == name);
		}

		/// <summary>Runs until it is the stack's turn and the user's taps are taken.</summary>
		static void WaitTurn(CreatureStack stack)
		{
			// The turn counts as the user's only once no decision is pending and no tutorial
			// message or chat is open, since an open message takes the taps.
			Assert.True(TestEngine.RunUntil(() => Current() == stack && Scene.decision.type == BattleDecisionType.None && Message() == null, 3000), "no turn of " + stack.name);
			EngineLoop.Frames(10);
		}

		/// <summary>The clip a part of the stack's creature shows (its figure, or an action's clip), and whether it plays.</summary>
		static string Clip(CreatureStack stack, string part)
		{
			var clip = stack.creature.transform.Find(part).GetComponent<FTRuntime.SwfClipController>();
			// Shows "-" when there is no clip, and adds " playing" while the clip runs, for
			// example "idle playing".
			return (clip.clip.clip ? clip.clip.clip.name : "-") + (clip.isPlaying ? " playing" : "");
		}

		/// <summary>The count the stack shows; null while its indication is hidden.</summary>
		static string Count(CreatureStack stack)
		{
			return stack.indication.gameObject.activeInHierarchy ? stack.indication.countLabel.text : null;
		}

		static GameObject Message()
		{
			// Open messages are found among the scene's root objects by their instance names.
			return EngineLoop.Roots.FirstOrDefault(r => r.name == "TutorialMessageWait(Clone)" || r.name == "TutorialMessageCenter(Clone)" || r.name == "Chat(Clone)");
		}

		static void TapMessage(string text)
		{
			// Waits until an open message shows exactly this text, then taps the message by its
			// object's name.
			Assert.True(TestEngine.RunUntil(() => Message() != null && Message().GetComponentsInChildren<TextMesh>().Any(t => t.text == text), 3000), "no message: " + text);
			TestEngine.Tap(Message().name);
			EngineLoop.Frames(5);
		}

		static void TapTile(FieldTile tile)
		{
			TestBattle.TapTile(tile);
			EngineLoop.Frames(5);
		}

		/// <summary>Plays the user's turns to the end: attack the first enemy, or defend when it can't be reached.</summary>
		static void PlayOn(string untilScene)
		{
			// Up to 200 rounds of 30 frames each; the assert after the loop fails if the scene
			// named untilScene has not loaded by then.
			for (int i = 0; i < 200 && TestEngine.Scene != untilScene; i++)
			{
				if (Message() != null)
					TestEngine.Tap(Message().name);
				else if (Scene && Scene.currentPlayer == Scene.userPlayer && Scene.decision.type == BattleDecisionType.None && Scene.cpuPlayer.aliveArmy.Count > 0)
				{
					// Taps the first alive enemy. If the decision is still None afterwards, the
					// tap did nothing, so the stack defends instead.
					TapTile(Scene.cpuPlayer.aliveArmy[0].tile);
					if (Scene && Scene.decision.type == BattleDecisionType.None)
						TestEngine.Tap("defenseButton");
				}
				EngineLoop.Frames(30);
			}
			Assert.Equal(untilScene, TestEngine.Scene);
		}

		/// <summary>A saved game of the faction with a knight and archers picked, continued online into the city.</summary>
		static GameServerPlayer ContinueInTheCity(TestServer server, string faction = "Knights")
		{
			var player = server.AddPlayer();
			// A level 3 player with 100 gold, so that gold changes can be checked against 100.
			TestEngine.ContinueInTheCity(server, player, "{\"version\":1,\"faction\":\"" + faction + "\",\"level\":3,\"gold\":100,"
				+ TestEngine.Army(("Knight", 2), ("Archer", 5)) + ",\"seenUnits\":[\"Ghost\",\"Skeleton\"]}");
			return player;
		}

		[Fact]
		public void ArenaBattleIsFoughtInInitiativeOrderAndItsRewardsSaved()
		{
			using (var server = new TestServer())
			{
				var saved = ContinueInTheCity(server);
				// Fixes the battle's random draws, so the turn order and damage below are the same
				// on each run.
				TestEngine.Seed(3);
				BattleConfiguration.StartBattle(new WorldMapBattleConfiguration("arena", new[] { Slot("Skeleton", 6) }));
				TestEngine.RunTo("arena");
				var knight = Stack(Scene.userPlayer, "Knight");
				var archer = Stack(Scene.userPlayer, "Archer");
				var skeleton = Stack(Scene.cpuPlayer, "Skeleton");

				// round 1: the knight (initiative 13) walks up; the archers (11) wait, so the skeletons (9) go first;
				// the stacks stand in their idle clip from the start
				WaitTurn(knight);
				Assert.Equal(1, Scene.currentRound);
				Assert.Equal("idle playing", Clip(skeleton, "Clip"));
				// The counts shown are the armies' sizes: 2 knights, 5 archers, 6 skeletons.
				Assert.Equal(new[] { "2", "5", "6" }, new[] { knight, archer, skeleton }.Select(Count));
				TapTile(Field.current.GetTileAtIndex(5, 0));
				WaitTurn(archer);
				Assert.Equal("Tile_5_0", knight.tile.name);
				TestEngine.Tap("waitButton");
				Assert.True(TestEngine.RunUntil(() => Current() == skeleton, 600));

				// the waiting archers shoot last in the round, with no retaliation from afar; the shot hits as their attack
				// clip plays, then they stand idle
				WaitTurn(archer);
				Assert.Equal(1, Scene.currentRound);
				var archerHitPoints = archer.totalHitPoints;
				var skeletonHitPoints = skeleton.totalHitPoints;
				TapTile(skeleton.tile);
				// Up to 300 for the hit; the attack clip is checked as soon as it lands.
				Assert.True(TestEngine.RunUntil(() => skeleton.totalHitPoints < skeletonHitPoints, 300));
				Assert.Equal("attack playing", Clip(archer, "Attack"));
				// The archers lose nothing: a shot from afar is not struck back.
				Assert.Equal(archerHitPoints, archer.totalHitPoints);

				// round 2: the knight strikes the skeletons and takes their retaliation; the archers defend
				WaitTurn(knight);
				Assert.Equal(2, Scene.currentRound);
				// In round 2 the attack clip is still set but no longer playing, and the archers
				// stand in their idle clip again.
				Assert.Equal("attack", Clip(archer, "Attack"));
				Assert.Equal("idle playing", Clip(archer, "Clip"));
				var knightHitPoints = knight.totalHitPoints;
				skeletonHitPoints = skeleton.totalHitPoints;
				TapTile(skeleton.tile);
				WaitTurn(archer);
				Assert.True(skeleton.totalHitPoints < skeletonHitPoints);
				Assert.True(knight.totalHitPoints < knightHitPoints, "the skeletons retaliate");
				Assert.True(skeleton.count < 6);
				// The label must follow the skeletons' reduced count.
				Assert.Equal(skeleton.count.ToString(), Count(skeleton));
				TestEngine.Tap("defenseButton");
				Assert.True(TestEngine.RunUntil(() => archer.effects.Any(e => e.id == "StandardDefense"), 100));

				// the auto battle ends it
				TestEngine.Tap("aiBattleButton");
				Assert.True(TestEngine.RunUntil(() => TestEngine.Find("BattleEndPopup(Clone)") != null, 6000), "the battle ends");
				Assert.True(BattleResult.win);
				Assert.Equal(RalteNex.Localization.GetMessage("BattleEndPopup.Victory"), TestEngine.Text("title"));

				// the killed leadership gives gold (2 a point) less the healing of the lost (1 a point), both halved when the
				// auto battle took over before round 3, and experience (1 a point)
				var killed = 6 * 5;
				// Lost leadership counts 24 a knight and 6 an archer; a dead stack counts as all
				// lost.
				var lost = (2 - (knight.isDead ? 0 : knight.count)) * 24 + (5 - (archer.isDead ? 0 : archer.count)) * 6;
				// Rewards are halved when auto battle took over before round 3.
				var factor = Scene.aiBattleActivatedRound < 3 ? 0.5f : 1f;
				var plus = Mathf.RoundToInt(killed * 2 * factor);
				// Worked through with factor 0.5: plus = round(30 * 2 * 0.5) = 30; one knight lost
				// gives round(24 * 0.5) = 12, so gold is 18. Mathf.Min keeps gold from going below
				// zero: a lost value of 96 gives 48, which is cut to 30, so gold is 0.
				Assert.Equal(plus - Mathf.Min(plus, Mathf.RoundToInt(lost * factor)), BattleResult.gold);
				// Experience is the killed leadership, not halved.
				Assert.Equal(killed, BattleResult.xp);
				Assert.Equal(100 + BattleResult.gold, Player.current.gold);
				Assert.Equal(killed, Player.current.xp);
				// The save reaches the server only after the battle, so this waits for its xp
				// before the gold and the battle.finish entry in the log are checked.
				Assert.True(TestEngine.RunUntil(() => saved.Data != null && (int)saved.Data["xp"] == killed, 300), "the rewards are saved to the server");
				Assert.Equal(100 + BattleResult.gold, (int)saved.Data["gold"]);
				Assert.Contains("battle.finish", saved.Log.ToString());

				// The OK button is tapped only once the popup is ready.
				Assert.True(TestEngine.RunUntil(() => TestEngine.Find("BattleEndPopup(Clone)").GetComponent<Popup>().isReady, 100));
				TestEngine.Tap("okButton");
				TestEngine.RunTo("main");
			}
		}

		[Fact]
		public void SurrenderIsALossThatGainsNothing()
		{
			using (var server = new TestServer())
			{
				ContinueInTheCity(server);
				BattleConfiguration.StartBattle(new WorldMapBattleConfiguration("arena", new[] { Slot("Skeleton", 6) }));
				TestEngine.RunTo("arena");
				WaitTurn(Stack(Scene.userPlayer, "Knight"));
				// Exiting asks for confirmation, and yes surrenders.
				TestEngine.Tap("exitButton");
				Assert.True(TestEngine.RunUntil(() => TestEngine.Find("PromptPopup(Clone)") && TestEngine.Find("PromptPopup(Clone)").GetComponent<Popup>().isReady, 100));
				TestEngine.Tap("yesButton");
				Assert.True(TestEngine.RunUntil(() => TestEngine.Find("BattleEndPopup(Clone)") != null, 300));
				Assert.False(BattleResult.win);
				Assert.Equal(BattleWinMode.Surrender, BattleResult.winMode);
				Assert.Equal(RalteNex.Localization.GetMessage("BattleEndPopup.Defeat"), TestEngine.Text("title"));
				// A surrender keeps the 100 gold the player had and gives no experience.
				Assert.Equal(100, Player.current.gold);
				Assert.Equal(0, Player.current.xp);
			}
		}

		[Fact]
		public void SpellTutorialTeachesTheHerosSpellWhichCostsARuneOnceARound()
		{
			using (var server = new TestServer())
			{
				ContinueInTheCity(server, "Northern");
				// The wizard spell is given to the player, so the tutorial has a spell to teach.
				Player.current.spells.Add(new PlayerSpellData(SpellTutorial.SpellWizard, 0));
				BattleConfiguration.StartBattle(new WorldMapBattleConfiguration("n5_dungeon", new[] { Slot("Skeleton", 6) }));
				TestEngine.RunTo("n5_dungeon");
				var user = Scene.userPlayer;
				var knight = Stack(user, "Knight");
				var skeleton = Stack(Scene.cpuPlayer, "Skeleton");

				TapMessage(RalteNex.Localization.GetMessage("Tutorial.Spells.1"));
				TapMessage(RalteNex.Localization.GetMessage("Tutorial.Spells.2"));
				// The defense tap during the tutorial is not carried out: no StandardDefense
				// effect appears.
				TestEngine.Tap("defenseButton");
				EngineLoop.Frames(15);
				Assert.Null(knight.FindEffect("StandardDefense"));
				TestEngine.Tap("rageButton");
				TapMessage(RalteNex.Localization.GetMessage("Tutorial.Spells.4Northern"));
				// Picks the wizard spell from the spell slots; the tile tapped next is its target.
				TestEngine.Tap(TestEngine.Find("slots").transform.Find(SpellTutorial.SpellWizard).gameObject);
				EngineLoop.Frames(10);
				var runes = user.runes;
				var skeletonHitPoints = skeleton.totalHitPoints;
				TapTile(skeleton.tile);
				Assert.True(TestEngine.RunUntil(() => skeleton.totalHitPoints < skeletonHitPoints, 300), "the ice shard hits the skeletons");
				// The cast costs one rune.
				Assert.Equal(runes - 1, user.runes);

				// once a round: the stacks go on without it; the next round gives a rune back and the spell again
				WaitTurn(knight);
				// The spell button stays disabled for the rest of the round, so both stacks
				// defend.
				Assert.False(Scene.ui.rageButton.IsEnabled);
				TestEngine.Tap("defenseButton");
				WaitTurn(Stack(user, "Archer"));
				TestEngine.Tap("defenseButton");
				WaitTurn(knight);
				Assert.Equal(2, Scene.currentRound);
				Assert.True(Scene.ui.rageButton.IsEnabled);
				// Round 2 gives the rune back.
				Assert.Equal(runes, user.runes);
			}
		}

		[Fact]
		public void DecisionsSentInDuelsReadBackAsWritten()
		{
			// One decision of each kind, with and without a target tile.
			var decisions = new[]
			{
				BattleDecision.Wait, BattleDecision.Defend, BattleDecision.Exit, BattleDecision.Lose,
				BattleDecision.Move(new IntVector2(3, 2)), BattleDecision.DefaultAction(new IntVector2(8, 4)),
				BattleDecision.SpecialAction(1, new IntVector2(5, 0)), BattleDecision.SpellAction("Fire.Arrow", new IntVector2(6, 3)),
				BattleDecision.SpellAction("Courage.Boost", null), BattleDecision.Activate(new IntVector2(4, 1)),
			};
			foreach (var decision in decisions)
			{
				var json = new LitJson.JObject();
				decision.WriteJson(json);
				// The JSON is written out as text and parsed again before it is read, so the check
				// covers the whole wire format; Assert.Equal needs the decision read back to equal
				// the one written.
				Assert.Equal(decision, BattleDecision.ReadJson(LitJson.JValue.FromJson(json.ToJson()).Object()));
			}
		}

		[Fact]
		public void TutorialBattleTeachesAndReturnsToNewGame()
		{
			// No TestServer is opened here.
			TestEngine.StartGame("http://127.0.0.1:1/api/");
			// The tutorial battle's scene is loaded directly instead of being reached from the
			// city.
			EngineLoop.LoadFirstScene("battle_start");
			TapMessage(RalteNex.Localization.GetMessage("StartTutorialScript.AgainTutorial"));
			TapMessage(RalteNex.Localization.GetMessage("StartTutorialScript.FinalExam"));
			TapMessage(RalteNex.Localization.GetMessage("StartTutorialScript.DontWait"));

			var user = Scene.userPlayer;
			var peasant = Stack(user, "Peasant");
			var ghost = Stack(Scene.cpuPlayer, "Ghost");
			TapMessage(string.Format(RalteNex.Localization.GetMessage("Tutorial.Basics.1"), 12));
			Assert.Equal("Tile_4_3", ghost.tile.name);
			Assert.Same(peasant, Current());
			TapMessage(RalteNex.Localization.GetMessage("Tutorial.Basics.2"));
			TapMessage(RalteNex.Localization.GetMessage("Tutorial.Basics.3"));
			EngineLoop.Frames(10);

			TapTile(Field.current.GetTileAtIndex(3, 2));
			EngineLoop.Frames(30);
			// The tap on tile 3,2 leaves the peasants on tile 2,3, and the tutorial's arrow
			// message appears. Only after the tap on 3,3 and the following message do they stand
			// on 3,3.
			Assert.Equal("Tile_2_3", peasant.tile.name);
			Assert.NotNull(TestEngine.Find("TutorialMessageArrow(Clone)"));
			TapTile(Field.current.GetTileAtIndex(3, 3));
			TapMessage(RalteNex.Localization.GetMessage("Tutorial.Basics.5"));
			Assert.Equal("Tile_3_3", peasant.tile.name);

			var ghostHitPoints = ghost.totalHitPoints;
			EngineLoop.Frames(10);
			TapTile(ghost.tile);
			Assert.True(TestEngine.RunUntil(() => ghost.totalHitPoints < ghostHitPoints, 300), "the peasants attack the ghost");

			TapMessage(RalteNex.Localization.GetMessage("Tutorial.Basics.7"));
			TapMessage(RalteNex.Localization.GetMessage("Tutorial.Basics.8"));
			// The second peasant stack only defends.
			WaitTurn(Stack(user, "Peasant2"));
			TestEngine.Tap("defenseButton");

			var skeleton = Stack(Scene.cpuPlayer, "SkeletonClose");
			TapMessage(string.Format(RalteNex.Localization.GetMessage("Tutorial.Ranged.1"), 8));
			Assert.Equal("Tile_6_4", skeleton.tile.name);
			TapMessage(RalteNex.Localization.GetMessage("Tutorial.Ranged.2"));
			TapMessage(RalteNex.Localization.GetMessage("Tutorial.Ranged.3"));
			TapMessage(RalteNex.Localization.GetMessage("Tutorial.Ranged.4"));
			EngineLoop.Frames(10);
			var skeletonHitPoints = skeleton.totalHitPoints;
			TapTile(skeleton.tile);
			Assert.True(TestEngine.RunUntil(() => skeleton.totalHitPoints < skeletonHitPoints, 300), "the archers shoot");

			// The rest of the battle is played out until the new game scene loads.
			PlayOn("new_game");
			Assert.True(BattleResult.win);
			// The tutorial battle is won but pays no gold and no experience.
			Assert.Equal(0, Player.current.gold);
			Assert.Equal(0, Player.current.xp);
		}
	}
}
