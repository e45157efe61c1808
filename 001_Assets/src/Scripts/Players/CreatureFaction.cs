/// <summary>
/// Creature factions; Unknown is the default and has no relation value.
/// </summary>
public enum CreatureFaction
{
	Unknown,
	Knights,
	Northern,
	Pirates,
}
