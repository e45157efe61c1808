/*
 * Marker interface for player item data; it declares no members.
 */
namespace BravelandOnline.Core
{
	public interface IPlayerItemData
	{
	}
}
