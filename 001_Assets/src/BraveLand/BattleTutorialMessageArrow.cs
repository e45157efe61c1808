/// <summary>
/// A tutorial's bubble with an arrow at the tile or button the user must tap; it stays until the tutorial closes it.
/// </summary>
public class BattleTutorialMessageArrow : BattleTutorialMessageCorner
{
}
