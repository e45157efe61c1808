/*
 * Defines a casted effect that adds integer physical and magical defense for a set number of
 * turns. Each Cookie holds the builder and its own turn count, and marks the target's attributes
 * dirty when it is added or removed so Affect reruns. Affect sums both buffs across every cookie
 * and adds them directly, with no scaling or rounding.
 */
using UnityEngine;
using RalteNex;

[System.Serializable]
public class DefensePercentEffect : CreatureStackEffectBuilder
{
    public const string Id = "DefensePercent";
    public CreatureStackEffectIndication indication;
    /// <summary>
    /// Both buffs default to 0, so an unconfigured builder changes nothing; negative values lower
    /// defense.
    /// </summary>
    public int physicalDefenseBuff;
    public int magicalDefenseBuff;
    public int turns = 1;
    
    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.data = this;
        cookie.turnsLeft = turns;
        // The indication comes straight from configuration rather than from the buff values.
        cookie.indication = indication;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<DefensePercentEffect, Cookie>
    {
        public Effect(DefensePercentEffect builder) : base(builder)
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
            int pd = 0;
            int md = 0;
            // Cookies add up: buffs of 5 and 3 give +8.
            foreach(var c in cookies)
            {
                pd += c.data.physicalDefenseBuff;
                md += c.data.magicalDefenseBuff;
            }

            attributes.physicalDefense = attributes.physicalDefense + pd;
            attributes.magicalDefense = attributes.magicalDefense + md;
        }
    }

    public class Cookie : CreatureStackEffectCookie
    {
        public DefensePercentEffect data;
        public int turnsLeft;

        public override string id { get { return data.className.IfEmpty(Id); } }

        public override void OnAdded()
        {
            effect.target.SetAttributesDirty();
        }

        public override void OnRemoved()
        {
            effect.target.SetAttributesDirty();
        }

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
