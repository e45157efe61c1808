/*
 * A marker property attribute that carries no data and only tags a field.
 */
using UnityEngine;

public class CreatureTypeAttribute : PropertyAttribute {

	public CreatureTypeAttribute()
	{
		// empty
	}
}
