/// <summary>
/// Two-phase effect application. PreAnimate decides once which effects succeed on a target: the
/// effect must be present, applicable and pass its roll. Apply later applies only those successes,
/// unconditionally, with the given player and count. A null or empty effect list yields a null
/// chain, which Apply ignores.
/// </summary>
public static class CreatureActionExtensions
{
	public static ActionEffectApplyData[] PreAnimate(ActionEffect[] effects, CreatureStack target, AnimationSequence animationSequence)
	{
		if (effects == null || effects.Length == 0)
			return null;
		var chain = new ActionEffectApplyData[effects.Length];
		for (var i = 0; i < effects.Length; i++)
		{
			var effect = effects[i];
			chain[i].effect = effect;
			chain[i].success = effect != null && effect.CanApply(target) && effect.Roll();
		}
		return chain;
	}

	public static void Apply(ActionEffectApplyData[] chain, BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence)
	{
		if (chain == null)
			return;
		for (var i = 0; i < chain.Length; i++)
		{
			if (chain[i].success)
				chain[i].effect.ApplyUnconditionally(player, target, count, animationSequence);
		}
	}
}
