/// <summary>
/// Per-tile grid display state: a BattleTileType kind, hint and marked flags, and an integer value.
/// </summary>
public struct BattleTile
{
	public BattleTileType type;

	public bool hint;

	public bool marked;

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
