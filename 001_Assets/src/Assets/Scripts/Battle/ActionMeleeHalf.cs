/// <summary>
/// Melee variant that removes half of the target stack instead of rolling damage. It refuses
/// targets whose total leadership is greater than the attacker's, with the attacker's side scaled
/// by leadershipFactor. Effects are rolled and applied around the hit as in ActionMelee.
/// </summary>
public class ActionMeleeHalf : ActionMelee
{
	public float leadershipFactor = 1f;

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var result = base.MarkTarget(target, retaliation);
		// Retaliation strikes skip the leadership check.
		if (result == ActionTargetCheckInfo.None || retaliation)
			return result;
		var stack = owner;
		var creature = target.creature;
		// Example: 30 targets at leadership 10 give 300; 10 attackers at leadership 20 with factor
		// 1 give 200. Since 300 > 200, the target is refused.
		return creature.creature.metadata.leadership * creature.count > stack.creature.metadata.leadership * leadershipFactor * stack.count ? ActionTargetCheckInfo.None : result;
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		return HalfHitPoints(enemy);
	}

	protected override void Apply(FieldTile target)
	{
		var creature = target.creature;
		if (!creature)
			return;
		var chain = CreatureActionExtensions.PreAnimate(effects, creature, animationSequence);
		creature.TakeRawDamage(owner, this, HalfHitPoints(creature), true, true, animationSequence, null);
		CreatureActionExtensions.Apply(chain, player, creature, owner ? owner.count : 1, animationSequence);
	}

	private static int HalfHitPoints(CreatureStack stack)
	{
		// Integer division keeps floor(count / 2) creatures at full health and deals everything
		// above that. Example: count 5, maxHitPoints 10, totalHitPoints 47 gives 47 − 2 × 10 = 27
		// damage. A single creature gives 0 survivors, so the whole stack is dealt.
		var left = stack.count / 2;
		return stack.totalHitPoints - left * stack.GetEffectiveAttributes().maxHitPoints;
	}
}
