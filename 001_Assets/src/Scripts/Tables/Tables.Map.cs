/*
 * World-map tables: day and evening music paths, a walking value per skin, and starting and
 * per-level values for player attributes.
 */
using System.Collections.Generic;

namespace BravelandOnline.Core
{
	public static partial class Tables
	{
		public static readonly string[] WorldMapMusic = { "Music/map_day", "Music/map_evening" };

		/// <summary>
		/// Only the "northern" skin has an entry, at 1.5.
		/// </summary>
		public static readonly Dictionary<string, float> ExtraWalkingSkin = new Dictionary<string, float>
		{
			{ "northern", 1.5f },
		};

		public class PlayerAttributeInfo
		{
			public int start;
			public int perLevel;
		}

		public static readonly PlayerAttribute[] PlayerAttributes =
		{
			PlayerAttribute.LeadershipBase,
			PlayerAttribute.LeadershipInfantry,
			PlayerAttribute.LeadershipShooter,
			PlayerAttribute.LeadershipMage,
			PlayerAttribute.LeadershipCavalry,
		};

		/// <summary>
		/// Five entries, the same count as PlayerAttributes, all starting at 60 and adding 12 per
		/// level.
		/// </summary>
		public static readonly PlayerAttributeInfo[] PlayerAttributeInfos =
		{
			new PlayerAttributeInfo { start = 60, perLevel = 12 },
			new PlayerAttributeInfo { start = 60, perLevel = 12 },
			new PlayerAttributeInfo { start = 60, perLevel = 12 },
			new PlayerAttributeInfo { start = 60, perLevel = 12 },
			new PlayerAttributeInfo { start = 60, perLevel = 12 },
		};
	}
}
