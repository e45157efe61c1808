/// <summary>
/// A scale multiplier applied by the owning controller. Zero pauses it and one is skipped.
/// </summary>
public class TimeControllerEffect
{
	public float TimeScale;
}
