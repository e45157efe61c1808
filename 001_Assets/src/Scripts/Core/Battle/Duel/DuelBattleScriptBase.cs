/*
 * Base script for duel battles. Before configuring, it picks one arena layout from a seed. When
 * the result is configured, it reports chest medals. Medals are computed only if enabled and the
 * player's duel chest accepts them, and are reported only when above zero.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public abstract class DuelBattleScriptBase : BattleSceneScript
	{
		public bool medalsEnabled = true;

		public int? arenaRandomSeed;

		public virtual int maxAmountMedals
		{
			get { return 3; }
		}

		public int medalsReported { get; private set; }

		protected virtual int CalculateMedals(bool win)
		{
			if (win)
				return maxAmountMedals;

			var enemy = SingletonBehaviour<BattleScene>.current.cpuPlayer;
			if (!enemy)
				return 0;

			var total = BattleConfiguration.CalcFullLeadership(enemy.totalArmy);
			if (total <= 0f)
				return 0;

			var share = BattleConfiguration.CalcDeadLeadership(enemy.totalArmy) / total;
			// With max 3 and a loss where the enemy lost 70% of its leadership, floor(0.7*3) = 2.
			// A loss is capped at max-1, so only a win gives all 3.
			return Mathf.Min(maxAmountMedals - 1, Mathf.FloorToInt(share * maxAmountMedals));
		}

		protected override IEnumerator OnConfigure()
		{
			if (arenaRandomSeed.HasValue)
				ArrangeArena(arenaRandomSeed.Value);
			return base.OnConfigure();
		}

		protected override IEnumerator OnConfigureBattleResult()
		{
			if (medalsEnabled && Player.current.chestDuels.isAvailableMedals())
			{
				medalsReported = CalculateMedals(BattleResult.win);
				if (medalsReported > 0)
					Player.current.chestDuels.ReportMedals(medalsReported);
			}

			return base.OnConfigureBattleResult();
		}

		private void ArrangeArena(int seed)
		{
			var layouts = SingletonBehaviour<BattleScene>.current.placeables;
			if (!layouts || layouts.childCount == 0)
				return;

			// The same seed always keeps the same child active and hides every other layout.
			var keep = new System.Random(seed).Next(layouts.childCount);
			for (int i = 0; i < layouts.childCount; i++)
				layouts.GetChild(i).gameObject.SetActive(i == keep);
		}
	}
}
