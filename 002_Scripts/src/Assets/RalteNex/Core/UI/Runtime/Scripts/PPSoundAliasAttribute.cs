/*
 * Marker attribute for string fields that hold a sound alias.
 */
using UnityEngine;

public class PPSoundAliasAttribute : PropertyAttribute
{
	public PPSoundAliasAttribute()
	{
	}
}
