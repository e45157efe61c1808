/*
 * Adds a flat defense amount to player stacks whose profession and level the base class accepts.
 * The type field selects physical, magical or both defenses. The description pairs the matching
 * attribute title with the base text of professions and levels.
 */
using System.Text;

public class CreatureProfessionDefenseItemEffect : CreatureProfessionItemEffectBase
{
    static string s_physDefense = "PhysDef";
    static string s_magDefense = "MagDef";
    /// <summary>
    /// Key fragments that GetTitleType inserts into CreatureAttributes.&lt;fragment&gt;.Title.
    /// </summary>
    static string s_defense = "Defense";


    public int value;
    /// <summary>
    /// Unknown raises both defenses; Physical and Magical each raise one.
    /// </summary>
    public CreatureDefenseItemEffectType type;

    /*****************************************************************************/
    public override string GetDescription
    {
        get
        {
            var builder = new StringBuilder();
            builder.Append("+" + value + "% ");
            // Unknown shows the combined Defense title and Magical the MagDef one; any other value
            // shows PhysDef.
            if(type == CreatureDefenseItemEffectType.Unknown)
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
            return builder.ToString();
        }
    }

    /*****************************************************************************/
    public CreatureProfessionDefenseItemEffect()
    {
    }

    /*****************************************************************************/
    public override void Affect(CreatureStack target, CreatureAttributes attributes)
    {
        // Two separate ifs let Unknown reach both defenses. Value 3 with Magical adds 3 to magical
        // defense only.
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
