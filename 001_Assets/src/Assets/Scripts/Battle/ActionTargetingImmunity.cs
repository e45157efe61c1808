/// <summary>
/// Targets a living stack of the action's target type unless it carries the custom flag named by
/// immunity; an empty name disables that check. Distance 0 passes. A positive walk distance,
/// limited by range, must be below the owner's action points.
/// </summary>
public class ActionTargetingImmunity : ActionTargeting
{
	public int range = -1;

	public string immunity;

	public override ActionTargetCheckInfo CheckTarget(FieldTile tile)
	{
		var stack = owner;
		if (!stack || !tile || !tile.creature || tile.creature.isDead || !action.IsTargetType(tile.creature))
			return ActionTargetCheckInfo.None;
		if (!string.IsNullOrEmpty(immunity) && tile.creature.GetEffectiveAttributes().custom.Bool(immunity))
			return ActionTargetCheckInfo.None;
		FieldTile from;
		var distance = GetDistanceToAct(tile, out from);
		if (distance < 0 || (distance > 0 && distance >= stack.GetActionPoints()))
			return ActionTargetCheckInfo.None;
		return ActionTargetCheckInfo.Action;
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return LegacyCreatureAction.GetWalkDistance(owner, tile, 0, range, out from);
	}
}
