using System;

/// <summary>
/// Where an effect comes from: cast on the stack, or its own mechanics (highlighted ones are shown to the player); a mask.
/// </summary>
[Flags]
public enum CreatureStackEffectType
{
	Casted = 1,
	Mechanics = 2,
	MechanicsHighlighted = Mechanics | 4,
	All = Casted | MechanicsHighlighted
}

/// <summary>
/// Whether an effect is good or bad for its stack, as its marks show it.
/// </summary>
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
