/// <summary>
/// Resolves true when the target tile holds a living creature that the effect can affect, with
/// invertCondition flipping the result through XOR.
/// </summary>
public class EffectConditionalAnimation : ConditionalAnimation
{
    public CreatureStackEffectBuilder effect;

    public bool invertCondition;

    protected override bool ResolveCondition()
    {
        return invertCondition ^ (target.creature && !target.creature.isDead && effect.CanAffect(target.creature));
    }
}
