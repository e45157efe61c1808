/// <summary>
/// What a ranged action does with an enemy next to its owner: shoot anyway, not shoot, or strike in melee.
/// </summary>
public enum ActionRangedProximity
{
	Allowed,
	Disallowed,
	Melee
}
