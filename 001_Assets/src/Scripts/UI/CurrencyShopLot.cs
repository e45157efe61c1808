using System;

namespace BravelandOnline
{
	/// <summary>A lot of the gold shop: the gold it gives, the bonus gold, and its price in diamonds.</summary>
	[Serializable]
	public class CurrencyShopLot
	{
		public int amount;
		public int bonus;
		public int price;
	}
}
