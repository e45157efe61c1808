/// <summary>
/// Corner message subtype that adds nothing to BattleTutorialMessageCorner.
/// </summary>
public class BattleTutorialMessageArrow : BattleTutorialMessageCorner
{
}
