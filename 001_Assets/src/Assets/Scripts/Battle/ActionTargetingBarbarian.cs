/*
 * Targeting for the line charge. A tile qualifies when it is free for the owner, lies on a
 * straight line in one of the grid directions at most maxRange steps away, and every tile along
 * that line, destination included, is passable for the owner's creature. FindLine is shared with
 * ActionTargetedBarbarian.
 */
using RalteNex;

public class ActionTargetingBarbarian : ActionTargeting
{
	public int maxRange = 3;

	public override ActionTargetCheckInfo CheckTarget(FieldTile tile)
	{
		var stack = owner;
		int direction, steps;
		if (!stack || !tile || !tile.IsFreeFor(stack) || !FindLine(stack.tile, tile, out direction, out steps) || steps > maxRange)
			return ActionTargetCheckInfo.None;
		var field = SingletonBehaviour<BattleScene>.current.field;
		var position = stack.tile.index;
		// CanPassThroughTile refuses a null tile, so a line leaving the field fails here.
		for (var i = 0; i < steps; i++)
		{
			position += Utilities.Directions[direction];
			if (!stack.creature.CanPassThroughTile(field.GetTileAtIndex(position)))
				return ActionTargetCheckInfo.None;
		}
		return ActionTargetCheckInfo.Action;
	}

	public static bool FindLine(FieldTile from, FieldTile to, out int direction, out int steps)
	{
		var delta = new IntVector2(to.tileX - from.tileX, to.tileY - from.tileY);
		for (direction = 0; direction < Utilities.DirectionCount; direction++)
		{
			var d = Utilities.Directions[direction];
			// Steps come from whichever axis the direction moves along; the multiplication check
			// then rejects tiles off the line. Example: delta (3,3) with direction (1,1) gives 3
			// steps and matches. Delta (3,2) also gives 3 steps but 3 × (1,1) ≠ (3,2), so it is
			// rejected.
			steps = d.x != 0 ? delta.x / d.x : delta.y / d.y;
			if (steps > 0 && steps * d == delta)
				return true;
		}
		// No direction matched, so steps is reported as 0.
		steps = 0;
		return false;
	}
}
