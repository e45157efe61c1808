using UnityEngine;

/// <summary>
/// Sets an effect of its spell for the spell's level, from the values it holds for each level.
/// </summary>
public abstract class SpellEffectConfigurator : MonoBehaviour
{
	public abstract void Configure(int level);

	protected static T ForLevel<T>(T[] levels, int level)
	{
		return levels[Mathf.Clamp(level, 0, levels.Length - 1)];
	}
}
