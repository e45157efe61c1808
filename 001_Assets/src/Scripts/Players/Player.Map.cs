/*
 * Holds the world map state (the raw map JSON, variables and the node-check count) with its save
 * steps, plus level progression and attribute formulas driven by Tables. The faction wrapper is
 * built lazily and rebuilt whenever the faction changes.
 */
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	public partial class Player
	{
		public JObject worldMapData { get; private set; }

		public JObject variables { get; private set; }

		public int totalNodeChecks { get; set; }

		public bool needCheckNode { get; set; }

		public bool lastBattleWin { get; set; }

		private PlayerFaction _currentFaction;

		public PlayerFaction currentFaction
		{
			get
			{
				if (faction == CreatureFaction.Unknown)
				{
					return null;
				}
				if (_currentFaction == null || _currentFaction.faction != faction)
				{
					_currentFaction = new PlayerFaction(faction);
				}
				return _currentFaction;
			}
		}

		partial void ResetMap()
		{
			worldMapData = new JObject { { "nodes", new JObject() } };
			variables = new JObject();
			totalNodeChecks = 0;
			needCheckNode = false;
			lastBattleWin = false;
		}

		partial void WriteMap(JObject data)
		{
			data["worldMap"] = worldMapData;
			data["variables"] = variables;
			data["totalNodeChecks"] = totalNodeChecks;
		}

		partial void ReadMap(JValue json)
		{
			JObject map = json.Object("worldMap");
			if (map != null)
			{
				worldMapData = map;
			}
			// Whether the map was loaded or kept from Reset, it has a nodes object after this
			// line.
			worldMapData.EnsureObject("nodes");
			variables = json.Object("variables") ?? variables;
			totalNodeChecks = json.Int("totalNodeChecks");
		}

		public int ShouldLevelUp()
		{
			int levels = 0;
			// Counts how many table rows past the current level the XP already reaches. At level 1
			// with 150 XP, where row 1 needs 100, the result is 1.
			while (level + levels < Tables.Levels.Length && Tables.Levels[level + levels].XP <= xp)
			{
				levels++;
			}
			return levels;
		}

		public void LevelUp()
		{
			// Raises at most one level per call, even when ShouldLevelUp reports more.
			if (ShouldLevelUp() <= 0)
			{
				return;
			}
			level++;
			LogAction("level.up", new JObject { { "level", level } });
		}

		public static int GetAttributeValue(PlayerAttribute attribute, int level)
		{
			var info = Tables.PlayerAttributeInfos[System.Array.IndexOf(Tables.PlayerAttributes, attribute)];
			// Level 1 gives the start value. Start 10, perLevel 2 and level 3 give 14; levels
			// below 1 count as 1.
			return info.start + info.perLevel * (Mathf.Max(1, level) - 1);
		}

		public int GetAttributeValue(PlayerAttribute attribute)
		{
			return GetAttributeValue(attribute, level);
		}

		public int GetLeadership(CreatureProfession profession)
		{
			return GetAttributeValue(CreatureMetadata.LeadershipAttributes[(int)profession]);
		}

		public PlayerWorldMapDifficulty MapDifficulty()
		{
			return new PlayerWorldMapDifficulty(worldMapData.Object("difficulty") ?? new JObject());
		}
	}
}
