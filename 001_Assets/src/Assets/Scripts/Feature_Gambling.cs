/*
 * Raises the damage a stack deals after each kill it makes, up to maxIncreases times.
 * OnDamageDealt counts a kill when the damaged target is dead and plays the animation;
 * AffectDealtDamageValue then adds increases × deltaIncreaseFactor of the value.
 */
using UnityEngine;
using RalteNex;

public class GamblingFeature : CreatureFeature
{
	public AnimationBase animation;
	public float deltaIncreaseFactor = 0.1f;
	public int maxIncreases = 3;

	public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
	}

    class Effect : CreatureFeatureEffect
    {
        /// <summary>
        /// Only ever rises; it starts at zero, so there is no bonus before the first kill.
        /// </summary>
        int increases;
        GamblingFeature _feature;

        public Effect(GamblingFeature feature)
        {
            _feature = feature;
        }



        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.MechanicsHighlighted; }
        }
        
        public override void OnDamageDealt(ActionBase action, CreatureStack target, int value, bool critical, AnimationSequence animationSequence)
        {
            base.OnDamageDealt(action, target, value, critical, animationSequence);
            // Kills beyond maxIncreases are ignored, so with the defaults the bonus caps at 3 ×
            // 0.1 = 30%.
            if (target.isDead && increases < _feature.maxIncreases)
            {
                increases++;
                var anim = AnimationBase.GetAnimation(_feature.animation);
                if (anim)
                {
                    animationSequence.Play(anim, this.target, this.target.tile);
                }
            }
        }

        public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
        {
            if (increases < 1)
            {
                return;
            }
            // The bonus is added on top and rounded: 50 damage after two kills gains RoundToInt(50
            // × 2 × 0.1) = 10, dealing 60.
            value += Mathf.RoundToInt(value * increases * _feature.deltaIncreaseFactor);
        }
    }
}
