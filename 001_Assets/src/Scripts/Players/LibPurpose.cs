namespace BravelandOnline.Core
{
	/// <summary>The streams of the player's saved random values (Player.GetRandomValue); each draws on its own.</summary>
	public enum LibPurpose
	{
		Chest = 4,
		ChestPremiumUnit = 5,
		Tasks = 6,
	}
}
