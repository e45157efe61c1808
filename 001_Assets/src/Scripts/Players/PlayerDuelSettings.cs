using System;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
	/// <summary>The player's choices for duels, and the duels won today (each more brings less gold).</summary>
	public class PlayerDuelSettings
	{
		/// <summary>Cut the armies of both sides to the same leadership.</summary>
		public bool pvpTrimLeadership;

		public int winsToday;
		public DateTime winsDay;

		/// <summary>A duel's gold by the wins before it today (Tables.DuelWinCountGoldFactors); a win counts.</summary>
		public void ConfigurationBattleResult()
		{
			var today = DateTime.UtcNow.Date;
			if (winsDay != today)
			{
				winsDay = today;
				winsToday = 0;
			}

			var factors = Tables.DuelWinCountGoldFactors;
			BattleResult.goldPlus = Mathf.RoundToInt(BattleResult.goldPlus * factors[Mathf.Min(winsToday, factors.Length - 1)]);
			if (BattleResult.win)
				winsToday++;
		}

		public void WriteJson(JObject data)
		{
			data["duelWinsToday"] = winsToday;
			data["duelWinsDay"] = winsDay;
		}

		public void ReadJson(JValue json)
		{
			winsToday = json.Int("duelWinsToday");
			winsDay = json.DateTimeUtc("duelWinsDay");
		}
	}
}
