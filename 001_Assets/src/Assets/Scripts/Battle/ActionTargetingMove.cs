/*
 * Allows a move to any free tile other than the owner's own whose scene distance, computed with
 * the stack, is at most range.
 */
using RalteNex;

public class ActionTargetingMove : ActionTargeting
{
	public int range = 2;

	public override ActionTargetCheckInfo CheckTarget(FieldTile tile)
	{
		var stack = owner;
		if (!stack || !tile || tile == stack.tile || !tile.IsFreeFor(stack))
			return ActionTargetCheckInfo.None;
		var distance = SingletonBehaviour<BattleScene>.current.GetDistance(stack.tile.index, tile.index, stack);
		return distance <= range ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.None;
	}
}
