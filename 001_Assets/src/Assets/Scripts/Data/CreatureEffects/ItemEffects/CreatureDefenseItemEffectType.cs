/// <summary>
/// The defense an item raises; Unknown is both.
/// </summary>
public enum CreatureDefenseItemEffectType
{
    Unknown,
    Physical,
    Magical
}
