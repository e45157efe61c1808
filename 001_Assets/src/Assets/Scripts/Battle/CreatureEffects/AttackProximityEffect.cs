/*
 * Builds a casted effect that boosts a stack's retaliation with its ranged default action, first
 * cancelling the action's proximity damage factor and then adding a bonus. The builder creates one
 * Effect per stack and one Cookie per application. Each Cookie counts its remaining turns down.
 * Because the cookies are cumulative, adding or removing one marks the target's attributes dirty.
 */
using RalteNex;
using System;

public class AttackProximityEffect : CreatureStackEffectBuilder
{
	public const string Id = "AttackProximityBonus";

	public string groupId;

	public int turns = 2;

	public float bonus = 0.1f;

    public AttackProximityEffect()
        : base()
    {
		// empty
	}

	public override CreatureStackEffectCookie CreateEffectCookie()
	{
		// The cookie's indication follows the sign of bonus, through PPUtilities.Sign given
		// Negative, None and Positive in that order.
		return new AttackProximityEffect.Cookie
		{
			data = this,
			indication = PPUtilities.Sign(this.bonus, CreatureStackEffectIndication.Negative, CreatureStackEffectIndication.None, CreatureStackEffectIndication.Positive),
			turnsLeft = this.turns
		};
	}

	public override CreatureStackEffect CreateEffect()
	{
		return new AttackProximityEffect.Effect(this);
	}

	public class Effect : CreatureStackEffect< AttackProximityEffect, AttackProximityEffect.Cookie >
	{
		public Effect(AttackProximityEffect builder) : base(builder)
		{
			// empty
		}

		public override string id
		{
			get
			{
				// The id is groupId if it is set, else className, else Id. Cookie.id uses the same
				// chain, so the effect and its cookies resolve to the same key.
				return builder.groupId.IfEmpty(builder.className.IfEmpty(AttackProximityEffect.Id));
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

		public override void Affect(CreatureAttributes attributes)
		{
		}

		public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
		{
			// All four checks must hold: a non-null action that is this stack's default action, is
			// the current retaliation, and is an ActionRanged.
			if(action && (action == this.target.creature.defaultAction) && (action == SingletonBehaviour< BattleScene >.current.retaliation) && ((action as ActionRanged) != null))
			{
				var factor = ((action as ActionRanged).proximityDamageFactor > 0f) ? (action as ActionRanged).proximityDamageFactor : 1f;
				// A factor of 0 or below is treated as 1, which avoids dividing by zero. Example:
				// value 50, proximityDamageFactor 0.5 and bonus 0.1 give 50 / 0.5 * 1.1 = 110.
				value = Convert.ToInt32(value / factor * (1f + builder.bonus));
			}
		}
	}

	public class Cookie : CumulativeCreatureStackEffectCookie
	{
		public AttackProximityEffect data;

		public int turnsLeft;

		public override string id
		{
			get
			{
				return data.groupId.IfEmpty(data.className.IfEmpty(AttackProximityEffect.Id));
			}
		}

		public override void OnNewTurn()
		{
			turnsLeft --;
		}

		/// <summary>
		/// turnsLeft starts at turns, so the default of 2 ends after two OnNewTurn calls.
		/// </summary>
		public override bool IsOver()
		{
			return turnsLeft <= 0;
		}
	}
}
