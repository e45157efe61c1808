/*
 * Values sent when a duel ends; enemyLossFactor may be left unset.
 */
namespace BravelandOnline.Battle
{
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
