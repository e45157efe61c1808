/// <summary>
/// Widens the level condition with OR. A stack also passes when its creature metadata ==
/// self.creature.metadata, even outside the level range.
/// </summary>
public class LevelSelfConditionalEffectBuilder : LevelConditionalEffectBuilder
{
    public CreatureMetadata self;

    public LevelSelfConditionalEffectBuilder()
    {
    }

    public override bool CanAffect(CreatureStack stack)
    {
        return base.CanAffect(stack) ||
            self.creature.metadata == stack.creature.metadata;
    }
}
