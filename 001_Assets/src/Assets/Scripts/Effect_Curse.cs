/*
 * Defines a casted effect that scales the damage a stack takes by 1 plus factor for a number of
 * turns. The builder creates a Cookie holding itself and the turn count, and an Effect that
 * applies the factor and fills in the description text. With the default 0.1, taken damage is 10%
 * higher.
 */
using UnityEngine;
using RalteNex;
[System.Serializable]
public class CurseEffect : CreatureStackEffectBuilder
{
    public const string Id = "Weakness";
    public PPSpriteBundle iconBundle;
    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;
    public float iconScale = .5f;
    public float factor = 0.1f;
    public int turns = 1;
    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        var cookie = new Cookie();
        cookie.data = this;
        // A positive factor raises damage taken, so it is marked Negative; zero or a negative
        // factor keeps or lowers it and is marked Positive.
        cookie.indication = factor > 0 ? CreatureStackEffectIndication.Negative : CreatureStackEffectIndication.Positive;
        cookie.turnsLeft = turns;
        return cookie;
    }

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public class Effect : CreatureStackEffect<CurseEffect, Cookie>
    {
        public Effect(CurseEffect builder) : base(builder) { }

        public override string id { get { return builder.className.IfEmpty(Id); } }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override bool hasDescription
        {
            get { return builder.iconBundle != null && !string.IsNullOrEmpty(builder.iconSprite); }
        }

        public override CreatureStackEffectDescription GetDescription()
        {
            // #VALUE# in the localized description is replaced with factor as a rounded percent,
            // e.g. 0.1 shows as 10.
            return new CreatureStackEffectDescription()
            {
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,

                title = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Description").Replace(
                    "#VALUE#",
                    Mathf.RoundToInt(builder.factor * 100).ToString())
            };
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage)
        {
            // The result is clamped at zero, so a factor of -1 or below removes the damage instead
            // of making it negative; e.g. damageFactor 1 with factor 0.1 becomes 1.1.
            // builder.factor is applied once, whatever the number of cookies.
            damage.damageFactor = Mathf.Max(0, damage.damageFactor * (1 + builder.factor));
        }
    }

    /// <summary>
    /// Each Cookie counts its own turns down; IsOver is true once turnsLeft reaches zero or below,
    /// so turns 1 lasts through one new-turn tick.
    /// </summary>
    public class Cookie : CreatureStackEffectCookie
    {
        public CurseEffect data;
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
