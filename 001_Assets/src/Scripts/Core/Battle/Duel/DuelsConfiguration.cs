/*
 * Builds the JSON for the current player's duel army. It includes the chosen preset's units (a
 * negative preset means the current one), skipping empty or zero-amount slots, plus level, runes
 * and all spells. With extra, it adds trimLeadership, which is always false for friendly PvP.
 */
using BravelandOnline.Core;
using LitJson;

namespace BravelandOnline.Battle
{
	public static class DuelsConfiguration
	{
		public static JObject MakePlayerArmyJson(int preset, bool extra, bool friendlyPvp)
		{
			var player = Player.current;
			if (preset < 0)
				preset = player.currentPreset;
			var army = new JArray(Player.PresetSlots);
			for (int i = 0; i < Player.PresetSlots; i++)
			{
				var unit = player.GetPickedUnit(i, preset);
				if (unit != null && unit.amount > 0)
					army.Add(new JObject { { "type", unit.name }, { "count", unit.amount } });
			}
			var spells = new JArray(player.spells.Count);
			foreach (var spell in player.spells)
				spells.Add(new JObject { { "name", spell.name }, { "level", spell.level } });
			var result = new JObject { { "army", army }, { "level", player.level }, { "runes", player.runes }, { "spells", spells } };
			if (extra)
				result.Add("extra", new JObject { { "trimLeadership", player.duelSettings.pvpTrimLeadership && !friendlyPvp } });
			return result;
		}
	}
}
