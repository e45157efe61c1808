using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>The battle's actions and the CPU opponent, in arena battles against the game server stand-in.</summary>
	public class ActionsTests
	{
		/// <summary>A hero for the CPU side, with runes and one spell.</summary>
		class Hero : IPlayerProvider
		{
			public CreatureFaction faction { get { return CreatureFaction.Knights; } }
			public int level { get { return 5; } }
			public int runes { get { return 6; } }
			public IList<PlayerSpellData> spells { get; } = new List<PlayerSpellData> { new PlayerSpellData("Fire.Arrow", 1) };
			public int GetMaxRunes() { return 6; }
			public int GetMaxRuneRecoveryRound() { return 5; }
			public PlayerSpellData GetAvailableSpell(string name) { return spells.FirstOrDefault(s => s.name == name); }
		}

		/// <summary>An arena battle whose enemy side has a hero.</summary>
		class HeroBattle : WorldMapBattleConfiguration
		{
			public HeroBattle(BattleSlotConfiguration[] enemy) : base("arena", enemy) { }

			public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
			{
				if (location != PlayerLocation.Right)
					return null;
				var cpu = host.AddComponent<BattleCpuPlayer>();
				cpu.side = PlayerSide.Enemy;
				cpu.Setup(new Hero(), null);
				return cpu;
			}
		}

		/// <summary>The AI's draws, always the highest: of weighted choices it takes the last one that has a weight.</summary>
		class HighestRandom : IRandom
		{
			public float value { get { return 0.999f; } }
			public float Range(float min, float max) { return max; }
			public int Range(int min, int max) { return Math.Max(min, max - 1); }
		}

		static readonly FieldInfo CurrentStackField = typeof(BattleScene).GetField("currentStack", BindingFlags.Instance | BindingFlags.NonPublic);

		static CreatureStack Current(BattleScene scene)
		{
			return (CreatureStack)CurrentStackField.GetValue(scene);
		}

		/// <summary>A saved player with swordsmen and archers starts an arena battle against the configuration's enemy.</summary>
		static BattleScene StartArena(TestServer server, Func<BattleConfiguration> configuration)
		{
			var user = new GameServerPlayer { UserId = 1, Token = GameServerCrypto.RandomHex(32), Session = GameServerCrypto.NewSession(), Name = "Player1" };
			lock (server.Store.Sync)
			{
				server.Store.Players.Add(user);
				server.Store.Sessions[user.Session] = user;
			}
			TestEngine.StartGame(server.Api);
			File.WriteAllText(Path.Combine(TestEngine.DataPath, "save.json"), "{\"session\":\"" + user.Session + "\",\"time\":\"" + DateTime.UtcNow.ToString("o")
				+ "\",\"important\":true,\"data\":{\"version\":1,\"faction\":\"Knights\",\"level\":5,\"units\":[{\"name\":\"Swordsman\",\"amount\":10},{\"name\":\"Archer\",\"amount\":10}],"
				+ "\"presets\":[[\"Swordsman\",\"Archer\",null,null,null]],\"currentPreset\":0}}");
			EngineLoop.LoadFirstScene("loader_android");
			TestEngine.RunTo("main");
			Player.current.seenUnits.AddRange(new[] { "Peasant", "SkeletonArcher", "Ogre" });
			BattleConfiguration.StartBattle(configuration());
			Assert.True(EngineLoop.RunUntil(() => BattleScene.current && BattleScene.current.currentRound > 0, 3000));
			return BattleScene.current;
		}

		static BattleSlotConfiguration[] Enemy()
		{
			return new[]
			{
				new BattleSlotConfiguration { creature = CreatureMetadata.Find("Peasant"), count = 20 },
				new BattleSlotConfiguration { creature = CreatureMetadata.Find("SkeletonArcher"), count = 8 },
			};
		}

		static CreatureStack Stack(BattlePlayerBase player, string className)
		{
			return player.totalArmy.First(s => s.creature.metadata.className == className);
		}

		static FieldTile Tile(int x, int y)
		{
			return Field.current.GetTileAtIndex(x, y);
		}

		/// <summary>Runs until the stack's turn waits for the user.</summary>
		static void WaitForTurn(BattleScene scene, CreatureStack stack)
		{
			Assert.True(EngineLoop.RunUntil(() => Current(scene) == stack && scene.decision.type == BattleDecisionType.None, 3000), "no turn for " + stack.name);
			EngineLoop.Frames(5);
		}

		/// <summary>Runs until a stack of the user waits for the user's decision.</summary>
		static CreatureStack WaitForUser(BattleScene scene)
		{
			Assert.True(EngineLoop.RunUntil(() => Current(scene) && Current(scene).player == scene.userPlayer && scene.decision.type == BattleDecisionType.None, 3000), "no turn for the user");
			EngineLoop.Frames(5);
			return Current(scene);
		}

		/// <summary>Puts the stacks where a test wants them, while the user decides.</summary>
		static void Place(BattleScene scene, CreatureStack stack, int x, int y)
		{
			Field.current.AssignStackToTile(stack, Tile(x, y));
			scene.RecalculateActionMap();
		}

		static void TapTile(FieldTile tile)
		{
			TestScene.Tap(Camera.main.WorldToScreenPoint(tile.transform.position), 0);
		}

		[Fact]
		public void TheCpuMovesAttacksUsesSpecialsAndItsHeroCastsSpells()
		{
			using (var server = new TestServer())
			{
				AILogicState.instance.random = new HighestRandom();
				try
				{
					var scene = StartArena(server, () => new HeroBattle(Enemy().Append(new BattleSlotConfiguration { creature = CreatureMetadata.Find("Ogre"), count = 3 }).ToArray()));
					var cpu = scene.cpuPlayer;
					var peasants = Stack(cpu, "Peasant");
					var ogres = Stack(cpu, "Ogre");
					var raged = false;
					var start = peasants.tile;
					var userHitPoints = scene.userPlayer.totalArmy.Sum(s => s.totalHitPoints);
					scene.ui.aiBattleButton.isSelected = true;

					Assert.True(EngineLoop.RunUntil(() => cpu.runes < 6, 3000), "the CPU's hero cast no spell");
					Assert.True(EngineLoop.RunUntil(() => peasants.tile != start || peasants.isDead, 3000), "the CPU's peasants did not move");
					Assert.True(EngineLoop.RunUntil(() =>
					{
						raged |= ogres.FindEffect("OgreRage") != null;
						return cpu.aliveArmy.Count == 0 || scene.userPlayer.aliveArmy.Count == 0;
					}, 20000), "the battle did not end");
					Assert.True(raged, "the CPU's ogres never used their rage");
					Assert.True(scene.userPlayer.totalArmy.Sum(s => s.totalHitPoints) < userHitPoints);
					Assert.Empty(EngineLoop.Errors);
				}
				finally
				{
					AILogicState.instance.random = null;
				}
			}
		}

		[Fact]
		public void MeleeAndProximityBlowsAreStruckBackOnceARound()
		{
			using (var server = new TestServer())
			{
				var scene = StartArena(server, () => new WorldMapBattleConfiguration("arena", Enemy()));
				var swordsmen = Stack(scene.userPlayer, "Swordsman");
				var archers = Stack(scene.userPlayer, "Archer");
				var peasants = Stack(scene.cpuPlayer, "Peasant");
				var skeletons = Stack(scene.cpuPlayer, "SkeletonArcher");
				WaitForUser(scene);
				Place(scene, swordsmen, 3, 2);
				Place(scene, archers, 4, 3);
				Place(scene, peasants, 4, 2);

				var shot = archers.creature.defaultAction;
				shot.UpdateState();
				Assert.False(shot.CanTarget(skeletons.tile));
				Assert.True(shot.CanTarget(peasants.tile));
				Assert.Equal(0.5f, shot.GetDamageInput(peasants.tile).damageFactor);

				var struckBack = new List<bool>();
				for (var i = 0; i < 2; i++)
				{
					var attacker = WaitForUser(scene);
					var hitPoints = attacker.totalHitPoints;
					var peasantsHitPoints = peasants.totalHitPoints;
					TapTile(peasants.tile);
					Assert.True(EngineLoop.RunUntil(() => Current(scene) != attacker, 3000));
					Assert.True(peasants.totalHitPoints < peasantsHitPoints);
					struckBack.Add(attacker.totalHitPoints < hitPoints);
				}
				Assert.Equal(new[] { true, false }, struckBack);
				Assert.Empty(EngineLoop.Errors);
			}
		}

		[Fact]
		public void ShotsBeyondTheAccurateRangeDealHalfAndAreNotStruckBack()
		{
			using (var server = new TestServer())
			{
				var scene = StartArena(server, () => new WorldMapBattleConfiguration("arena", Enemy()));
				var archers = Stack(scene.userPlayer, "Archer");
				var peasants = Stack(scene.cpuPlayer, "Peasant");
				var skeletons = Stack(scene.cpuPlayer, "SkeletonArcher");
				WaitForTurn(scene, archers);
				Place(scene, archers, 0, 1);
				Place(scene, peasants, 6, 1);
				Place(scene, skeletons, 8, 1);

				var shot = archers.creature.defaultAction;
				shot.UpdateState();
				Assert.Equal(ActionTargetCheckInfo.Action, shot.MarkTarget(peasants.tile, false));
				Assert.Equal(1f, shot.GetDamageInput(peasants.tile).damageFactor);
				Assert.Equal(ActionTargetCheckInfo.ActionHalf, shot.MarkTarget(skeletons.tile, false));
				Assert.Equal(0.5f, shot.GetDamageInput(skeletons.tile).damageFactor);

				var hitPoints = archers.totalHitPoints;
				var skeletonsHitPoints = skeletons.totalHitPoints;
				TapTile(skeletons.tile);
				Assert.True(EngineLoop.RunUntil(() => Current(scene) != archers, 3000));
				var lost = skeletonsHitPoints - skeletons.totalHitPoints;
				Assert.InRange(lost, 1, 10 * 3 / 2);
				Assert.Equal(hitPoints, archers.totalHitPoints);
				Assert.Equal(Tile(0, 1), archers.tile);
			}
		}

		[Fact]
		public void AWaitingStackComesBackLastAndADefendingOneStandsOnGuard()
		{
			using (var server = new TestServer())
			{
				var scene = StartArena(server, () => new WorldMapBattleConfiguration("arena", Enemy()));
				var swordsmen = Stack(scene.userPlayer, "Swordsman");
				var archers = Stack(scene.userPlayer, "Archer");
				var defense = swordsmen.GetEffectiveAttributes().physicalDefense;

				WaitForTurn(scene, archers);
				TestEngine.Tap("waitButton");
				WaitForTurn(scene, swordsmen);
				Assert.True(archers.isWaiting);
				TestEngine.Tap("defenseButton");
				Assert.True(EngineLoop.RunUntil(() => Current(scene) != swordsmen, 3000));
				Assert.NotNull(swordsmen.FindEffect("StandardDefense"));
				Assert.Equal(defense + 30, swordsmen.GetEffectiveAttributes().physicalDefense);

				WaitForTurn(scene, archers);
				Assert.Equal(1, scene.currentRound);
				Assert.True(scene.cpuPlayer.aliveArmy.All(s => s.hasFinishedTurn));
			}
		}
	}
}
