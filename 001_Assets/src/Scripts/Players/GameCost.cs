/*
 * A price in gold or diamonds that round-trips through JSON by the currency enum's name. Any
 * currency string other than Diamonds, including a missing one, reads back as Gold.
 */
using LitJson;

namespace BravelandOnline.Core
{
	public enum GameCurrency
	{
		Gold,
		Diamonds,
	}

	public struct GameCost
	{
		public GameCurrency currency;
		public int value;

		public GameCost(GameCurrency currency, int value)
		{
			this.currency = currency;
			this.value = value;
		}

		public JObject ToJson()
		{
			return new JObject { { "currency", currency.ToString() }, { "value", value } };
		}

		public static GameCost FromJson(JValue json)
		{
			var currency = json.String("currency") == GameCurrency.Diamonds.ToString() ? GameCurrency.Diamonds : GameCurrency.Gold;
			return new GameCost(currency, json.Int("value"));
		}
	}
}
