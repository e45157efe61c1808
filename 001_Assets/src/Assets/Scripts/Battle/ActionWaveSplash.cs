/// <summary>
/// Wave that must be aimed at a tile holding a stack other than the owner. That stack takes the
/// full damage and the surrounding victims take splashDamage.
/// </summary>
public class ActionWaveSplash : ActionWave
{
	public ActionDamage splashDamage;

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		return target && target.creature && target.creature != owner ? base.MarkTarget(target, retaliation) : ActionTargetCheckInfo.None;
	}

	protected override ActionDamage GetSplashDamage()
	{
		return splashDamage;
	}
}
