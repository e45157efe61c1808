/*
 * Plain data pair of a gold amount and one item resource.
 */
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class BattleReward
	{
		public int gold;
		public ItemResource itemResource;
	}
}
