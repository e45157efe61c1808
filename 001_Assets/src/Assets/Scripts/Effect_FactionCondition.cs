/*
 * Adds a faction test to the base condition: matching factions pass, or, with exclude set, only
 * non-matching ones do.
 */
using UnityEngine;

[System.Serializable]
public class FactionConditionalEffectBuilder : ConditionalEffectBuilder
{
    public CreatureFaction faction;
	public bool exclude;

    public override bool CanAffect(CreatureStack stack)
    {
		return base.CanAffect(stack) && exclude ^ stack.creature.metadata.faction == faction;
    }
}
