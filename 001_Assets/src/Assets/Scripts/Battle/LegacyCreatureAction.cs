/*
 * Gives creature actions a reach test by breadth-first search. GetWalkDistance has the scene mark
 * distances from the target tile, then walks outward from the stack's tile until it reaches a tile
 * the stack can stand on whose marked distance lies within rangeMin to range. MarkTarget compares
 * the steps found with the stack's action points, while retaliation only needs adjacency.
 */
using RalteNex;
using UnityEngine;

public abstract class LegacyCreatureAction : CreatureAction
{
	/// <summary>
	/// A negative range means no movement is needed, so GetWalkDistance returns 0 from the stack's
	/// own tile.
	/// </summary>
	public int range = -1;

	public int rangeMin;

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return GetWalkDistance(owner, tile, rangeMin, range, out from);
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var stack = owner;
		if (!stack || !target || !target.creature || target.creature.isDead || !IsTargetType(target.creature))
			return ActionTargetCheckInfo.None;
		if (retaliation)
			return IsNeighbour(stack.tile, target) ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.None;
		FieldTile from;
		var distance = GetDistanceToAct(target, out from);
		// Zero steps is always allowed. Otherwise steps must be strictly fewer than action points,
		// so 3 steps with 3 points is rejected.
		if (distance < 0 || (distance > 0 && distance >= stack.GetActionPoints()))
			return ActionTargetCheckInfo.None;
		return ActionTargetCheckInfo.Action;
	}

	public static int GetWalkDistance(CreatureStack stack, FieldTile tile, int minRange, int maxRange, out FieldTile from)
	{
		from = null;
		if (!stack || !tile)
			return -1;
		if (maxRange < 0)
		{
			from = stack.tile;
			return 0;
		}
		var scene = SingletonBehaviour<BattleScene>.current;
		var field = scene.field;
		var around = scene.AcquireUtilityMap();
		scene.MarkDistance(around, tile.tileX, tile.tileY, null);
		var walk = scene.AcquireUtilityMap();
		var result = -1;
		walk.map[stack.tile.tileX, stack.tile.tileY].marked = true;
		walk.queue.Enqueue(stack.tile.index);
		while (walk.queue.Count > 0)
		{
			var p = walk.queue.Dequeue();
			var t = field.GetTileAtIndex(p);
			var d = around.map[p.x, p.y].value;
			// The stack's own tile counts as free, so a target already in range yields 0.
			if (d >= minRange && d <= maxRange && (t == stack.tile || t.IsFreeFor(stack)))
			{
				result = walk.map[p.x, p.y].value;
				from = t;
				break;
			}
			for (var i = 0; i < Utilities.DirectionCount; i++)
			{
				var q = p + Utilities.Directions[i];
				var next = field.GetTileAtIndex(q);
				if (next == null || walk.map[q.x, q.y].marked || !stack.creature.CanPassThroughTile(next))
					continue;
				walk.map[q.x, q.y].marked = true;
				walk.map[q.x, q.y].value = walk.map[p.x, p.y].value + 1;
				walk.queue.Enqueue(q);
			}
		}
		// Both borrowed maps go back to the scene whenever the search runs, including when nothing
		// is found and result stays -1.
		scene.ReleaseUtilityMap(walk);
		scene.ReleaseUtilityMap(around);
		return result;
	}
}
