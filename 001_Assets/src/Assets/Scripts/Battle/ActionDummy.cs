/// <summary>
/// An ability shown among a creature's specials that is never used in a battle (its effect works on its own).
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
