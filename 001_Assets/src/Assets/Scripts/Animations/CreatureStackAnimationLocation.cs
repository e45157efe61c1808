/// <summary>
/// Enums for creature stack animations: placement, facing, and which stack configures them.
/// </summary>
public enum CreatureStackAnimationLocation
{
	Bottom,
	Top
}

public enum CreatureStackAnimationOrientation
{
	None,
	AsOwner,
	AsTarget
}

public enum CreatureStackAnimationConfigureSource
{
	Owner,
	Target,
	No,
	CurrentStack,
	Extra1,
	Extra2
}
