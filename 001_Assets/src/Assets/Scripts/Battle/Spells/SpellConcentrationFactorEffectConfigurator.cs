/// <summary>
/// Sets how far the least damage comes to the most of the spell's ConcentrationFactorEffect for its level.
/// </summary>
public class SpellConcentrationFactorEffectConfigurator : SpellEffectConfigurator
{
	public float[] levels;

	public override void Configure(int level)
	{
		var effect = GetComponent<ConcentrationFactorEffect>();
		if (effect && levels != null && levels.Length > 0)
			effect.factor = ForLevel(levels, level);
	}
}
