/*
 * Boosts a stack's damage factor while more than stackValue of its starting creatures remain.
 * Every hit marks the attributes dirty so the check is made again.
 */
using UnityEngine;
using RalteNex;

public class DamageFeature : CreatureFeature
{
	public float stackValue = 0.5f;
	public float buffValue = 0.25f;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

	public override void OnNewTurn()
	{
		
	}
	
    class Effect : CreatureFeatureEffect<DamageFeature>
    {
        public Effect(DamageFeature data) : base(data) { }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.MechanicsHighlighted; }
        }
        
        public override void Affect(CreatureAttributes attributes)
		{
            // The float cast avoids integer division; with the defaults, 6 of 10 left (0.6 > 0.5)
            // multiplies the factor by 1.25, while exactly 5 left gives nothing.
            if (((float)target.count / target.startCount)  > data.stackValue)
			{
				attributes.damageFactor *= 1f + data.buffValue;
			}
		}

        public override void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
		{
			target.SetAttributesDirty();
		}
	}
}
