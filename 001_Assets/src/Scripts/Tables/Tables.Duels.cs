/*
 * Duel tables: turn-timer constants, gold factors, and leagues with rating floors and reward
 * ranges. GetPlayerLeague maps a rating to a league index.
 */
using RalteNex;

namespace BravelandOnline.Core
{
	public static partial class Tables
	{
		public struct TurnTimeData
		{
			public int Initial;
			public int EarlyMin;
			public int EarlyMax;
			public int EarlyIncrement;
			public int LateMin;
			public int LateMax;
			public int LateIncrement;
			public int LateRound;
			public int ArmageddonMin;
			public int ArmageddonMax;
			public int ArmageddonIncrement;
		}

		/// <summary>
		/// Single shared instance. Being a struct, a copy read from it can be changed without
		/// affecting the table.
		/// </summary>
		public static readonly TurnTimeData TurnTime = new TurnTimeData
		{
			Initial = 30,
			EarlyMin = 15,
			EarlyMax = 45,
			EarlyIncrement = 10,
			LateMin = 10,
			LateMax = 30,
			LateIncrement = 5,
			LateRound = 6,
			ArmageddonMin = 5,
			ArmageddonMax = 15,
			ArmageddonIncrement = 3,
		};

		public static readonly float[] DuelWinCountGoldFactors = { 1f, 1f, 1f, 1f, 1f, 0.75f, 0.5f, 0.25f };

		public class DuelLeague
		{
			public string Id;
			public int Rating;
			public string Arena;
			public int GoldMin;
			public int GoldMax;
			public int DiamondsMin;
			public int DiamondsMax;

			public string GetLocalizedTitle()
			{
				// The title key is "Leagues.<Id>.Title", for example "Leagues.Gold.Title".
				return Localization.GetMessage("Leagues." + Id + ".Title");
			}
		}

		/// <summary>
		/// Ratings must stay ascending for GetPlayerLeague to return the highest league reached.
		/// </summary>
		public static readonly DuelLeague[] Leagues =
		{
			new DuelLeague { Id = "Bronze", Rating = 0, Arena = "arena", GoldMin = 300, GoldMax = 500, DiamondsMin = 3, DiamondsMax = 4 },
			new DuelLeague { Id = "Silver", Rating = 1100, Arena = "arena", GoldMin = 400, GoldMax = 700, DiamondsMin = 4, DiamondsMax = 7 },
			new DuelLeague { Id = "Gold", Rating = 1250, Arena = "arena", GoldMin = 500, GoldMax = 900, DiamondsMin = 5, DiamondsMax = 9 },
			new DuelLeague { Id = "Platinum", Rating = 1400, Arena = "arena", GoldMin = 700, GoldMax = 1200, DiamondsMin = 7, DiamondsMax = 12 },
			new DuelLeague { Id = "Diamond", Rating = 1600, Arena = "arena", GoldMin = 900, GoldMax = 1500, DiamondsMin = 9, DiamondsMax = 15 },
		};

		public static int GetPlayerLeague(int rating)
		{
			var league = 0;
			// Starts at 1 because Bronze's floor is never checked: ratings under 1100, negatives
			// included, stay at 0. For example, 1300 passes Silver and Gold but not Platinum,
			// giving 2; exactly 1250 also gives 2.
			for (int i = 1; i < Leagues.Length; i++)
			{
				if (rating >= Leagues[i].Rating)
					league = i;
			}
			return league;
		}
	}
}
