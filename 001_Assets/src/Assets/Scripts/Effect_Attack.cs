/*
 * Casted effect that raises a stack's damage factor by bonus for a set number of turns. The
 * builder makes one cookie per application and marks it negative when bonus is below zero. The
 * effect sums the bonuses of all cookies and floors the total at zero. Each cookie counts down on
 * new turns and ends at zero or below.
 */
using UnityEngine;
using RalteNex;

[System.Serializable]
public class AttackEffect : CreatureStackEffectBuilder
{
    public const string Id = "Attack";
    public float bonus = 0.1f;
    public int turns = 1;

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.data = this;
        cookie.indication = bonus >= 0 ? CreatureStackEffectIndication.Positive : CreatureStackEffectIndication.Negative;
        // A cookie created with turns set to 0 already reports itself over.
        cookie.turnsLeft = turns;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<AttackEffect, Cookie>
    {
        public Effect(AttackEffect builder) : base(builder)
        { }

        public override string id { get { return builder.className.IfEmpty(Id); } }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void Affect(CreatureAttributes attributes)
        {
            foreach (var c in cookies)
            {
                attributes.damageFactor += c.data.bonus;
            }
            // Two cookies at -0.6 on a base factor of 1 give -0.2, which is clamped to 0.
            attributes.damageFactor = Mathf.Max(0f, attributes.damageFactor);
        }
    }

    public class Cookie : CumulativeCreatureStackEffectCookie
    {
        public AttackEffect data;
        public int turnsLeft;

        public override string id { get { return data.className.IfEmpty(Id); } }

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
