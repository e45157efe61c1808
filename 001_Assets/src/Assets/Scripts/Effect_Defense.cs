/*
 * Defines a casted effect that adds flat physical and magical defense for a set number of turns.
 * Each Cookie carries the builder and its own turn count, and marks the target's attributes dirty
 * when it is added or removed so Affect runs again. Affect sums the buffs over all cookies, adds
 * them to the attributes and floors the result.
 */
using UnityEngine;
using RalteNex;

[System.Serializable]
public class DefenseEffect : CreatureStackEffectBuilder
{
    public const string Id = "Defense";
    public CreatureStackEffectIndication indication;
    public float physicalDefenseBuff = 20;
    public float magicalDefenseBuff = 20;
    public int turns = 1;
    
    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.data = this;
        cookie.turnsLeft = turns;
        // The indication is taken as configured rather than derived from the buff values.
        cookie.indication = indication;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<DefenseEffect, Cookie>
    {
        public Effect(DefenseEffect builder) : base(builder)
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
            float pd = 0;
            float md = 0;
            // Buffs stack additively and each cookie contributes its own builder's values: two
            // cookies with the default 20 give +40 to each defense.
            foreach(var c in cookies)
            {
                pd += c.data.physicalDefenseBuff;
                md += c.data.magicalDefenseBuff;
            }

            // FloorToInt drops fractions, e.g. 10 + 20.5 becomes 30.
            attributes.physicalDefense = Mathf.FloorToInt(attributes.physicalDefense + pd);
            attributes.magicalDefense = Mathf.FloorToInt(attributes.magicalDefense + md);
        }
    }

    public class Cookie : CreatureStackEffectCookie
    {
        public DefenseEffect data;
        public int turnsLeft;

        public override string id { get { return data.className.IfEmpty(Id); } }

        public override void OnAdded()
        {
            // Marking dirty on both add and removal keeps the cached attributes in step with the
            // cookie list.
            effect.target.SetAttributesDirty();
        }

        public override void OnRemoved()
        {
            effect.target.SetAttributesDirty();
        }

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
