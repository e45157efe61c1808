/*
 * Raises the minimum of a stack's dealt damage toward its maximum by a factor, for a number of
 * turns. Cookies count down from turns and take their indication from the builder field.
 */
using RalteNex;
using UnityEngine;

public class ConcentrationFactorEffect : CreatureStackEffectBuilder
{
	public const string Id = "ConcentrationFactor";

	public CreatureStackEffectIndication indication;

	/// <summary>
	/// Range keeps the inspector value between 0 and 1.
	/// </summary>
	[Range(0f, 1f)]
	public float factor;

	public int turns = 1;

	public ConcentrationFactorEffect() : base()
	{
	}

	public override CreatureStackEffectCookie CreateEffectCookie()
	{
		return new ConcentrationFactorEffect.Cookie
		{
			data = this,
			turnsLeft = turns,
			indication = indication
		};
	}

	public override CreatureStackEffect CreateEffect()
	{
		return new ConcentrationFactorEffect.Effect(this);
	}

	public class Effect : CreatureStackEffect< ConcentrationFactorEffect, Cookie >
	{
		public Effect(ConcentrationFactorEffect builder) : base(builder)
		{
			// empty
		}

		public override string id
		{
			get
			{
				return builder.className.IfEmpty(ConcentrationFactorEffect.Id);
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
			// The largest factor among the cookies wins instead of adding up, so 0.3 and 0.6 give
			// 0.6. The factor stays 0 when no cookie is attached.
			var factor = 0f;
			for(var i = 0; i < cookies.Count; i++)
			{
				factor = Mathf.Max(factor, cookies[i].data.factor);
			}
			// The minimum moves toward maxValue by factor. With min 4, max 10 and factor 0.5, a
			// linear blend gives 7.
			damage.minValue = PPUtilities.LerpInt(damage.minValue, damage.maxValue, factor);
		}
	}

	public class Cookie : CreatureStackEffectCookie
	{
		public ConcentrationFactorEffect data;

		public int turnsLeft;

		public override string id
		{
			get
			{
				return data.className.IfEmpty(ConcentrationFactorEffect.Id);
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
