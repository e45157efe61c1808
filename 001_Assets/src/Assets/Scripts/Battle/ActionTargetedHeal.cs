/// <summary>
/// Heals the targeted stack by value in the configured mode. A stack is offered only while
/// ActionHeal reports hit points missing for that mode, so targets with nothing to restore are
/// refused.
/// </summary>
public class ActionTargetedHeal : TargetedCreatureAction
{
	public int value;

	public CreatureStackHealing mode;

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var result = base.MarkTarget(target, retaliation);
		return result != ActionTargetCheckInfo.None && ActionHeal.GetMissingHitPoints(target.creature, mode) > 0 ? result : ActionTargetCheckInfo.None;
	}

	protected override void Apply(FieldTile target)
	{
		ActionHeal.Heal(this, target.creature, value, mode, animationSequence);
	}
}
