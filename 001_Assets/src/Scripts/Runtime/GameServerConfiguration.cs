/*
 * Asset-backed server settings. GetTrackServers derives one "/track" endpoint per API server and
 * trims trailing slashes, so "host/" and "host" both give "host/track"; a null list gives an empty
 * array.
 */
using UnityEngine;

namespace BravelandOnline.Core
{
	public class GameServerConfiguration : ScriptableObject
	{
		public string[] apiServers;
		public int serverId;
		public string fbAppId;
		public string vkAppId;
		public string trackProject;
		public string trackSecret;

		public string[] GetTrackServers()
		{
			var servers = new string[apiServers != null ? apiServers.Length : 0];
			for (int i = 0; i < servers.Length; i++)
				servers[i] = apiServers[i].TrimEnd('/') + "/track";
			return servers;
		}
	}
}
