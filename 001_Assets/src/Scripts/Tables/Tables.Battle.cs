namespace BravelandOnline.Core
{
	/// <summary>The battle's fixed data: levels, factions' hero abilities, item resources, rewards.</summary>
	public static partial class Tables
	{
		public class LevelInfo
		{
			/// <summary>The experience the level starts at.</summary>
			public int XP;

			/// <summary>The hero's runes at the level.</summary>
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

		/// <summary>Level n+1 at index n: the experience grows by 100 more each level.</summary>
		public static readonly LevelInfo[] Levels = MakeLevels(40);

		/// <summary>The last level of the main progression; past it the experience counts less (Player's XP factors).</summary>
		public const int PrimaryMaxLevel = 30;

		public const float PrimaryXPFactorStart = 0.5f;
		public const float PrimaryXPFactorEnd = 0.25f;
		public const float SecondaryXPFactor = 0.1f;

		/// <summary>The rounds in which a hero gets a rune back each round.</summary>
		public const int RuneRecoveryRounds = 5;

		/// <summary>By CreatureFaction: the hero's own ability and its cooldowns (in rounds).</summary>
		public static readonly FactionInfo[] Factions =
		{
			new FactionInfo { heroAbility = new HeroAbilityInfo() },
			new FactionInfo { heroAbility = new HeroAbilityInfo { id = "Courage.Boost", initialCooldown = 2, cooldown = 3 } },
			new FactionInfo { heroAbility = new HeroAbilityInfo { id = "Ice.Shard", initialCooldown = 2, cooldown = 3 } },
			new FactionInfo { heroAbility = new HeroAbilityInfo { id = "Courage.Cannon", initialCooldown = 2, cooldown = 3 } },
		};

		/// <summary>A berserk stack's liking for a target by the steps it walks to reach it (the last one for any farther).</summary>
		public static readonly int[] WeightBerserkMode = { 100, 60, 30, 15, 5 };

		/// <summary>By CreatureFaction, how two different factions get on.</summary>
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

		/// <summary>Gold a killed creature gives for each point of its leadership.</summary>
		public const float GoldPerLeadership = 2f;

		/// <summary>Gold the healing of a dead creature of the player's costs for each point of its leadership.</summary>
		public const float HealingGoldPerLeadership = 1f;

		/// <summary>Experience a killed creature gives for each point of its leadership.</summary>
		public const float XPPerLeadership = 1f;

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
