/*
 * Replaces the chosen target with a random creature drawn from the lowest-level enemies of the
 * creature on that tile. Creatures whose class is named "CyclopsStone" are left out of that pool
 * and kept as a fallback, used only when no other enemy is found. If the tile has no creature, the
 * target is left unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionRangedGoblinSling : ActionRanged
{
	private List<CreatureStack> _possibleTargets;

	/// <summary>
	/// Class name of the creature held as the fallback target.
	/// </summary>
	private const string ExtraEnemyName = "CyclopsStone";

	/// <summary>
	/// Set during the scan and not reset at the start of a call.
	/// </summary>
	private CreatureStack _extraEnemy;

	protected override void ProcessTarget(ref FieldTile target)
	{
		CreatureStack creature = target.creature;
		if (!creature)
		{
			return;
		}
		if (_possibleTargets == null)
		{
			_possibleTargets = new List<CreatureStack>();
		}
		else
		{
			_possibleTargets.Clear();
		}
		List<CreatureStack> aliveCreatures = SingletonBehaviour<BattleScene>.current.aliveCreatures;
		int num = -1;
		for (int i = 0; i < aliveCreatures.Count; i++)
		{
			if (aliveCreatures[i].isDead || !SingletonBehaviour<BattleScene>.current.IsEnemy(creature, null, aliveCreatures[i]))
			{
				continue;
			}
			if (aliveCreatures[i].creature.metadata.className == ExtraEnemyName)
			{
				_extraEnemy = aliveCreatures[i];
			}
			else if (num == -1 || aliveCreatures[i].creature.metadata.level <= num)
			{
				if (num == aliveCreatures[i].creature.metadata.level)
				{
					_possibleTargets.Add(aliveCreatures[i]);
					continue;
				}
				_possibleTargets.Clear();
				_possibleTargets.Add(aliveCreatures[i]);
				num = aliveCreatures[i].creature.metadata.level;
			}
		}
		if (_possibleTargets.Count > 0)
		{
			// Each tied candidate is equally likely to be picked.
			int index = SingletonBehaviour<BattleScene>.current.random.Range(0, _possibleTargets.Count);
			target = _possibleTargets[index].tile;
		}
		else if (_extraEnemy != null)
		{
			target = _extraEnemy.tile;
		}
	}
}
