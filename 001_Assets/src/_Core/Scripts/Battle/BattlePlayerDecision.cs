/// <summary>
/// A choice the user is about to make, shown to the tutorial, which may cancel it.
/// </summary>
public struct BattlePlayerDecision
{
    public BattleDecisionType type;
    public ActionBase action;
    public FieldTile tile;
    public bool cancel;
}
