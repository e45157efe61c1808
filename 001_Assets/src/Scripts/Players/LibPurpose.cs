/*
 * Purpose keys for Player.GetRandomValue; each keeps its own saved random state.
 */
namespace BravelandOnline.Core
{
	public enum LibPurpose
	{
		Chest = 4,
		ChestPremiumUnit = 5,
		Tasks = 6,
	}
}
