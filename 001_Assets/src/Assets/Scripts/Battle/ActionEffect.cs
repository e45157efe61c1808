using RalteNex;

/// <summary>
/// An effect that an action puts on the creature it hits, with a chance of success in percent.
/// </summary>
[System.Serializable]
public class ActionEffect
{
	public CreatureStackEffectBuilder effect;

	public int successPercent = 100;

	/// <summary>Whether the effect can take hold on the stack: it lives, the effect suits it and nothing on it resists.</summary>
	public bool CanApply(CreatureStack target)
	{
		if (!target || target.isDead || !effect || !effect.CanAffect(target))
			return false;
		if (target.effects != null)
		{
			for (var i = 0; i < target.effects.Count; i++)
			{
				if (target.effects[i].CheckIncomingEffect(effect) != ActionFilterTargetReason.None)
					return false;
			}
		}
		return true;
	}

	/// <summary>Rolls the chance of success.</summary>
	public bool Roll()
	{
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
