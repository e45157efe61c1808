/// <summary>
/// Lists the three states a text input can be in.
/// </summary>
public enum TextInputState
{
	Normal,
	Focused,
	Disabled
}
