using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.StandIn;

namespace Braveland.Host
{
	/// <summary>The player's settings (settings.json): folders, the server's address, the build's scenes and the device.</summary>
	public sealed class HostSettings
	{
		public string dataPath { get; set; } = "data";
		public List<string> resourcesPaths { get; set; } = new List<string>();
		public string server { get; set; }
		public List<string> scenes { get; set; } = new List<string>();
		public int screenWidth { get; set; } = 1280;
		public int screenHeight { get; set; } = 800;
		public string language { get; set; } = "English";
		public string version { get; set; } = "1.0.0";
		public string appId { get; set; } = "com.braveland.game";
		public SocialUser socialUser { get; set; }
		public List<SocialUser> socialFriends { get; set; } = new List<SocialUser>();

		/// <summary>An account of the sign-in stand-ins (Facebook, VK): the user they sign in, or one of the user's friends.</summary>
		public sealed class SocialUser
		{
			public string id { get; set; }
			public string name { get; set; }
			public string photo { get; set; }
			public bool female { get; set; }
			public bool hasApp { get; set; }

			public SocialAccount ToAccount()
			{
				return new SocialAccount { Id = id, Name = name, Photo = photo, Female = female, HasApp = hasApp };
			}
		}

		public static HostSettings Load(string path)
		{
			return JsonSerializer.Deserialize<HostSettings>(File.ReadAllText(path));
		}

		/// <summary>
		/// The engine's settings, paths taken from the repository root. The server address reaches the game as its
		/// configuration resource (Configuration/GameServer: the shipped one with this address), written into a Resources
		/// folder of the data folder.
		/// </summary>
		public EngineSettings ToEngineSettings(string root)
		{
			var settings = new EngineSettings
			{
				DataPath = Path.GetFullPath(Path.Combine(root, dataPath)),
				ScreenWidth = screenWidth,
				ScreenHeight = screenHeight,
				Language = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), language),
				Version = version,
				AppId = appId,
			};
			settings.Scenes.AddRange(scenes);
			settings.SocialUser = socialUser != null ? socialUser.ToAccount() : null;
			foreach (var friend in socialFriends)
				settings.SocialFriends.Add(friend.ToAccount());
			if (!string.IsNullOrEmpty(server))
			{
				var own = Path.Combine(settings.DataPath, "Resources");
				Directory.CreateDirectory(Path.Combine(own, "Configuration"));
				var config = new JsonObject { ["$type"] = "GameServerConfiguration" };
				foreach (var p in resourcesPaths)
				{
					var shipped = Path.Combine(root, p, "Configuration", "GameServer.json");
					if (File.Exists(shipped))
					{
						config = JsonNode.Parse(File.ReadAllText(shipped)).AsObject();
						break;
					}
				}
				config["apiServers"] = new JsonArray(server);
				File.WriteAllText(Path.Combine(own, "Configuration", "GameServer.json"), config.ToJsonString());
				settings.ResourcesPaths.Add(own);
			}
			foreach (var p in resourcesPaths)
				settings.ResourcesPaths.Add(Path.GetFullPath(Path.Combine(root, p)));
			return settings;
		}
	}
}
