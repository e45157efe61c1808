/*
 * Kills its own stack once a set number of new turns have passed: each OnNewTurn adds one to a
 * lifetime counter and calls Die when it reaches rounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

public class ExplosionFeature : CreatureFeature
{
    public int rounds;
    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    class Effect: CreatureFeatureEffect
    {
        ExplosionFeature _feature;
        int _lifeTime;

        public Effect(ExplosionFeature feature)
        {
            _feature = feature;
            activateBeforeTurn = true;
        }

        public override IEnumerator OnNewTurn(AnimationSequence animationSequence)
        {
            _lifeTime += 1;
            // With rounds 3, the third OnNewTurn kills the stack; with rounds 0 or 1, the first
            // one does.
            if (_lifeTime < _feature.rounds)
            {
                return null;
            }
            target.Die(animationSequence, null, null, null);
            return null;
        }
    }
}
