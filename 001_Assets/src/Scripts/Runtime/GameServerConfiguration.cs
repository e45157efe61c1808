using UnityEngine;

namespace BravelandOnline.Core
{
	/// <summary>
	/// Where the game server is: the API servers to try in order (Resources/Configuration/GameServer).
	/// </summary>
	public class GameServerConfiguration : ScriptableObject
	{
		public string[] apiServers;
	}
}
