/*
 * Casted, positive effect that reduces the damage a stack takes while it is active. It changes
 * only incoming damage, not attributes. Overlapping cookies do not stack: the strongest factor
 * wins. Each cookie counts down per new turn.
 */
using UnityEngine;
using RalteNex;

[System.Serializable]
public class SpellRageTranceEffect : CreatureStackEffectBuilder
{
    public const string Id = "RageTrance";
    /// <summary>
    /// Fraction of incoming damage removed, so 0.3 cuts 30 percent.
    /// </summary>
    public float factor = 0.3f;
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

    public class Effect : CreatureStackEffect<SpellRageTranceEffect, Cookie>
    {
        public Effect(SpellRageTranceEffect builder) : base(builder)
        { }

        public override string id { get { return builder.className.IfEmpty(Id); } }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage)
        {
            // Starting at 0 means that with no cookies damage is unchanged, and negative factors
            // are ignored.
            var f = 0f;
            foreach (var c in cookies)
            {
                f = Mathf.Max(f, c.data.factor);
            }
            // A factor of 0.3 scales a damage factor of 1.2 to 0.84. A factor above 1 would give a
            // negative value, which is clamped to 0.
            damage.damageFactor = Mathf.Max(0f, damage.damageFactor * (1f - f));
        }
    }

    public class Cookie : CumulativeCreatureStackEffectCookie
    {
        public SpellRageTranceEffect data;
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
