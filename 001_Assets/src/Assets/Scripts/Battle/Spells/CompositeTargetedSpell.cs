/*
 * Spell whose damage entry is picked per level from the damage array, and whose hit combines that
 * damage with every CreatureStackEffectBuilder and SpellApplicator component on the same object.
 * Hit is public so that applicators and the random-target subclass can reuse it with a chosen
 * factor.
 */
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class CompositeTargetedSpell : Spell
	{
		public ActionDamage[] damage;

		private ActionDamage GetDamage()
		{
			// The level is clamped into range, so level 5 with three entries uses the last one. A
			// null or empty array yields a default ActionDamage.
			return damage != null && damage.Length > 0 ? damage[Mathf.Clamp(level, 0, damage.Length - 1)] : new ActionDamage();
		}

		public override ActionDamage GetDamageDisplayInfo()
		{
			return GetDamage();
		}

		public override DamageInput GetDamageInput(FieldTile target)
		{
			return GetDamage().CreateDamageInput(1f);
		}

		public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
		{
			var result = base.MarkTarget(target, retaliation);
			// A spell that deals no damage is only offered on a creature that one of its effect
			// builders can affect. With no builders at all, the base result stands.
			if (result == ActionTargetCheckInfo.None || retaliation || GetDamage().maxValue > 0)
				return result;
			var builders = GetComponents<CreatureStackEffectBuilder>();
			for (var i = 0; i < builders.Length; i++)
			{
				if (builders[i].CanAffect(target.creature))
					return result;
			}
			return builders.Length > 0 ? ActionTargetCheckInfo.None : result;
		}

		protected override void Apply(FieldTile target)
		{
			if (target && target.creature)
				Hit(target, 1f);
		}

		public void Hit(FieldTile target, float factor)
		{
			var creature = target.creature;
			var blow = GetDamage();
			if (blow.maxValue > 0)
				creature.TakeActionDamage(null, this, blow, factor, animationSequence);
			// Partial hits, such as a splash at 0.5, only deal damage. Effects and applicators run
			// only for full-strength hits.
			if (factor < 1f)
				return;
			var scene = SingletonBehaviour<BattleScene>.current;
			var builders = GetComponents<CreatureStackEffectBuilder>();
			for (var i = 0; i < builders.Length && !creature.isDead; i++)
				scene.AddEffect(builders[i], player, creature, 1, animationSequence);
			var applicators = GetComponents<SpellApplicator>();
			for (var i = 0; i < applicators.Length; i++)
				applicators[i].Apply(this, target, animationSequence);
		}
	}
}
