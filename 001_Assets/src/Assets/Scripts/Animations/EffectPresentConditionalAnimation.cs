/// <summary>
/// Resolves true when the target tile holds a living creature that already carries an effect with
/// the builder's class name, with invertCondition flipping the result.
/// </summary>
public class EffectPresentConditionalAnimation : ConditionalAnimation
{
    public CreatureStackEffectBuilder effect;

    public bool invertCondition;

    protected override bool ResolveCondition()
    {
        return invertCondition ^ (target.creature && !target.creature.isDead && target.creature.FindEffect(effect.className) != null);
    }
}
