/*
 * Level-limited variant of the faction defense bonus. Player stacks whose faction is listed and
 * whose level lies in minLevel..maxLevel get a flat addition to physical defense, magical defense,
 * or both. CanAffect chains the base faction and side test with the inclusive level test. The
 * description combines the attribute title, faction text and level range, in that order.
 */
using RalteNex;
using System.Text;

public class CreatureFactionDefenseLevelItemEffect : CreatureFactionItemEffectBase
{
    static string s_physDefense = "PhysDef";
    static string s_magDefense = "MagDef";
    static string s_defense = "Defense";

    /// <summary>
    /// Inclusive range; a single level is expressed by setting both bounds equal.
    /// </summary>
    public int minLevel;
    public int maxLevel;
    public int value;
    public CreatureDefenseItemEffectType type;

    /*****************************************************************************/
    public override string GetDescription
    {
        get
        {
            // Fetched before building so it can follow either form of the level range.
            string levelString = Localization.GetMessage("Common.LevelGenitive");
            var builder = new StringBuilder();
            builder.Append("+" + value + "% ");
            // Same mapping as the other defense effects: Unknown gives the combined title, Magical
            // the magical one, and anything else the physical one.
            if (type == CreatureDefenseItemEffectType.Unknown)
            {
                builder.Append(GetTitleType(s_defense));
            }
            else if (type == CreatureDefenseItemEffectType.Magical)
            {
                builder.Append(GetTitleType(s_magDefense));
            }
            else
            {
                builder.Append(GetTitleType(s_physDefense));
            }
            builder.Append(" " + base.GetDescription);

            // minLevel 4 and maxLevel 4 print " 4 ", while 1 and 3 print " 1-3 ".
            if (minLevel == maxLevel)
            {
                builder.Append($" {minLevel} " + levelString);
            }
            else
            {
                builder.Append($" {minLevel}-{maxLevel} " + levelString);
            }
            return builder.ToString();
        }
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        // A level-2 creature of a listed faction passes with bounds 1..3 and fails with 3..5.
        return base.CanAffect(stack) &&
            minLevel <= stack.creature.metadata.level &&
            stack.creature.metadata.level <= maxLevel;
    }

    /*****************************************************************************/
    public CreatureFactionDefenseLevelItemEffect()
    {
    }

    /*****************************************************************************/
    public override void Affect(CreatureStack target, CreatureAttributes attributes)
    {
        // Independent checks, so Unknown raises both defenses by value.
        if (type == CreatureDefenseItemEffectType.Physical ||
            type == CreatureDefenseItemEffectType.Unknown)
        {
            attributes.physicalDefense += value;
        }

        if (type == CreatureDefenseItemEffectType.Magical ||
            type == CreatureDefenseItemEffectType.Unknown)
        {
            attributes.magicalDefense += value;
        }
    }
}
