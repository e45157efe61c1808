/*
 * Self-cast action that applies a list of effects to several stacks chosen by FillTargets.
 * Candidates are living stacks of the player's army that pass the type filter and that at least
 * one effect could accept.
 */
using System.Collections.Generic;

public abstract class ActionBuffMass : CreatureAction
{
	public ActionEffect[] effects;

	public CreatureMetadata[] targetTypes;

	private readonly List<CreatureStack> _targets = new List<CreatureStack>();

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var stack = owner;
		// Usable only on the owner's own tile, and only while some candidate exists.
		if (retaliation || !stack || target != stack.tile)
			return ActionTargetCheckInfo.None;
		// The shared list is emptied before and after use, so it holds no stacks between calls.
		_targets.Clear();
		FillCandidates(_targets);
		var result = _targets.Count > 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.None;
		_targets.Clear();
		return result;
	}

	protected override void Apply(FieldTile target)
	{
		var stack = owner;
		_targets.Clear();
		FillTargets(_targets);
		for (var i = 0; i < _targets.Count; i++)
		{
			for (var j = 0; effects != null && j < effects.Length; j++)
				effects[j].Apply(player, _targets[i], stack ? stack.count : 1, animationSequence);
		}
		_targets.Clear();
	}

	protected abstract void FillTargets(List<CreatureStack> targets);

	protected void FillCandidates(List<CreatureStack> targets)
	{
		var army = player ? player.aliveArmy : null;
		for (var i = 0; army != null && i < army.Count; i++)
		{
			var stack = army[i];
			if (stack.isDead || !IsOfTargetTypes(stack))
				continue;
			for (var j = 0; effects != null && j < effects.Length; j++)
			{
				if (effects[j].CanApply(stack))
				{
					targets.Add(stack);
					break;
				}
			}
		}
	}

	private bool IsOfTargetTypes(CreatureStack stack)
	{
		// A missing or empty filter accepts every class.
		if (targetTypes == null || targetTypes.Length == 0)
			return true;
		for (var i = 0; i < targetTypes.Length; i++)
		{
			if (targetTypes[i] && targetTypes[i].className == stack.creature.metadata.className)
				return true;
		}
		return false;
	}
}
