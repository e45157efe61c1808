/*
 * Defines a casted, positive buff that can turn an incoming enemy hit into an evasion.
 * CreateEffectCookie stamps a Cookie with this builder and its turn count, and CreateEffect wraps
 * the builder in an Effect. When an action reaches the target, the Effect takes the highest
 * evasionProbability among all its cookies and rolls once against the battle scene's random
 * source. Each Cookie counts its own turns down on every new turn and reports itself over at zero
 * or below.
 */
using System.Linq;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

[System.Serializable]
public class EvasionEffect : CreatureStackEffectBuilder
{
	public const string Id = "Evasion";
	public PPSpriteBundle iconBundle;
	/// <summary>
	/// hasDescription only reports true when this sprite name is non-empty and iconBundle is set.
	/// </summary>
	[PPSpriteProperty("@iconBundle")]
	public string iconSprite;
	public float iconScale = 0.5f;
	public float evasionProbability = 0.5f;

	public int turns = 2;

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

    public class Effect : CreatureStackEffect<EvasionEffect, Cookie>
    {
        public Effect(EvasionEffect builder) : base(builder)
        { }

        /// <summary>
        /// Falls back to Id when className is empty; GetDescription uses the same key to build the
        /// Effects.&lt;id&gt;.Title and .Description lookups.
        /// </summary>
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
            return new CreatureStackEffectDescription()
            {
                iconBundle = builder.iconBundle,
                iconSprite = builder.iconSprite,
                iconScale = builder.iconScale,

                title = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Title"),
                text = Localization.GetMessage("Effects." + builder.className.IfEmpty(Id) + ".Description")
            };
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

		public override void BeforeReceiveAction(CreatureStack source, ActionBase action, ref ActionState state, AnimationSequence animationSequence)
		{
			// Only a landed hit from a present source owned by the other player can be evaded;
			// misses, missing sources and same-player actions pass through unchanged.
			if (state.result != ActionResult.Hit || !source || source.player == target.player)
            {
                return;
            }
			var evasionProbability = 0f;
			// Stacked cookies do not add up and the strongest one wins, e.g. cookies with 0.3 and
			// 0.5 give a 0.5 chance.
			for (int i = 0; i < cookies.Count; i++)
            {
				evasionProbability = Mathf.Max(evasionProbability, cookies[i].data.evasionProbability);
            }
            if (evasionProbability <= 0)
            {
                return;
            }
            // A probability of 1 or more skips the roll; otherwise random.value below the chance
            // converts the hit, so 0.5 evades about half of the hits.
            if (evasionProbability >= 1 || SingletonBehaviour<BattleScene>.current.random.value < evasionProbability)
            {
                state.result = ActionResult.Evasion;
            }
		}
	}

    public class Cookie : CumulativeCreatureStackEffectCookie 
    {
        public EvasionEffect data;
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
