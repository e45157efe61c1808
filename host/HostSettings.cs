using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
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

		public static HostSettings Load(string path)
		{
			return JsonSerializer.Deserialize<HostSettings>(File.ReadAllText(path));
		}

		/// <summary>
		/// The engine's settings, paths taken from the repository root. The server address reaches the game as its
		/// configuration resource (Configuration/GameServer), written into a Resources folder of the data folder.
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
			if (!string.IsNullOrEmpty(server))
			{
				var own = Path.Combine(settings.DataPath, "Resources");
				Directory.CreateDirectory(Path.Combine(own, "Configuration"));
				File.WriteAllText(Path.Combine(own, "Configuration", "GameServer.json"),
					JsonSerializer.Serialize(new Dictionary<string, object> { { "$type", "GameServerConfiguration" }, { "apiServers", new[] { server } } }));
				settings.ResourcesPaths.Add(own);
			}
			foreach (var p in resourcesPaths)
				settings.ResourcesPaths.Add(Path.GetFullPath(Path.Combine(root, p)));
			return settings;
		}
	}
}
