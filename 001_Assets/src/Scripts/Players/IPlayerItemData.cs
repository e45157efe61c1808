namespace BravelandOnline.Core
{
	/// <summary>An item as a player has it, shown by the item popups.</summary>
	public interface IPlayerItemData
	{
	}
}
