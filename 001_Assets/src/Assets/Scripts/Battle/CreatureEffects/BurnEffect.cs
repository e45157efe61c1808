/*
 * Deals damage to a stack before each of its turns. The Effect picks the single cookie whose
 * damage has the highest maxValue, plays that cookie's animation and applies its damage with the
 * cookie's count. Other cookies add nothing. Each Cookie counts turns up from zero and ends at the
 * builder's turns, so the default of 1 lasts for one OnNewTurn.
 */
using RalteNex;
using System.Collections;
using UnityEngine;

public class BurnEffect : CreatureStackEffectBuilder
{
	public PPSpriteBundle iconBundle;

	[PPSpriteProperty("@iconBundle")]
	public string iconSprite;

	public ActionDamage damage;

	public int turns = 1;

	public string groupId;

	public AnimationBase damageAnimation;

	public float iconScale = 0.5f;

    public BurnEffect()
        : base()
    {
		// empty
	}

    public override CreatureStackEffect CreateEffect()
    {
        return new BurnEffect.Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return new BurnEffect.Cookie
        {
            data = this,
            indication = CreatureStackEffectIndication.Negative
        };
    }

	private class Effect : CreatureStackEffect< BurnEffect, BurnEffect.Cookie >
	{
		public Effect(BurnEffect builder) : base(builder)
		{
			activateBeforeTurn = true;
		}

		public override bool hasDescription
		{
			get
			{
				return (builder.iconBundle != null) && !string.IsNullOrEmpty(builder.iconSprite);
			}
		}

		public override string id
		{
			get
			{
				// There is no Id fallback, so with groupId empty the id is className as it stands.
				return builder.groupId.IfEmpty(builder.className);
			}
		}

		public override CreatureStackEffectDescription GetDescription()
		{
			return new CreatureStackEffectDescription
			{
				iconBundle = builder.iconBundle,
				iconSprite = builder.iconSprite,
				iconScale = builder.iconScale,
				title = Localization.GetMessage("Effects." + builder.className + ".Title"),
				text = Localization.GetMessage("Effects." + builder.className + ".Description")
			};
		}

		public override CreatureStackEffectType type
		{
			get
			{
				return CreatureStackEffectType.Casted;
			}
		}

		public override void Activate()
		{
		}

		public override void Deactivate()
		{
		}

		public override IEnumerator OnBeforeNewTurn(AnimationSequence animationSequence)
		{
			// A waiting stack takes no burn damage on this call.
			if(target.isWaiting)
			{
				return null;
			}

			var best = -1;
			for(var i = 0; i < cookies.Count; i++)
			{
				// The strict comparison keeps the earliest cookie on a tie. For maxValues 8, 12
				// and 12, index 1 is picked.
				if((best == -1) || (cookies[best].data.damage.maxValue < cookies[i].data.damage.maxValue))
				{
					best = i;
				}
			}
			if(best != -1)
			{
				AnimationBase anim;
				if((anim = AnimationBase.GetAnimation(cookies[best].data.damageAnimation)) != null)
				{
					animationSequence.Play(anim, target, target.tile);
				}
				// The damage has no source stack or action. The chosen cookie's count is passed as
				// the second argument.
				target.TakeActionDamage(null, cookies[best].count, null, cookies[best].data.damage, 1f, animationSequence);
			}
			// All the work is done synchronously, so no coroutine is returned.
			return null;
		}
	}
	
	private class Cookie : CreatureStackEffectCookie
	{
		public BurnEffect data;

		public int turns;

		public override string id
		{
			get
			{
				return data.groupId.IfEmpty(data.className);
			}
		}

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
