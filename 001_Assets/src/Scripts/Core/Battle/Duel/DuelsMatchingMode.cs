/*
 * Duel matchmaking modes; rating-based matching is the only one defined.
 */
namespace BravelandOnline.Battle
{
	public enum DuelsMatchingMode
	{
		Rating = 0,
	}
}
