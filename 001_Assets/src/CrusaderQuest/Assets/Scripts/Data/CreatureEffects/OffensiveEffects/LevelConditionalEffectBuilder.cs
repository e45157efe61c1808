/// <summary>
/// Adds an inclusive creature level range on top of the base condition. Both must hold, and
/// minLevel above maxLevel matches nothing.
/// </summary>
public class LevelConditionalEffectBuilder : ConditionalEffectBuilder
{
    public int minLevel;
    public int maxLevel;

    public LevelConditionalEffectBuilder()
    {
    }

    public override bool CanAffect(CreatureStack stack)
    {
        return base.CanAffect(stack) &&
            minLevel <= stack.creature.metadata.level &&
            stack.creature.metadata.level <= maxLevel;
    }
}
