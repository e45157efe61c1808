/// <summary>
/// Placeholder action that is never available, never targets anything and does nothing when
/// applied.
/// </summary>
public class ActionDummy : CreatureAction
{
	public override bool IsAvailable()
	{
		return false;
	}

	public override bool WillBeAvailableOnCreatureTurn()
	{
		return false;
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		return ActionTargetCheckInfo.None;
	}

	protected override void Apply(FieldTile target)
	{
	}
}
