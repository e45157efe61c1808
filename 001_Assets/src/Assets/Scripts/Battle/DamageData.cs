/// <summary>
/// The damage a blow deals to a stack once attack, defense and effects are counted: the lowest and highest outcome.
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
