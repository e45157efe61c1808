using System;

namespace BravelandOnline.Core {
	/// <summary>A clan member's rank, lowest first.</summary>
	public enum ClanRole {
		Member,
		Officer,
		ViceLeader,
		Leader,
	}

	/// <summary>The roles allowed to act: a member's law is the flag of their role.</summary>
	[Flags]
	public enum ClanPermissions {
		NotAllowed = 0,
		Member = 1 << (int)ClanRole.Member,
		Officer = 1 << (int)ClanRole.Officer,
		ViceLeader = 1 << (int)ClanRole.ViceLeader,
		Leader = 1 << (int)ClanRole.Leader,
	}
}
