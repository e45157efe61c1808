using System.Collections.Generic;

/// <summary>
/// Puts its effects on every allied stack of its target types.
/// </summary>
public class ActionBuffAll : ActionBuffMass
{
	protected override void FillTargets(List<CreatureStack> targets)
	{
		FillCandidates(targets);
	}
}
