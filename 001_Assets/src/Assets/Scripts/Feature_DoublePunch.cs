/*
 * Gives a chance of an extra action after the creature's default attack is answered by a
 * retaliation. Dealing damage with the default action, when that action is not itself the
 * retaliation, sets allowDoublePunch in perActionData. When a retaliation then hits back, the
 * effect rolls once against successFactor and, on success, asks the battle scene for another
 * creature action.
 */
using UnityEngine;
using RalteNex;

public class DoublePunchFeature : CreatureFeature
{
    public float successFactor = .3f;
    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    class Effect: CreatureFeatureEffect
    {
        DoublePunchFeature _feature;

        public Effect(DoublePunchFeature feature)
        {
            _feature = feature;
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.MechanicsHighlighted; }
        }

        public override void OnDamageDealt(ActionBase action, CreatureStack target, int value, bool critical, AnimationSequence animationSequence)
        {
            if (action && action == this.target.creature.defaultAction && action != SingletonBehaviour<BattleScene>.current.retaliation)
            {
                this.target.perActionData["allowDoublePunch"] = true;
            }
        }

        public override void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
        {
            // Returns early unless the incoming damage is the retaliation and this action was
            // flagged by a default attack; once doublePunch is set, later retaliations in the same
            // action are not rolled.
            if (!action || action != SingletonBehaviour<BattleScene>.current.retaliation || !target.perActionData.ContainsKey("allowDoublePunch") || target.perActionData.ContainsKey("doublePunch"))
            {
                return;
            }
            // The flag is set before the roll, so a failed roll still uses up the chance.
            target.perActionData["doublePunch"] = true;
            // With <=, a successFactor of 0.3 succeeds when random.value is at most 0.3.
            if (SingletonBehaviour<BattleScene>.current.random.value <= _feature.successFactor)
            {
                SingletonBehaviour<BattleScene>.current.AddCreatureAction();
            }
        }
    }
}
