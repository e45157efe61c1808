/// <summary>The side a player plays for.</summary>
public enum CreatureFaction
{
	Unknown,
	Knights,
	Northern,
	Pirates,
}
