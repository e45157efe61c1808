/// <summary>
/// The damage of one blow as the effects of both sides change it before it is rolled: its values, the factor on them,
/// the critical chance and how much of the target's defense it pierces.
/// </summary>
public struct DamageInput
{
	public ActionDamageType type;

	public int minValue;

	public int maxValue;

	public int criticalPercent;

	public float damageFactor;

	public float defensePiercing;

	public ActionDamageFlags flags;
}
