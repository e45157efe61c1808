/// <summary>
/// Copies the per-level physical and magical defense buffs onto the sibling DefenseEffect. It does
/// nothing without that component or a non-empty table.
/// </summary>
public class SpellDefenseEffectConfigurator : SpellEffectConfigurator
{
	[System.Serializable]
	public class Level
	{
		public float physicalDefense;

		public float magicalDefense;
	}

	public Level[] levels;

	public override void Configure(int level)
	{
		var effect = GetComponent<DefenseEffect>();
		if (!effect || levels == null || levels.Length == 0)
			return;
		var values = ForLevel(levels, level);
		effect.physicalDefenseBuff = values.physicalDefense;
		effect.magicalDefenseBuff = values.magicalDefense;
	}
}
