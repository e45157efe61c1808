/*
 * Defines a casted effect that multiplies the physical defense factor, the magical one, or both,
 * for a number of turns. The builder creates Cookies carrying itself and a turn count, and Affect
 * multiplies the chosen factors once per cookie. A factor above 1 is marked Positive; 1 or below
 * is marked Negative.
 */
using UnityEngine;
using RalteNex;

[System.Serializable]
public class DefenseFactorEffect : CreatureStackEffectBuilder
{
    public const string Id = "DefenseFactor";
    public Defense type;
    public float factor = 1;
    public int turns = 2;
    
    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.data = this;
		cookie.indication = factor > 1 ? CreatureStackEffectIndication.Positive : CreatureStackEffectIndication.Negative;
        cookie.turnsLeft = turns;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<DefenseFactorEffect, Cookie>
    {
        public Effect(DefenseFactorEffect builder) : base(builder)
        { }

        public override string id { get { return builder.className.IfEmpty(Id); } }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void Affect(CreatureAttributes attributes)
        {
            // Multipliers compound: two cookies with factor 1.5 turn a factor of 1 into 2.25.
            // Which defense is affected comes from the effect's builder, while the factor comes
            // from each cookie's data.
            foreach(var c in cookies)
            {
				// Defense.None applies to both factors; Magical or Physical limits it to one.
				if (builder.type == Defense.None || builder.type == Defense.Magical)
				{
					attributes.magicalDefenseFactor *= c.data.factor;
				}
				if (builder.type == Defense.None || builder.type == Defense.Physical)
				{
					attributes.physicalDefenseFactor *= c.data.factor;
				}
            }
        }
    }

    public class Cookie : CumulativeCreatureStackEffectCookie
    {
        public DefenseFactorEffect data;
        public int turnsLeft;

        public override string id { get { return data.className.IfEmpty(Id); } }

        public override void OnNewTurn()
        {
            // Each new turn lowers only this cookie's count; at 0 or below IsOver ends it.
            turnsLeft--;
        }

        public override bool IsOver()
        {
            return turnsLeft <= 0;
        }
    }
}
