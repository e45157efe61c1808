namespace BravelandOnline.Battle
{
	/// <summary>The outcome of a duel, as it is reported to the server.</summary>
	public struct RemoteEndDuelData
	{
		public int enemyId;
		public bool win;
		public bool isOnline;
		public float? enemyLossFactor;
		public bool ignoreRating;
		public int kills;
	}
}
