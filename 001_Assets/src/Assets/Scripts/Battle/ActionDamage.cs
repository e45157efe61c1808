public enum ActionDamageType
{
	Physical,
	Magical,
	Raw
}

[System.Flags]
public enum ActionDamageFlags
{
	None = 0,
	ProfessionBonusFlag = 1
}

/// <summary>
/// The damage an action deals: a range of values for each creature of the attacking stack, its chance of a critical hit
/// in percent, and whether physical or magical defense (or none) stands against it.
/// </summary>
[System.Serializable]
public struct ActionDamage
{
	public ActionDamageType type;

	public int minValue;

	public int maxValue;

	public int criticalPercent;

	public DamageInput CreateDamageInput(float factor)
	{
		return new DamageInput
		{
			type = type,
			minValue = minValue,
			maxValue = maxValue,
			criticalPercent = criticalPercent,
			damageFactor = factor
		};
	}
}
