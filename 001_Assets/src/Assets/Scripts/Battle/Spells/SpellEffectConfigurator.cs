/*
 * Base for tuning spell effects by level. ForLevel clamps the level to the ends of the table.
 */
using UnityEngine;

public abstract class SpellEffectConfigurator : MonoBehaviour
{
	public abstract void Configure(int level);

	protected static T ForLevel<T>(T[] levels, int level)
	{
		return levels[Mathf.Clamp(level, 0, levels.Length - 1)];
	}
}
