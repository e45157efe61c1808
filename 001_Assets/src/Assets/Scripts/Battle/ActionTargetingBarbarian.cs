using RalteNex;

/// <summary>
/// Takes a tile the owner can charge to in a straight line, one to maxRange hexes away, over tiles it can pass.
/// </summary>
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
		for (var i = 0; i < steps; i++)
		{
			position += Utilities.Directions[direction];
			if (!stack.creature.CanPassThroughTile(field.GetTileAtIndex(position)))
				return ActionTargetCheckInfo.None;
		}
		return ActionTargetCheckInfo.Action;
	}

	/// <summary>The direction and the number of steps of a straight line from one tile to another, if they are on one.</summary>
	public static bool FindLine(FieldTile from, FieldTile to, out int direction, out int steps)
	{
		var delta = new IntVector2(to.tileX - from.tileX, to.tileY - from.tileY);
		for (direction = 0; direction < Utilities.DirectionCount; direction++)
		{
			var d = Utilities.Directions[direction];
			steps = d.x != 0 ? delta.x / d.x : delta.y / d.y;
			if (steps > 0 && steps * d == delta)
				return true;
		}
		steps = 0;
		return false;
	}
}
