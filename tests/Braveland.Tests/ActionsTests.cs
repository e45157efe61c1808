/*
 * Drives arena battles through the battle scene with taps and frame steps, then checks that the
 * battle's actions behave as the game's rules require: retaliation, morale, ranged range rules,
 * waiting and defending, the ranged and special variants, and a full battle played by the CPU.
 * Each test opens a TestServer, continues a saved player into the city with StartArena, and starts
 * the battle from there. Arrange and Place move stacks onto known tiles while the user decides,
 * then recompute the action map. Act and PlaySteps fix the battle's dice to a chosen roll, so each
 * shot's damage, miss or drawn effect is known in advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
			/// <summary>
			/// A single spell, so whichever spell the CPU's hero casts costs one of its 6 runes,
			/// and the first test can detect a cast from the rune count alone.
			/// </summary>
			public IList<PlayerSpellData> spells { get; } = new List<PlayerSpellData> { new PlayerSpellData("Fire.Arrow", 1) };
			public int GetMaxRunes() { return 6; }
			public int GetMaxRuneRecoveryRound() { return 5; }
			/// <summary>
			/// Returns null when the hero has no spell of that name.
			/// </summary>
			public PlayerSpellData GetAvailableSpell(string name) { return spells.FirstOrDefault(s => s.name == name); }
		}

		/// <summary>An arena battle whose enemy side has a hero.</summary>
		class HeroBattle : WorldMapBattleConfiguration
		{
			public HeroBattle(BattleSlotConfiguration[] enemy) : base("arena", enemy) { }

			/// <summary>
			/// Only the right-hand side gets a player object here; for every other location this
			/// returns null.
			/// </summary>
			public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
			{
				if (location != PlayerLocation.Right)
					return null;
				// The CPU player lives as a component on the host object it is given, and Setup
				// hands it the hero above.
				var cpu = host.AddComponent<BattleCpuPlayer>();
				cpu.side = PlayerSide.Enemy;
				cpu.Setup(new Hero(), null);
				return cpu;
			}
		}

		/// <summary>The AI's draws, always the highest: of weighted choices it takes the last one that has a weight.</summary>
		class HighestRandom : IRandom
		{
			/// <summary>
			/// Every draw lands at the top of its range; for example, Range(0, 4) gives 3 and
			/// Range(0f, 1f) gives 1.
			/// </summary>
			public float value { get { return 0.999f; } }
			public float Range(float min, float max) { return max; }
			/// <summary>
			/// The int range excludes max, so max - 1 is its highest value; Math.Max keeps an empty
			/// range such as Range(5, 5) at 5 instead of 4.
			/// </summary>
			public int Range(int min, int max) { return Math.Max(min, max - 1); }
		}

		/// <summary>A saved player with an army (swordsmen and archers if none is given) starts an arena battle against the configuration's enemy.</summary>
		static BattleScene StartArena(TestServer server, Func<BattleConfiguration> configuration, params (string name, int count)[] army)
		{
			// An empty army means the default swordsmen and archers.
			if (army.Length == 0)
				army = new[] { ("Swordsman", 10), ("Archer", 10) };
			// The save is a level 5 Knights player; TestEngine.Army adds the army's part of the
			// JSON.
			TestEngine.ContinueInTheCity(server, server.AddPlayer(), "{\"version\":1,\"faction\":\"Knights\",\"level\":5," + TestEngine.Army(army) + "}");
			// Every creature is marked as already seen by the player.
			Player.current.seenUnits.AddRange(CreatureMetadata.FindAll().Select(c => c.className));
			TestEngine.Seed(1); // the CPU's choices
			BattleConfiguration.StartBattle(configuration());
			// Returns only once the scene exists and its first round has begun; otherwise the
			// assert fails after 3000.
			Assert.True(TestEngine.RunUntil(() => BattleScene.current && BattleScene.current.currentRound > 0, 3000));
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

		/// <summary>
		/// Looks a stack up by its creature's class name and throws if the player has no such
		/// stack.
		/// </summary>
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
			// The turn counts as the user's only once no decision is pending; the 5 extra frames
			// then let the scene settle before a test taps anything.
			Assert.True(TestEngine.RunUntil(() => TestBattle.Current(scene) == stack && scene.decision.type == BattleDecisionType.None, 3000), "no turn for " + stack.name);
			EngineLoop.Frames(5);
		}

		/// <summary>Runs until a stack of the user waits for the user's decision.</summary>
		static CreatureStack WaitForUser(BattleScene scene)
		{
			// Unlike WaitForTurn, any user stack will do, and the stack that turned up is
			// returned, so callers get the turn order from the battle itself.
			Assert.True(TestEngine.RunUntil(() => TestBattle.Current(scene) && TestBattle.Current(scene).player == scene.userPlayer && scene.decision.type == BattleDecisionType.None, 3000), "no turn for the user");
			EngineLoop.Frames(5);
			return TestBattle.Current(scene);
		}

		/// <summary>Puts the stacks where a test wants them, while the user decides.</summary>
		static void Place(BattleScene scene, CreatureStack stack, int x, int y)
		{
			Field.current.AssignStackToTile(stack, Tile(x, y));
			// Without recomputing the action map, the scene would still offer moves and targets
			// for the old positions.
			scene.RecalculateActionMap();
		}

		/// <summary>Puts the stacks on their tiles, and every other one on the far rows (3 and 4), out of their way; the first one's actions (and their buttons) see where they stand.</summary>
		static void Arrange(BattleScene scene, params (CreatureStack stack, int x, int y)[] places)
		{
			// Both armies' alive stacks are collected first, because each of them is moved below.
			var all = scene.userPlayer.aliveArmy.Concat(scene.cpuPlayer.aliveArmy).ToList();
			// Every tile is emptied first, so a placement can never land on a stack that is about
			// to move away.
			foreach (var stack in all)
				stack.tile.creature = null;
			foreach (var p in places)
				Field.current.AssignStackToTile(p.stack, Tile(p.x, p.y));
			// Row 4 from x 2 to 10, then row 3 from x 1 to 9: 18 tiles. The query is lazy, so each
			// First below sees the tiles already taken; more than 18 spare stacks would make First
			// throw.
			var far = Enumerable.Range(2, 9).Select(x => Tile(x, 4)).Concat(Enumerable.Range(1, 9).Select(x => Tile(x, 3)));
			foreach (var stack in all.Where(s => places.All(p => p.stack != s)))
				Field.current.AssignStackToTile(stack, far.First(t => t.creature == null));
			scene.RecalculateActionMap();
			// Only the first stack's actions are updated, because that stack is the one about to
			// act.
			foreach (var action in places[0].stack.creature.GetComponents<ActionBase>())
				action.UpdateState();
			YieldInstruction refreshed;
			// The special buttons are refreshed too, so that a following tap on specialButton0
			// sees the new positions.
			foreach (var button in scene.ui.specialButton)
				button.Refresh(out refreshed);
		}

		/// <summary>The stack acts on the tile (with its special action if asked), the battle's dice rolling the share given, to the end of its turn.</summary>
		static void Act(CreatureStack stack, FieldTile tile, float roll, bool special = false)
		{
			var scene = BattleScene.current;
			// Fixed dice make the roll the same for every draw in the turn: 0.99 gives top damage,
			// and 0 makes any shot that can miss do so.
			scene.random = new TestBattle.Dice(roll);
			// The special button has to be tapped before the tile, so that the tile tap uses the
			// special action.
			if (special)
				TestEngine.Tap("specialButton0");
			TestBattle.TapTile(tile);
			// Waits for the stack's whole turn, retaliation included, not only for the first hit.
			Assert.True(TestEngine.RunUntil(() => TestBattle.Current(scene) != stack, 3000), "the turn of " + stack.name + " does not end");
		}

		/// <summary>Plays the user's turns: a stack with steps left takes its next one on its turn, the others defend.</summary>
		static void PlaySteps(BattleScene scene, params (string creature, Action<CreatureStack>[] steps)[] steps)
		{
			// Keyed by class name, so two entries for the same creature would make ToDictionary
			// throw.
			var left = steps.ToDictionary(s => s.creature, s => new Queue<Action<CreatureStack>>(s.steps));
			// At most 30 user turns; a step that never comes round within them leaves its queue
			// non-empty, and the assert after the loop fails.
			for (var turn = 0; turn < 30 && left.Values.Any(q => q.Count > 0); turn++)
			{
				var stack = WaitForUser(scene);
				Queue<Action<CreatureStack>> queue;
				// Steps run in the order the battle gives the stacks turns, and each stack's steps
				// run in the order they are listed.
				if (left.TryGetValue(stack.creature.metadata.className, out queue) && queue.Count > 0)
					queue.Dequeue()(stack);
				else
					TestEngine.Tap("defenseButton");
				Assert.True(TestEngine.RunUntil(() => TestBattle.Current(scene) != stack, 3000), "the turn of " + stack.name + " does not end");
			}
			// Every listed step must have run, and none may have logged an engine error.
			Assert.All(left.Values, Assert.Empty);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void TheCpuMovesAttacksUsesSpecialsAndItsHeroCastsSpells()
		{
			using (var server = new TestServer())
			{
				// The AI logic's random source is shared, so it is reset to null in finally even
				// if an assert fails.
				AILogicState.instance.random = new HighestRandom();
				try
				{
					// Ogres and Calypsos are added to the default enemy so the CPU has stacks with
					// special actions.
					var scene = StartArena(server, () => new HeroBattle(Enemy().Append(new BattleSlotConfiguration { creature = CreatureMetadata.Find("Ogre"), count = 3 })
						.Append(new BattleSlotConfiguration { creature = CreatureMetadata.Find("Calypso"), count = 3 }).ToArray()));
					var cpu = scene.cpuPlayer;
					var peasants = Stack(cpu, "Peasant");
					var ogres = Stack(cpu, "Ogre");
					var raged = false;
					var start = peasants.tile;
					var userHitPoints = scene.userPlayer.totalArmy.Sum(s => s.totalHitPoints);
					// With auto battle selected, the user side plays without taps and the battle
					// runs to its end.
					scene.ui.aiBattleButton.isSelected = true;

					// The hero starts with 6 runes, so any value below 6 shows that a spell was
					// cast.
					Assert.True(TestEngine.RunUntil(() => cpu.runes < 6, 3000), "the CPU's hero cast no spell");
					Assert.True(TestEngine.RunUntil(() => peasants.tile != start || peasants.isDead, 3000), "the CPU's peasants did not move");
					Assert.True(TestEngine.RunUntil(() =>
					{
						// The rage effect is checked on every step and the result is kept once
						// seen, since it may wear off before the battle ends.
						raged |= ogres.FindEffect("OgreRage") != null;
						return cpu.aliveArmy.Count == 0 || scene.userPlayer.aliveArmy.Count == 0;
					}, 20000), "the battle did not end");
					Assert.True(raged, "the CPU's ogres never used their rage");
					// The user's side must have taken some damage from the CPU.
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
				// Swordsmen and archers are both placed next to the peasants, so each can strike
				// them in melee range.
				Place(scene, swordsmen, 3, 2);
				Place(scene, archers, 4, 3);
				Place(scene, peasants, 4, 2);

				// Next to an enemy, the archers may target only the adjacent peasants, and at half
				// damage, not the distant skeletons.
				var shot = archers.creature.defaultAction;
				shot.UpdateState();
				Assert.False(shot.CanTarget(skeletons.tile));
				Assert.True(shot.CanTarget(peasants.tile));
				Assert.Equal(0.5f, shot.GetDamageInput(peasants.tile).damageFactor);

				var struckBack = new List<bool>();
				// Two user turns, whichever of the two stacks comes first: both strike the
				// peasants.
				for (var i = 0; i < 2; i++)
				{
					var attacker = WaitForUser(scene);
					var hitPoints = attacker.totalHitPoints;
					var peasantsHitPoints = peasants.totalHitPoints;
					TestBattle.TapTile(peasants.tile);
					Assert.True(TestEngine.RunUntil(() => TestBattle.Current(scene) != attacker, 3000));
					Assert.True(peasants.totalHitPoints < peasantsHitPoints);
					// Records whether the attacker lost hit points, that is, whether the blow was
					// struck back.
					struckBack.Add(attacker.totalHitPoints < hitPoints);
				}
				// Only the first blow of the round is struck back; the peasants' retaliation is
				// used up by the second one.
				Assert.Equal(new[] { true, false }, struckBack);
				Assert.Empty(EngineLoop.Errors);
			}
		}

		[Fact]
		public void MoraleGivesCriticalBlowsOnTheMapButNotInDuels()
		{
			// the swordsmen of a Knights' hero have morale: a critical blow at a roll under 5% in a battle of the map, not on the duels' arena
			var lost = new List<int>();
			// The same blow is dealt twice: first on a map battle's arena, then on the first
			// league's duel arena.
			foreach (var arena in new[] { "n2_battle", Tables.Leagues[0].Arena })
			{
				using (var server = new TestServer())
				{
					// Swordsmen only, so the swordsmen have the first user turn.
					var scene = StartArena(server, () => new WorldMapBattleConfiguration(arena, Enemy()), ("Swordsman", 10));
					var swordsmen = Stack(scene.userPlayer, "Swordsman");
					var peasants = Stack(scene.cpuPlayer, "Peasant");
					WaitForTurn(scene, swordsmen);
					Arrange(scene, (swordsmen, 4, 1), (peasants, 5, 1));
					var hitPoints = peasants.totalHitPoints;
					// A roll of 0.04 is under the 5% critical chance.
					Act(swordsmen, peasants.tile, 0.04f);
					lost.Add(hitPoints - peasants.totalHitPoints);
				}
			}
			// The map loss must equal the duel loss times the critical factor, rounded; were the
			// factor 2, a duel loss of 37 would have to show as 74 on the map.
			Assert.Equal(Mathf.RoundToInt(lost[1] * CreatureStack.CriticalFactor), lost[0]);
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
				// The peasants stand 6 columns from the archers and the skeletons 8, so that only
				// the skeletons are out of accurate range.
				Place(scene, archers, 0, 1);
				Place(scene, peasants, 6, 1);
				Place(scene, skeletons, 8, 1);

				var shot = archers.creature.defaultAction;
				shot.UpdateState();
				// Action marks a full-damage target, and ActionHalf marks a half-damage one beyond
				// the accurate range.
				Assert.Equal(ActionTargetCheckInfo.Action, shot.MarkTarget(peasants.tile, false));
				Assert.Equal(1f, shot.GetDamageInput(peasants.tile).damageFactor);
				Assert.Equal(ActionTargetCheckInfo.ActionHalf, shot.MarkTarget(skeletons.tile, false));
				Assert.Equal(0.5f, shot.GetDamageInput(skeletons.tile).damageFactor);

				var hitPoints = archers.totalHitPoints;
				var skeletonsHitPoints = skeletons.totalHitPoints;
				TestBattle.TapTile(skeletons.tile);
				Assert.True(TestEngine.RunUntil(() => TestBattle.Current(scene) != archers, 3000));
				var lost = skeletonsHitPoints - skeletons.totalHitPoints;
				// 10 * 3 / 2 is 15 in integer arithmetic; any loss from 1 to 15 passes.
				Assert.InRange(lost, 1, 10 * 3 / 2);
				// The archers keep all their hit points because a shot from afar is not struck
				// back.
				Assert.Equal(hitPoints, archers.totalHitPoints);
				// The archers must still be on their tile: shooting does not move them.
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
				// The archers wait before the swordsmen's turn, so they get their turn again later
				// in the same round.
				TestEngine.Tap("waitButton");
				WaitForTurn(scene, swordsmen);
				Assert.True(archers.isWaiting);
				TestEngine.Tap("defenseButton");
				Assert.True(TestEngine.RunUntil(() => TestBattle.Current(scene) != swordsmen, 3000));
				Assert.NotNull(swordsmen.FindEffect("StandardDefense"));
				// Defending adds 30 to physical defense through the StandardDefense effect.
				Assert.Equal(defense + 30, swordsmen.GetEffectiveAttributes().physicalDefense);

				WaitForTurn(scene, archers);
				// Still round 1, with every CPU stack finished: the waiting stack comes back after
				// all others have acted.
				Assert.Equal(1, scene.currentRound);
				Assert.True(scene.cpuPlayer.aliveArmy.All(s => s.hasFinishedTurn));
			}
		}

		[Fact]
		public void RangedVariantsChargeSplitFallOffMissAndMarkTheirShots()
		{
			using (var server = new TestServer())
			{
				var scene = StartArena(server, () => new WorldMapBattleConfiguration("arena", new[]
				{
					new BattleSlotConfiguration { creature = CreatureMetadata.Find("Ogre"), count = 5 },
					new BattleSlotConfiguration { creature = CreatureMetadata.Find("SkeletonArcher"), count = 30 },
				}), ("Musketeer", 15), ("Ranger", 20), ("Buccaneer", 20), ("Shipboy", 20), ("GoblinSlinger", 20));
				var ogres = Stack(scene.cpuPlayer, "Ogre");
				var archers = Stack(scene.cpuPlayer, "SkeletonArcher");
				var hitPoints = 0;
				// The one hitPoints variable is shared by all steps, and each step sets it again
				// before it acts.
				PlaySteps(scene,
					("Musketeer", new Action<CreatureStack>[]
					{
						m => { Arrange(scene, (m, 0, 0), (ogres, 4, 0)); Act(m, m.tile, 0.5f, true); },
						m =>
						{
							// aimed, the next shot deals the charged damage, with its critical chance
							var musket = (ActionRangedCharged)m.creature.defaultAction;
							// The ogres are 4 columns away, in range of the shot.
							Arrange(scene, (m, 0, 0), (ogres, 4, 0));
							Assert.NotNull(musket.charge);
							// The charged damage against the ogres, computed the same way the
							// battle computes it.
							var charged = CreatureStack.CalculateDamageData(ogres, m, musket, musket.chargedDamage);
							Assert.Equal(musket.chargedDamage.maxValue, musket.GetDamageInput(ogres.tile).maxValue);
							// The average includes the critical chance, with a critical counting
							// for half again; a criticalPercent of 20 gives 1.1 times the average.
							Assert.Equal((1f + musket.chargedDamage.criticalPercent * 0.005f) * charged.average, musket.GetAverageDamage(ogres), 3);
							hitPoints = ogres.totalHitPoints;
							// A roll of 0.99 gives the top of the charged damage.
							Act(m, ogres.tile, 0.99f);
							// The loss is the charged maximum truncated to an int.
							Assert.Equal((int)charged.maxValue, hitPoints - ogres.totalHitPoints);
							// The shot uses up the charge and removes its ChargeShot effect.
							Assert.Null(musket.charge);
							Assert.Null(m.FindEffect("ChargeShot"));
						},
					}),
					("Ranger", new Action<CreatureStack>[]
					{
						r =>
						{
							// each shot of the volley deals its share of the damage
							var volley = (ActionRangedMultiply)r.creature.defaultAction;
							Arrange(scene, (r, 0, 1), (ogres, 4, 1));
							// Each shot of the volley gets 1/shotCount of the damage, so its
							// maximum is computed at that share.
							var shot = CreatureStack.CalculateDamageData(ogres, r, volley, volley.damage, 1f / volley.shotCount).maxValue;
							hitPoints = ogres.totalHitPoints;
							Act(r, ogres.tile, 0.99f);
							// Each share is truncated before it is summed: 3 shots of 10.67 come
							// to 30, not 32.
							Assert.Equal(volley.shotCount * (int)shot, hitPoints - ogres.totalHitPoints);
						},
					}),
					("Buccaneer", new Action<CreatureStack>[]
					{
						b =>
						{
							// the blunderbuss loses reduceFactor percent a hex from rangeReduce hexes on
							var gun = (ActionRangedShotgun)b.creature.defaultAction;
							// The ogres stand at 2 columns and the archers at 5, so only the
							// archers lie past the fall-off range.
							Arrange(scene, (b, 0, 0), (ogres, 2, 0), (archers, 5, 0));
							Assert.Equal(1f, gun.GetDamageInput(ogres.tile).damageFactor);
							// For example, rangeReduce 3 and reduceFactor 10 give 1 - (5 - 3 + 1)
							// * 10 / 100 = 0.7.
							var factor = 1f - (5 - gun.rangeReduce + 1) * gun.reduceFactor / 100f;
							Assert.Equal(factor, gun.GetDamageInput(archers.tile).damageFactor, 4);
							// The top damage with the reduced factor applied is the loss the shot
							// must cause.
							var shot = CreatureStack.CalculateDamageData(archers, b, gun, gun.damage, factor).maxValue;
							hitPoints = archers.totalHitPoints;
							Act(b, archers.tile, 0.99f);
							Assert.Equal((int)shot, hitPoints - archers.totalHitPoints);
						},
					}),
					("Shipboy", new Action<CreatureStack>[]
					{
						s =>
						{
							// the ship boys may miss at any distance
							Arrange(scene, (s, 0, 0), (ogres, 3, 0));
							hitPoints = ogres.totalHitPoints;
							// A roll of 0 makes the ship boys miss, even at 3 columns.
							Act(s, ogres.tile, 0f);
							Assert.Equal(hitPoints, ogres.totalHitPoints);
						},
						s =>
						{
							// their trick shot soaks the powder of shooters; on others it is half marked
							Arrange(scene, (s, 0, 0), (ogres, 3, 0), (archers, 3, 1));
							var trick = s.creature.specialActions[0];
							trick.UpdateState();
							// Against non-shooters the trick shot is half marked; against the
							// shooting archers it is fully marked.
							Assert.Equal(ActionTargetCheckInfo.ActionHalf, trick.MarkTarget(ogres.tile, false));
							Assert.Equal(ActionTargetCheckInfo.Action, trick.MarkTarget(archers.tile, false));
							var factor = archers.GetEffectiveAttributes().damageFactor;
							Act(s, archers.tile, 0.5f, true);
							Assert.NotNull(archers.FindEffect("ShipboyShot"));
							// The effect lowers the archers' damage factor.
							Assert.True(archers.GetEffectiveAttributes().damageFactor < factor);
						},
					}),
					("GoblinSlinger", new Action<CreatureStack>[]
					{
						g =>
						{
							// the slingers miss only beyond proximityAccurate hexes
							var sling = (ActionRangedMissProximity)g.creature.defaultAction;
							// At exactly proximityAccurate columns the shot still hits, even with
							// a roll of 0.
							Arrange(scene, (g, 0, 1), (ogres, sling.proximityAccurate, 1));
							hitPoints = ogres.totalHitPoints;
							Act(g, ogres.tile, 0f);
							Assert.True(ogres.totalHitPoints < hitPoints);
						},
						g =>
						{
							// At 5 columns, beyond the accurate distance here, a roll of 0 misses.
							Arrange(scene, (g, 0, 1), (ogres, 5, 1));
							hitPoints = ogres.totalHitPoints;
							Act(g, ogres.tile, 0f);
							Assert.Equal(hitPoints, ogres.totalHitPoints);
						},
						g =>
						{
							// the insidious shot, aimed at the slingers themselves, hits the enemy of the lowest level
							Arrange(scene, (g, 0, 1), (ogres, 3, 1), (archers, 6, 0));
							hitPoints = ogres.totalHitPoints;
							var archersHitPoints = archers.totalHitPoints;
							// The special action is aimed at the slingers' own tile, yet the
							// archers are hit and the ogres are not.
							Act(g, g.tile, 0.5f, true);
							Assert.Equal(hitPoints, ogres.totalHitPoints);
							Assert.True(archers.totalHitPoints < archersHitPoints);
						},
					}));
			}
		}

		[Fact]
		public void SpecialBlowsDispelDrainAndDrawTheirEffectByWeight()
		{
			using (var server = new TestServer())
			{
				var scene = StartArena(server, () => new WorldMapBattleConfiguration("arena", new[]
				{
					new BattleSlotConfiguration { creature = CreatureMetadata.Find("Ogre"), count = 8 },
				}), ("Shaman", 20), ("Vampire", 10), ("Alchemist", 20));
				var ogres = Stack(scene.cpuPlayer, "Ogre");
				PlaySteps(scene,
					("Shaman", new Action<CreatureStack>[]
					{
						s =>
						{
							// the shaman's bolt breaks the enemy's blessings, not its curses
							Arrange(scene, (s, 0, 1), (ogres, 4, 1));
							// A blessing of the ogres' own side: a defense effect loaded from the
							// swordsman's resources.
							scene.AddEffect(Resources.Load<DefensePercentEffect>("Creatures/Swordsman"), scene.cpuPlayer, ogres, 1, null);
							// A curse put on the ogres by the user's side.
							scene.AddEffect(Resources.Load<CurseEffect>("Creatures/Hunter"), scene.userPlayer, ogres, 1, null);
							var hitPoints = ogres.totalHitPoints;
							Act(s, ogres.tile, 0f);
							Assert.True(ogres.totalHitPoints < hitPoints);
							// The bolt removes the shield wall blessing but leaves the curse.
							Assert.Null(ogres.FindEffect("SwordsmanShieldWall"));
							Assert.NotNull(ogres.FindEffect("HunterVulner"));
						},
					}),
					("Vampire", new Action<CreatureStack>[]
					{
						v =>
						{
							// the drain heals the vampires by factorVampiric of the damage, before the ogres strike back
							var drain = (ActionMeleeVampiricAura)v.creature.specialActions[0];
							Arrange(scene, (v, 0, 0), (ogres, 1, 0));
							// Halves the vampires' hit points so that the drain has something to
							// heal.
							v.TakeRawDamage(null, null, v.totalHitPoints / 2, false, false, null, null);
							var hitPoints = v.totalHitPoints;
							var ogresHitPoints = ogres.totalHitPoints;
							// The special button and the tile are tapped directly instead of
							// through Act, which would wait until the end of the turn, after the
							// ogres had struck back.
							TestEngine.Tap("specialButton0");
							TestBattle.TapTile(ogres.tile);
							// Stops as soon as the ogres lose hit points, before their retaliation
							// reaches the vampires.
							Assert.True(TestEngine.RunUntil(() => ogres.totalHitPoints < ogresHitPoints, 600));
							// For example, if the ogres lose 100 and factorVampiric is 0.25, the
							// vampires gain 25.
							Assert.Equal(hitPoints + Mathf.RoundToInt((ogresHitPoints - ogres.totalHitPoints) * drain.factorVampiric), v.totalHitPoints);
						},
					}),
					("Alchemist", new Action<CreatureStack>[]
					{
						a =>
						{
							// the draw takes each potion by its weight: the first draw past the first one's weight is the second
							var potion = (ActionRandomEffect)a.creature.specialActions[0];
							Arrange(scene, (a, 0, 1), (ogres, 4, 1));
							// With weights 30, 50 and 20, the roll is 30.5 / 100 = 0.305: past the
							// first weight of 30 and within the first two, 80, so the second
							// potion is drawn.
							Act(a, ogres.tile, (potion.items[0].successPercent + 0.5f) / potion.items.Sum(i => i.successPercent), true);
							// Only the second potion's effect is on the ogres.
							Assert.Equal(new[] { false, true, false }, potion.items.Select(i => ogres.FindEffect(i.effect.className) != null).ToArray());
						},
					}));
			}
		}
	}
}
