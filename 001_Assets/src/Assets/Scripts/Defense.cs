/// <summary>
/// Defense categories a value can carry: none, physical or magical.
/// </summary>
public enum Defense
{
    None,
    Physical,
    Magical
}
