/*
 * Sets defensePiercing to pierce on damage the creature deals with its default action.
 */
using UnityEngine;
using RalteNex;

public class DefensePiercingFeature : CreatureFeature
{
    public float pierce = 0.5f;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect() {
            builder = this
        };
    }

    class Effect: CreatureFeatureEffect
    {
        public DefensePiercingFeature builder;

        public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
        {
            // Other actions, and damage with no target, keep their piercing unchanged.
            if (target != null && this.target.creature.defaultAction == action)
            {
                damage.defensePiercing = builder.pierce;
            }
        }
    }
}
