/*
 * Raises the damage of critical hits only, by a percentage of the hit, for stacks of one creature
 * class on a chosen side.
 */
using UnityEngine;

public class CreatureCriticalDamageItemEffect : ItemEffect
{
    /// <summary>
    /// Percent bonus on critical damage; 50 adds half again.
    /// </summary>
    public int value;
    [CreatureType]
    public string creatureType;
    public PlayerSide side;

    /*****************************************************************************/
    public CreatureCriticalDamageItemEffect()
    {
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        return (stack.player.side == side) &&
            (stack.creature.metadata.className == creatureType);
    }

    /*****************************************************************************/
    public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ref int value)
    {
        if (critical)
        {
            // The parameter value shadows the field, so this.value is the percent. A critical hit
            // of 200 with 50 becomes 200 + 100 = 300.
            value += Mathf.RoundToInt(value * (0.01f * this.value));
        }
    }
}
