/// <summary>
/// A ranged shot that turns a valid Action marker into ActionHalf when any effect can't be applied
/// to the target creature, or when its status effect can't affect that creature.
/// </summary>
public class ActionRangedShipBoyShot : ActionRanged
{
	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		ActionTargetCheckInfo actionTargetCheckInfo = base.MarkTarget(target, retaliation);
		if (actionTargetCheckInfo == ActionTargetCheckInfo.Action && target.creature && effects != null)
		{
			for (int i = 0; i < effects.Length; i++)
			{
				if (!effects[i].CanApply(target.creature) || (effects[i].effect && !effects[i].effect.CanAffect(target.creature)))
				{
					actionTargetCheckInfo = ActionTargetCheckInfo.ActionHalf;
				}
			}
		}
		return actionTargetCheckInfo;
	}
}
