/// <summary>
/// Marks stacks whose creature profession equals the one given at construction, and CanAffect
/// performs that comparison. The effect is always active, has a null id, shows as highlighted
/// mechanics and carries no indication.
/// </summary>
public class FactionEffect : CreatureStackEffect
{
	CreatureProfession _profession;

	public FactionEffect(CreatureProfession profession)
	{
		this._profession = profession;
	}

	public bool CanAffect(CreatureStack stack)
	{
		if (stack.creature.metadata.profession == _profession)
		{
			return true;
		}
		return false;
	}

	public override bool isActive
	{
		get { return true; }
	}

	public override CreatureStackEffectType type
	{
		get { return CreatureStackEffectType.MechanicsHighlighted; }
	}

	public override string id
	{
		get { return null; }
	}

	public override CreatureStackEffectIndication GetIndication()
	{
		return CreatureStackEffectIndication.None;
	}
}
