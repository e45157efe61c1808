/*
 * Gives a stack speed, damage and defence bonuses, with Affect folding in every cookie. Cookies
 * mark the attributes dirty when added and removed. IsOver is always true, so each cookie ends at
 * its first check. The id is the fixed Id, whatever the className.
 */
using RalteNex;
using UnityEngine;

public class BurstEffect : CreatureStackEffectBuilder
{
	public const string Id = "Burst";

	public PPSpriteBundle iconBundle;

	[PPSpriteProperty("@iconBundle")]
	public string iconSprite;

	public int speedBonus;

	public float damageBonus;

	public float defenceBonus;

	public float iconScale = 0.5f;

    public BurstEffect()
        : base()
    {
		// empty
	}

	public override CreatureStackEffect CreateEffect()
	{
		return new BurstEffect.Effect(this);
	}

	public override CreatureStackEffectCookie CreateEffectCookie()
	{
		return new BurstEffect.Cookie
		{
			data = this,
			indication = CreatureStackEffectIndication.Positive
		};
	}
	
	public class Effect : CreatureStackEffect< BurstEffect, BurstEffect.Cookie >
	{
		public Effect(BurstEffect builder) : base(builder)
		{
			activateBeforeTurn = true;
		}

		public override string id
		{
			get
			{
				return BurstEffect.Id;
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
				title = Localization.GetMessage("Effects." + builder.className.IfEmpty(BurstEffect.Id) + ".Title"),
				text = Localization.GetMessage("Effects." + builder.className.IfEmpty(BurstEffect.Id) + ".Description")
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
			var defenceFactor = 1f;
			foreach(var cookie in cookies)
			{
				// Max ignores negative speed bonuses. Speed 5 stays 5 with -2 and becomes 8 with
				// +3.
				attributes.speed = Mathf.Max(attributes.speed, attributes.speed + cookie.data.speedBonus);
				attributes.damageFactor += cookie.data.damageBonus;
				// Defence bonuses add to one multiplier that starts at 1 and is clamped at 0 after
				// each cookie.
				defenceFactor = Mathf.Max(0f, defenceFactor + cookie.data.defenceBonus);
			}
			// Defence is left alone when the multiplier is about 1. Example: physicalDefense 25
			// with bonuses 0.2 and -0.5 gives a factor of 0.7 and floor(17.5) = 17.
			if(!Mathf.Approximately(defenceFactor, 1f))
			{
				attributes.physicalDefense = Mathf.FloorToInt(attributes.physicalDefense * defenceFactor);
				attributes.magicalDefense = Mathf.FloorToInt(attributes.magicalDefense * defenceFactor);
			}
		}
	}
	
	public class Cookie : CreatureStackEffectCookie
	{
		public BurstEffect data;
		
		public override string id
		{
			get
			{
				return BurstEffect.Id;
			}
		}

		public override void OnAdded()
		{
			effect.target.SetAttributesDirty();
		}

		public override void OnRemoved()
		{
			effect.target.SetAttributesDirty();
		}

		public override bool IsOver()
		{
			return true;
		}
	}
}
