/*
 * Plain name-and-level record that implements IPlayerItemData.
 */
namespace BravelandOnline.Core
{
	public class PlayerItemData : IPlayerItemData
	{
		public string name;
		public int level;
	}
}
