namespace BravelandOnline.Core
{
	/// <summary>An item the player owns, at its level; equipped ones act in battle.</summary>
	public class PlayerItemData : IPlayerItemData
	{
		public string name;
		public int level;
		public bool equipped;
	}
}
