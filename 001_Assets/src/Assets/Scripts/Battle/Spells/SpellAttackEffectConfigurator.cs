/// <summary>
/// Sets the sibling AttackEffect's bonus from the per-level table when both exist.
/// </summary>
public class SpellAttackEffectConfigurator : SpellEffectConfigurator
{
	public float[] levels;

	public override void Configure(int level)
	{
		var effect = GetComponent<AttackEffect>();
		if (effect && levels != null && levels.Length > 0)
			effect.bonus = ForLevel(levels, level);
	}
}
