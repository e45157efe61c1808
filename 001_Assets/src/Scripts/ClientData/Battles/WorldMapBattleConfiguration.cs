/*
 * Battle configuration for world-map fights, holding a fixed array of enemy slots. When the battle
 * ends, it flags the current player to recheck the map node and records whether the battle was
 * won.
 */
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class WorldMapBattleConfiguration : BattleConfiguration
	{
		private readonly BattleSlotConfiguration[] _enemy;

		public WorldMapBattleConfiguration(string scene, BattleSlotConfiguration[] enemy)
		{
			this.scene = scene;
			_enemy = enemy;
		}

		public override string category
		{
			get { return "map"; }
		}

		public override bool GetEnemySlot(int index, out BattleSlotConfiguration slot)
		{
			// An out-of-range index or a slot without a creature gives a default slot and false. A
			// slot with a zero count gives false.
			if (index >= 0 && index < _enemy.Length && _enemy[index].creature)
			{
				slot = _enemy[index];
				return slot.count > 0;
			}
			slot = default(BattleSlotConfiguration);
			return false;
		}

		public override void BattleEnd(BattleScene scene, bool win)
		{
			base.BattleEnd(scene, win);
			Player.current.needCheckNode = true;
			Player.current.lastBattleWin = win;
		}
	}
}
