/*
 * Clan limits and permission tables. Each table has one ClanPermissions mask per ClanRole, in role
 * order, and LawOf turns a role into its single bit so it can be tested against such a mask.
 */
namespace BravelandOnline.Core {
	public static class ClansConfiguration {
		public const int MaxMembers = 30;

		public static readonly ClanPermissions[] PermissionPromote = {
			ClanPermissions.ViceLeader | ClanPermissions.Leader,
			ClanPermissions.Leader,
			ClanPermissions.Leader,
			ClanPermissions.NotAllowed,
		};

		public static readonly ClanPermissions[] PermissionDemote = {
			ClanPermissions.NotAllowed,
			ClanPermissions.ViceLeader | ClanPermissions.Leader,
			ClanPermissions.Leader,
			ClanPermissions.NotAllowed,
		};

		public static readonly ClanPermissions[] PermissionKick = {
			ClanPermissions.Officer | ClanPermissions.ViceLeader | ClanPermissions.Leader,
			ClanPermissions.ViceLeader | ClanPermissions.Leader,
			ClanPermissions.Leader,
			ClanPermissions.NotAllowed,
		};

		/// <summary>
		/// E.g. ViceLeader (value 2) gives 1 &lt;&lt; 2 = 4, the ViceLeader bit, which is set in
		/// the masks that include ViceLeader.
		/// </summary>
		public static ClanPermissions LawOf(ClanRole role) {
			return (ClanPermissions)(1 << (int)role);
		}
	}
}
