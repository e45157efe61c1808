/*
 * Scales the maximum hit points of stacks of one creature class on a chosen side by a percentage,
 * never going below 1.
 */
using UnityEngine;

public class CreatureHitPointsItemEffect : ItemEffect
{
    /// <summary>
    /// Signed percent of maximum hit points.
    /// </summary>
    public int percent;
    [CreatureType]
    public string creatureType;
    public PlayerSide side;

    /*****************************************************************************/
    public CreatureHitPointsItemEffect()
    {
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        return (stack.player.side == side) &&
            (stack.creature.metadata.className == creatureType);
    }

    /*****************************************************************************/
    public override void Affect(CreatureStack target, CreatureAttributes attributes)
    {
        // 120 with 25 becomes 150. With -100 the sum is 0, and Mathf.Max keeps it at 1.
        attributes.maxHitPoints =
            Mathf.Max(1, attributes.maxHitPoints +
            Mathf.RoundToInt(attributes.maxHitPoints * (0.01f * percent)));
    }
}
