/*
 * Gives the relation value of two factions: 0 if either is Unknown, 1 if they are equal, otherwise
 * the table cell.
 */
namespace BravelandOnline
{
	public static class Relations
	{
		public static float GetValueOfRelation(CreatureFaction a, CreatureFaction b)
		{
			if (a == CreatureFaction.Unknown || b == CreatureFaction.Unknown)
				return 0f;

			if (a == b)
				return 1f;

			return Core.Tables.FactionRelations[(int)a, (int)b];
		}
	}
}
