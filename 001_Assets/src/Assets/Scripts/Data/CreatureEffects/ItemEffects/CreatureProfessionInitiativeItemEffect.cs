/*
 * Adds flat initiative to player stacks the profession base accepts. The description reads +value,
 * then the initiative title, then the profession and level text.
 */
using System.Text;
public class CreatureProfessionInitiativeItemEffect : CreatureProfessionItemEffectBase
{
    static string s_initiative = "Initiative";

    public int value;

    /*****************************************************************************/
    public override string GetDescription
    {
        get
        {
            var builder = new StringBuilder();
            // There is no percent sign here, unlike the damage and defense effects, since the
            // number is added directly.
            builder.Append("+" + value + " " + GetTitleType(s_initiative));
            builder.Append(" " + base.GetDescription);
            return builder.ToString();
        }
    }

    /*****************************************************************************/
    public CreatureProfessionInitiativeItemEffect()
    {
    }

    /*****************************************************************************/
    public override void Affect(CreatureStack target, CreatureAttributes attributes)
    {
        // Several matching effects add up.
        attributes.initiative += value;
    }
}
