/*
 * Single-target action that can deal damage and add up to two effects to the target, scaled by the
 * owner's stack size.
 */
using RalteNex;

public class ActionBuff : LegacyCreatureAction
{
	public CreatureStackEffectBuilder effect;

	public ActionEffect effect2;

	public ActionDamage damage;

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var result = base.MarkTarget(target, retaliation);
		// Never valid for retaliation.
		if (result == ActionTargetCheckInfo.None || retaliation)
			return ActionTargetCheckInfo.None;
		// An action without damage is refused on targets its effect cannot affect; with damage the
		// target stays valid.
		if (effect && damage.maxValue <= 0 && !effect.CanAffect(target.creature))
			return ActionTargetCheckInfo.None;
		if (effect2 != null && effect2.effect && damage.maxValue <= 0 && !effect2.effect.CanAffect(target.creature))
			return ActionTargetCheckInfo.None;
		return result;
	}

	public override ActionDamage GetDamageDisplayInfo()
	{
		return damage;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(1f);
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return damage.maxValue > 0;
	}

	protected override void Apply(FieldTile target)
	{
		var creature = target.creature;
		if (!creature)
			return;
		var stack = owner;
		var count = stack ? stack.count : 1;
		if (damage.maxValue > 0)
			creature.TakeActionDamage(stack, this, damage, 1f, animationSequence);
		// The first effect is skipped if the damage just killed the target.
		if (effect && !creature.isDead)
			SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, creature, count, animationSequence);
		// effect2 runs its own eligibility check and success roll.
		if (effect2 != null && effect2.effect)
			effect2.Apply(player, creature, count, animationSequence);
	}
}
