/// <summary>
/// Kinds of defense an item effect can modify, with Unknown first.
/// </summary>
public enum CreatureDefenseItemEffectType
{
    Unknown,
    Physical,
    Magical
}
