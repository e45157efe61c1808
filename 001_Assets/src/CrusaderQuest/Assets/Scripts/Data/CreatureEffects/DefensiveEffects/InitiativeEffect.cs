/*
 * Casted stack effect that changes initiative for a number of turns. The builder makes one shared
 * Effect and a Cookie per application, and each cookie counts its own turns down. The Effect
 * applies initiativeBonus scaled by cookies.Count, so positive bonuses stack while negative ones
 * do not.
 */
using System;
using RalteNex;

public class InitiativeEffect : CreatureStackEffectBuilder
{
    /// <summary>
    /// Fallback id when className is blank. Effect and Cookie build their ids the same way, which
    /// keeps them paired.
    /// </summary>
    public const string Id = "Initiative";

    /*****************************************************************************/
    public int initiativeBonus;
    /// <summary>
    /// Duration counted by each cookie. 1 ends after one new turn, and 0 or less is over at once.
    /// </summary>
    public int turns = 1;

    /*****************************************************************************/
    public InitiativeEffect()
    {
    }

    /*****************************************************************************/
    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    /*****************************************************************************/
    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // The indication comes from PPUtilities.Sign, given initiativeBonus and the Negative, None
        // and Positive options in that order.
        return new Cookie
        {
            indication = PPUtilities.Sign(initiativeBonus, CreatureStackEffectIndication.Negative, CreatureStackEffectIndication.None, CreatureStackEffectIndication.Positive),
            turnsLeft = turns,
            builder = this,
        };
    }

    /*****************************************************************************/
    private class Effect : CreatureStackEffect<InitiativeEffect, Cookie>
    {
        /*************************************************************************/
        public Effect(InitiativeEffect builder) : base(builder)
        {
            // Sets the base class's activateBeforeTurn flag.
            activateBeforeTurn = true;
        }

        /*************************************************************************/
        public override string id
        {
            get
            {
                return builder.className.IfWhiteSpace(Id);
            }
        }
        /*************************************************************************/
        public override CreatureStackEffectType type
        {
            get
            {
                return CreatureStackEffectType.Casted;
            }
        }

        /*************************************************************************/
        public override void Affect(CreatureAttributes attributes)
        {
            var bonus = builder.initiativeBonus;
            var moment = bonus * cookies.Count;
            // Math.Max decides stacking. Bonus 4 with 3 cookies gives 12, while bonus -4 with 3
            // cookies gives max(-4, -12) = -4, so a penalty never deepens. With no cookies the
            // single bonus of 4 still applies.
            attributes.initiative += Math.Max(bonus, moment);
        }
    }

    /*****************************************************************************/
    private class Cookie : CumulativeCreatureStackEffectCookie
    {
        /*************************************************************************/
        public InitiativeEffect builder;
        /// <summary>
        /// Turns remaining for this application alone.
        /// </summary>
        public int turnsLeft;

        /*************************************************************************/
        public override string id
        {
            get
            {
                return builder.className.IfWhiteSpace(Id);
            }
        }

        /*************************************************************************/
        public override void OnNewTurn()
        {
            // Counts down from turns; IsOver ends the cookie once it reaches zero.
            turnsLeft--;
        }

        /*************************************************************************/
        public override bool IsOver()
        {
            return turnsLeft <= 0;
        }
    }
}
