using System;

namespace BravelandOnline
{
	/// <summary>How a duel went on without the socket: which side dropped or surrendered.</summary>
	[Flags]
	public enum PvpBattleOfflineMode
	{
		LocalDisconnect = 1,
		LocalSurrender = 2,
		RemoteDisconnect = 4,
		RemoteSurrender = 8
	}
}
