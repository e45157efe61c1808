namespace BravelandOnline.Core
{
	/// <summary>How the player's account is registered; the value is the provider's id.</summary>
	public enum RegisterProviderType
	{
		None = 0,
		Email = 1,
		VK = 2,
		FB = 3,

		TemporaryPremium = None,
	}
}
