/// <summary>
/// A command a player gives in the middle of its turn; the values go over the wire in duels.
/// </summary>
public enum BattleImmediateCommandType
{
    None,
    BuyMana,
    Mana = BuyMana
}
