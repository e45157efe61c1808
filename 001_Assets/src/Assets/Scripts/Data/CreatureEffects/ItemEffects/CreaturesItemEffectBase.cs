/*
 * Shared base for item effects tied to named creature classes. CanAffect compares each listed name
 * with the stack's class name, then applies the ItemEffect player-side check. GetDescription
 * renders the names as a colored list joined by commas, with a localized "and" before the last.
 */
using RalteNex;
using System.Text;

public class CreaturesItemEffectBase : ItemEffect
{
    /// <summary>
    /// Null or empty means no class filter: every stack that passes the player-side check
    /// qualifies.
    /// </summary>
    public CreatureName[] creatures;

    /*****************************************************************************/
    public override string GetDescription
    {
        get
        {
            if (creatures == null || creatures.Length == 0)
            {
                return string.Empty;
            }

            var builder = new StringBuilder();

            CreatureMetadata metadata;
            // Stops one short of the end so the last name can be joined with "and" below. Names
            // whose metadata is not found are skipped.
            for(int i = 0; i < creatures.Length - 1; ++i)
            {
                metadata = CreatureMetadata.Find(creatures[i].name);
                if((metadata == null))
                {
                    continue;
                }
                builder.Append("<color=#365f9c>" + metadata.title + "</color>");

                // Commas go only between the leading names, so for A, B and C the text becomes "A,
                // B and C".
                if(i < creatures.Length -2)
                {
                    builder.Append(", ");
                }
            }

            metadata = CreatureMetadata.Find(creatures[creatures.Length - 1].name);
            if (metadata == null)
            {
                return builder.ToString();
            }

            // A single creature is printed alone, without the "and".
            if (creatures.Length > 1)
            {
                builder.Append(" " + Localization.GetMessage("Common.And") + " <color=#365f9c>" + metadata.title + "</color>");
            }
            else
            {
                builder.Append("<color=#365f9c>" + metadata.title + "</color>");
            }
            return builder.ToString();
        }
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        if(creatures == null ||
            creatures.Length == 0)
        {
            return base.CanAffect(stack);
        }

        for(int i = 0; i < creatures.Length; ++i)
        {
            // Matches on className exactly.
            if(creatures[i].name == stack.creature.metadata.className)
            {
                return base.CanAffect(stack);
            }
        }
        return false;
    }
}
