/*
 * Condition that adds a level range and a leadership cap. The target's count times its leadership
 * must not exceed me's stack count times leadershipCoef.
 */
using UnityEngine;

public class LeadershipLevelConditionalEffectBuilder : ConditionalEffectBuilder
{
    public int leadershipCoef;
    public int minLevel;
    public int maxLevel;
    public Creature me;

    public LeadershipLevelConditionalEffectBuilder()
    {
    }

    public override bool CanAffect(CreatureStack stack)
    {
        // A target of 10 × 3 = 30 passes against 4 × 8 = 32.
        int total = stack.count * stack.creature.metadata.leadership;
        return base.CanAffect(stack) &&
            minLevel <= stack.creature.metadata.level &&
            stack.creature.metadata.level <= maxLevel &&
            me.stack.count * leadershipCoef >= total;
    }
}
