/*
 * Casted, negative effect that can turn melee and ranged actions seen in BeforeSendAction into
 * misses for a number of turns. Each application adds a Cookie that references its builder and
 * counts turns upward. The shared Effect takes the highest missChance across cookies and rolls
 * once against the battle scene's random source. An icon and localized title and text describe the
 * effect when both icon fields are set.
 */
using RalteNex;
using UnityEngine;

public class RangedMeleeVeilEffect : CreatureStackEffectBuilder
{
    /// <summary>
    /// Fallback id and localization key part when className is blank or empty.
    /// </summary>
    public const string Id = "RangedMeleeVeil";

    /*****************************************************************************/
    #region Props
    public PPSpriteBundle iconBundle;

    [PPSpriteProperty("@iconBundle")]
    public string iconSprite;

    /// <summary>
    /// Copied into the description as given.
    /// </summary>
    public float iconScale = 0.5f;
    /// <summary>
    /// Each cookie ends once its counter reaches this value. 1 lasts until the first new turn, and
    /// 0 or less ends at once.
    /// </summary>
    public int turns = 1;
    /// <summary>
    /// Clamped in the inspector to 0..1. A value of 1 always misses and 0 never does.
    /// </summary>
    [Range(0,1)]
    public float missChance = 1f;
    #endregion

    /*****************************************************************************/
    public RangedMeleeVeilEffect()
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
        // turns is left at 0 and counted up by OnNewTurn.
        return new Cookie
        {
            data = this,
            indication = CreatureStackEffectIndication.Negative,
        };
    }

    /*****************************************************************************/
    private class Effect : CreatureStackEffect<RangedMeleeVeilEffect, Cookie>
    {
        /*************************************************************************/
        public Effect(RangedMeleeVeilEffect builder) : base(builder)
        {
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
        public override bool hasDescription
        {
            get
            {
                // Without both an icon bundle and a sprite name, the effect reports no
                // description.
                return builder.iconBundle != null &&
                    !string.IsNullOrEmpty(builder.iconSprite);
            }
        }

        /*************************************************************************/
        public override CreatureStackEffectDescription GetDescription()
        {
            // Title and text come from Effects.<name>.Title and Effects.<name>.Description, where
            // name is className or Id.
            return new CreatureStackEffectDescription
            {
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,
                title = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Description")
            };
        }

        /*************************************************************************/
        public override void BeforeSendAction(ActionBase action, CreatureStack target, ref ActionState state)
        {
            // An action already resolved as a miss needs no roll.
            if(state.result == ActionResult.Miss)
            {
                return;
            }

            // Type tests use as, so subclasses of ActionRanged or ActionMelee count too; any other
            // action passes unchanged.
            var ranged = action as ActionRanged;
            var melee = action as ActionMelee;
            if (ranged == null && melee == null)
            {
                return;
            }

            // The strongest cookie wins rather than chances combining, so cookies at 0.3 and 0.6
            // give 0.6.
            float chance = 0f;
            for (int i = 0; i < cookies.Count; ++i)
            {
                chance = Mathf.Max(chance, cookies[i].data.missChance);
            }

            // A zero chance, including having no cookies, leaves the action alone without drawing
            // a random number.
            if (chance <= 0)
            {
                return;
            }

            // At 1 or above the miss is certain and the random source is not consulted. Otherwise,
            // with chance 0.6, a draw of 0.45 misses and a draw of 0.7 does not.
            if (chance >= 1f || SingletonBehaviour<BattleScene>.current.random.value < chance)
            {
                state.result = ActionResult.Miss;
            }
        }
    }

    /*****************************************************************************/
    private class Cookie : CreatureStackEffectCookie
    {
        /// <summary>
        /// The builder this application came from; it supplies missChance, turns and the id.
        /// </summary>
        public RangedMeleeVeilEffect data;
        /// <summary>
        /// Turns elapsed for this cookie, starting at 0.
        /// </summary>
        public int turns;

        /*************************************************************************/
        public Cookie()
        {
        }
        /*************************************************************************/
        public override string id
        {
            get
            {
                return data.className.IfWhiteSpace(Id);
            }
        }
        /*************************************************************************/
        public override void OnNewTurn()
        {
            // Counts upward from 0, unlike the initiative cookies, which count down.
            turns++;
        }
        /*************************************************************************/
        public override bool IsOver()
        {
            // With data.turns 2, the cookie ends after the second new turn.
            return turns >= data.turns;
        }
    }
}
