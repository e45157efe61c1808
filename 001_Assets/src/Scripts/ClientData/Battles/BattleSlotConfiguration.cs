/*
 * Value pairing a creature's metadata with how many of it fill a battle slot.
 */
namespace BravelandOnline
{
	public struct BattleSlotConfiguration
	{
		public CreatureMetadata creature;
		public int count;
	}
}
