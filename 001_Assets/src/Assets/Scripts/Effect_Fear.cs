/*
 * Defines a casted, negative effect that lowers initiative and the damage factor for a number of
 * turns. The builder makes Cookies holding itself and a turn count, and Affect subtracts the
 * decreases once per cookie.
 */
using UnityEngine;
using RalteNex;

[System.Serializable]
public class FearEffect : CreatureStackEffectBuilder
{
    public const string Id = "Fear";
    public int initiativeDecrease;
    public float damageDecrease;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.indication = CreatureStackEffectIndication.Negative;
        cookie.turnsLeft = turns;
        cookie.builder = this;

        return cookie;
    }

    class Effect : CreatureStackEffect<FearEffect, Cookie>
    {
        public Effect(FearEffect builder) : base(builder) { }

        public override string id { get { return builder.className.IfWhiteSpace(Id); } }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void Affect(CreatureAttributes attributes)
        {
            // The loop counts cookies but reads the effect's builder, so each cookie subtracts the
            // same values; e.g. a decrease of 2 with three cookies lowers initiative by 6.
            for(int i = cookies.Count - 1; i >= 0; --i)
            {
                attributes.initiative -= builder.initiativeDecrease;
                // The decrease is subtracted, not multiplied: damageDecrease 0.2 on a factor of 1
                // leaves 0.8, and nothing here stops enough stacks from going below zero.
                attributes.damageFactor -= builder.damageDecrease;
            }
        }
    }

    class Cookie: CumulativeCreatureStackEffectCookie
    {
        public FearEffect builder;
        /// <summary>
        /// Stays 0 until CreateEffectCookie copies turns in.
        /// </summary>
        public int turnsLeft = 0;


        public override string id { get { return builder.className.IfWhiteSpace(Id); } }

        public override void OnNewTurn()
        {
            turnsLeft--;
        }

        public override bool IsOver()
        {
            return turnsLeft <= 0;
        }
    }
}
