using System.Collections.Generic;
using RalteNex;
using UnityEngine;

/// <summary>
/// A creature action that takes creatures of its target type from rangeMin to range hexes away (range &lt; 0: anywhere),
/// from the owner's tile or from a free tile it can walk to in this turn.
/// </summary>
public abstract class LegacyCreatureAction : CreatureAction
{
	public int range = -1;

	public int rangeMin;

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		if (range < 0)
		{
			var stack = owner;
			from = stack ? stack.tile : null;
			return stack && tile ? 0 : -1;
		}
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
		if (distance < 0 || (distance > 0 && distance >= stack.GetActionPoints()))
			return ActionTargetCheckInfo.None;
		return ActionTargetCheckInfo.Action;
	}

	public override IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		var creatures = SingletonBehaviour<BattleScene>.current.aliveCreatures;
		for (var i = 0; i < creatures.Count; i++)
		{
			var stack = creatures[i];
			if (stack.isDead || MarkTarget(stack.tile, false) == ActionTargetCheckInfo.None)
				continue;
			FieldTile from;
			var distance = GetDistanceToAct(stack.tile, out from);
			yield return new ActionTarget
			{
				stack = stack,
				distanceToAct = distance,
				positionToAct = from
			};
		}
	}

	/// <summary>
	/// Steps to the nearest tile the stack can stop on (its own one included) that lies minRange to maxRange hexes from
	/// the tile; -1 when there is none.
	/// </summary>
	public static int GetWalkDistance(CreatureStack stack, FieldTile tile, int minRange, int maxRange, out FieldTile from)
	{
		from = null;
		if (!stack || !tile)
			return -1;
		var scene = SingletonBehaviour<BattleScene>.current;
		var field = scene.field;
		var around = scene.AcquireUtilityMap();
		around.map[tile.tileX, tile.tileY].marked = true;
		around.queue.Enqueue(tile.index);
		while (around.queue.Count > 0)
		{
			var p = around.queue.Dequeue();
			var d = around.map[p.x, p.y].value;
			if (d >= minRange)
				around.map[p.x, p.y].SetFlag(0, true);
			if (d >= maxRange)
				continue;
			for (var i = 0; i < Utilities.DirectionCount; i++)
			{
				var q = p + Utilities.Directions[i];
				if (field.GetTileAtIndex(q) == null || around.map[q.x, q.y].marked)
					continue;
				around.map[q.x, q.y].marked = true;
				around.map[q.x, q.y].value = d + 1;
				around.queue.Enqueue(q);
			}
		}
		var walk = scene.AcquireUtilityMap();
		var result = -1;
		walk.map[stack.tile.tileX, stack.tile.tileY].marked = true;
		walk.queue.Enqueue(stack.tile.index);
		while (walk.queue.Count > 0)
		{
			var p = walk.queue.Dequeue();
			var t = field.GetTileAtIndex(p);
			if (around.map[p.x, p.y].GetFlag(0) && (t == stack.tile || t.IsFreeFor(stack)))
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
		scene.ReleaseUtilityMap(walk);
		scene.ReleaseUtilityMap(around);
		return result;
	}
}
