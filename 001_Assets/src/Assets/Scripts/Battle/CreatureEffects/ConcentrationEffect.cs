/*
 * Makes a stack's dealt damage always land at the top of its range for a number of turns. Cookies
 * count down from turns, and their indication comes from the builder field. The default of 1 turn
 * ends after one OnNewTurn.
 */
using RalteNex;

public class ConcentrationEffect : CreatureStackEffectBuilder
{
	public const string Id = "Concentration";

	public CreatureStackEffectIndication indication;

	public int turns = 1;

	public ConcentrationEffect() : base()
	{
	}

	public override CreatureStackEffectCookie CreateEffectCookie()
	{
		return new ConcentrationEffect.Cookie
		{
			data = this,
			turnsLeft = turns,
			indication = indication
		};
	}

	public override CreatureStackEffect CreateEffect()
	{
		return new ConcentrationEffect.Effect(this);
	}

	public class Effect : CreatureStackEffect< ConcentrationEffect, Cookie >
	{
		public Effect(ConcentrationEffect builder) : base(builder)
		{
			// empty
		}

		public override string id
		{
			get
			{
				return builder.className.IfEmpty(ConcentrationEffect.Id);
			}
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

		public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
		{
			// A 4–10 range becomes 10–10. Stacking more cookies changes nothing further.
			damage.minValue = damage.maxValue;
        }
	}

	public class Cookie : CreatureStackEffectCookie
	{
		public ConcentrationEffect data;

		public int turnsLeft;

		public override string id
		{
			get
			{
				return data.className.IfEmpty(ConcentrationEffect.Id);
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
