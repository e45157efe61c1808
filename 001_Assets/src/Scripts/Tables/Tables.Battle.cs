/*
 * Static battle tables: level thresholds built by formula, faction hero abilities and relations,
 * and item resources looked up by id.
 */
namespace BravelandOnline.Core
{
	public static partial class Tables
	{
		public class LevelInfo
		{
			public int XP;

			public int Runes;
		}

		public class HeroAbilityInfo
		{
			public string id;
			public int initialCooldown;
			public int cooldown;
		}

		public class FactionInfo
		{
			public HeroAbilityInfo heroAbility;
		}

		public class ItemResourceInfo
		{
			public string Id;
			public string Icon;
			public float iconScale = 1f;
		}

		/// <summary>
		/// Forty entries, index 0 to 39.
		/// </summary>
		public static readonly LevelInfo[] Levels = MakeLevels(40);

		public const int PrimaryMaxLevel = 30;

		public const float PrimaryXPFactorStart = 0.5f;
		public const float PrimaryXPFactorEnd = 0.25f;
		public const float SecondaryXPFactor = 0.1f;

		public const int RuneRecoveryRounds = 5;

		/// <summary>
		/// Entry 0 has a blank ability with a null id and zero cooldowns.
		/// </summary>
		public static readonly FactionInfo[] Factions =
		{
			new FactionInfo { heroAbility = new HeroAbilityInfo() },
			new FactionInfo { heroAbility = new HeroAbilityInfo { id = "Courage.Boost", initialCooldown = 2, cooldown = 3 } },
			new FactionInfo { heroAbility = new HeroAbilityInfo { id = "Ice.Shard", initialCooldown = 2, cooldown = 3 } },
			new FactionInfo { heroAbility = new HeroAbilityInfo { id = "Courage.Cannon", initialCooldown = 2, cooldown = 3 } },
		};

		public static readonly int[] WeightBerserkMode = { 100, 60, 30, 15, 5 };

		/// <summary>
		/// Symmetric 4x4 matrix. Row and column 0 are all zero, and entries 1 and 3 oppose each
		/// other with -1.
		/// </summary>
		public static readonly float[,] FactionRelations =
		{
			{ 0f, 0f, 0f, 0f },
			{ 0f, 1f, 0f, -1f },
			{ 0f, 0f, 1f, 0f },
			{ 0f, -1f, 0f, 1f },
		};

		public static readonly ItemResourceInfo[] ItemResources =
		{
			new ItemResourceInfo { Id = "wood", Icon = "res_wood" },
			new ItemResourceInfo { Id = "iron", Icon = "res_iron" },
			new ItemResourceInfo { Id = "leather", Icon = "res_leather" },
			new ItemResourceInfo { Id = "crystal", Icon = "res_crystal" },
			new ItemResourceInfo { Id = "dragon_scale", Icon = "res_dragon_scale" },
		};

		public const float GoldPerLeadership = 2f;

		public const float HealingGoldPerLeadership = 1f;

		public const float XPPerLeadership = 1f;

		/// <summary>
		/// Exact, case-sensitive match on Id; returns -1 for null or unknown ids, while "iron"
		/// gives 1.
		/// </summary>
		public static int FindItemResourceIndex(string id)
		{
			for (int i = 0; i < ItemResources.Length; i++)
			{
				if (ItemResources[i].Id == id)
					return i;
			}
			return -1;
		}

		private static LevelInfo[] MakeLevels(int count)
		{
			var levels = new LevelInfo[count];
			for (int i = 0; i < count; i++)
				levels[i] = new LevelInfo { XP = 50 * i * (i + 1), Runes = 3 + i / 3 };
			return levels;
		}
	}
}
