/*
 * Sends part of the damage a stack takes back at the adjacent attacker, for touch attacks or for
 * damage with no action. The Effect does the check in OnDamageTaken, using the largest
 * backfireFactor among its cookies. It then plays the builder's animation on the attacker and
 * deals raw damage through the same animation sequence. Each Cookie counts turns up from zero and
 * ends once it reaches the builder's turns.
 */
using RalteNex;
using System.Linq;
using UnityEngine;

public class BackfireEffect : CreatureStackEffectBuilder
{
	public const string Id = "Backfire";

	public PPSpriteBundle iconBundle;

	[PPSpriteProperty("@iconBundle")]
	public string iconSprite;

	public float backfireFactor;

	public AnimationBase backfireAnimation;

	public GameObject backfireIndicator;

	public float iconScale = 0.5f;

	public int turns = 2;

    public BackfireEffect()
        : base()
    {
		// empty
	}

	public override CreatureStackEffect CreateEffect()
	{
		return new BackfireEffect.Effect(this);
	}

	public override CreatureStackEffectCookie CreateEffectCookie()
	{
		return new BackfireEffect.Cookie
		{
			data = this,
			indication = CreatureStackEffectIndication.Positive
		};
	}

	public class Effect : CreatureStackEffect< BackfireEffect, BackfireEffect.Cookie >
	{
		public Effect(BackfireEffect builder) : base(builder)
		{
			activateBeforeTurn = true;
		}

		public override string id
		{
			get
			{
				return builder.className.IfWhiteSpace(BackfireEffect.Id);
			}
		}

		public override CreatureStackEffectType type
		{
			get
			{
				return CreatureStackEffectType.Casted;
			}
		}

		public override bool hasDescription
		{
			get
			{
				return (builder.iconBundle != null) && !string.IsNullOrEmpty(builder.iconSprite);
			}
		}

		public override void Activate()
		{
		}

		public override void Deactivate()
		{
		}

		public override CreatureStackEffectDescription GetDescription()
		{
			return new CreatureStackEffectDescription
			{
				iconBundle = builder.iconBundle,
				iconSprite = builder.iconSprite,
				iconScale = builder.iconScale,
				title = Localization.GetMessage("Effects." + builder.className.IfEmpty(BackfireEffect.Id) + ".Title"),
				text = Localization.GetMessage("Effects." + builder.className.IfEmpty(BackfireEffect.Id) + ".Description")
			};
		}

        public override void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
		{
			// A missing or dead source, or damage that is not positive, leaves nothing to send
			// back.
			if(!source || source.isDead || (value <= 0))
			{
				return ;
			}

			var dist = SingletonBehaviour< BattleScene >.current.GetDistance(target.tile.index, source.tile.index);
			// Only distances 0 and 1 pass, so the attacker must be on the same tile or next to it.
			if((dist < 0) || (dist > 1))
			{
				return ;
			}

			// A null action passes this check; only actions that are not touch attacks are
			// skipped.
			if((action != null) && !action.isTouchAttack)
			{
				return ;
			}

			var factor = 0f;
			// The strongest factor wins instead of the factors adding up, so cookies of 0.2 and
			// 0.5 give 0.5. With no positive factor the effect does nothing.
			for(var i = 0; i < cookies.Count; i++)
			{
				factor = Mathf.Max(factor, cookies[i].data.backfireFactor);
			}
			if(factor <= 0f)
			{
				return ;
			}

			var anim = AnimationBase.GetAnimation(builder.backfireAnimation);
			if(anim)
			{
				animationSequence.Play(anim, source, source.tile);
			}

			// The result is rounded and never below 1. Value 40 with factor 0.3 gives 12, and
			// value 2 with factor 0.1 rounds 0.2 to 0 and is raised to 1.
			var backfireValue = Mathf.Max(1, Mathf.RoundToInt(value * factor));
			// The animation and indicator come from this effect's builder, not from the cookie
			// that supplied the factor.
			source.TakeRawDamage(null, null, backfireValue, true, true, animationSequence, builder.backfireIndicator);
		}
	}

	public class Cookie : CreatureStackEffectCookie
	{
		public BackfireEffect data;

		public int turns;

		public override string id
		{
			get
			{
				return data.className.IfWhiteSpace(BackfireEffect.Id);
			}
		}

		/// <summary>
		/// CreateEffectCookie does not set turns, so it starts at 0. With data.turns at 2, IsOver
		/// becomes true after the second OnNewTurn.
		/// </summary>
		public override void OnNewTurn()
		{
			turns ++;
		}

		public override bool IsOver()
		{
			return turns >= data.turns;
		}
	}
}
