/*
 * Base component that decides what an action may target; subclasses supply CheckTarget. The action
 * comes from the same GameObject on first use unless it is assigned. EnumerateCreatureTargets
 * walks the battle scene's alive creatures and skips dead ones and those that CheckTarget rejects.
 * It yields each remaining creature with the distance and tile from GetDistanceToAct.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public abstract class ActionTargeting : MonoBehaviour
{
	private TargetedCreatureAction _action;

	public TargetedCreatureAction action
	{
		get
		{
			if (!_action)
				_action = GetComponent<TargetedCreatureAction>();
			return _action;
		}
		set { _action = value; }
	}

	protected CreatureStack owner
	{
		get { return action ? action.owner : null; }
	}

	public abstract ActionTargetCheckInfo CheckTarget(FieldTile tile);

	public virtual int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		var stack = owner;
		from = stack ? stack.tile : null;
		// By default the distance is 0 for any accepted tile and -1 otherwise, acting from the
		// owner's own tile.
		return CheckTarget(tile) != ActionTargetCheckInfo.None ? 0 : -1;
	}

	public virtual IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		var creatures = SingletonBehaviour<BattleScene>.current.aliveCreatures;
		for (var i = 0; i < creatures.Count; i++)
		{
			if (creatures[i].isDead || CheckTarget(creatures[i].tile) == ActionTargetCheckInfo.None)
				continue;
			FieldTile from;
			var distance = GetDistanceToAct(creatures[i].tile, out from);
			yield return new ActionTarget
			{
				stack = creatures[i],
				distanceToAct = distance,
				positionToAct = from
			};
		}
	}
}
