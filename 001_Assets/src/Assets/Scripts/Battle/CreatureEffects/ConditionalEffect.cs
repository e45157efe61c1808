/*
 * Wraps another effect builder. className falls back to the wrapped builder's, and CanAffect is
 * false when none is set. Creating an effect or cookie goes straight to the wrapped builder, so
 * both calls need effect set.
 */
using RalteNex;
using UnityEngine;

public abstract class ConditionalEffectBuilder : CreatureStackEffectBuilder
{
	public CreatureStackEffectBuilder effect;

	protected ConditionalEffectBuilder() : base()
	{
		// empty
	}
	
	public override string className
	{
		get
		{
			return base.className.IfEmpty((effect != null) ? effect.className : string.Empty);
		}
	}

	public override bool CanAffect(CreatureStack stack)
	{
		return (effect != null) && effect.CanAffect(stack);
	}

	public override CreatureStackEffect CreateEffect()
	{
		return effect.CreateEffect();
	}

	public override CreatureStackEffectCookie CreateEffectCookie()
	{
		return effect.CreateEffectCookie();
	}
}
