/*
 * Read-only view over an int array: slotCount is its length, and the indexer reads one slot.
 */
namespace BravelandOnline
{
	public class Formation
	{
		private readonly int[] _slots;

		public Formation(int[] slots)
		{
			_slots = slots;
		}

		public int slotCount
		{
			get { return _slots.Length; }
		}

		public int this[int slot]
		{
			get { return _slots[slot]; }
		}
	}
}
