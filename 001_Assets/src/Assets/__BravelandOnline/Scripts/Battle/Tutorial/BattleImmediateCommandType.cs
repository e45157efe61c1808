/// <summary>
/// Immediate battle command kinds; Mana is an alias with the same value as BuyMana.
/// </summary>
public enum BattleImmediateCommandType
{
    None,
    BuyMana,
    Mana = BuyMana
}
