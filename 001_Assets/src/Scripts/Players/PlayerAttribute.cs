namespace BravelandOnline.Core
{
	/// <summary>The hero's attributes that grow with the level.</summary>
	public enum PlayerAttribute
	{
		LeadershipBase,
		LeadershipInfantry,
		LeadershipShooter,
		LeadershipMage,
		LeadershipCavalry,
	}
}
