using UnityEngine;

namespace BravelandOnline
{
	/// <summary>The scene script of a raid boss battle: the two allies' socket as in a duel, without the league intro or duel medals.</summary>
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
