/*
 * Per-creature data asset loaded from Resources under "Creatures", with localized title and
 * description keyed by className. Static helpers load, filter and sort these assets and cap stack
 * size by the current player's leadership for the profession. They also compute morale and shrink
 * amounts through MoraleAmountPenalty. LeadershipAttributes and ProfessionIcons follow
 * CreatureProfession order.
 */
using System;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

public class CreatureMetadata : MonoBehaviour
{
	public const string ResourcePath = "Creatures";

	/// <summary>
	/// Indexed by morale + 4 for morale −4..4; only negative morale lowers amounts.
	/// </summary>
	public static readonly float[] MoraleAmountPenalty = { -0.4f, -0.3f, -0.2f, -0.1f, 0f, 0f, 0f, 0f, 0f };

	public static readonly float[,] ProfessionAttackBalance =
	{
		{ 0f, 0.1f, 0f, -0.1f },
		{ -0.1f, 0f, 0.1f, 0f },
		{ 0f, -0.1f, 0f, 0.1f },
		{ 0.1f, 0f, -0.1f, 0f }
	};

	public static readonly PlayerAttribute[] LeadershipAttributes =
	{
		PlayerAttribute.LeadershipInfantry,
		PlayerAttribute.LeadershipShooter,
		PlayerAttribute.LeadershipMage,
		PlayerAttribute.LeadershipCavalry
	};

	public static readonly string[] ProfessionIcons = { "profession_infantry", "profession_shooter", "profession_mage", "profession_cavalry" };

	public Creature creature;

	public string className;

	public int level = 1;

	public CreatureFaction faction;

	public int factionOrder;

	public CreatureProfession profession;

	public CreatureRareness rareness;

	public int leadership = 10;

	public int minLevel = 1;

	public bool isBoss;

	public CreaturePassive[] passives = new CreaturePassive[0];

	public PPSpriteBundle iconSpriteBundle;

	public string iconSprite;

	public string title
	{
		get { return Localization.GetMessageDefault("Creatures." + className + ".Title"); }
	}

	public string description
	{
		get { return Localization.GetMessageDefault("Creatures." + className + ".Description", string.Empty); }
	}

	public int GetMaxCreatures()
	{
		// Example: leadership 100 for the profession and creature leadership 30 give 3. The result
		// is at least 1, and a zero creature leadership is treated as 1.
		return Mathf.Max(1, Player.current.GetLeadership(profession) / Mathf.Max(1, leadership));
	}

	public string GetAmountLabel(int amount, string color, string overColor)
	{
		var max = GetMaxCreatures();
		// Within the cap, only the amount is shown in color. Over it, the amount is shown in
		// overColor followed by "/max" in color.
		if (amount <= max)
			return string.Format("<color={0}>{1}</color>", color, amount);

		return string.Format("<color={0}>{1}</color><color={2}>/{3}</color>", overColor, amount, color, max);
	}

	public static CreatureMetadata Find(string className)
	{
		if (string.IsNullOrEmpty(className))
			return null;

		return Resources.Load<CreatureMetadata>(ResourcePath + "/" + className);
	}

	public static List<CreatureMetadata> FindAll()
	{
		return new List<CreatureMetadata>(Resources.LoadAll<CreatureMetadata>(ResourcePath));
	}

	public static List<CreatureMetadata> FindFilterSortAvailable(Predicate<CreatureMetadata> filter, Comparison<CreatureMetadata> sort = null)
	{
		// A null filter keeps every asset; without a sort, assets are ordered by level, then
		// className.
		var result = FindAll().FindAll(c => filter == null || filter(c));
		result.Sort(sort ?? CompareByLevel);
		return result;
	}

	public static List<CreatureMetadata> FindFilterSortUnlocked(Predicate<CreatureMetadata> filter, Comparison<CreatureMetadata> sort = null)
	{
		// Bosses are always excluded before the caller's filter runs.
		return FindFilterSortAvailable(c => !c.isBoss && (filter == null || filter(c)), sort);
	}

	private static int CompareByLevel(CreatureMetadata a, CreatureMetadata b)
	{
		// Equal levels fall back to an ordinal className comparison, giving a fixed order.
		return a.level != b.level ? a.level - b.level : string.CompareOrdinal(a.className, b.className);
	}

	public static int ApplyMoralePenalty(int amount, int morale)
	{
		// Example: amount 10 with morale −2 uses penalty −0.2 and gives 8. Amount 1 with morale −4
		// rounds 0.6 to 1, and the result never drops below 1.
		var penalty = MoraleAmountPenalty[Mathf.Clamp(morale, -4, 4) + 4];
		return Mathf.Max(1, Mathf.RoundToInt(amount * (1f + penalty)));
	}

	/// <summary>
	/// morale's length sets the number of slots and getter maps a slot index to its creature. An
	/// empty slot gets 0. Each filled slot sums its relation to the hero faction (0 for Unknown)
	/// and to every other filled slot, then rounds and clamps to −4..4. For example, 1 + 0.5 + 0.5
	/// = 2.
	/// </summary>
	public static void CalculateMorale(CreatureFaction heroFaction, object set, Func<int, object, CreatureMetadata> getter, int[] morale)
	{
		for (var i = 0; i < morale.Length; ++i)
		{
			var creature = getter(i, set);
			if (!creature)
			{
				morale[i] = 0;
				continue;
			}

			var value = heroFaction != CreatureFaction.Unknown ? Relations.GetValueOfRelation(heroFaction, creature.faction) : 0f;
			for (var j = 0; j < morale.Length; ++j)
			{
				// A slot never counts itself, but another slot holding the same creature still
				// counts.
				var other = j != i ? getter(j, set) : null;
				if (other)
					value += Relations.GetValueOfRelation(creature.faction, other.faction);
			}

			morale[i] = Mathf.Clamp(Mathf.RoundToInt(value), -4, 4);
		}
	}
}

[Serializable]
public class CreaturePassive
{
	public string id;

	public string GetTitle()
	{
		return Localization.GetMessage("Passives." + id + ".Title");
	}
}

/// <summary>
/// Order matters: it indexes LeadershipAttributes and ProfessionIcons.
/// </summary>
public enum CreatureProfession
{
	Infantry,
	Shooter,
	Mage,
	Cavalry
}

public enum CreatureRareness
{
	Common,
	Rare,
	Elite,
	Legend
}
