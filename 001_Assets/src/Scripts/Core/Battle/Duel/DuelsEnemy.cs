/*
 * A duel opponent parsed from server JSON and exposed to the battle as a player provider. Read
 * fills id, name, rating, runes, level (default 1) and extra (an empty object if absent). It maps
 * the faction string to the enum, falling back to Unknown, and builds spell entries with level
 * defaulting to 1. Max runes come from the level, and rune recovery comes from a shared table.
 */
using System;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;

namespace BravelandOnline
{
	public struct DuelsEnemy : IPlayerProvider
	{
		public struct Unit
		{
			public string type;
			public int count;
		}

		public int id;
		public string name;
		public int rating;
		public Unit[] army;
		public JObject extra;

		public CreatureFaction faction { get; set; }

		public int level { get; set; }

		public int runes { get; set; }

		public IList<PlayerSpellData> spells { get; set; }

		public int GetMaxRunes()
		{
			return Player.GetMaxRunes(level);
		}

		public int GetMaxRuneRecoveryRound()
		{
			return Tables.RuneRecoveryRounds;
		}

		public PlayerSpellData GetAvailableSpell(string name)
		{
			for (int i = 0; spells != null && i < spells.Count; i++)
			{
				if (spells[i] != null && spells[i].name == name)
					return spells[i];
			}
			return null;
		}

		public static DuelsEnemy Read(JValue json, bool trimToPreset)
		{
			var result = new DuelsEnemy
			{
				id = json.Int("id"),
				name = json.String("name", string.Empty),
				rating = json.Int("rating"),
				runes = json.Int("runes"),
				level = json.Int("level", 1),
				extra = json.Object("extra") ?? new JObject(),
			};

			CreatureFaction faction;
			result.faction = Enum.TryParse(json.String("faction"), out faction) ? faction : CreatureFaction.Unknown;

			var spells = json.Array("spells");
			result.spells = new List<PlayerSpellData>(spells != null ? spells.Count : 0);
			for (int i = 0; spells != null && i < spells.Count; i++)
				result.spells.Add(new PlayerSpellData(spells[i].String("name"), spells[i].Int("level", 1)));

			var army = json.Array("army");
			// With no army key, army stays null.
			if (army != null)
			{
				// With trimToPreset, a longer army is cut. For example, 8 entries with PresetSlots
				// at 5 keep only the first 5.
				var count = trimToPreset ? Math.Min(army.Count, Player.PresetSlots) : army.Count;
				result.army = new Unit[count];
				for (int i = 0; i < count; i++)
				{
					var unit = army[i];
					// Non-object entries stay default units with a null type and zero count. This
					// keeps later units at their own indexes.
					if (unit == null || unit.ValueType != JValueType.Object)
						continue;
					result.army[i] = new Unit { type = unit.String("type"), count = unit.Int("count") };
				}
			}

			return result;
		}
	}
}
