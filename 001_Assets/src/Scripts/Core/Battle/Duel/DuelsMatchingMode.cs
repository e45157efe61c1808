namespace BravelandOnline.Battle
{
	/// <summary>How the server picks the opponent of a duel (the number is sent as the "mode" of matchDuel).</summary>
	public enum DuelsMatchingMode
	{
		Rating = 0,
	}
}
