/*
 * Bit flags for how a PvP battle went offline; several can be set together.
 */
using System;

namespace BravelandOnline
{
	[Flags]
	public enum PvpBattleOfflineMode
	{
		LocalDisconnect = 1,
		LocalSurrender = 2,
		RemoteDisconnect = 4,
		RemoteSurrender = 8
	}
}
