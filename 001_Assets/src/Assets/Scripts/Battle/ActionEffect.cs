/*
 * Pairs an effect builder with a success chance; Apply checks eligibility, rolls, then adds the
 * effect through the battle scene and reports whether it was added.
 */
using RalteNex;

[System.Serializable]
public class ActionEffect
{
	public CreatureStackEffectBuilder effect;

	public int successPercent = 100;

	public bool CanApply(CreatureStack target)
	{
		if (!target || target.isDead || !effect || !effect.CanAffect(target))
			return false;
		if (target.effects != null)
		{
			for (var i = 0; i < target.effects.Count; i++)
			{
				// Any existing effect that rejects the incoming one blocks it.
				if (target.effects[i].CheckIncomingEffect(effect) != ActionFilterTargetReason.None)
					return false;
			}
		}
		return true;
	}

	public bool Roll()
	{
		// 100 or more always succeeds without touching the random source; e.g. 30 succeeds on
		// rolls 0–29.
		return successPercent >= 100 || SingletonBehaviour<BattleScene>.current.random.Range(0, 100) < successPercent;
	}

	public bool Apply(BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence)
	{
		return CanApply(target) && Roll() && ApplyUnconditionally(player, target, count, animationSequence);
	}

	public bool ApplyUnconditionally(BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence)
	{
		if (!target || target.isDead)
			return false;
		return SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, target, count, animationSequence) != null;
	}
}
