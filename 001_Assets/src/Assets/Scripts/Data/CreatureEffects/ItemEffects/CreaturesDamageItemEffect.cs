/*
 * Raises the damage factor of player stacks whose class is in the base creature list. When that
 * list is empty, every player stack qualifies.
 */
using System.Text;

public class CreaturesDamageItemEffect : CreaturesItemEffectBase
{
    static string s_damage = "Damage";

    public int value;

    /*****************************************************************************/
    public override string GetDescription
    {
        get
        {
            var builder = new StringBuilder();
            // Value 25 reads +25%, then the damage title, then the named creatures.
            builder.Append("+" + value + "% " + GetTitleType(s_damage));
            builder.Append(" " + base.GetDescription);
            return builder.ToString();
        }
    }

    /*****************************************************************************/
    public CreaturesDamageItemEffect()
    {
    }

    /*****************************************************************************/
    public override void Affect(CreatureStack target, CreatureAttributes attributes)
    {
        // Value 25 adds 0.25 to damageFactor.
        attributes.damageFactor += 0.01f * value;
    }
}
