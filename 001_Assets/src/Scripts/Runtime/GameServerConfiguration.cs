using UnityEngine;

namespace BravelandOnline.Core
{
	/// <summary>
	/// Where the game server is: the API servers to try in order, the server's id, the social networks' app ids and the
	/// install tracking's project (Resources/Configuration/GameServer).
	/// </summary>
	public class GameServerConfiguration : ScriptableObject
	{
		public string[] apiServers;
		public int serverId;
		public string fbAppId;
		public string vkAppId;
		public string trackProject;
		public string trackSecret;

		/// <summary>The tracking endpoint of each API server, in the same order.</summary>
		public string[] GetTrackServers()
		{
			var servers = new string[apiServers != null ? apiServers.Length : 0];
			for (int i = 0; i < servers.Length; i++)
				servers[i] = apiServers[i].TrimEnd('/') + "/track";
			return servers;
		}
	}
}
