/*
 * Scales the critical percent of damage dealt by stacks of one creature class on a chosen side.
 * The result is rounded back to a whole number.
 */
using UnityEngine;

public class CreatureCriticalChanceItemEffect : ItemEffect
{
    [CreatureType]
    public string creatureType;
    public PlayerSide side;
    /// <summary>
    /// Multiplier on criticalPercent. The default 2 turns 15 into 30, and 1.5 turns 10 into 15.
    /// </summary>
    public float factor = 2;

    /*****************************************************************************/
    public CreatureCriticalChanceItemEffect()
    {
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        // Replaces the base player-only check entirely, so side alone decides whose stacks
        // qualify.
        return (stack.player.side == side) &&
            (stack.creature.metadata.className == creatureType);
    }

    /*****************************************************************************/
    public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
    {
        damage.criticalPercent = Mathf.RoundToInt(damage.criticalPercent * factor);
    }
}
