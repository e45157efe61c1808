/*
 * Creature action that hands targeting, reach and target enumeration to an ActionTargeting
 * component, which Awake links back to this action. Without that component it reports no targets
 * and a reach of -1. It never accepts retaliation targets and needs an owner to mark targets.
 */
using System.Collections.Generic;

public abstract class TargetedCreatureAction : CreatureAction
{
	public ActionTargeting targeting;

	protected virtual void Awake()
	{
		if (targeting)
			targeting.action = this;
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		if (retaliation || !targeting || !owner)
			return ActionTargetCheckInfo.None;
		return targeting.CheckTarget(target);
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		if (!targeting)
		{
			from = null;
			return -1;
		}
		return targeting.GetDistanceToAct(tile, out from);
	}

	public override IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		return targeting ? targeting.EnumerateCreatureTargets() : new ActionTarget[0];
	}
}
