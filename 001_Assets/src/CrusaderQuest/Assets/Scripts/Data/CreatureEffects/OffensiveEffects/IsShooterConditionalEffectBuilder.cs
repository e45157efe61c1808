/// <summary>
/// Narrows the base condition to stacks whose creature is a shooter; both must hold.
/// </summary>
public class IsShooterConditionalEffectBuilder : ConditionalEffectBuilder
{
    public IsShooterConditionalEffectBuilder()
    {
    }

    public override bool CanAffect(CreatureStack stack)
    {
        return base.CanAffect(stack) &&
            stack.creature.isShooter;
    }
}
