/*
 * Raises a stack's damage factor as it loses creatures, up to +0.5 once all are gone. The effect
 * remembers the last count it saw; when damage changes that count, it plays the configured
 * animation and marks the attributes dirty so Affect recomputes the bonus from startCount and
 * count.
 */
using UnityEngine;
using RalteNex;

public class BattleMadnessFeature : CreatureFeature
{
    public AnimationBase animation;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    class Effect: CreatureFeatureEffect
    {
        BattleMadnessFeature _feature;
        int lastCount;

        public Effect(BattleMadnessFeature feature)
        {
            _feature = feature;
            // -1 means no count is recorded yet; the first damage taken seeds it from startCount.
            lastCount = -1;
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.MechanicsHighlighted; }
        }

        public override void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
        {
            base.OnDamageTaken(source, action, value, critical, animationSequence);
            if (lastCount == -1)
            {
                lastCount = target.startCount;
            }
            if (lastCount != target.count)
            {
                lastCount = target.count;

                var anim = AnimationBase.GetAnimation(_feature.animation);
                if (anim)
                {
                    animationSequence.Play(anim, target, target.tile);
                }
                target.SetAttributesDirty();
            }
        }

        public override void Affect(CreatureAttributes attributes)
        {
            base.Affect(attributes);
            // A missing or dead target gets no bonus.
            if (!target || target.isDead)
            {
                return;
            }
            // The bonus grows linearly with losses: startCount 10 and count 4 give (10 - 4) / 10 =
            // 0.6, which the lerp turns into +0.3. The 1f forces float division.
            attributes.damageFactor += Mathf.Lerp(0f, 0.5f, (target.startCount - 1f * target.count) / target.startCount);
        }
    }
}
