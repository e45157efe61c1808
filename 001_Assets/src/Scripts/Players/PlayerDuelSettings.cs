namespace BravelandOnline.Core
{
	/// <summary>The player's choices for duels.</summary>
	public class PlayerDuelSettings
	{
		/// <summary>Cut the armies of both sides to the same leadership.</summary>
		public bool pvpTrimLeadership;
	}
}
