/*
 * An empty Unity PropertyAttribute; marking a field carries no data beyond the mark.
 */
using UnityEngine;

public class CreatureAnimationAttribute : PropertyAttribute {

	public CreatureAnimationAttribute()
	{
		// empty
	}
}
