/// <summary>
/// Indices passed to TimeManager.GetController; Master is also the default controller's index.
/// </summary>
public class TimeGroup
{
	public const int Master = 0;
	public const int Gui = 1;
	public const int Game = 2;
}
