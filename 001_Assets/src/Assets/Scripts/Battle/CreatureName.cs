/*
 * Serializable wrapper holding one name string tagged with the CreatureType attribute.
 */
using System;

[Serializable]
public class CreatureName
{
	[CreatureType]
	public string name;
}
