/*
 * One currency shop offer: the buyer receives amount plus bonus for price.
 */
using System;

namespace BravelandOnline
{
	[Serializable]
	public class CurrencyShopLot
	{
		public int amount;
		public int bonus;
		public int price;
	}
}
