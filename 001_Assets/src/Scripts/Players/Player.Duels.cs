/*
 * Keeps the pending duel, the cheat mana flag and the duel settings in the player's saved state,
 * and computes attribute values for a duels opponent. Writing the state also clears shouldSave.
 */
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	public partial class Player
	{
		public PlayerPendingDuel pendingDuel { get; set; }

		public bool shouldSave { get; set; }

		public readonly Event<Player> onUnitsPickedChanged = new Event<Player>();

		public bool isCheatMana { get; set; }

		partial void ResetDuels()
		{
			pendingDuel = null;
			isCheatMana = false;
		}

		partial void WriteDuels(JObject data)
		{
			if (pendingDuel != null)
			{
				data["pendingDuel"] = pendingDuel.WriteJson();
			}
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

		public static void CalculateAttributesValues(DuelsEnemy player, int[] values)
		{
			// Fills only as many values as both arrays hold, each from the opponent's level.
			for (int i = 0; i < Tables.PlayerAttributes.Length && i < values.Length; i++)
			{
				values[i] = GetAttributeValue(Tables.PlayerAttributes[i], player.level);
			}
		}
	}
}
