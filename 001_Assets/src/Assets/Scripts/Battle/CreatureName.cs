using System;

/// <summary>
/// A creature kind named by its class name, as data lists them.
/// </summary>
[Serializable]
public class CreatureName
{
	[CreatureType]
	public string name;
}
