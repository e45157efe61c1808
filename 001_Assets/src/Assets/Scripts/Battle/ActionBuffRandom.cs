using System.Collections.Generic;
using RalteNex;

/// <summary>
/// Puts its effects on a few allied stacks of its target types, drawn at random.
/// </summary>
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
