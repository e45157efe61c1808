/// <summary>
/// Sets the sibling BackfireEffect's backfire factor from the per-level table when both exist.
/// </summary>
public class SpellBackfireEffectConfigurator : SpellEffectConfigurator
{
	public float[] levels;

	public override void Configure(int level)
	{
		var effect = GetComponent<BackfireEffect>();
		if (effect && levels != null && levels.Length > 0)
			effect.backfireFactor = ForLevel(levels, level);
	}
}
