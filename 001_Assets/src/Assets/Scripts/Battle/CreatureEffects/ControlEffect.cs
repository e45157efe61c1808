/*
 * Hands a stack to another player while control cookies carry one. Affect applies the newest
 * cookie's player. Deactivate runs when the last cookie leaves; it marks attributes dirty and
 * resets the effective player to null. Cookies are cumulative and IsOver is always true.
 */
using RalteNex;
using UnityEngine;

public class ControlEffect : CreatureStackEffectBuilder
{
	public PPSpriteBundle iconBundle;

	[PPSpriteProperty("@iconBundle")]
	public string iconSprite;

	public float iconScale = 0.5f;

    public ControlEffect()
        : base()
    {
		// empty
	}

	public override CreatureStackEffect CreateEffect()
	{
		return new ControlEffect.Effect(this);
	}

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return new ControlEffect.Cookie
        {
            builder = this,
            indication = CreatureStackEffectIndication.Negative
        };
    }

    public class Effect : CreatureStackEffect< ControlEffect, ControlEffect.Cookie >
	{
		public Effect(ControlEffect builder) : base(builder)
		{
		}

		public override string id
		{
			get
			{
				// The id is className, or null when className is empty.
				return builder.className.IfEmpty((string)null);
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
				// A description needs a className because its text keys are built from it.
				return !builder.className.IsNullOrWhiteSpace() && (builder.iconBundle != null) && !string.IsNullOrEmpty(builder.iconSprite);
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

		public override void Deactivate()
		{
			// The base call marks attributes dirty before the player is reset.
			base.Deactivate();
			target.SetEffectivePlayer(null);
		}

		public override void Affect(CreatureAttributes attributes)
		{
			// Cookies are scanned newest first, and those without a player are skipped. If none
			// has one, the effective player is left as it is.
			for(var i = cookies.Count - 1; i >= 0; i --)
			{
				if(cookies[i].player)
				{
					target.SetEffectivePlayer(cookies[i].player);
					break;
				}
			}
		}
	}

	public class Cookie : CumulativeCreatureStackEffectCookie
    {
		public ControlEffect builder;

		public override string id
		{
			get
			{
				return builder.className.IfEmpty((string)null);
			}
		}

		public override bool IsOver()
		{
			return true;
		}
	}
}
