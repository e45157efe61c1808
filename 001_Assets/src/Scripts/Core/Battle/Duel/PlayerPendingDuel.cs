/*
 * Record of a duel result kept for later reporting. It is written to and read from JSON with the
 * same five keys. ReadJson returns null for anything that is not a JSON object, and Clear resets
 * every field to its default.
 */
using LitJson;

namespace BravelandOnline
{
	public class PlayerPendingDuel
	{
		public int enemyId;
		public bool win;
		public bool isOnline;
		public bool ignoreRating;
		public int randomId;

		public void Clear()
		{
			enemyId = 0;
			win = false;
			isOnline = false;
			ignoreRating = false;
			randomId = 0;
		}

		public JObject WriteJson()
		{
			return new JObject
			{
				{ "enemyId", enemyId },
				{ "win", win },
				{ "isOnline", isOnline },
				{ "ignoreRating", ignoreRating },
				{ "randomId", randomId },
			};
		}

		public static PlayerPendingDuel ReadJson(JValue json)
		{
			if (json == null || json.ValueType != JValueType.Object)
				return null;
			return new PlayerPendingDuel
			{
				enemyId = json.Int("enemyId"),
				win = json.Bool("win"),
				isOnline = json.Bool("isOnline"),
				ignoreRating = json.Bool("ignoreRating"),
				randomId = json.Int("randomId"),
			};
		}
	}
}
