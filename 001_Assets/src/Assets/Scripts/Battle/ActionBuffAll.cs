/*
 * Mass buff that applies its effects to every eligible candidate.
 */
using System.Collections.Generic;

public class ActionBuffAll : ActionBuffMass
{
	protected override void FillTargets(List<CreatureStack> targets)
	{
		FillCandidates(targets);
	}
}
