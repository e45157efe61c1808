using RalteNex;

/// <summary>
/// Brings spawnCount creatures of a kind onto the tile its targeting takes, on the owner's side.
/// </summary>
public class ActionTargetedSpawn : TargetedCreatureAction
{
	public Creature creature;

	public int spawnCount = 1;

	protected override void Apply(FieldTile target)
	{
		if (creature && target && target.IsFreeForCreature(creature))
			SingletonBehaviour<BattleScene>.current.InstantiateCreature(creature, player, target, spawnCount, null, true);
	}
}
