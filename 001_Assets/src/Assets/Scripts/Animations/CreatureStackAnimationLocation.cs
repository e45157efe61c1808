/// <summary>
/// Where an animation is placed on its target: at the creature's feet, or on top of it.
/// </summary>
public enum CreatureStackAnimationLocation
{
	Bottom,
	Top
}

/// <summary>
/// Which way an animation faces: as drawn, or as its owner or its target looks.
/// </summary>
public enum CreatureStackAnimationOrientation
{
	None,
	AsOwner,
	AsTarget
}

/// <summary>
/// Where a configured animation takes its owner or target from.
/// </summary>
public enum CreatureStackAnimationConfigureSource
{
	Owner,
	Target,
	No,
	CurrentStack,
	Extra1,
	Extra2
}
