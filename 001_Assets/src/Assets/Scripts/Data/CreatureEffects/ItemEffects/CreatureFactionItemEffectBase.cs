/*
 * Shared base for faction-limited item effects. CanAffect accepts a stack only when its creature's
 * faction is in the list and the ItemEffect player-side check also passes. GetDescription yields
 * the localized faction list, which subclasses append after their own bonus text.
 */
using RalteNex;
using System.Text;

public class CreatureFactionItemEffectBase : ItemEffect
{
    /// <summary>
    /// Null or empty makes CanAffect reject every stack.
    /// </summary>
    public CreatureFaction[] faction;

    /*****************************************************************************/
    public override string GetDescription
    {
        get
        {
            // Exactly four entries switch to the single localized all-squads message instead of
            // naming each faction.
            if(faction.Length == 4)
            {
                return Localization.GetMessage("CreatureFactionItemEffectBase.All");
            }

            var builder = new StringBuilder();
            builder.Append(Localization.GetMessage("CreatureFactionItemEffectBase.Squads"));
            // Each name is wrapped in a color tag and separated by ", ", with no separator after
            // the last.
            for (int i = 0; i < faction.Length; ++i)
            {
                builder.Append("<color=#365f9c>" +
                    GetTitleFaction(faction[i]) + "</color>");

                if(i < faction.Length -1)
                {
                    builder.Append(", ");
                }
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// Looks up Factions.&lt;enum name&gt;.TitleGenitive.
    /// </summary>
    private string GetTitleFaction(CreatureFaction faction)
    {
        return Localization.GetMessage("Factions." + faction.ToString() + ".TitleGenitive");
    }

    /*****************************************************************************/
    public CreatureFactionItemEffectBase()
    {
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        if(faction == null ||
            faction.Length == 0)
        {
            return false;
        }

        for(int i = 0; i < faction.Length; ++i)
        {
            // The first match decides; duplicates in the list do not change the outcome.
            if(stack.creature.metadata.faction == faction[i])
            {
                return base.CanAffect(stack);
            }
        }

        return false;
    }
}
