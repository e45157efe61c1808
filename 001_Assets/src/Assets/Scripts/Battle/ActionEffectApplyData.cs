/// <summary>
/// Pairs an action effect with a flag saying whether it succeeded.
/// </summary>
public struct ActionEffectApplyData
{
	public ActionEffect effect;

	public bool success;
}
