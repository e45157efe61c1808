/*
 * Holds tunable economy and display settings with built-in defaults that JSON can override key by
 * key. WriteJson emits every field. ReadJson passes each field's current value as the fallback, so
 * a missing key leaves that field unchanged and a null input leaves all of them untouched. Because
 * of this, reading a partial object on top of earlier values merges with them instead of resetting
 * to the defaults.
 */
using LitJson;

namespace BravelandOnline.Core
{
	public class PlayerCacheVars
	{
		/// <summary>
		/// These initial values are what remains whenever ReadJson is never given a key.
		/// </summary>
		public int chestNormalCostGoldLimit = 5000;
		public int chestNormalCostDiamonds = 20;
		public int freeChestResDropStartLevel = 8;
		/// <summary>
		/// Free-chest resource drop chance is kept as three separate values: a start, an increment
		/// and a maximum.
		/// </summary>
		public float freeChestResDropProbabilityStart = 0.1f;
		public float freeChestResDropProbabilityInc = 0.02f;
		public float freeChestResDropProbabilityMax = 0.3f;
		public float taskDiamondCostTimeFactor = 10f;
		public float raidbossCooldownMinutesPerDiamond = 5f;
		public int aiBattleMinRound = 3;
		public float aiBattleGoldFactor = 0.5f;
		public int maxNodeChecks = 3;
		public int maxCheckNodeLevel = 10;
		public bool showEnemyRating = true;
		public bool showEnemyRunes = true;

		public JObject WriteJson()
		{
			return new JObject
			{
				{ "chestNormalCostGoldLimit", chestNormalCostGoldLimit },
				{ "chestNormalCostDiamonds", chestNormalCostDiamonds },
				{ "freeChestResDropStartLevel", freeChestResDropStartLevel },
				{ "freeChestResDropProbabilityStart", freeChestResDropProbabilityStart },
				{ "freeChestResDropProbabilityInc", freeChestResDropProbabilityInc },
				{ "freeChestResDropProbabilityMax", freeChestResDropProbabilityMax },
				{ "taskDiamondCostTimeFactor", taskDiamondCostTimeFactor },
				{ "raidbossCooldownMinutesPerDiamond", raidbossCooldownMinutesPerDiamond },
				{ "aiBattleMinRound", aiBattleMinRound },
				{ "aiBattleGoldFactor", aiBattleGoldFactor },
				{ "maxNodeChecks", maxNodeChecks },
				{ "maxCheckNodeLevel", maxCheckNodeLevel },
				{ "showEnemyRating", showEnemyRating },
				{ "showEnemyRunes", showEnemyRunes },
			};
		}

		public void ReadJson(JValue json)
		{
			// A null object, as when the enclosing JSON has no vars key, keeps every current
			// value.
			if (json == null)
			{
				return;
			}
			// The second argument is the fallback for a missing key. For example, with no
			// chestNormalCostGoldLimit key the field stays 5000, or whatever an earlier read set.
			chestNormalCostGoldLimit = json.Int("chestNormalCostGoldLimit", chestNormalCostGoldLimit);
			chestNormalCostDiamonds = json.Int("chestNormalCostDiamonds", chestNormalCostDiamonds);
			freeChestResDropStartLevel = json.Int("freeChestResDropStartLevel", freeChestResDropStartLevel);
			freeChestResDropProbabilityStart = json.Float("freeChestResDropProbabilityStart", freeChestResDropProbabilityStart);
			freeChestResDropProbabilityInc = json.Float("freeChestResDropProbabilityInc", freeChestResDropProbabilityInc);
			freeChestResDropProbabilityMax = json.Float("freeChestResDropProbabilityMax", freeChestResDropProbabilityMax);
			taskDiamondCostTimeFactor = json.Float("taskDiamondCostTimeFactor", taskDiamondCostTimeFactor);
			raidbossCooldownMinutesPerDiamond = json.Float("raidbossCooldownMinutesPerDiamond", raidbossCooldownMinutesPerDiamond);
			aiBattleMinRound = json.Int("aiBattleMinRound", aiBattleMinRound);
			aiBattleGoldFactor = json.Float("aiBattleGoldFactor", aiBattleGoldFactor);
			maxNodeChecks = json.Int("maxNodeChecks", maxNodeChecks);
			maxCheckNodeLevel = json.Int("maxCheckNodeLevel", maxCheckNodeLevel);
			showEnemyRating = json.Bool("showEnemyRating", showEnemyRating);
			showEnemyRunes = json.Bool("showEnemyRunes", showEnemyRunes);
		}
	}
}
