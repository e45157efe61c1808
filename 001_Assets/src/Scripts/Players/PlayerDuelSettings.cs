/*
 * Counts duel wins per UTC day and scales the current BattleResult gold by a factor chosen from
 * that count. It stores the count, its day and a leadership-trim flag in the player JSON.
 */
using System;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
	public class PlayerDuelSettings
	{
		public bool pvpTrimLeadership;

		public int winsToday;
		public DateTime winsDay;

		public void ConfigurationBattleResult()
		{
			var today = DateTime.UtcNow.Date;
			// The date is taken in UTC, so the daily count resets at UTC midnight.
			if (winsDay != today)
			{
				winsDay = today;
				winsToday = 0;
			}

			var factors = Tables.DuelWinCountGoldFactors;
			// Uses the wins before this battle, so a day's first duel uses factors[0]. Counts
			// beyond the table reuse its last entry.
			BattleResult.goldPlus = Mathf.RoundToInt(BattleResult.goldPlus * factors[Mathf.Min(winsToday, factors.Length - 1)]);
			if (BattleResult.win)
			{
				winsToday++;
			}
		}

		public void WriteJson(JObject data)
		{
			data["pvpTrimLeadership"] = pvpTrimLeadership;
			data["duelWinsToday"] = winsToday;
			data["duelWinsDay"] = winsDay;
		}

		public void ReadJson(JValue json)
		{
			pvpTrimLeadership = json.Bool("pvpTrimLeadership");
			winsToday = json.Int("duelWinsToday");
			winsDay = json.DateTimeUtc("duelWinsDay");
		}
	}
}
