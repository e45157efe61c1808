/*
 * Holds a unit name and count. GetAmount returns the count after CreatureMetadata's morale penalty
 * and does not change the stored amount.
 */
namespace BravelandOnline.Core
{
	public class PlayerUnitData
	{
		public string name;
		public int amount;

		public PlayerUnitData(string name, int amount)
		{
			this.name = name;
			this.amount = amount;
		}

		public int GetAmount(int morale)
		{
			return CreatureMetadata.ApplyMoralePenalty(amount, morale);
		}
	}
}
