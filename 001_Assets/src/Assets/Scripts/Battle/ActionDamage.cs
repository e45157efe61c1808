/// <summary>
/// Damage type and flags plus the serialized damage range and critical chance, copied with a
/// scaling factor into a DamageInput for calculation.
/// </summary>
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
