/*
 * Raises a stack's damage factor for a number of turns and increments a "berserk" counter in its
 * custom attributes. Each Cookie counts down from turns. Because the cookies are cumulative,
 * adding or removing one marks the target's attributes dirty. The indication is always Both.
 */
using LitJson;
using RalteNex;
using UnityEngine;

public class BerserkEffect : CreatureStackEffectBuilder
{
	public const string Id = "Berserk";

	public float iconScale = 0.5f;

	public float bonus = 0.1f;

	public int turns = 2;

	public PPSpriteBundle iconBundle;

	[PPSpriteProperty("@iconBundle")]
	public string iconSprite;

    public BerserkEffect()
        : base()
    {
		// empty
	}

	public override CreatureStackEffectCookie CreateEffectCookie()
	{
		return new BerserkEffect.Cookie
		{
			data = this,
			indication = CreatureStackEffectIndication.Both,
			turnsLeft = turns
		};
	}

	public override CreatureStackEffect CreateEffect()
	{
		return new BerserkEffect.Effect(this);
	}

	public class Effect : CreatureStackEffect<BerserkEffect, BerserkEffect.Cookie>
	{
		public Effect(BerserkEffect builder) : base(builder)
		{
		}

		public override string id
		{
			get
			{
				return builder.className.IfEmpty(BerserkEffect.Id);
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

		public override CreatureStackEffectDescription GetDescription()
		{
			return new CreatureStackEffectDescription
			{
				iconBundle = builder.iconBundle,
				iconSprite = builder.iconSprite,
				iconScale = builder.iconScale,
				title = Localization.GetMessage("Effects." + builder.className.IfEmpty(BerserkEffect.Id) + ".Title"),
				text = Localization.GetMessage("Effects." + builder.className.IfEmpty(BerserkEffect.Id) + ".Description")
			};
		}

		public override void Activate()
		{
		}

		public override void Deactivate()
		{
		}

		public override void Affect(CreatureAttributes attributes)
		{
			// With a className set, the builder's bonus is applied once however many cookies are
			// stacked; without one, each cookie adds its own bonus. Example: base factor 1.0 with
			// three 0.1 cookies gives 1.1 when named and 1.3 when unnamed.
			if(!string.IsNullOrEmpty(builder.className))
			{
				attributes.damageFactor += builder.bonus;
			}
			else
			{
				foreach(var cookie in cookies)
				{
					attributes.damageFactor += cookie.data.bonus;
				}
			}
			// The clamp stops negative bonuses from pushing the damage factor below zero.
			attributes.damageFactor = Mathf.Max(attributes.damageFactor, 0f);
			// The counter goes up by one for each Affect call, whatever the number of cookies.
			attributes.custom["berserk"] = attributes.custom.Int("berserk") + 1;
		}
	}

	public class Cookie : CumulativeCreatureStackEffectCookie
	{
		public BerserkEffect data;

		public int turnsLeft;

		public override string id
		{
			get
			{
				return data.className.IfEmpty(BerserkEffect.Id);
			}
		}

		public override void OnNewTurn()
		{
			turnsLeft --;
		}

		public override bool IsOver()
		{
			return turnsLeft <= 0;
		}
	}
}
