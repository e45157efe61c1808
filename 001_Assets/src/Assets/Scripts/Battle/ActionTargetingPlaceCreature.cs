/*
 * Checks placement tiles against the creature that will be placed. That is the spawn action's
 * creature when the action is an ActionTargetedSpawn with one set, otherwise the owner's own
 * creature. A negative range means no distance limit.
 */
using System.Collections.Generic;
using RalteNex;

public class ActionTargetingPlaceCreature : ActionTargeting
{
	public int range = -1;

	public override ActionTargetCheckInfo CheckTarget(FieldTile tile)
	{
		var stack = owner;
		if (!stack || !tile || tile == stack.tile)
			return ActionTargetCheckInfo.None;
		var spawn = action as ActionTargetedSpawn;
		var creature = spawn && spawn.creature ? spawn.creature : stack.creature;
		if (!tile.IsFreeForCreature(creature) || (range >= 0 && SingletonBehaviour<BattleScene>.current.GetDistance(stack.tile.index, tile.index) > range))
			return ActionTargetCheckInfo.None;
		return ActionTargetCheckInfo.Action;
	}

	public void FillTargets(List<FieldTile> targets)
	{
		var field = SingletonBehaviour<BattleScene>.current.field;
		// Appends to the caller's list without clearing it, scanning every field tile through
		// CheckTarget.
		for (var x = 0; x < field.tilesWidth; x++)
		{
			for (var y = 0; y < field.tilesHeight; y++)
			{
				var tile = field.GetTileAtIndex(x, y);
				if (tile && CheckTarget(tile) != ActionTargetCheckInfo.None)
					targets.Add(tile);
			}
		}
	}
}
