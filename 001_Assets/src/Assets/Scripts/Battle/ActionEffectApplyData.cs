/// <summary>
/// An effect of an action as it was decided before the blow: whether it is to be put on the target after it.
/// </summary>
public struct ActionEffectApplyData
{
	public ActionEffect effect;

	public bool success;
}
