/// <summary>
/// Ranged shot that heals the shooter by factorVampiric of the damage actually dealt, using
/// resurrect healing; 30 dealt at 0.5 heals 15. No healing happens when the victim's effective
/// attributes set the custom "cantHeal" flag.
/// </summary>
public class ActionRangedVampiricHeal : ActionRanged
{
	public float factorVampiric = 0.5f;

	protected override void Apply(FieldTile target)
	{
		CreatureStack creature = target.creature;
		if (!creature || creature.isDead)
			return;
		ActionEffectApplyData[] chain = CreatureActionExtensions.PreAnimate(effects, creature, animationSequence);
		if (damage.maxValue > 0)
		{
			int dealt = creature.TakeActionDamage(owner, this, damage, GetDamageInput(target).damageFactor, animationSequence);
			if (!creature.GetEffectiveAttributes().custom.Bool("cantHeal"))
				owner.TakeHealing(null, this, UnityEngine.Mathf.RoundToInt(dealt * factorVampiric), CreatureStackHealing.Resurrect, animationSequence);
		}
		CreatureActionExtensions.Apply(chain, player, creature, owner ? owner.count : 1, animationSequence);
	}
}
