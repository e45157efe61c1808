/*
 * Raises the damage a stack deals each time it takes damage, up to maxIncreases times, and plays
 * the animation on each increase. The bonus is increases × deltaIncreaseFactor of the value, so
 * the defaults reach +125% after five hits.
 */
using UnityEngine;
using RalteNex;

public class HotBloodFeature : CreatureFeature
{
	public AnimationBase animation;
	public float deltaIncreaseFactor = 0.25f;
	public int maxIncreases = 5;

	public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
	}

    class Effect : CreatureFeatureEffect
    {
        int increases;
        HotBloodFeature _feature;

        public Effect(HotBloodFeature feature)
        {
            _feature = feature;
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.MechanicsHighlighted; }
        }

        public override void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
        {
            base.OnDamageTaken(source, action, value, critical, animationSequence);
            // Every damage event counts, whatever its source; after the cap, further hits change
            // nothing.
            if (increases < _feature.maxIncreases)
            {
                increases++;
                var anim = AnimationBase.GetAnimation(_feature.animation);
                if (anim)
                {
                    animationSequence.Play(anim, target, target.tile);
                }
            }
        }

        public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
        {
            if (increases < 1)
            {
                return;
            }
            // E.g. 40 damage after two hits gains RoundToInt(40 × 2 × 0.25) = 20, dealing 60.
            value += Mathf.RoundToInt(value * increases * _feature.deltaIncreaseFactor);
        }
    }
}
