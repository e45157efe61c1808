/*
 * Enumerates five leadership attributes: a base value and four named variants.
 */
namespace BravelandOnline.Core
{
	public enum PlayerAttribute
	{
		LeadershipBase,
		LeadershipInfantry,
		LeadershipShooter,
		LeadershipMage,
		LeadershipCavalry,
	}
}
