using System.Globalization;
using UnityEngine;

namespace BravelandOnline.Core
{
	/// <summary>The kinds of amulets (accessory items).</summary>
	public enum AmuletKind
	{
		Attack,
		Defense,
		Health,
		Speed,
		Initiative,
		Magic,
	}

	/// <summary>The metagame's fixed data: chests, duel cooldown prices, clans, amulets, number format.</summary>
	public static partial class Tables
	{
		/// <summary>The resources a free chest may give (indexes into ItemResources).</summary>
		public static readonly int[] AvailableChestFreeResources = { 0, 1 };

		/// <summary>The resources a duels chest may give, by tier: common, rare, rarer, elite (indexes into ItemResources).</summary>
		public static readonly int[][] AvailableChestDuelsResources = { new[] { 0, 1 }, new[] { 2 }, new[] { 3 }, new[] { 4 } };

		/// <summary>Gold one diamond buys when gold is bought directly.</summary>
		public const int GoldPerDiamond = 50;

		/// <summary>The store's products: diamonds (with their bonus) and the creature offers' product.</summary>
		public static readonly IapShowcaseProduct[] IapProducts =
		{
			new IapShowcaseProduct("diamonds_100", 100, 0),
			new IapShowcaseProduct("diamonds_500", 500, 50),
			new IapShowcaseProduct("diamonds_1200", 1200, 200),
			new IapShowcaseProduct("diamonds_2500", 2500, 600),
			new IapShowcaseProduct("offer_creature", 0, 0),
		};

		/// <summary>Minutes of duel cooldown one diamond skips.</summary>
		public const int DuelCooldownMinutesPerDiamond = 2;

		/// <summary>The colours of the clan roles' names, by ClanRole.</summary>
		public static readonly Color[] ClansColorRole =
		{
			new Color32(200, 200, 200, 255),
			new Color32(120, 200, 120, 255),
			new Color32(130, 167, 253, 255),
			new Color32(255, 154, 0, 255),
		};

		public static readonly AmuletKind[] allAmuletKind = (AmuletKind[])System.Enum.GetValues(typeof(AmuletKind));

		/// <summary>Numbers as the game shows them: thousands apart by a space.</summary>
		public static readonly NumberFormatInfo NumberFormat = new NumberFormatInfo { NumberGroupSeparator = " ", NumberDecimalDigits = 0 };

		/// <summary>Diamonds that skip a duel cooldown of that many minutes.</summary>
		public static int GetTimerUnlockCostDuel(int minutes)
		{
			return Mathf.Max(1, Mathf.CeilToInt(minutes / (float)DuelCooldownMinutesPerDiamond));
		}

		/// <summary>A rare creature the player can have, for an elite or legend drop the server could not confirm.</summary>
		public static CreatureMetadata GenerateOfflineCreature()
		{
			var player = Player.current;
			var creatures = CreatureMetadata.FindFilterSortUnlocked(
				c => c.minLevel <= player.level && player.GetFaction(c.faction) != null && c.rareness <= CreatureRareness.Rare,
				(a, b) => (int)b.rareness - (int)a.rareness);
			int rare = creatures.FindLastIndex(c => c.rareness == CreatureRareness.Rare) + 1;
			return creatures.Count == 0 ? null : creatures[player.GetRandomValue((int)LibPurpose.Chest, 0, rare > 0 ? rare : creatures.Count)];
		}
	}
}
