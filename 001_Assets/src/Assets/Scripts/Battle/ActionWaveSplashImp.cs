/// <summary>
/// Splash wave delivered as a touch attack from an adjacent tile (walk distance with range 1 to 1)
/// that always provokes retaliation.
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
