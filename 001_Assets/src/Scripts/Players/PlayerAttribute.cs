namespace BravelandOnline.Core
{
	/// <summary>The hero's attributes that grow with the level: the leadership over the whole army and over each profession.</summary>
	public enum PlayerAttribute
	{
		LeadershipBase,
		LeadershipInfantry,
		LeadershipShooter,
		LeadershipMage,
		LeadershipCavalry,
	}
}
