/*
 * Raises the damage factor of player stacks whose faction is in the inherited list. The
 * description is a percent bonus followed by the faction text.
 */
using System.Text;

public class CreatureFactionDamageItemEffect : CreatureFactionItemEffectBase
{
    static string s_damage = "Damage";

    public int value;

    /*****************************************************************************/
    public override string GetDescription
    {
        get
        {
            var builder = new StringBuilder();
            // With value 15 the text reads +15%, then the localized damage title, then the base
            // class's faction list.
            builder.Append("+" + value + "% " + GetTitleType(s_damage));
            builder.Append(" " + base.GetDescription);
            return builder.ToString();
        }
    }

    /*****************************************************************************/
    public CreatureFactionDamageItemEffect()
    {
    }

    /*****************************************************************************/
    public override void Affect(CreatureStack target, CreatureAttributes attributes)
    {
        // Value 15 adds 0.15 to damageFactor.
        attributes.damageFactor += value * 0.01f;
    }
}
