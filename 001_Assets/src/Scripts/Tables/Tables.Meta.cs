/*
 * Metagame tables: chest resource lists, diamond exchange rates, in-app products, clan role
 * colors, number formatting, the cost of skipping a duel cooldown, and the offline creature pick.
 */
using System.Globalization;
using UnityEngine;

namespace BravelandOnline.Core
{
	public enum AmuletKind
	{
		Attack,
		Defense,
		Health,
		Speed,
		Initiative,
		Magic,
	}

	public static partial class Tables
	{
		public static readonly int[] AvailableChestFreeResources = { 0, 1 };

		public static readonly int[][] AvailableChestDuelsResources = { new[] { 0, 1 }, new[] { 2 }, new[] { 3 }, new[] { 4 } };

		public const int GoldPerDiamond = 50;

		public static readonly IapShowcaseProduct[] IapProducts =
		{
			new IapShowcaseProduct("diamonds_100", 100, 0),
			new IapShowcaseProduct("diamonds_500", 500, 50),
			new IapShowcaseProduct("diamonds_1200", 1200, 200),
			new IapShowcaseProduct("diamonds_2500", 2500, 600),
			new IapShowcaseProduct("offer_creature", 0, 0),
		};

		public const int DuelCooldownMinutesPerDiamond = 2;

		/// <summary>
		/// Each Color32 converts to Color by dividing every channel by 255.
		/// </summary>
		public static readonly Color[] ClansColorRole =
		{
			new Color32(200, 200, 200, 255),
			new Color32(120, 200, 120, 255),
			new Color32(130, 167, 253, 255),
			new Color32(255, 154, 0, 255),
		};

		/// <summary>
		/// Values 0 to 5 come back in declaration order.
		/// </summary>
		public static readonly AmuletKind[] allAmuletKind = (AmuletKind[])System.Enum.GetValues(typeof(AmuletKind));

		/// <summary>
		/// With the "N" format this prints 1234567 as "1 234 567", with no decimals.
		/// </summary>
		public static readonly NumberFormatInfo NumberFormat = new NumberFormatInfo { NumberGroupSeparator = " ", NumberDecimalDigits = 0 };

		public static int GetTimerUnlockCostDuel(int minutes)
		{
			// Rounds minutes per diamond up, with a minimum of 1: 5 minutes cost 3, and 0 minutes
			// cost 1.
			return Mathf.Max(1, Mathf.CeilToInt(minutes / (float)DuelCooldownMinutesPerDiamond));
		}

		public static CreatureMetadata GenerateOfflineCreature()
		{
			var player = Player.current;
			// Sorting rareness in descending order puts Rare creatures first, so rare counts them.
			// When any exist, the pick is only among them; otherwise it is among all matches. No
			// match returns null.
			var creatures = CreatureMetadata.FindFilterSortUnlocked(
				c => c.minLevel <= player.level && player.GetFaction(c.faction) != null && c.rareness <= CreatureRareness.Rare,
				(a, b) => (int)b.rareness - (int)a.rareness);
			int rare = creatures.FindLastIndex(c => c.rareness == CreatureRareness.Rare) + 1;
			return creatures.Count == 0 ? null : creatures[player.GetRandomValue((int)LibPurpose.Chest, 0, rare > 0 ? rare : creatures.Count)];
		}
	}
}
