/// <summary>
/// The defense an effect changes; None is both.
/// </summary>
public enum Defense
{
    None,
    Physical,
    Magical
}
