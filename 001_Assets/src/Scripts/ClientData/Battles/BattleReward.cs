using BravelandOnline.Core;

namespace BravelandOnline
{
	/// <summary>A reward found on the battle field: gold, or an item resource.</summary>
	public class BattleReward
	{
		public int gold;
		public ItemResource itemResource;
	}
}
