/*
 * After the normal ranged damage and effects, rolls against dispelChance and then removes casted
 * positive effects from a target that is still alive. For example, a roll of 0.3 against a chance
 * of 0.5 goes ahead with the dispel. dispelAnimation plays only if at least one effect was
 * removed.
 */
using UnityEngine;

public class ActionRangedHealer : ActionRanged
{
	public AnimationBase dispelAnimation;

	public float dispelChance = 0.5f;

	protected override void Apply(FieldTile target)
	{
		base.Apply(target);
		if (target == null || target.creature == null || target.creature.isDead || SingletonBehaviour<BattleScene>.current.random.value > dispelChance)
		{
			return;
		}
		bool flag = SingletonBehaviour<BattleScene>.current.RemoveEffects(target.creature, (CreatureStackEffect a) => (a.GetIndication() == CreatureStackEffectIndication.Positive && a.type == CreatureStackEffectType.Casted) ? true : false);
		if (flag)
		{
			AnimationBase animation = AnimationBase.GetAnimation(dispelAnimation);
			if (animation)
			{
				animationSequence.Play(animation, owner, target);
			}
		}
	}
}
