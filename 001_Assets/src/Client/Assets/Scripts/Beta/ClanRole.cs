/*
 * Clan roles from lowest to highest, plus a flags enum that gives each role its own bit: Member 1,
 * Officer 2, ViceLeader 4, Leader 8.
 */
using System;

namespace BravelandOnline.Core {
	public enum ClanRole {
		Member,
		Officer,
		ViceLeader,
		Leader,
	}

	[Flags]
	public enum ClanPermissions {
		NotAllowed = 0,
		Member = 1 << (int)ClanRole.Member,
		Officer = 1 << (int)ClanRole.Officer,
		ViceLeader = 1 << (int)ClanRole.ViceLeader,
		Leader = 1 << (int)ClanRole.Leader,
	}
}
