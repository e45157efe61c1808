using System.Collections.Generic;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	/// <summary>The player in duels: the duel under way (saved as lost until it ends), the mana check's verdict.</summary>
	public partial class Player
	{
		public PlayerPendingDuel pendingDuel { get; set; }

		/// <summary>Something the player must not lose changed; writing the save clears it.</summary>
		public bool shouldSave { get; set; }

		/// <summary>Fires when the units picked in the presets change (the army popups listen).</summary>
		public readonly Event<Player> onUnitsPickedChanged = new Event<Player>();

		/// <summary>The last duel's mana did not add up (PvpBattleConfiguration's check).</summary>
		public bool isCheatMana { get; set; }

		partial void ResetDuels()
		{
			pendingDuel = null;
			isCheatMana = false;
		}

		partial void WriteDuels(JObject data)
		{
			if (pendingDuel != null)
				data["pendingDuel"] = pendingDuel.WriteJson();
			data["isCheatMana"] = isCheatMana;
			shouldSave = false;
			duelSettings.WriteJson(data);
		}

		partial void ReadDuels(JValue json)
		{
			pendingDuel = PlayerPendingDuel.ReadJson(json.Value("pendingDuel"));
			isCheatMana = json.Bool("isCheatMana");
			duelSettings.ReadJson(json);
		}

		/// <summary>The unit picked in the slot of the preset (the current one when preset is negative), with its morale in that army.</summary>
		public PlayerUnitData GetPickedUnit(int slot, out int morale, int preset)
		{
			if (preset < 0)
				preset = currentPreset;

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

		/// <summary>The values of Tables.PlayerAttributes for a duel's side, by its hero's level.</summary>
		public static void CalculateAttributesValues(DuelsEnemy player, int[] values)
		{
			for (int i = 0; i < Tables.PlayerAttributes.Length && i < values.Length; i++)
				values[i] = GetAttributeValue(Tables.PlayerAttributes[i], player.level);
		}
	}
}
