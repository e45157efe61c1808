/*
 * Lets a creature evade one enemy melee or ranged hit from attackers within a level range, until
 * its evaded flag is cleared. The effect activates before the turn and clears the flag in
 * OnBeforeNewTurn. BeforeReceiveAction checks the hit, the attacker's level, whether the target
 * can act and the action type. It then rolls against evasionProbability and, on success, turns the
 * result into an evasion and plays the animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;
using LitJson;

public class EvasionFeature : CreatureFeature
{
    public AnimationBase animation;
    public float evasionProbability = 0.5f;
    public int minLevel = 1;
    public int maxLevel = 3;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override void OnNewTurn()
    {
        base.OnNewTurn();
    }

    class Effect: CreatureFeatureEffect<EvasionFeature>
    {
        /// <summary>
        /// Set by a successful evasion; it blocks further evasions until OnBeforeNewTurn clears it.
        /// </summary>
        bool _evaded;

        public Effect(EvasionFeature data) : base(data) {
            activateBeforeTurn = true;
        }

        public override IEnumerator OnBeforeNewTurn(AnimationSequence animationSequence)
        {
            _evaded = false;
            return null;
        }

        public override void BeforeReceiveAction(CreatureStack source, ActionBase action, ref ActionState state, AnimationSequence animationSequence)
        {
            if (_evaded || state.result != ActionResult.Hit || !source || source.player == target.player)
            {
                return;
            }
            // The level bounds are inclusive: with the defaults 1 to 3, a level-4 attacker is
            // never evaded.
            if (data.evasionProbability <= 0 || source.creature.metadata.level > data.maxLevel || source.creature.metadata.level < data.minLevel)
            {
                return;
            }
            // A stack whose custom attributes report cantMove or skipTurn cannot evade.
            if (((JValue)target.GetEffectiveAttributes().custom).Bool("cantMove") || ((JValue)target.GetEffectiveAttributes().custom).Bool("skipTurn"))
            {
                return;
            }
            if (!(action is ActionRanged || action is ActionMelee))
            {
                return;
            }
            // A chance of 1 or more evades without a roll.
            if (data.evasionProbability >= 1 || SingletonBehaviour<BattleScene>.current.random.value < data.evasionProbability)
            {
                _evaded = true;
                state.result = ActionResult.Evasion;
                if (data.animation)
                {
                    var anim = AnimationBase.GetAnimation(data.animation);
                    animationSequence.Play(anim, target, target.tile);
                }
            }
        }
    }
}
