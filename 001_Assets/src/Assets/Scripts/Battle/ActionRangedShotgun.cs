/// <summary>
/// A ranged attack whose damage drops with distance. From rangeReduce on, each tile takes
/// reduceFactor percent off the factor, and no lower bound is applied. With rangeReduce 3 and
/// reduceFactor 10, distance 3 gives 0.9 and distance 5 gives 1 - 3 × 0.1 = 0.7. When the shooter
/// is next to an enemy, proximityDamageFactor replaces the falloff. GetDamageInput and Apply
/// compute the same factor, so the preview matches the damage dealt.
/// </summary>
public class ActionRangedShotgun : ActionRanged
{
	public int rangeReduce = 3;

	public float reduceFactor = 10f;

	public override DamageInput GetDamageInput(FieldTile target)
	{
		float num = 1f;
		int num2 = 0;
		if (owner != null && target != null && target.creature != null)
		{
			num2 = SingletonBehaviour<BattleScene>.current.GetDistance(target.creature.tile.index, owner.tile.index);
		}
		if (damage.maxValue > 0 && target && target.creature)
		{
			if (owner != null && num2 >= rangeReduce)
			{
				num -= (float)(num2 - rangeReduce + 1) * (reduceFactor / 100f);
			}
			if (inProximity)
			{
				num = proximityDamageFactor;
			}
		}
		return damage.CreateDamageInput(num);
	}

	protected override void Apply(FieldTile target)
	{
		CreatureStack creature = target.creature;
		if (!creature)
		{
			return;
		}
		// Effects are pre-animated before the damage is dealt, and the returned chain is applied
		// afterwards.
		ActionEffectApplyData[] chain = CreatureActionExtensions.PreAnimate(effects, creature, animationSequence);
		int num = 0;
		if (owner != null)
		{
			num = SingletonBehaviour<BattleScene>.current.GetDistance(target.creature.tile.index, owner.tile.index);
		}
		if (damage.maxValue > 0)
		{
			float num2 = 1f;
			if (owner != null && num >= rangeReduce)
			{
				num2 -= (float)(num - rangeReduce + 1) * (reduceFactor / 100f);
			}
			if (inProximity)
			{
				num2 = proximityDamageFactor;
			}
			creature.TakeActionDamage(owner, this, damage, num2, animationSequence);
		}
		CreatureActionExtensions.Apply(chain, player, creature, (!(owner != null)) ? 1 : owner.count, animationSequence);
	}
}
