/*
 * Swaps a creature's idle animation while the effect runs. Activate sets idle1 with no rare
 * animation, and Deactivate, or any damage taken, restores idle0 with rareAnimation. The effect is
 * always active, has a null id and no indication, and activates before the turn. Its Cookie starts
 * at one turn and ends when a new turn brings it to zero.
 */
using BravelandOnline.Core;
using UnityEngine;
using LitJson;
using RalteNex;

[System.Serializable]
public class CustomBearEffect : CreatureStackEffectBuilder
{
    public string idle0;
    public string idle1;
    public string rareAnimation;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return new Cookie();
    }

    class Effect: CreatureStackEffect<CustomBearEffect, Cookie>
    {
        public Effect(CustomBearEffect builder) : base(builder)
        {
            activateBeforeTurn = true;
        }

        public override string id { get { return null; } }

        public override CreatureStackEffectIndication GetIndication()
        {
            return CreatureStackEffectIndication.None;
        }

        public override bool isActive
        {
            get { return true; }
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.MechanicsHighlighted; }
        }

        public override void Deactivate()
        {
            // Restores the normal idle before the base deactivation runs.
            target.creature.SetIdleAnimation(builder.idle0, builder.rareAnimation);
            base.Deactivate();
        }

        public override void Activate()
        {
            target.creature.SetIdleAnimation(builder.idle1, null);
        }

        public override void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
        {
            // Damage reverts to idle0 at once, without waiting for Deactivate; the base handler
            // still runs afterwards.
            target.creature.SetIdleAnimation(builder.idle0, builder.rareAnimation);
            base.OnDamageTaken(source, action, value, critical, animationSequence);
        }
    }

    public class Cookie: CreatureStackEffectCookie
    {
        /// <summary>
        /// Starting at 1 means a single OnNewTurn call makes IsOver true.
        /// </summary>
        public int turns = 1;

        public override string id { get { return null; } }

        public override void OnNewTurn()
        {
            turns--;
        }

        public override bool IsOver()
        {
            return turns <= 0;
        }
    }
}
