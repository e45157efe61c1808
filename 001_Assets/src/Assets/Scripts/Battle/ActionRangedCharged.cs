/// <summary>
/// A ranged attack that uses chargedDamage, chargedEffects and chargedAnimation when a charge
/// effect is held and the shooter is not next to an enemy. StartAction fixes that choice in
/// _charged for the whole action, and ResolveAnimation and Apply read it. FinishAction removes the
/// charge from the scene and clears the field, so later actions and previews go back to the normal
/// variant. The damage previews multiply the charged damage by chargedApplyCount, while each Apply
/// call deals the charged damage once.
/// </summary>
public class ActionRangedCharged : ActionRanged
{
	public AnimationBase chargedAnimation;

	public ActionDamage chargedDamage;

	public ActionEffect[] chargedEffects;

	public CreatureStackEffect charge;

	public int chargedApplyCount = 1;

	private bool _charged;

	protected override void StartAction(FieldTile target)
	{
		// Decided once, at the start of the action; the later steps read this flag rather than
		// checking the conditions again.
		_charged = (!inProximity && charge != null);
		base.StartAction(target);
	}

	protected override IAnimation ResolveAnimation()
	{
		if (_charged && chargedAnimation != null)
		{
			AnimationBase animation = AnimationBase.GetAnimation(chargedAnimation);
			if (animation != null)
			{
				return animation;
			}
		}
		return base.ResolveAnimation();
	}

	protected override void Apply(FieldTile target)
	{
		ActionDamage actionDamage = (!_charged) ? damage : chargedDamage;
		ActionEffect[] array = (!_charged) ? effects : chargedEffects;
		// Uses the targetTile field rather than the target parameter. The proximity factor
		// replaces the halving for distance beyond rangeAccurate.
		if (actionDamage.maxValue > 0 && targetTile != null && targetTile.creature != null)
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
			targetTile.creature.TakeActionDamage(owner, this, actionDamage, num, animationSequence);
		}
		// Effects are applied whether or not any damage was dealt.
		if (array != null && array.Length > 0)
		{
			ActionEffect[] array2 = array;
			foreach (ActionEffect actionEffect in array2)
			{
				actionEffect.Apply(player, targetTile.creature, (!(owner != null)) ? 1 : owner.count, animationSequence);
			}
		}
	}

	protected override void FinishAction()
	{
		if (_charged)
		{
			SingletonBehaviour<BattleScene>.current.RemoveEffect(charge);
			// Once the charge is cleared, GetAverageDamage and GetDamageInput fall back to the
			// normal damage.
			charge = null;
		}
		base.FinishAction();
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		// Uses the charged damage whenever a charge is held, without checking proximity. Example:
		// a mean of 15 with chargedApplyCount 2 gives 30, and a 10% crit chance makes it 30 × 1.05
		// = 31.5.
		ActionDamage actionDamage = (charge == null) ? damage : chargedDamage;
		DamageData damageData = CreatureStack.CalculateDamageData(enemy, owner, this, actionDamage);
		float num = 0.5f * (damageData.minValue + damageData.maxValue);
		if (charge != null)
		{
			num *= (float)chargedApplyCount;
		}
		return (1f + (float)actionDamage.criticalPercent * 0.01f * 0.5f) * num;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		bool charged = !inProximity && charge != null;
		ActionDamage actionDamage = (!charged) ? damage : chargedDamage;
		if (charged)
		{
			// Scales the previewed range: 5–8 with chargedApplyCount 3 becomes 15–24.
			actionDamage.minValue *= chargedApplyCount;
			actionDamage.maxValue *= chargedApplyCount;
		}
		float num2 = 1f;
		if (actionDamage.maxValue > 0 && target && target.creature)
		{
			if (owner != null && rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(owner.tile.tileX, owner.tile.tileY, target.tileX, target.tileY);
				if (distance > rangeAccurate)
				{
					num2 = 0.5f;
				}
			}
			if (inProximity)
			{
				num2 = proximityDamageFactor;
			}
		}
		return actionDamage.CreateDamageInput(num2);
	}
}
