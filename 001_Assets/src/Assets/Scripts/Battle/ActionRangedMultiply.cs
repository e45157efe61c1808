/// <summary>
/// A ranged attack that divides its damage factor by shotCount in Apply when the shooter is not
/// next to an enemy, so each Apply call deals one share. GetDamageInput builds the preview from the
/// undivided factor: full, halved beyond rangeAccurate, or proximityDamageFactor when adjacent.
/// </summary>
public class ActionRangedMultiply : ActionRanged
{
	public int shotCount = 2;

	public override DamageInput GetDamageInput(FieldTile target)
	{
		float num = 1f;
		if (damage.maxValue > 0 && target && target.creature)
		{
			if (owner != null && rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.tileX, owner.tile.tileY, target.tileX, target.tileY);
				if (distance > rangeAccurate)
				{
					num = 0.5f;
				}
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
		ActionEffectApplyData[] chain = CreatureActionExtensions.PreAnimate(effects, creature, animationSequence);
		if (damage.maxValue > 0)
		{
			float num = 1f;
			if (owner != null && rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.tileX, owner.tile.tileY, targetTile.tileX, targetTile.tileY);
				if (distance > rangeAccurate)
				{
					num = 0.5f;
				}
			}
			if (inProximity)
			{
				num = proximityDamageFactor;
			}
			else
			{
				// Example: beyond accurate range with shotCount 2, the factor is 0.5 / 2 = 0.25
				// per call. In proximity the factor is not divided.
				num /= (float)shotCount;
			}
			creature.TakeActionDamage(owner, this, damage, num, animationSequence);
		}
		CreatureActionExtensions.Apply(chain, player, creature, (!(owner != null)) ? 1 : owner.count, animationSequence);
	}
}
