/// <summary>
/// Sets the sibling rage trance effect's factor from the per-level table when both exist.
/// </summary>
public class SpellRageTranceEffectConfigurator : SpellEffectConfigurator
{
	public float[] levels;

	public override void Configure(int level)
	{
		var effect = GetComponent<SpellRageTranceEffect>();
		if (effect && levels != null && levels.Length > 0)
			effect.factor = ForLevel(levels, level);
	}
}
