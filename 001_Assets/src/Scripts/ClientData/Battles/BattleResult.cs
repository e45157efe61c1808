/*
 * Static outcome of a battle that ConfigureBattleResultBase fills and FillBattleEndLog reads;
 * Reset returns every field to its default.
 */
using System.Collections.Generic;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public enum BattleWinMode
	{
		Normal,
		Surrender,
		CancelBattle
	}

	public static class BattleResult
	{
		public static bool isConfigured;
		public static bool win;
		public static BattleWinMode winMode;
		public static int goldPlus;
		public static int goldMinus;
		public static int xp;
		public static List<ItemResource> itemResources;
		public static int? ratingDelta;
		public static int? prestigeDelta;
		public static bool isPvpBattle;
		public static BattleEndPopup battleEndPopupPrototype;

		/// <summary>
		/// Net gold, which can be negative: goldPlus 135 and goldMinus 20 give 115.
		/// </summary>
		public static int gold
		{
			get { return goldPlus - goldMinus; }
		}

		public static void Reset()
		{
			isConfigured = false;
			win = false;
			winMode = BattleWinMode.Normal;
			goldPlus = 0;
			goldMinus = 0;
			xp = 0;
			// Cleared to null; ConfigureBattleResultBase recreates the list when rewards arrive.
			itemResources = null;
			ratingDelta = null;
			prestigeDelta = null;
			isPvpBattle = false;
			battleEndPopupPrototype = null;
		}
	}
}
