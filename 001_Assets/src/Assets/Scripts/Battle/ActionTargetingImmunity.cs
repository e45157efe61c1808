/// <summary>
/// Takes creatures of the action's target type that the owner can reach within range hexes (range &lt; 0: anywhere),
/// but those immune to it: a creature is immune when its attributes set the custom flag named by immunity.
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
		var stack = owner;
		from = stack ? stack.tile : null;
		if (range < 0)
			return stack && tile ? 0 : -1;
		return LegacyCreatureAction.GetWalkDistance(stack, tile, 0, range, out from);
	}
}
