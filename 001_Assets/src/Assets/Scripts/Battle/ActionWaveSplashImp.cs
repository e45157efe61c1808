/// <summary>
/// A splash blow struck by hand: the owner walks next to its target, and the target may strike back.
/// </summary>
public class ActionWaveSplashImp : ActionWaveSplash
{
	public override bool isTouchAttack => true;

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return GetWalkDistance(owner, tile, 1, 1, out from);
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return true;
	}
}
