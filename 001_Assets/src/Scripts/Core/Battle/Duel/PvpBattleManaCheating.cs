using System.Collections.Generic;

namespace BravelandOnline
{
	/// <summary>The mana and diamonds of the user in a duel, from start to end, for the mana cheating check.</summary>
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
