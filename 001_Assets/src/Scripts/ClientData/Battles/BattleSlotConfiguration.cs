namespace BravelandOnline
{
	/// <summary>The creatures of one slot of an army: their kind and how many.</summary>
	public struct BattleSlotConfiguration
	{
		public CreatureMetadata creature;
		public int count;
	}
}
