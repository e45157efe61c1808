/// <summary>
/// Sets the sibling DefenseFactorEffect's factor from the per-level table when both exist.
/// </summary>
public class SpellDefenseFactorEffectConfigurator : SpellEffectConfigurator
{
	public float[] levels;

	public override void Configure(int level)
	{
		var effect = GetComponent<DefenseFactorEffect>();
		if (effect && levels != null && levels.Length > 0)
			effect.factor = ForLevel(levels, level);
	}
}
