/// <summary>
/// Healing action that restores value per creature in the owner's stack. Heal mode compares
/// hitPoints with one creature's maximum, while Resurrect measures missing points against the whole
/// starting count; e.g. start 5, maximum 10 and total 32 leave 18 missing. Dead stacks and stacks
/// flagged cantHeal have nothing missing, so they are never valid targets.
/// </summary>
public enum CreatureStackHealing
{
	Heal,
	Resurrect
}

public class ActionHeal : LegacyCreatureAction
{
	public int value;

	public CreatureStackHealing mode;

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var result = base.MarkTarget(target, retaliation);
		if (result == ActionTargetCheckInfo.None || retaliation)
			return ActionTargetCheckInfo.None;
		return GetMissingHitPoints(target.creature, mode) > 0 ? result : ActionTargetCheckInfo.None;
	}

	protected override void Apply(FieldTile target)
	{
		Heal(this, target.creature, value, mode, animationSequence);
	}

	public static int GetMissingHitPoints(CreatureStack stack, CreatureStackHealing mode)
	{
		if (!stack || stack.isDead || stack.GetEffectiveAttributes().custom.Bool("cantHeal"))
			return 0;
		var maxHitPoints = stack.GetEffectiveAttributes().maxHitPoints;
		if (mode == CreatureStackHealing.Resurrect)
			return stack.startCount * maxHitPoints - stack.totalHitPoints;
		return maxHitPoints - stack.hitPoints;
	}

	public static void Heal(ActionBase action, CreatureStack target, int value, CreatureStackHealing mode, AnimationSequence animationSequence)
	{
		var stack = action.owner;
		if (target && !target.isDead)
			target.TakeHealing(stack, action, value * (stack ? stack.count : 1), mode, animationSequence);
	}
}
