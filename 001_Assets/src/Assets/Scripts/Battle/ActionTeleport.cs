/*
 * Puts the owner directly onto a free target tile without walking, then has the scene animate tile
 * actions for the stack.
 */
using RalteNex;

public class ActionTeleport : TargetedCreatureAction
{
	protected override void Apply(FieldTile target)
	{
		var stack = owner;
		if (!stack || !target || !target.IsFreeFor(stack))
			return;
		var scene = SingletonBehaviour<BattleScene>.current;
		scene.field.AssignStackToTile(stack, target);
		scene.AnimateTileActions(stack, animationSequence);
	}
}
