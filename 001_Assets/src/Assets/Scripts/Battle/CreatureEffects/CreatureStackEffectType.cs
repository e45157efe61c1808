/*
 * Flag enums for stack effects. MechanicsHighlighted includes the Mechanics bit, so it is 6, and
 * All combines it with Casted to give 7.
 */
using System;

[Flags]
public enum CreatureStackEffectType
{
	Casted = 1,
	Mechanics = 2,
	MechanicsHighlighted = Mechanics | 4,
	All = Casted | MechanicsHighlighted
}

public enum CreatureStackEffectIndication
{
	None,
	Positive,
	Negative,
	Both
}

[Flags]
public enum CreatureStackEffectFlags
{
	None = 0
}
