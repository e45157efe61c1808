namespace BravelandOnline
{
	/// <summary>Which unit of an army stands in each slot of the field (-1: none).</summary>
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
