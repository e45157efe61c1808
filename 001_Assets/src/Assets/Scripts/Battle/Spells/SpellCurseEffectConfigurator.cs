/// <summary>
/// Sets the damage taken bonus of the spell's CurseEffect for its level.
/// </summary>
public class SpellCurseEffectConfigurator : SpellEffectConfigurator
{
	public float[] levels;

	public override void Configure(int level)
	{
		var effect = GetComponent<CurseEffect>();
		if (effect && levels != null && levels.Length > 0)
			effect.factor = ForLevel(levels, level);
	}
}
