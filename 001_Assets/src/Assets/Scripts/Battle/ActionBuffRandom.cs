/*
 * Keeps at most count candidates, removing random entries one at a time with the battle's random
 * source.
 */
using System.Collections.Generic;
using RalteNex;

public class ActionBuffRandom : ActionBuffMass
{
	public int count = 1;

	protected override void FillTargets(List<CreatureStack> targets)
	{
		FillCandidates(targets);
		var random = SingletonBehaviour<BattleScene>.current.random;
		while (targets.Count > count)
			targets.RemoveAt(random.Range(0, targets.Count));
	}
}
