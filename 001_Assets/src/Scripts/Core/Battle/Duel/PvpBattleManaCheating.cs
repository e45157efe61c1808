/*
 * Plain data holder of mana and diamond counts for a PvP battle, with lists of refill amounts.
 */
using System.Collections.Generic;

namespace BravelandOnline
{
	public class PvpBattleManaCheating
	{
		public int manaStart;
		public int diamondsStart;
		public int consumedMana;
		public int diamondsEnd;
		public int freeMana;
		public bool cheatRefill;
		public IList<int> refillDiamonds = new List<int>();
		public IList<int> refillMana = new List<int>();
	}
}
