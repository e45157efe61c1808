/*
 * Checks the battle model's rules directly on the stacks of a live arena battle instead of through
 * taps. Battle continues a level 5 Knights save on a test server, starts the battle and waits for
 * the player's turn, then runs the test body with the scene kept in _scene and asserts that the
 * engine logged no errors. Each body calls the stacks' damage, healing, retaliation and field
 * methods, often with null attackers and actions, and reads counts, hit points, tiles and armies
 * back. Damage builds a damage roll, Stack finds a stack by name across both armies, and
 * DeathWatch records the death callbacks an effect receives.
 */
using System;
using System.Linq;
using BravelandOnline;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>
	/// The battle model's rules (the field, the stacks' damage, death, healing and retaliation) in an arena battle against the
	/// computer: the player's Swordsmen (10) and Archers (10) against Peasants (20) and Skeleton Archers (8), stopped at the
	/// player's first turn.
	/// </summary>
	public class ModelTests
	{
		/// <summary>An effect that notes the death of its stack and of the others.</summary>
		class DeathWatch : CreatureFeatureEffect
		{
			/// <summary>
			/// Goes up each time the handler given back by OnDeath runs, which shows whether the
			/// after-death step was reached.
			/// </summary>
			public int afterDeaths;
			public CreatureStack globalVictim;

			public override void OnDeath(CreatureStack killer, ActionBase action, AnimationSequence animationSequence, out bool preventAfterDeath, out AfterDeathHandler afterDeath)
			{
				preventAfterDeath = false;
				// preventAfterDeath is false so the returned handler is allowed to run.
				afterDeath = s => afterDeaths++;
			}

			public override void OnGlobalDeath(CreatureStack victim, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
			{
				globalVictim = victim;
			}
		}

		BattleScene _scene;

		static ActionDamage Damage(ActionDamageType type, int min, int max, int critical = 0)
		{
			return new ActionDamage { type = type, minValue = min, maxValue = max, criticalPercent = critical };
		}

		CreatureStack Stack(string name)
		{
			// Throws if neither army has a stack of that name.
			return _scene.userPlayer.totalArmy.Concat(_scene.cpuPlayer.totalArmy).First(s => s.name == name);
		}

		void Battle(Action test)
		{
			using (var server = new TestServer())
			{
				// The seen units list both enemies, with and without the (Clone) suffix, so the
				// battle can reach the player's first turn without an encountered-enemy popup.
				TestEngine.ContinueInTheCity(server, server.AddPlayer(), "{\"version\":1,\"faction\":\"Knights\",\"level\":5," + TestEngine.Army(("Swordsman", 10), ("Archer", 10))
					+ ",\"seenUnits\":[\"Peasant\",\"SkeletonArcher\",\"Peasant(Clone)\",\"SkeletonArcher(Clone)\"]}");
				BattleConfiguration.StartBattle(new WorldMapBattleConfiguration("arena", new[] {
					new BattleSlotConfiguration { creature = CreatureMetadata.Find("Peasant"), count = 20 },
					new BattleSlotConfiguration { creature = CreatureMetadata.Find("SkeletonArcher"), count = 8 } }));
				// Waits up to 3000 frames for a battle scene whose current player is the user.
				Assert.True(TestEngine.RunUntil(() => BattleScene.current && BattleScene.current.currentPlayer == BattleScene.current.userPlayer, 3000));
				_scene = BattleScene.current;
				test();
				Assert.Empty(EngineLoop.Errors);
			}
		}

		[Fact]
		public void CreatureViewsMakeStacksOnTheirTiles()
		{
			Battle(() =>
			{
				var archers = CreatureMetadata.Find("Archer");
				Assert.True(archers.creature.isShooter);
				Assert.Same(archers, archers.creature.metadata);
				Assert.Contains(CreatureMetadata.FindAll(), m => m.className == "Ghost");
				var knights = CreatureMetadata.FindFilterSortUnlocked(m => m.faction == CreatureFaction.Knights, (a, b) => a.rareness - b.rareness);
				// Sorted by rareness, the two least rare Knights are Archer and Peasant, and the
				// most rare is Elite.
				Assert.Equal(new[] { "Archer", "Peasant" }, knights.Take(2).Select(m => m.className).OrderBy(n => n));
				Assert.True(knights.All(m => m.faction == CreatureFaction.Knights) && knights.Last().rareness == CreatureRareness.Elite);
				var army = new[] { archers, CreatureMetadata.Find("Peasant"), CreatureMetadata.Find("Ghost") };
				var morale = new int[3];
				CreatureMetadata.CalculateMorale(CreatureFaction.Knights, army, (i, set) => ((CreatureMetadata[])set)[i], morale);
				// Archer and Peasant belong to Knights and get 2 morale; Ghost does not and gets
				// 0.
				Assert.Equal(new[] { 2, 2, 0 }, morale);
				// A negative morale lowers the value (10 with -4 gives 6), while a positive one
				// leaves it at 10.
				Assert.Equal(new[] { 6, 10 }, new[] { CreatureMetadata.ApplyMoralePenalty(10, -4), CreatureMetadata.ApplyMoralePenalty(10, 2) });

				var field = Field.current;
				var swordsmen = Stack("Swordsman");
				Assert.Same(field.GetTileAtIndex(0, 0), swordsmen.tile);
				Assert.Same(swordsmen, swordsmen.tile.creature);
				Assert.Same(swordsmen, swordsmen.creature.stack);
				Assert.Same(swordsmen, swordsmen.creature.defaultAction.owner);
				// Ten Swordsmen of 16 hit points each make 160 total hit points.
				Assert.Equal(new[] { 10, 16, 160, 100 }, new[] { swordsmen.count, swordsmen.hitPoints, swordsmen.totalHitPoints, swordsmen.power });
				Assert.Same(field.GetTileAtIndex(8, 1), Stack("SkeletonArcher").tile);
				Assert.False(swordsmen.creature.isLookingLeft);
				Assert.True(Stack("Peasant").creature.isLookingLeft);
			});
		}

		[Fact]
		public void FieldIsAHexGridOfRowsWithDistancesAroundStacks()
		{
			Battle(() =>
			{
				var field = Field.current;
				// The grid is 11 by 5, but indexes such as (0, 2) and (9, 0) have no tile, so rows
				// differ in length.
				Assert.Equal(new[] { 11, 5 }, new[] { field.tilesWidth, field.tilesHeight });
				Assert.Null(field.GetTileAtIndex(0, 2));
				Assert.Null(field.GetTileAtIndex(9, 0));
				Assert.NotNull(field.GetTileAtIndex(10, 4));

				var middle = field.GetTileAtIndex(4, 2);
				// Enumerating a tile gives its neighbours: six around a middle tile, three at the
				// corner (0, 0).
				Assert.Equal(new[] { "Tile_3_1", "Tile_3_2", "Tile_4_1", "Tile_4_3", "Tile_5_2", "Tile_5_3" }, middle.Select(t => t.name).OrderBy(n => n));
				Assert.Equal(3, field.GetTileAtIndex(0, 0).Count());
				// A point 20 right and 10 up from the tile's centre still maps to that tile; a
				// point far outside maps to none.
				Assert.Same(middle, field.GetTileAtPosition(middle.transform.position + new Vector3(20f, 10f, 0f)));
				Assert.Null(field.GetTileAtPosition(new Vector3(2000f, 0f, 0f)));
				// A lower row gets a higher z than the middle row.
				Assert.True(field.GetZForY(field.GetTileAtIndex(4, 4).transform.position.y) < field.GetZForY(middle.transform.position.y));

				Assert.Equal(4, _scene.GetDistance(0, 1, 4, 3, null));
				Assert.Equal(8, _scene.GetDistance(0, 0, 8, 0, null));

				var swordsmen = Stack("Swordsman");
				// With the Peasants moved to (1, 0), the Swordsmen's path from (0, 0) to (2, 0)
				// must go around them, so the distance grows from 2 to 3.
				Assert.Equal(2, _scene.GetDistance(0, 0, 2, 0, swordsmen));
				field.AssignStackToTile(Stack("Peasant"), field.GetTileAtIndex(1, 0));
				Assert.False(swordsmen.creature.CanPassThroughTile(field.GetTileAtIndex(1, 0)));
				Assert.False(field.GetTileAtIndex(1, 0).IsFreeFor(swordsmen));
				Assert.True(field.GetTileAtIndex(8, 0).IsFreeFor(null));
				Assert.Equal(3, _scene.GetDistance(0, 0, 2, 0, swordsmen));
			});
		}

		[Fact]
		public void DamageComesFromTheRollTheCountDefenseAndCriticalHits()
		{
			Battle(() =>
			{
				var swordsmen = Stack("Swordsman");
				var peasants = Stack("Peasant");
				var attack = peasants.creature.defaultAction;
				Func<ActionDamage, DamageData> data = d => CreatureStack.CalculateDamageData(swordsmen, peasants, attack, d);
				// Twenty Peasants rolling 1 to 3 deal 20 to 60 before defense; the Swordsmen's
				// physical defense of 20 turns that into 16 to 48.
				Assert.Equal(new[] { 16f, 48f }, new[] { data(Damage(ActionDamageType.Physical, 1, 3)).minValue, data(Damage(ActionDamageType.Physical, 1, 3)).maxValue });
				// Magical and raw rolls of 2 are not reduced: 20 × 2 = 40.
				Assert.Equal(40f, data(Damage(ActionDamageType.Magical, 2, 2)).average);
				Assert.Equal(40f, data(Damage(ActionDamageType.Raw, 2, 2)).average);
				var pierced = Damage(ActionDamageType.Physical, 1, 1).CreateDamageInput(1f);
				pierced.defensePiercing = 0.5f;
				// Halving the defense through piercing gives 18 from 20 instead of 16.
				Assert.Equal(18f, CreatureStack.CalculateDamageDataWithEffects(swordsmen, peasants, 20, attack, pierced).minValue);
				swordsmen.creature.attributes.physicalDefense = 90;
				swordsmen.SetAttributesDirty();
				// A defense of 90 still lets 5 of 20 through, not 2, so the cut stops short of the
				// full value.
				Assert.Equal(5f, data(Damage(ActionDamageType.Physical, 1, 1)).minValue);
				swordsmen.creature.attributes.physicalDefense = 20;
				swordsmen.SetAttributesDirty();

				var sequence = AnimationSequence.Acquire();
				// 80 of the 160 hit points take exactly five whole creatures, leaving five at full
				// health.
				Assert.Equal(80, swordsmen.TakeActionDamage(peasants, attack, Damage(ActionDamageType.Physical, 5, 5), 1f, sequence));
				Assert.Equal(new[] { 5, 16, 1 }, new[] { swordsmen.count, swordsmen.hitPoints, swordsmen.consequentDamagesTaken });
				// A roll of 1 with a 100 percent critical chance and a factor of 0.5 deals 15: 80
				// − 15 = 65, so five creatures remain and the top one has 1 hit point.
				Assert.Equal(15, swordsmen.TakeActionDamage(peasants, attack, Damage(ActionDamageType.Raw, 1, 1, 100), 0.5f, sequence));
				Assert.Equal(new[] { 5, 1 }, new[] { swordsmen.count, swordsmen.hitPoints });
				// Raw 3 with a count of 4 deals 12: 65 − 12 = 53, so four creatures remain and the
				// top one has 5 hit points.
				Assert.Equal(12, swordsmen.TakeActionDamage(null, 4, null, Damage(ActionDamageType.Raw, 3, 3), 1f, sequence));
				Assert.Equal(new[] { 4, 5, 53 }, new[] { swordsmen.count, swordsmen.hitPoints, swordsmen.totalHitPoints });
				// Raw damage is taken as given: 53 − 7 = 46.
				Assert.Equal(7, swordsmen.TakeRawDamage(null, null, 7, true, true, sequence, null));
				Assert.Equal(46, swordsmen.totalHitPoints);
				sequence.Release();
			});
		}

		[Fact]
		public void DeathEmptiesTheTileAndTheArmyAndTellsTheEffects()
		{
			Battle(() =>
			{
				var skeletons = Stack("SkeletonArcher");
				var peasants = Stack("Peasant");
				var tile = skeletons.tile;
				var own = new DeathWatch();
				var other = new DeathWatch();
				skeletons.AddEffectToList(own);
				peasants.AddEffectToList(other);

				var sequence = AnimationSequence.Acquire();
				// 100 raw damage only takes the 48 hit points that eight Skeleton Archers have, so
				// the return value is capped at what the stack had.
				Assert.Equal(48, skeletons.TakeActionDamage(Stack("Archer"), null, Damage(ActionDamageType.Raw, 100, 100), 1f, sequence));
				sequence.Release();

				Assert.True(skeletons.isDead);
				Assert.Equal(new[] { 0, 0 }, new[] { skeletons.count, skeletons.totalHitPoints });
				Assert.Null(tile.creature);
				// The dead stack leaves the tile's creature slot and lies on the tile as its top
				// dead creature, leaving the tile free.
				Assert.Same(skeletons, tile.GetTopDeadCreature());
				Assert.True(tile.IsFreeFor(Stack("Archer")));
				Assert.DoesNotContain(skeletons, _scene.cpuPlayer.aliveArmy);
				Assert.Contains(skeletons, _scene.cpuPlayer.totalArmy);
				Assert.Empty(skeletons.effects);
				// The stack's own effect runs its after-death handler once, and the other stack's
				// effect is told who died.
				Assert.Equal(1, own.afterDeaths);
				Assert.Same(skeletons, other.globalVictim);
				// A dead stack takes no more damage.
				Assert.Equal(0, skeletons.TakeActionDamage(null, null, Damage(ActionDamageType.Raw, 5, 5), 1f, null));
			});
		}

		[Fact]
		public void HealingMendsTheTopCreatureAndResurrectionRaisesTheFallen()
		{
			Battle(() =>
			{
				var swordsmen = Stack("Swordsman");
				var sequence = AnimationSequence.Acquire();
				swordsmen.TakeRawDamage(null, null, 40, false, false, sequence, null);
				// 160 − 40 = 120 leaves seven full creatures and a top one with 8 hit points.
				Assert.Equal(new[] { 8, 8 }, new[] { swordsmen.count, swordsmen.hitPoints });
				// Healing only tops up the top creature (8 of 100), while resurrecting restores
				// the two lost creatures for 32.
				Assert.Equal(8, swordsmen.TakeHealing(null, null, 100, CreatureStackHealing.Heal, sequence));
				Assert.Equal(new[] { 8, 16 }, new[] { swordsmen.count, swordsmen.hitPoints });
				Assert.Equal(32, swordsmen.TakeHealing(null, null, 100, CreatureStackHealing.Resurrect, sequence));
				Assert.Equal(new[] { 10, 16 }, new[] { swordsmen.count, swordsmen.hitPoints });
				// A full stack cannot be raised further.
				Assert.Equal(0, swordsmen.TakeHealing(null, null, 100, CreatureStackHealing.Resurrect, sequence));

				var peasants = Stack("Peasant");
				peasants.TakeRawDamage(null, null, 3, false, false, sequence, null);
				peasants.AddEffectToList(new GameObject().AddComponent<CantHealFeature>().CreateEffect());
				// The CantHeal effect blocks healing, even of a wounded stack.
				Assert.Equal(0, peasants.TakeHealing(null, null, 3, CreatureStackHealing.Heal, sequence));

				var skeletons = Stack("SkeletonArcher");
				var tile = skeletons.tile;
				skeletons.TakeRawDamage(null, null, 100, false, false, sequence, null);
				// A dead stack cannot be healed, but resurrecting it with 10 hit points gives two
				// creatures: one full at 6 and a top one at 4.
				Assert.Equal(0, skeletons.TakeHealing(null, null, 10, CreatureStackHealing.Heal, sequence));
				Assert.Equal(10, skeletons.TakeHealing(null, null, 10, CreatureStackHealing.Resurrect, sequence));
				Assert.False(skeletons.isDead);
				Assert.Equal(new[] { 2, 4 }, new[] { skeletons.count, skeletons.hitPoints });
				// The raised stack takes back its tile, leaves the dead pile and rejoins the alive
				// army.
				Assert.Same(skeletons, tile.creature);
				Assert.Null(tile.GetTopDeadCreature());
				Assert.Contains(skeletons, _scene.cpuPlayer.aliveArmy);
				sequence.Release();
			});
		}

		[Fact]
		public void AStackRetaliatesOnceARoundAtItsSide()
		{
			Battle(() =>
			{
				var swordsmen = Stack("Swordsman");
				var peasants = Stack("Peasant");
				var skeletons = Stack("SkeletonArcher");
				// The Peasants are moved next to the Swordsmen at (0, 0); the Archers stay out of
				// reach.
				Field.current.AssignStackToTile(peasants, Field.current.GetTileAtIndex(1, 0));

				Assert.Same(peasants.creature.defaultAction, peasants.CheckRetaliate(swordsmen, true, false));
				// The distant Archers get a retaliation only when the third argument is true.
				Assert.Null(peasants.CheckRetaliate(Stack("Archer"), true, false));
				Assert.NotNull(peasants.CheckRetaliate(Stack("Archer"), true, true));
				Assert.NotNull(peasants.Retaliate(swordsmen, true));
				// A retaliation is spent once used; the check with a false second argument still
				// offers the action, and NewTurn restores it.
				Assert.Null(peasants.Retaliate(swordsmen, true));
				Assert.NotNull(peasants.CheckRetaliate(swordsmen, false, false));
				peasants.NewTurn();
				Assert.NotNull(peasants.Retaliate(swordsmen, true));

				peasants.AddEffectToList(new GameObject().AddComponent<AlwaysRetaliateFeature>().CreateEffect());
				// The always-retaliate effect lets the stack retaliate again and again.
				Assert.NotNull(peasants.Retaliate(swordsmen, true));
				Assert.NotNull(peasants.Retaliate(swordsmen, true));

				Field.current.AssignStackToTile(skeletons, Field.current.GetTileAtIndex(1, 1));
				Assert.NotNull(skeletons.Retaliate(swordsmen, true));
				var sequence = AnimationSequence.Acquire();
				skeletons.TakeRawDamage(null, null, 100, false, false, sequence, null);
				sequence.Release();
				// A dead stack gets no retaliation.
				Assert.Null(swordsmen.CheckRetaliate(skeletons, false, true));
			});
		}
	}
}
