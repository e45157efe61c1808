/// <summary>
/// What a decision does; the values go over the wire in duels.
/// </summary>
public enum BattleDecisionType
{
    None,
    Nop,
    Wait,
    Defend,
    Exit,
    CancelBattle,
    Skip,
    EndBattle,
    Move,
    DefaultAction,
    SpecialAction,
    SpellAction,
    Activate,
    Kill
}
