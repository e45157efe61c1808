/// <summary>
/// BattlePlayerBase calls CanAffect on a stack before CreateEffect adds an effect to it.
/// </summary>
public interface ICreatureStackEffectBuilder
{
	CreatureStackEffect CreateEffect();

	CreatureStackEffectCookie CreateEffectCookie();

	bool CanAffect(CreatureStack stack);
}
