/// <summary>
/// A spell a hero knows, at its level.
/// </summary>
public class PlayerSpellData
{
    public string name;
    public int level;

    public PlayerSpellData(string name, int level)
    {
        this.name = name;
        this.level = level;
    }
}
