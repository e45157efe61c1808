using RalteNex;

/// <summary>
/// Puts the owner on the tile its targeting takes, without walking, and springs what lies on that tile.
/// </summary>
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
