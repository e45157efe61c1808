/// <summary>
/// Minimum and maximum damage preview, with their midpoint as average.
/// </summary>
public struct DamageData
{
	public float minValue;

	public float maxValue;

	public float average
	{
		get { return 0.5f * (minValue + maxValue); }
	}
}
