namespace BravelandOnline.Core
{
	/// <summary>An item the player owns, at its level.</summary>
	public class PlayerItemData
	{
		public string name;
		public int level;
	}
}
