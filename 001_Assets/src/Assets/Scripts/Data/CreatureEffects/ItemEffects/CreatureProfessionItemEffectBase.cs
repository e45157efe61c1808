/*
 * Shared base for profession-limited item effects. CanAffect accepts a stack whose creature has
 * one of the listed professions and a level within minLevel..maxLevel, then defers to the
 * ItemEffect player-side check. GetDescription lists the professions and the level range, which
 * subclasses append after their bonus text.
 */
using RalteNex;
using System.Text;
public class CreatureProfessionItemEffectBase : ItemEffect
{
    #region Properties
    /// <summary>
    /// A stack qualifies through any one listed profession.
    /// </summary>
    public CreatureProfession [] professions;
    /// <summary>
    /// Inclusive bounds shared by every profession in the list.
    /// </summary>
    public int minLevel;
    public int maxLevel;

    /*****************************************************************************/
    public override string GetDescription
    {
        get
        {
            string levelString = Localization.GetMessage("Common.LevelGenitive");
            // Four entries collapse to the all-squads message, reusing the faction base's
            // localization key. The level range still follows.
            if (professions.Length == 4)
            {
                string text = Localization.GetMessage("CreatureFactionItemEffectBase.All");
                if (minLevel == maxLevel)
                {
                    return text + " " + minLevel.ToString() + " " + levelString;
                }
                return text + $" {minLevel}-{maxLevel} " + levelString;
            }

            var builder = new StringBuilder();
            // Unlike the faction base there is no leading squads prefix; names are colored and
            // comma-separated.
            for (int i = 0; i < professions.Length; ++i)
            {
                builder.Append("<color=#365f9c>" +
                    GetTitleProfession(professions[i]) + "</color>");

                if (i < professions.Length - 1)
                {
                    builder.Append(", ");
                }
            }

            // Equal bounds print one level, so 5 and 5 give " 5 ", while 1 and 3 give " 1-3 ".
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

    /// <summary>
    /// Looks up CreatureAttributes.&lt;enum name&gt;.Title.
    /// </summary>
    private string GetTitleProfession(CreatureProfession profession)
    {
        return Localization.GetMessage("CreatureAttributes." + profession.ToString() + ".Title");
    }
    #endregion

    /*****************************************************************************/
    public CreatureProfessionItemEffectBase()
    {
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        for (int i = 0; i < professions.Length; ++i)
        {
            var metadata = stack.creature.metadata;

            // Profession and level are tested together for each entry. A level-6 creature with
            // bounds 1..5 fails whatever its profession.
            if (professions[i] == metadata.profession &&
                minLevel <= metadata.level &&
                metadata.level <= maxLevel)
            {
                return base.CanAffect(stack);
            }
        }
        return false;
    }
}
