/*
 * Casted, always-positive effect that adds physical and magical defense for each cookie and may
 * slow the stack. Defense buffs stack across all active cookies, but the speed penalty does not:
 * only the largest penalty applies. Cookies count down one per new turn and end at zero.
 */
using UnityEngine;
using RalteNex;

[System.Serializable]
public class GolemDefenseEffect : CreatureStackEffectBuilder
{
    public const string Id = "GolemDefense";
    public int physicalDefenseBuff = 20;
    public int magicalDefenseBuff = 20;
    /// <summary>
    /// Defaults to 0, which means no slowdown.
    /// </summary>
    public int speedPenalty;
    public int turns = 1;

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.data = this;
        cookie.indication = CreatureStackEffectIndication.Positive;
        cookie.turnsLeft = turns;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<GolemDefenseEffect, Cookie>
    {
        public Effect(GolemDefenseEffect builder) : base(builder)
        { }

        public override string id { get { return builder.className.IfEmpty(Id); } }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void Affect(CreatureAttributes attributes)
        {
            // When every penalty is zero, speed is left untouched, even if it is below 1.
            var penalty = 0;
            foreach (var c in cookies)
            {
                attributes.physicalDefense += c.data.physicalDefenseBuff;
                attributes.magicalDefense += c.data.magicalDefenseBuff;
                penalty = Mathf.Max(penalty, c.data.speedPenalty);
            }
            // With cookies penalising 2 and 3, speed 5 becomes 2. Speed 3 would become 1, because
            // the penalty never takes speed below 1.
            if (penalty > 0)
            {
                attributes.speed = Mathf.Max(1, attributes.speed - penalty);
            }
        }
    }

    public class Cookie : CumulativeCreatureStackEffectCookie
    {
        public GolemDefenseEffect data;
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
