/*
 * Positive cast effect lasting turns new turns. The cookie counts turnsLeft down and reports over
 * at 0: with turns 2, two OnNewTurn calls end it, and turns 0 ends it at once. While active, the
 * Effect links itself as the charge of the target creature's default action if that is an
 * ActionRangedCharged. Deactivate unlinks only if the action still points at this effect.
 */
using RalteNex;

public class ChargeEffect : CreatureStackEffectBuilder
{
	public const string Id = "Charge";

	public int turns = 2;

	public override CreatureStackEffectCookie CreateEffectCookie()
	{
		return new ChargeEffect.Cookie
		{
			data = this,
			turnsLeft = turns,
			indication = CreatureStackEffectIndication.Positive
		};
	}

	public override CreatureStackEffect CreateEffect()
	{
		return new ChargeEffect.Effect(this);
	}

	public class Effect : CreatureStackEffect< ChargeEffect, Cookie >
	{
		public Effect(ChargeEffect builder) : base(builder)
		{
			// empty
		}

		public override string id
		{
			get
			{
				// Effect and cookie build their ids from the same expression, so the two always
				// match.
				return builder.className.IfEmpty(ChargeEffect.Id);
			}
		}

		public override CreatureStackEffectType type
		{
			get
			{
				return CreatureStackEffectType.Casted;
			}
		}

		private ActionRangedCharged shot
		{
			get
			{
				return target && target.creature ? target.creature.defaultAction as ActionRangedCharged : null;
			}
		}

		public override void Activate()
		{
			var action = shot;
			if (action)
			{
				action.charge = this;
			}
		}

		public override void Deactivate()
		{
			var action = shot;
			// The check prevents an ending effect from clearing a charge that a newer effect has
			// set.
			if (action && action.charge == this)
			{
				action.charge = null;
			}
		}
	}

	public class Cookie : CreatureStackEffectCookie
	{
		public ChargeEffect data;

		public int turnsLeft;

		public override string id
		{
			get
			{
				return data.className.IfEmpty(ChargeEffect.Id);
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
