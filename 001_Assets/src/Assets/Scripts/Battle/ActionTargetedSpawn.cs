/*
 * Places spawnCount of the configured creature for the acting player on the target tile, and does
 * nothing if no creature is set or the tile cannot hold it.
 */
using RalteNex;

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
