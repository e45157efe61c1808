using RalteNex;

/// <summary>
/// Takes a free tile the owner can get to along a path of at most range steps.
/// </summary>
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
