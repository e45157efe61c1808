using System;
using System.Linq;
using BravelandOnline;
using RalteNex;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>Creature effects, innate features, item effects and effect visuals in an arena battle.</summary>
	public class EffectsTests
	{
		/// <summary>The user's army (preset 1) against the computer's in the arena, with more of the save (items) given as JSON.</summary>
		static BattleScene Battle(TestServer server, string save, (string name, int count)[] army, params (string name, int count)[] enemy)
		{
			// Every creature of both armies goes into seenUnits; a name on both sides, such as
			// Peasant, is listed twice.
			var seen = string.Join(",", army.Concat(enemy).Select(u => "\"" + u.name + "\""));
			// The save text goes in just before the closing brace, so it must start with a comma;
			// an empty string adds nothing.
			TestEngine.ContinueInTheCity(server, server.AddPlayer(), "{\"version\":1,\"faction\":\"Knights\",\"level\":20," + TestEngine.Army(army)
				+ ",\"seenUnits\":[" + seen + "]" + save + "}");
			BattleConfiguration.StartBattle(new WorldMapBattleConfiguration("arena",
				enemy.Select(u => new BattleSlotConfiguration { creature = CreatureMetadata.Find(u.name), count = u.count }).ToArray()));
			// Fails the test if the arena has no scene with a current player within 3000 frames.
			Assert.True(TestEngine.RunUntil(() => BattleScene.current && BattleScene.current.currentPlayer, 3000));
			return BattleScene.current;
		}

		static CreatureStack Stack(BattleScene scene, string name)
		{
			// The user's army is searched first, so a name on both sides always yields the user's
			// stack, and a missing name throws.
			return scene.userPlayer.totalArmy.Concat(scene.cpuPlayer.totalArmy).First(s => s.creature.metadata.className == name);
		}

		static bool IsCurrent(CreatureStack stack)
		{
			// A stack without an indication, or whose indication is destroyed, never counts as
			// current.
			return stack.indication && stack.indication.currentMark.activeSelf;
		}

		/// <summary>Plays the battle until the condition holds, the user's stacks defending on their turns.</summary>
		static void Play(BattleScene scene, Func<bool> until)
		{
			for (int frame = 0; frame < 20000; frame++)
			{
				if (until())
					return;
				// Defends only every 30th frame, which gives a new turn time to settle and keeps
				// one turn from taking two taps.
				if (frame % 30 == 29 && scene.userPlayer.aliveArmy.Any(IsCurrent))
					TestEngine.Tap("defenseButton");
				EngineLoop.Frame();
			}
			// The cap of 20000 frames keeps a battle that never reaches the condition from hanging
			// the run.
			Assert.Fail("the battle did not come to it");
		}

		/// <summary>Plays the battle to the stack's turn in a round after the one given, and lets its input begin.</summary>
		static void RunToTurn(BattleScene scene, CreatureStack stack, int afterRound = 0)
		{
			// A turn in a round not past afterRound doesn't count, so with 1 the stack's turn in
			// round 1 is skipped.
			Play(scene, () => scene.currentRound > afterRound && IsCurrent(stack));
			// The ten frames let the turn's input begin before the next tap.
			EngineLoop.Frames(10);
		}

		/// <summary>The indicator of that name shown over the tile (waiting for it a while).</summary>
		static FieldTileIndicator Indicator(FieldTile tile, string name)
		{
			FieldTileIndicator found = null;
			// Instantiated indicators carry the "(Clone)" suffix. After 300 frames without a
			// match, null is returned.
			TestEngine.RunUntil(() => (found = tile.GetComponentsInChildren<FieldTileIndicator>().FirstOrDefault(i => i.name == name + "(Clone)")) != null, 300);
			return found;
		}

		/// <summary>An effect builder of a spell's or a creature's view.</summary>
		static T View<T>(string path) where T : Component
		{
			return Resources.Load<T>(path);
		}

		static CreatureStackEffect Cast(BattleScene scene, ICreatureStackEffectBuilder builder, CreatureStack target)
		{
			// The caster is always the user's player, even when the target is an enemy stack.
			return scene.AddEffect(builder, scene.userPlayer, target, 1, null);
		}

		/// <summary>The most damage that the source's default action deals to the target, as the battle reckons it.</summary>
		static float Blow(CreatureStack source, CreatureStack target)
		{
			var action = source.creature.defaultAction;
			// The target goes first and the source second.
			return CreatureStack.CalculateDamageData(target, source, action, action.GetDamageDisplayInfo()).maxValue;
		}

		static float MinBlow(CreatureStack source, CreatureStack target)
		{
			var action = source.creature.defaultAction;
			return CreatureStack.CalculateDamageData(target, source, action, action.GetDamageDisplayInfo()).minValue;
		}

		/// <summary>A value computed with the stack's effect made by T taken away for the while.</summary>
		static float Without<T>(BattleScene scene, CreatureStack stack, Func<float> value)
		{
			// Matches an effect whose type is nested in T. First throws if the stack has none.
			var effect = stack.effects.First(e => e.GetType().DeclaringType == typeof(T));
			scene.RemoveEffect(effect);
			var result = value();
			// The same effect object goes back on the list directly, not through a new cast.
			stack.AddEffectToList(effect);
			return result;
		}

		[Fact]
		public void CastedStatEffectsChangeTheStackUntilTheyWearOff()
		{
			using (var server = new TestServer())
			{
				var scene = Battle(server, "", new[] { ("Crossbowman", 10) }, ("Peasant", 20));
				var bow = Stack(scene, "Crossbowman");
				var peasants = Stack(scene, "Peasant");
				RunToTurn(scene, bow);
				var a = bow.GetEffectiveAttributes();
				int physical = a.physicalDefense, magical = a.magicalDefense, initiative = a.initiative;
				var taken = Blow(peasants, bow);

				// the defense of the Defend decision holds through the enemy's turn and ends with the stack's next turn
				TestEngine.Tap("defenseButton");
				RunToTurn(scene, bow, 1);
				// The Defend decision adds 30 physical defense.
				Assert.Equal(physical + 30, bow.GetEffectiveAttributes().physicalDefense);
				Assert.True(Blow(peasants, bow) < taken);
				// The crossbowmen shoot the peasants, which ends the turn and lets the defense
				// lapse by the stack's next turn.
				TestBattle.TapTile(peasants.tile);
				RunToTurn(scene, bow, 2);
				Assert.Equal(physical, bow.GetEffectiveAttributes().physicalDefense);

				// defense in percents and a weaker physical armour; earlier turns
				Cast(scene, View<DefensePercentEffect>("Creatures/Swordsman"), bow);
				Cast(scene, View<DefenseFactorEffect>("Spells/Darkness.DestroyArmor"), bow);
				Cast(scene, View<InitiativeEffect>("Creatures/Arbalester"), bow);
				Cast(scene, View<InspirationEffect>("Creatures/Priest"), bow);
				a = bow.GetEffectiveAttributes();
				Assert.Equal(physical + 20, a.physicalDefense);
				Assert.Equal(magical + 10, a.magicalDefense);
				Assert.Equal(0.5f, a.physicalDefenseFactor);
				Assert.Equal(1f, a.magicalDefenseFactor);
				Assert.Equal(initiative + 6, a.initiative);
				Assert.Equal(CreatureStackEffectIndication.Positive, bow.FindEffect("ArbalesterFocus").GetIndication());

				// a cursed and frightened enemy takes more damage, deals less and acts later
				var dealt = Blow(bow, peasants);
				taken = Blow(peasants, bow);
				var peasantsInitiative = peasants.GetEffectiveAttributes().initiative;
				Cast(scene, View<CurseEffect>("Spells/Darkness.BlackSpot"), peasants);
				Cast(scene, View<FearEffect>("Creatures/GhostDreadful"), peasants);
				// The tolerance of 1 allows for rounding: a blow of 47 becomes 56.4, which the
				// expected value rounds to 56.
				Assert.Equal(Mathf.RoundToInt(dealt * 1.2f), Blow(bow, peasants), 1f);
				Assert.Equal(Mathf.RoundToInt(taken * 0.75f), Blow(peasants, bow), 1f);
				Assert.Equal(peasantsInitiative - 3, peasants.GetEffectiveAttributes().initiative);
				Assert.Equal(CreatureStackEffectIndication.Negative, peasants.FindEffect("Darkness.BlackSpot").GetIndication());
			}
		}

		[Fact]
		public void DamageRollEffectsNarrowOrRaiseTheRoll()
		{
			using (var server = new TestServer())
			{
				var scene = Battle(server, "", new[] { ("Archer", 10), ("Crossbowman", 10) }, ("Peasant", 20));
				var archers = Stack(scene, "Archer");
				var bow = Stack(scene, "Crossbowman");
				var peasants = Stack(scene, "Peasant");
				RunToTurn(scene, archers);
				// The roll needs a real range, or the concentration effects below would show no
				// difference.
				float least = MinBlow(bow, peasants), most = Blow(bow, peasants);
				Assert.True(least < most);

				// half way from the least roll to the most, then the most every time
				Cast(scene, View<ConcentrationFactorEffect>("Spells/Nature.Concentration"), bow);
				Assert.True(MinBlow(bow, peasants) > least && MinBlow(bow, peasants) < most);
				Cast(scene, View<ConcentrationEffect>("Creatures/Wizard"), bow);
				Assert.Equal(most, MinBlow(bow, peasants));

				// a berserk stack hits harder and takes its allies for enemies: the AI plays its turn
				Assert.False(scene.IsEnemy(bow, null, archers));
				var archersHitPoints = archers.totalHitPoints;
				Cast(scene, View<BerserkEffect>("Creatures/Ogre"), bow);
				Assert.Equal(Mathf.RoundToInt(most * 1.5f), Blow(bow, peasants), 1f);
				Assert.True(scene.IsEnemy(bow, null, archers));
				TestEngine.Tap("defenseButton");
				RunToTurn(scene, archers, 1);
				Assert.True(archers.totalHitPoints < archersHitPoints, "the berserk crossbowmen shoot the archers beside them");
			}
		}

		[Fact]
		public void ReactiveAndOverTimeEffectsDealTheirDamage()
		{
			using (var server = new TestServer())
			{
				var scene = Battle(server, "", new[] { ("Barbarian", 8) }, ("Peasant", 40));
				var barbarian = Stack(scene, "Barbarian");
				var peasants = Stack(scene, "Peasant");
				// A fixed roll keeps the damage and the poison burn below repeatable.
				scene.random = new TestBattle.Dice(0.5f);
				RunToTurn(scene, barbarian);

				// the burst: faster, stronger and less guarded until the stack's next turn
				var a = barbarian.GetEffectiveAttributes();
				int speed = a.speed, physical = a.physicalDefense;
				var damageFactor = a.damageFactor;
				Cast(scene, View<BurstEffect>("Creatures/Barbarian"), barbarian);
				a = barbarian.GetEffectiveAttributes();
				Assert.Equal(speed + 2, a.speed);
				Assert.Equal(damageFactor + 0.2f, a.damageFactor, 3);
				// Floored: a defense of 7 becomes 5.6, then 5.
				Assert.Equal(Mathf.FloorToInt(physical * 0.8f), a.physicalDefense);

				// a fire shield burns back the one who strikes its stack close; poison burns at the start of the stack's turns
				Cast(scene, View<BackfireEffect>("Spells/Fire.Shield"), peasants);
				Cast(scene, View<BurnEffect>("Spells/Mystics.Poison"), peasants);
				// The barbarian is moved to the tile left of the peasants, so the tap is a close
				// blow and the fire shield answers it.
				global::Field.current.AssignStackToTile(barbarian, global::Field.current.GetTileAtIndex(peasants.tile.tileX - 1, peasants.tile.tileY));
				var hitPoints = peasants.totalHitPoints;
				TestBattle.TapTile(peasants.tile);
				var back = Indicator(barbarian.tile, "BackfireIndicator");
				Assert.NotNull(back);
				// The backfire is 30% of the damage dealt, rounded, and never less than 1: 47 lost
				// hit points show as 14.
				Assert.Equal(Mathf.Max(1, Mathf.RoundToInt((hitPoints - peasants.totalHitPoints) * 0.3f)).ToString(), back.value.text);
				// The poison is measured only after the barbarian's turn has passed, so the blow
				// isn't counted as a burn.
				Assert.True(TestEngine.RunUntil(() => !IsCurrent(barbarian), 600));
				hitPoints = peasants.totalHitPoints;
				Assert.True(TestEngine.RunUntil(() => peasants.totalHitPoints < hitPoints, 3000), "the poison burns");
				Assert.InRange(hitPoints - peasants.totalHitPoints, 4, 6);

				RunToTurn(scene, barbarian, 1);
				Assert.Equal(speed, barbarian.GetEffectiveAttributes().speed);
			}
		}

		[Fact]
		public void EvadedAndVeiledBlowsMiss()
		{
			using (var server = new TestServer())
			{
				var scene = Battle(server, "", new[] { ("Crossbowman", 10) }, ("Peasant", 20));
				var bow = Stack(scene, "Crossbowman");
				var peasants = Stack(scene, "Peasant");
				// A roll of 0 makes every chance-based outcome below repeat from run to run.
				scene.random = new TestBattle.Dice(0f);
				RunToTurn(scene, bow);

				Cast(scene, View<EvasionEffect>("Creatures/Monk"), peasants);
				var hitPoints = peasants.totalHitPoints;
				TestBattle.TapTile(peasants.tile);
				Assert.NotNull(Indicator(peasants.tile, "EvasionIndicator"));
				Assert.Equal(hitPoints, peasants.totalHitPoints);

				// the evasion has worn off; the veiled shooter misses
				RunToTurn(scene, bow, 2);
				Assert.Null(peasants.FindEffect("MonkEvasion"));
				Cast(scene, View<RangedMeleeVeilEffect>("Creatures/Thorn"), bow);
				TestBattle.TapTile(peasants.tile);
				Assert.NotNull(Indicator(peasants.tile, "MissIndicator"));
				Assert.Equal(hitPoints, peasants.totalHitPoints);

				// In round 3 the veil is gone and the same shot lands.
				RunToTurn(scene, bow, 3);
				TestBattle.TapTile(peasants.tile);
				Assert.True(TestEngine.RunUntil(() => peasants.totalHitPoints < hitPoints, 600));
			}
		}

		[Fact]
		public void HypnotisedStackActsForTheCasterForOneTurn()
		{
			using (var server = new TestServer())
			{
				var scene = Battle(server, "", new[] { ("Calypso", 4) }, ("Peasant", 8), ("Swordsman", 10));
				var calypso = Stack(scene, "Calypso");
				var peasants = Stack(scene, "Peasant");
				var swordsmen = Stack(scene, "Swordsman");
				RunToTurn(scene, calypso);

				// the swordsmen lead more than the calypsos can hold: the tap on them does nothing
				TestEngine.Tap("specialButton0");
				TestBattle.TapTile(swordsmen.tile);
				// These frames give a wrongly accepted target time to change sides before the
				// check.
				EngineLoop.Frames(30);
				Assert.Same(scene.cpuPlayer, swordsmen.player);
				TestBattle.TapTile(peasants.tile);
				Assert.True(TestEngine.RunUntil(() => peasants.player == scene.userPlayer, 300));

				// the peasants' next turn is the user's to play; then they go back
				RunToTurn(scene, peasants);
				Assert.Same(scene.userPlayer, scene.currentPlayer);
				Assert.True(scene.IsEnemy(peasants, null, swordsmen));
				TestEngine.Tap("defenseButton");
				Assert.True(TestEngine.RunUntil(() => peasants.player == scene.cpuPlayer, 600));
				Assert.Null(peasants.FindEffect("CalypsoHypnosis"));
			}
		}

		[Fact]
		public void ConditionalEffectsChooseWhomTheyAffect()
		{
			using (var server = new TestServer())
			{
				var scene = Battle(server, "", new[] { ("Priest", 3), ("Crossbowman", 5), ("Calypso", 4) }, ("Peasant", 6), ("Skeleton", 10), ("Knight", 2));
				var priest = Stack(scene, "Priest");
				var bow = Stack(scene, "Crossbowman");
				var calypso = Stack(scene, "Calypso");
				var peasants = Stack(scene, "Peasant");
				var skeletons = Stack(scene, "Skeleton");
				var knights = Stack(scene, "Knight");
				RunToTurn(scene, calypso);

				var faction = View<FactionConditionalEffectBuilder>("Creatures/Monk");
				Assert.True(faction.CanAffect(bow));
				Assert.False(faction.CanAffect(skeletons));
				// Resources.Load returns a shared asset, so exclude is set on a copy and the
				// loaded builder stays as it was for later calls.
				var others = UnityEngine.Object.Instantiate(faction);
				others.exclude = true;
				Assert.False(others.CanAffect(bow));
				Assert.True(others.CanAffect(skeletons));

				var shooters = View<IsShooterConditionalEffectBuilder>("Creatures/Wizard");
				Assert.True(shooters.CanAffect(bow));
				Assert.False(shooters.CanAffect(peasants));

				var low = View<LevelConditionalEffectBuilder>("Creatures/GhostDreadful");
				Assert.True(low.CanAffect(peasants));
				Assert.False(low.CanAffect(knights));
				// A cast on a stack the builder cannot affect returns null and adds nothing.
				Assert.Null(Cast(scene, low, knights));
				Assert.Empty(knights.effects);

				// the priests inspire low stacks and themselves; the calypsos hold as much leadership as their count allows
				var inspiration = ((ActionBuff)priest.creature.specialActions[0]).effect;
				Assert.True(inspiration.CanAffect(bow));
				Assert.True(inspiration.CanAffect(priest));
				Assert.False(inspiration.CanAffect(knights));
				var hypnosis = ((ActionBuff)calypso.creature.specialActions[0]).effect2.effect;
				Assert.True(hypnosis.CanAffect(peasants));
				Assert.False(hypnosis.CanAffect(skeletons));
				Assert.False(hypnosis.CanAffect(knights));
				Assert.False(calypso.creature.specialActions[0].CanTarget(knights.tile), "the hypnosis targets none it cannot hold");
				Assert.NotNull(Cast(scene, hypnosis, peasants));
			}
		}

		[Fact]
		public void DamageFeaturesActOnTheirBlows()
		{
			using (var server = new TestServer())
			{
				var scene = Battle(server, "", new[] { ("Hunter", 4), ("Crossbowman", 5), ("Arbalester", 3), ("Barbarian", 4), ("Ogre", 2) },
					("Bat", 5), ("Peasant", 10), ("Swordsman", 5));
				var hunter = Stack(scene, "Hunter");
				var bow = Stack(scene, "Crossbowman");
				var arbalester = Stack(scene, "Arbalester");
				var barbarian = Stack(scene, "Barbarian");
				var ogre = Stack(scene, "Ogre");
				var bat = Stack(scene, "Bat");
				var peasants = Stack(scene, "Peasant");
				var swordsmen = Stack(scene, "Swordsman");
				RunToTurn(scene, hunter);

				// the hunter hits beasts harder, not men
				Assert.Equal(Without<BeastsPunisherFeature>(scene, hunter, () => Blow(hunter, bat)) * 1.5f, Blow(hunter, bat), 1f);
				Assert.Equal(Without<BeastsPunisherFeature>(scene, hunter, () => Blow(hunter, peasants)), Blow(hunter, peasants));

				// the arbalesters' bolts pierce half the armour
				Assert.True(Blow(arbalester, swordsmen) > Without<DefensePiercingFeature>(scene, arbalester, () => Blow(arbalester, swordsmen)));

				// the crossbowmen shoot harder from 3 tiles or less
				Assert.Equal(Without<DeadShootFeature>(scene, bow, () => Blow(bow, peasants)), Blow(bow, peasants));
				// Moves the crossbowmen three tiles left of the peasants, within the range where
				// the dead shot applies.
				global::Field.current.AssignStackToTile(bow, global::Field.current.GetTileAtIndex(peasants.tile.tileX - 3, peasants.tile.tileY));
				Assert.Equal(Without<DeadShootFeature>(scene, bow, () => Blow(bow, peasants)) * 1.25f, Blow(bow, peasants), 1f);

				// the barbarians hit harder while more than half of them stand; the ogres, the more of them are lost
				var sequence = AnimationSequence.Acquire();
				Assert.Equal(1.25f, barbarian.GetEffectiveAttributes().damageFactor, 3);
				// The damage equals three barbarians' maximum hit points, so of 4 only 1 stands,
				// which is not more than half.
				barbarian.TakeRawDamage(null, null, barbarian.GetEffectiveAttributes().maxHitPoints * 3, true, true, sequence, null);
				Assert.Equal(1f, barbarian.GetEffectiveAttributes().damageFactor, 3);
				Assert.Equal(1f, ogre.GetEffectiveAttributes().damageFactor, 3);
				// One ogre of 2 is lost, so the factor rises from 1 to 1.25.
				ogre.TakeRawDamage(null, null, ogre.GetEffectiveAttributes().maxHitPoints, true, true, sequence, null);
				Assert.Equal(1.25f, ogre.GetEffectiveAttributes().damageFactor, 3);
				Assert.True(TestEngine.RunUntil(sequence.CheckFinished, 300));
				sequence.Release();
			}
		}

		[Fact]
		public void MomentFeaturesActWhenTheirMomentComes()
		{
			using (var server = new TestServer())
			{
				var scene = Battle(server, "", new[] { ("Crossbowman", 5), ("Swordsman", 5), ("Monk", 3), ("Yeti", 1), ("Calypso", 2) },
					("Bat", 5), ("Thorn", 3), ("GhostDreadful", 2), ("Peasant", 1), ("Ent", 1));
				var bow = Stack(scene, "Crossbowman");
				var swordsmen = Stack(scene, "Swordsman");
				var ent = Stack(scene, "Ent");
				var yeti = Stack(scene, "Yeti");
				var calypso = Stack(scene, "Calypso");
				var monk = Stack(scene, "Monk");
				var bat = Stack(scene, "Bat");
				var thorns = Stack(scene, "Thorn");
				var ghosts = Stack(scene, "GhostDreadful");
				var peasant = Stack(scene, "Peasant");
				scene.random = new TestBattle.Dice(0f);
				RunToTurn(scene, bow);

				// the ent never moves; the dreadful ghosts can't be healed; the swordsmen strike back at every blow
				Assert.Equal(0, ent.GetEffectiveAttributes().effectiveSpeed);
				var sequence = AnimationSequence.Acquire();
				ghosts.TakeRawDamage(null, null, 10, true, true, sequence, null);
				Assert.Equal(0, ghosts.TakeHealing(null, null, 10, CreatureStackHealing.Heal, sequence));
				global::Field.current.AssignStackToTile(peasant, global::Field.current.GetTileAtIndex(swordsmen.tile.tileX + 1, swordsmen.tile.tileY));
				// Swordsmen retaliate on every blow, so the second retaliation still returns a
				// result.
				Assert.NotNull(swordsmen.Retaliate(peasant, true));
				Assert.NotNull(swordsmen.Retaliate(peasant, true));
				Assert.NotNull(peasant.Retaliate(swordsmen, true));
				// The peasant's single retaliation is spent after one use.
				Assert.Null(peasant.Retaliate(swordsmen, true));

				// the yeti's blows grow with each blow it takes; the calypsos' with each stack they finish off
				var yetiBlow = Blow(yeti, bat);
				yeti.TakeRawDamage(null, null, 5, true, true, sequence, null);
				Assert.Equal(Mathf.Round(yetiBlow * 1.25f), Blow(yeti, bat), 1f);
				var calypsoBlow = Blow(calypso, bat);
				// A fixed 50 damage finishes the one peasant and so counts as a stack the calypsos
				// finish off.
				peasant.TakeActionDamage(calypso, calypso.creature.defaultAction, new ActionDamage { type = ActionDamageType.Physical, minValue = 50, maxValue = 50 }, 1f, sequence);
				Assert.True(peasant.isDead);
				Assert.Equal(Mathf.Round(calypsoBlow * 1.1f), Blow(calypso, bat), 1f);
				Assert.True(TestEngine.RunUntil(sequence.CheckFinished, 300));
				sequence.Release();

				// the bat evades a shot of a low stack
				var hitPoints = bat.totalHitPoints;
				TestBattle.TapTile(bat.tile);
				Assert.NotNull(Indicator(bat.tile, "EvasionIndicator"));
				Assert.Equal(hitPoints, bat.totalHitPoints);

				// the monks, struck back, punch again
				RunToTurn(scene, monk);
				global::Field.current.AssignStackToTile(monk, global::Field.current.GetTileAtIndex(ghosts.tile.tileX - 1, ghosts.tile.tileY));
				hitPoints = ghosts.totalHitPoints;
				TestBattle.TapTile(ghosts.tile);
				Assert.True(TestEngine.RunUntil(() => ghosts.totalHitPoints < hitPoints, 600));
				hitPoints = ghosts.totalHitPoints;
				Assert.True(TestEngine.RunUntil(() => ghosts.totalHitPoints < hitPoints, 600), "a second punch");

				// the thorns wither away after three rounds
				Play(scene, () => thorns.isDead || scene.currentRound > 3);
				Assert.True(thorns.isDead);
				Assert.Equal(3, scene.currentRound);
			}
		}

		[Fact]
		public void HeldItemsChangeTheStacksTheyName()
		{
			// Starts with a comma because it is appended to the save after seenUnits.
			const string items = ",\"items\":[{\"name\":\"KnightsBanner\",\"level\":3},{\"name\":\"WarHorn\",\"level\":1},"
				+ "{\"name\":\"PeasantPitchfork\",\"level\":1},{\"name\":\"ArmyStandard\",\"level\":1},{\"name\":\"SkullOfDread\",\"level\":1}]";
			using (var server = new TestServer())
			{
				var scene = Battle(server, items, new[] { ("Peasant", 10), ("Crossbowman", 5), ("Knight", 2) }, ("Peasant", 10), ("Skeleton", 10));
				// Both sides have peasants, so each side's stack is picked from its own army.
				var peasants = scene.userPlayer.totalArmy.First(s => s.creature.metadata.className == "Peasant");
				var bow = Stack(scene, "Crossbowman");
				var knights = Stack(scene, "Knight");
				var enemyPeasants = scene.cpuPlayer.totalArmy.First(s => s.creature.metadata.className == "Peasant");
				var skeletons = Stack(scene, "Skeleton");
				Func<CreatureStack, CreatureAttributes> basic = s => s.creature.attributes;

				// the peasants: +10% for the Knights, +10% for level 1 of them, +15% for infantry, +20% for peasants, +5% for all
				var a = peasants.GetEffectiveAttributes();
				// 1 + 0.10 + 0.10 + 0.15 + 0.20 + 0.05 = 1.6.
				Assert.Equal(1.6f, a.damageFactor, 3);
				Assert.Equal(basic(peasants).physicalDefense + 10, a.physicalDefense);
				Assert.Equal(basic(peasants).magicalDefense + 10, a.magicalDefense);
				Assert.Equal(basic(peasants).initiative + 2, a.initiative);
				Assert.Equal(basic(peasants).speed + 1, a.speed);
				Assert.Equal(Mathf.RoundToInt(basic(peasants).maxHitPoints * 1.5f), a.maxHitPoints);
				// The peasants start with full hit points at the raised maximum, not the base one.
				Assert.Equal(a.maxHitPoints, peasants.hitPoints);

				// the crossbowmen: shooters' physical defense, the Knights' defense of levels 2-3; the knights: cavalry's initiative
				a = bow.GetEffectiveAttributes();
				// Shooters' 10, then 5 and 5 more, make 20 over the base.
				Assert.Equal(basic(bow).physicalDefense + 10 + 5 + 5, a.physicalDefense);
				Assert.Equal(basic(bow).magicalDefense + 5, a.magicalDefense);
				Assert.Equal(basic(knights).initiative + 1 + 2, knights.GetEffectiveAttributes().initiative);
				Assert.Equal(basic(knights).magicalDefense + 5 + 5, knights.GetEffectiveAttributes().magicalDefense);

				// the enemy's stacks get none of it; its skeletons take 20% more damage
				a = enemyPeasants.GetEffectiveAttributes();
				Assert.Equal(1f, a.damageFactor, 3);
				Assert.Equal(basic(enemyPeasants).physicalDefense, a.physicalDefense);
				Assert.Equal(basic(enemyPeasants).initiative, a.initiative);
				// The item effect on the enemy's skeletons is what makes the bolts hit 20% harder.
				Assert.Equal(Mathf.RoundToInt(Without<ItemEffect>(scene, skeletons, () => Blow(bow, skeletons)) * 1.2f), Blow(bow, skeletons), 1f);
			}
		}

		[Fact]
		public void EffectVisualsComeAndGoWithTheirEffects()
		{
			using (var server = new TestServer())
			{
				var scene = Battle(server, "", new[] { ("Crossbowman", 10) }, ("Peasant", 20));
				var bow = Stack(scene, "Crossbowman");
				var peasants = Stack(scene, "Peasant");
				RunToTurn(scene, bow);

				// the ice shield's clip plays once over the stack and stays while the shield does
				var shield = Cast(scene, View<DefenseEffect>("Spells/Ice.Shield"), bow);
				var visual = bow.creature.transform.Find("IceShieldVisual(Clone)");
				Assert.NotNull(visual);
				var clip = visual.GetComponentInChildren<FTRuntime.SwfClipController>();
				Assert.True(clip.isPlaying);
				Assert.True(TestEngine.RunUntil(() => !clip.isPlaying, 300));
				// The visual remains after its clip ends; a Unity object tests true until it is
				// destroyed.
				Assert.True(visual);

				// the poison's particles go off over the enemy as it burns
				Cast(scene, View<BurnEffect>("Spells/Mystics.Poison"), peasants);
				var particles = peasants.creature.transform.Find("PoisonVisual(Clone)").GetComponent<ParticleSystem>();
				Assert.True(particles.isPlaying);
				Assert.Equal(peasants.creature.visualHeight, particles.transform.localPosition.y);

				// removed with the effect (the clip fades out first); the poison ends with the enemy's death
				scene.RemoveEffect(shield);
				// Removing the effect does not destroy the visual at once. It fades and is gone
				// within 60 frames.
				Assert.True(visual);
				Assert.True(TestEngine.RunUntil(() => !visual, 60));
				// No sequence is given, so the death is not tied to an animation the test must
				// release.
				peasants.TakeRawDamage(null, null, peasants.totalHitPoints, true, true, null, null);
				Assert.True(TestEngine.RunUntil(() => !particles, 60));
			}
		}
	}
}
