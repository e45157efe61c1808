/*
 * Faction damage bonus narrowed to creature levels from minLevel to maxLevel inclusive. CanAffect
 * first runs the base faction and player-side checks, then the level range. The description
 * appends the level range after the faction text.
 */
using RalteNex;
using System.Text;

public class CreatureFactionDamageLevelItemEffect : CreatureFactionItemEffectBase
{
    static string s_damage = "Damage";

    /// <summary>
    /// Both bounds are inclusive; a minLevel greater than maxLevel matches no creature.
    /// </summary>
    public int minLevel;
    public int maxLevel;
    public int value;


    /*****************************************************************************/
    public override string GetDescription
    {
        get
        {
            string levelString = Localization.GetMessage("Common.LevelGenitive");
            var builder = new StringBuilder();
            builder.Append("+" + value + "% " + GetTitleType(s_damage));
            builder.Append(" " + base.GetDescription);
            // Equal bounds print a single level, so 3 and 3 give " 3 " while 2 and 5 give " 2-5 ".
            // Each is followed by the localized level word.
            if(minLevel == maxLevel)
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
        // Because of short-circuit order, the level is read only after the faction and side have
        // matched.
        return base.CanAffect(stack) &&
            minLevel <= stack.creature.metadata.level &&
            stack.creature.metadata.level <= maxLevel;
    }

    /*****************************************************************************/
    public CreatureFactionDamageLevelItemEffect()
    {
    }

    /*****************************************************************************/
    public override void Affect(CreatureStack target, CreatureAttributes attributes)
    {
        attributes.damageFactor += value * 0.01f;
    }
}
