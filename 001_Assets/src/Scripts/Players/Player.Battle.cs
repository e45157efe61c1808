/*
 * Holds the player's battle state (gold, experience, runes, item resources, seen units and spells)
 * with the reset, save and load steps that Player runs together with the other parts. The other
 * methods change this state with a floor of zero, look up level limits in Tables, manage available
 * units and the current preset's slots, and log battle results. Unit changes fire
 * onUnitsPickedChanged.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
	public partial class Player : IPlayerProvider
	{
		public int gold { get; private set; }

		public int xp { get; private set; }

		public int runes { get; private set; }

		public List<ItemResource> itemResources { get; private set; }

		public List<string> seenUnits { get; private set; }

		public IList<PlayerSpellData> spells { get; private set; }

		partial void ResetBattle()
		{
			gold = 0;
			xp = 0;
			// Reset sets level to 0 before this runs, and GetMaxRunes maps level 0 to the first
			// table row.
			runes = GetMaxRunes();
			itemResources = new List<ItemResource>();
			seenUnits = new List<string>();
			spells = new List<PlayerSpellData>();
		}

		partial void WriteBattle(JObject data)
		{
			data["gold"] = gold;
			data["xp"] = xp;
			data["runes"] = runes;
			var resources = new JObject();
			// Resources are written as an object keyed by id. AddItemResource keeps ids unique, so
			// no entry is lost.
			foreach (var resource in itemResources)
			{
				resources[resource.id] = resource.count;
			}
			data["itemResources"] = resources;
			var seen = new JArray(seenUnits.Count);
			foreach (var name in seenUnits)
			{
				seen.Add(name);
			}
			data["seenUnits"] = seen;
			var spellsJson = new JArray(spells.Count);
			foreach (var spell in spells)
			{
				spellsJson.Add(new JObject { { "name", spell.name }, { "level", spell.level } });
			}
			data["spells"] = spellsJson;
		}

		partial void ReadBattle(JValue json)
		{
			gold = json.Int("gold");
			xp = json.Int("xp");
			// A save without runes starts with the maximum for the loaded level.
			runes = json.Int("runes", GetMaxRunes());
			var resources = json.Object("itemResources");
			if (resources != null)
			{
				foreach (var pair in resources)
				{
					itemResources.Add(new ItemResource(pair.Key, pair.Value.Int()));
				}
			}
			var seen = json.Array("seenUnits");
			if (seen != null)
			{
				foreach (var name in seen)
				{
					seenUnits.Add(name.String());
				}
			}
			var spellsJson = json.Array("spells");
			if (spellsJson != null)
			{
				foreach (var spell in spellsJson)
				{
					spells.Add(new PlayerSpellData(spell.String("name"), spell.Int("level")));
				}
			}
		}

		public void AddGold(int value)
		{
			// Gold never drops below zero: 30 gold minus 50 leaves 0. Only gains count toward the
			// EarnGold task.
			gold = Mathf.Max(0, gold + value);
			if (value > 0)
			{
				tasks.Report(TaskKind.EarnGold, value);
			}
		}

		public void AddXP(int value)
		{
			if (value > 0)
			{
				xp += value;
			}
		}

		public void AddItemResource(ItemResource resource)
		{
			AddItemResource(resource.id, resource.count);
		}

		public void AddItemResource(string id, int count)
		{
			// Item resources are structs, so an existing entry is replaced rather than edited.
			// Counts clamp at zero: 3 plus -5 stores 0, and a negative count for a new id still
			// adds an entry of 0.
			var index = itemResources.FindIndex(r => r.id == id);
			if (index < 0)
			{
				itemResources.Add(new ItemResource(id, Mathf.Max(0, count)));
			}
			else
			{
				itemResources[index] = new ItemResource(id, Mathf.Max(0, itemResources[index].count + count));
			}
		}

		public void SpendRunes(int value)
		{
			runes = Mathf.Max(0, runes - value);
		}

		public int GetMaxRunes()
		{
			return GetMaxRunes(level);
		}

		public static int GetMaxRunes(int level)
		{
			// The level is clamped into the table, so level 0 reads row 0 and levels past the
			// table read the last row.
			return Tables.Levels[Mathf.Clamp(level - 1, 0, Tables.Levels.Length - 1)].Runes;
		}

		public int GetMaxRuneRecoveryRound()
		{
			return Tables.RuneRecoveryRounds;
		}

		public PlayerSpellData GetAvailableSpell(string name)
		{
			foreach (var spell in spells)
			{
				if (spell.name == name)
				{
					return spell;
				}
			}
			return null;
		}

		public int GetPrimaryMaxLevel()
		{
			return Tables.PrimaryMaxLevel;
		}

		public int GetSecondaryMaxLevel()
		{
			return Tables.Levels.Length;
		}

		public float PrimaryXPFactorStart()
		{
			return Tables.PrimaryXPFactorStart;
		}

		public float PrimaryXPFactorEnd()
		{
			return Tables.PrimaryXPFactorEnd;
		}

		public float SecondaryXPFactor()
		{
			return Tables.SecondaryXPFactor;
		}

		public void AddUnits(CreatureMetadata creature, int amount)
		{
			// Null creatures and amounts of zero or less are ignored. An existing entry with the
			// same class name just gains the amount.
			if (!creature || amount <= 0)
			{
				return;
			}

			var unit = GetAvaliableUnit(creature.className);
			if (unit == null)
			{
				unitsAvailable.Add(new PlayerUnitData(creature.className, amount));
			}
			else
			{
				unit.amount += amount;
			}
			onUnitsPickedChanged.Fire(this);
		}

		public void AddUnitToSquad(CreatureMetadata creature)
		{
			var preset = _presets[currentPreset];
			// A creature already in the current preset is not added twice. A preset with no null
			// slot stays unchanged; otherwise the first empty slot takes the creature.
			if (!creature || System.Array.IndexOf(preset, creature.className) >= 0)
			{
				return;
			}

			var slot = System.Array.IndexOf(preset, null);
			if (slot < 0)
			{
				return;
			}
			preset[slot] = creature.className;
			onUnitsPickedChanged.Fire(this);
		}

		public PlayerUnitData GetPickedUnit(int slot, out int morale, int preset = -1)
		{
			if (preset < 0)
			{
				preset = currentPreset;
			}

			// Morale depends on the whole squad, so every slot of the preset is resolved first,
			// with null for empty slots, and then the requested slot's value is taken.
			var army = new List<CreatureMetadata>(PresetSlots);
			for (int i = 0; i < PresetSlots; i++)
			{
				var unit = GetPickedUnit(i, preset);
				army.Add(unit != null ? CreatureMetadata.Find(unit.name) : null);
			}

			var moraleValues = new int[PresetSlots];
			CreatureMetadata.CalculateMorale(faction, army, (i, set) => ((List<CreatureMetadata>)set)[i], moraleValues);
			morale = moraleValues[slot];
			return GetPickedUnit(slot, preset);
		}

		public void ReportBattleFinish(BattleScene scene)
		{
			var configuration = scene.configuration;
			// The entry comes from the static battle result. A win also counts toward WinBattles
			// before the player is saved.
			LogAction("battle.finish", new JObject
			{
				{ "category", configuration != null ? configuration.category : null },
				{ "win", BravelandOnline.BattleResult.win },
				{ "winMode", BravelandOnline.BattleResult.winMode.ToString() },
				{ "round", scene.currentRound },
				{ "gold", BravelandOnline.BattleResult.gold },
				{ "xp", BravelandOnline.BattleResult.xp },
			});
			if (BravelandOnline.BattleResult.win)
			{
				tasks.Report(TaskKind.WinBattles, 1);
			}
			Save(false);
		}
	}
}
