/// <summary>
/// Three cases for ranged actions: Allowed, Disallowed and Melee.
/// </summary>
public enum ActionRangedProximity
{
	Allowed,
	Disallowed,
	Melee
}
