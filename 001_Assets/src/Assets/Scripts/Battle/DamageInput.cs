/// <summary>
/// Damage parameters that effects adjust before ComputeDamage turns them into a value.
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
