/// <summary>
/// Makes the effect that a spell, a special or a creature feature puts on a creature stack, and the cookie that stacks into it.
/// </summary>
public interface ICreatureStackEffectBuilder
{
	CreatureStackEffect CreateEffect();

	CreatureStackEffectCookie CreateEffectCookie();

	bool CanAffect(CreatureStack stack);
}
