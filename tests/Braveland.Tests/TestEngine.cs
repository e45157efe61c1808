using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Braveland.Tests
{
	/// <summary>Starts a fresh player session on the game's and the tests' Resources folders.</summary>
	public static class TestEngine
	{
		public static readonly string Root = FindRoot();

		/// <summary>
		/// The player's data folder, emptied for each session: one folder for the whole run, as a device has one
		/// (the game keeps the folder's path in statics, as Unity code may).
		/// </summary>
		public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "braveland-tests", "data-" + Environment.ProcessId);

		static string FreshDataPath()
		{
			EngineLoop.Shutdown(); // the last session saves its PlayerPrefs as it ends: before the folder is emptied
			if (Directory.Exists(DataPath))
				Directory.Delete(DataPath, true);
			Directory.CreateDirectory(DataPath);
			return DataPath;
		}

		static string FindRoot()
		{
			var dir = AppContext.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "Braveland.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}

		public static EngineSettings Start(params string[] scenes)
		{
			var settings = new EngineSettings
			{
				DataPath = FreshDataPath(),
				NetworkGraceMilliseconds = 2000,
			};
			settings.ResourcesPaths.Add(Path.Combine(Root, "tests", "Braveland.Tests", "Resources"));
			settings.ResourcesPaths.Add(Path.Combine(Root, "001_Assets", "Resources"));
			settings.ResourcesPaths.Add(Path.Combine(Root, "002_Scripts", "Resources"));
			settings.Scenes.AddRange(scenes);
			EngineLoop.Start(settings);
			return settings;
		}

		/// <summary>
		/// A session of the whole game: the build's scenes (as the host has them) and the game server at these addresses.
		/// </summary>
		public static EngineSettings StartGame(params string[] apiServers)
		{
			return StartGame(true, apiServers);
		}

		/// <summary>The game started again on the same device: the data folder stays as the last session left it.</summary>
		public static EngineSettings RestartGame(params string[] apiServers)
		{
			return StartGame(false, apiServers);
		}

		static EngineSettings StartGame(bool freshData, string[] apiServers)
		{
			var hostSettings = JsonDocument.Parse(File.ReadAllText(Path.Combine(Root, "host", "settings.json"))).RootElement;
			var scenes = hostSettings.GetProperty("scenes").EnumerateArray().Select(e => e.GetString()).ToArray();
			var resources = Path.Combine(Path.GetTempPath(), "braveland-tests", Guid.NewGuid().ToString("N"), "Resources");
			Directory.CreateDirectory(Path.Combine(resources, "Configuration"));
			var config = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "001_Assets", "Resources", "Configuration", "GameServer.json")));
			config["apiServers"] = JsonSerializer.SerializeToNode(apiServers);
			File.WriteAllText(Path.Combine(resources, "Configuration", "GameServer.json"), config.ToJsonString());
			var settings = new EngineSettings
			{
				DataPath = freshData ? FreshDataPath() : DataPath,
				NetworkGraceMilliseconds = 2000,
			};
			settings.ResourcesPaths.Add(resources);
			settings.ResourcesPaths.Add(Path.Combine(Root, "001_Assets", "Resources"));
			settings.ResourcesPaths.Add(Path.Combine(Root, "002_Scripts", "Resources"));
			settings.Scenes.AddRange(scenes);
			EngineLoop.Start(settings);
			return settings;
		}

		public static string Scene
		{
			get { return SceneManager.GetActiveScene().name; }
		}

		/// <summary>Runs frames until the scene is active and has had a second to settle.</summary>
		public static void RunTo(string scene, int maxFrames = 3000)
		{
			Assert.True(EngineLoop.RunUntil(() => Scene == scene, maxFrames), "still in " + Scene + ", not " + scene);
			EngineLoop.Frames(30);
		}

		public static GameObject Find(string name)
		{
			foreach (var root in EngineLoop.Roots)
				foreach (var t in root.GetComponentsInChildren<Transform>())
					if (t.gameObject.name == name)
						return t.gameObject;
			return null;
		}

		/// <summary>The text an object shows; with a parent's name, the object of that name under it.</summary>
		public static string Text(string name, string parent = null)
		{
			var go = parent == null ? Find(name) : Find(parent).transform.Find(name).gameObject;
			Assert.NotNull(go);
			return go.GetComponent<TextMesh>().text;
		}

		/// <summary>Taps the middle of a button's touch area, as a finger would.</summary>
		public static void Tap(string name)
		{
			var go = Find(name);
			Assert.NotNull(go);
			var button = go.GetComponent<PPButtonBase>();
			var world = go.transform.position;
			var sc = go.transform.lossyScale;
			world += new Vector3(button.TouchArea.center.x * sc.x, button.TouchArea.center.y * sc.y, 0);
			Vector2 point = (PPGraphicsCore.FindCameraFor(go) ?? Camera.main).WorldToScreenPoint(world);
			Input.FeedTouch(0, point, TouchPhase.Began);
			EngineLoop.Frame();
			Input.FeedTouch(0, point, TouchPhase.Ended);
			EngineLoop.Frames(2);
		}
	}
}
