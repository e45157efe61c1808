/*
 * PvP battle script that gives no medals and has no intro animation.
 */
using UnityEngine;

namespace BravelandOnline
{
	public class RaidbossPvpBattleScript : PvpBattleScriptBase
	{
		protected override int CalculateMedals(bool win)
		{
			return 0;
		}

		protected override Component CreateIntroAnimation()
		{
			return null;
		}
	}
}
