/*
 * Casted effect that changes speed by bonus for a number of turns, shown as negative when bonus is
 * below zero. Every active cookie's bonus is added, so repeated casts stack, and the result is
 * floored at zero. Cookies lose one turn on each new turn and end at zero.
 */
using UnityEngine;
using RalteNex;

[System.Serializable]
public class SpeedEffect : CreatureStackEffectBuilder
{
    public const string Id = "Speed";
    public int bonus = 1;
    public int turns = 1;

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.data = this;
        cookie.indication = bonus >= 0 ? CreatureStackEffectIndication.Positive : CreatureStackEffectIndication.Negative;
        // With turns set to 2, IsOver becomes true after two new-turn ticks.
        cookie.turnsLeft = turns;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<SpeedEffect, Cookie>
    {
        public Effect(SpeedEffect builder) : base(builder)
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
                attributes.speed += c.data.bonus;
            }
            // Base speed 2 with two -2 cookies gives -2, which is clamped to 0. Unlike the golem
            // penalty, this can bring speed down to 0.
            attributes.speed = Mathf.Max(0, attributes.speed);
        }
    }

    public class Cookie : CumulativeCreatureStackEffectCookie
    {
        public SpeedEffect data;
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
