namespace BravelandOnline.Core
{
	/// <summary>What a provider is chosen for: binding the current game to an account, or signing in to an account's game.</summary>
	public enum RegType
	{
		Register,
		Login,
	}
}
