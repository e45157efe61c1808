/// <summary>
/// Melee attack that must be made from a tile adjacent to the target (walk distance with range 1 to
/// 1). The effects are rolled first, then the damage entry is dealt, then the effects that passed
/// are applied. The retaliation switches are returned as configured.
/// </summary>
public class ActionMelee : LegacyCreatureAction
{
	public ActionDamage damage;

	public ActionEffect[] effects;

	public bool canRetaliate = true;

	public bool canProvokeRetaliation = true;

	public override bool isTouchAttack => true;

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return GetWalkDistance(owner, tile, 1, 1, out from);
	}

	public override ActionDamage GetDamageDisplayInfo()
	{
		return damage;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(1f);
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		DamageData damageData = CreatureStack.CalculateDamageData(enemy, owner, this, damage);
		// Expected damage counts each critical as half again. For example, criticalPercent 20
		// gives 1 + 20 × 0.01 × 0.5 = 1.1 times the average.
		return (1f + damage.criticalPercent * 0.01f * 0.5f) * damageData.average;
	}

	public override bool CanRetaliate()
	{
		return canRetaliate;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return canProvokeRetaliation;
	}

	protected override void Apply(FieldTile target)
	{
		CreatureStack creature = target.creature;
		if (!creature)
			return;
		// Effects are rolled before the hit, while the target is still in its pre-damage state.
		// They are applied afterwards, scaled by the owner's count, or 1 with no owner.
		ActionEffectApplyData[] chain = CreatureActionExtensions.PreAnimate(effects, creature, animationSequence);
		// A zero maxValue makes this an effects-only attack.
		if (damage.maxValue > 0)
			creature.TakeActionDamage(owner, this, damage, 1f, animationSequence);
		CreatureActionExtensions.Apply(chain, player, creature, owner ? owner.count : 1, animationSequence);
	}
}
