/// <summary>
/// What the current stack can do on a tile of the field this turn, as the battle's action map keeps it.
/// </summary>
public struct BattleTile
{
	public BattleTileType type;

	public bool hint;

	public bool marked;

	/// <summary>The steps to the tile from the current stack (-1: out of reach).</summary>
	public int value;
}

public enum BattleTileType
{
	None,
	Self,
	Move,
	MoveLast,
	SpikeDamage,
	SpikeDamageAttack,
	SpikeDamageOutOfMove,
	SpikePassable,
	SpikeNonPassable,
	Target,
	TargetHalf,
	Perimeter
}
