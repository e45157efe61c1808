using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using BravelandOnline.Core;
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
		/// <summary>
		/// Walks up from the build output to the folder holding Braveland.sln. It is null if there
		/// is none, and every Path.Combine on it then throws.
		/// </summary>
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

		/// <summary>Makes the engine's random draws repeatable from here on.</summary>
		public static void Seed(int seed)
		{
			// Replaces the private static rng of UnityEngine.Random. Every later draw comes from
			// this System.Random until the next Seed.
			typeof(UnityEngine.Random).GetField("rng", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new System.Random(seed));
		}

		/// <summary>Runs frames until the condition holds; false if it did not within maxFrames.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
		{
			// The condition is checked before each frame, so one that already holds costs no
			// frame. The check after the last frame still counts, so maxFrames 0 checks once.
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				EngineLoop.Frame();
			}
			return condition();
		}

		static string FindRoot()
		{
			var dir = AppContext.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "Braveland.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}

		public static EngineSettings Start()
		{
			// No scenes, and the tests' Resources folder takes the place of a per-session one.
			return Launch(FreshDataPath(), Path.Combine(Root, "tests", "Braveland.Tests", "Resources"), new string[0]);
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
			// A new folder for each session, so a session never reads the GameServer.json written
			// for the one before.
			var resources = Path.Combine(Path.GetTempPath(), "braveland-tests", Guid.NewGuid().ToString("N"), "Resources");
			Directory.CreateDirectory(Path.Combine(resources, "Configuration"));
			var config = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "001_Assets", "Resources", "Configuration", "GameServer.json")));
			// The game's list of servers is replaced by these addresses, in the order given.
			config["apiServers"] = JsonSerializer.SerializeToNode(apiServers);
			File.WriteAllText(Path.Combine(resources, "Configuration", "GameServer.json"), config.ToJsonString());
			// RestartGame keeps DataPath as it is, save and PlayerPrefs included.
			return Launch(freshData ? FreshDataPath() : DataPath, resources, scenes);
		}

		/// <summary>A session on the data folder, with a Resources folder of its own ahead of the game's.</summary>
		static EngineSettings Launch(string dataPath, string resources, string[] scenes)
		{
			var settings = new EngineSettings
			{
				DataPath = dataPath,
				NetworkGraceMilliseconds = 2000,
			};
			// The order counts: the session's own folder comes ahead of the game's, so its
			// GameServer.json is the one found.
			settings.ResourcesPaths.Add(resources);
			settings.ResourcesPaths.Add(Path.Combine(Root, "001_Assets", "Resources"));
			settings.ResourcesPaths.Add(Path.Combine(Root, "002_Scripts", "Resources"));
			settings.Scenes.AddRange(scenes);
			EngineLoop.Start(settings);
			return settings;
		}

		/// <summary>The saved game on the device: the session it was played in, when, whether the server has yet to get it, and its data.</summary>
		public static void WriteSave(string session, DateTime time, bool important, string data)
		{
			// Writes into DataPath, so call it after StartGame, which empties the folder. data
			// goes in unquoted and must be JSON already.
			File.WriteAllText(Path.Combine(DataPath, "save.json"), "{\"session\":\"" + session + "\",\"time\":\"" + time.ToString("o")
				+ "\",\"important\":" + (important ? "true" : "false") + ",\"data\":" + data + "}");
		}

		/// <summary>
		/// The game started on a device that holds the server player's saved game (its data, a JSON object), continued into the
		/// city; before runs ahead of the first scene.
		/// </summary>
		public static void ContinueInTheCity(TestServer server, GameServerPlayer player, string data, Action before = null)
		{
			StartGame(server.Api);
			// Written after StartGame empties the folder and before the first scene reads it.
			WriteSave(player.Session, DateTime.UtcNow, true, data);
			if (before != null)
				before();
			EngineLoop.LoadFirstScene("loader_android");
			RunTo("main");
		}

		/// <summary>A saved game's army (its "units", "presets" and "currentPreset"): the first five units are picked in preset 1.</summary>
		public static string Army(params (string name, int count)[] army)
		{
			// With five slots and units A and B, preset 1 is ["A","B",null,null,null]. Units past
			// the slots are owned but not picked.
			var picked = army.Take(Player.PresetSlots).Select(u => "\"" + u.name + "\"").ToArray();
			return "\"units\":[" + string.Join(",", army.Select(u => "{\"name\":\"" + u.name + "\",\"amount\":" + u.count + "}")) + "],\"presets\":[["
				+ string.Join(",", picked.Concat(Enumerable.Repeat("null", Player.PresetSlots - picked.Length))) + "]],\"currentPreset\":0";
		}

		/// <summary>A new game from the new_game scene (as the editor plays it): the faction's button tapped, on to the comics.</summary>
		public static void NewGame(string factionButton)
		{
			EngineLoop.LoadFirstScene("new_game");
			EngineLoop.Frames(45);
			Tap(factionButton);
			RunTo("comics_start");
		}

		public static string Scene
		{
			get { return SceneManager.GetActiveScene().name; }
		}

		/// <summary>Runs frames until the scene is active and has had a second to settle.</summary>
		public static void RunTo(string scene, int maxFrames = 3000)
		{
			// The failure message names the scene the game is stuck in.
			Assert.True(TestEngine.RunUntil(() => Scene == scene, maxFrames), "still in " + Scene + ", not " + scene);
			// 30 frames is the second to settle; three frames advance a clock by 0.1 s.
			EngineLoop.Frames(30);
		}

		public static GameObject Find(string name)
		{
			// Returns the first object of the name, in root order, then depth first; later ones of
			// the same name are never reached.
			foreach (var root in EngineLoop.Roots)
				foreach (var t in root.GetComponentsInChildren<Transform>())
					if (t.gameObject.name == name)
						return t.gameObject;
			return null;
		}

		/// <summary>The text an object shows; with a parent's name, the object of that name under it.</summary>
		public static string Text(string name, string parent = null)
		{
			// Transform.Find looks only at direct children of the parent. If the parent is
			// missing, this throws before the assert.
			var go = parent == null ? Find(name) : Find(parent).transform.Find(name).gameObject;
			Assert.NotNull(go);
			return go.GetComponent<TextMesh>().text;
		}

		/// <summary>
		/// Taps the middle of the touch area of a text input or of a button (the object's or a parent's), as a finger would, then
		/// runs the frames.
		/// </summary>
		public static void Tap(GameObject go, int frames = 2)
		{
			Assert.NotNull(go);
			var input = go.GetComponent<TextInput>();
			// A text input takes precedence. Otherwise the button may sit on a parent. With
			// neither, button is null and the next line throws.
			var button = input ? null : go.GetComponentInParent<PPButtonBase>();
			var area = input ? input.touchArea : button.TouchArea;
			var transform = input ? input.transform : button.transform;
			// The touch area's centre is in local units, so it is scaled by lossyScale; rotation
			// is not applied.
			var world = transform.position + Vector3.Scale(new Vector3(area.center.x, area.center.y, 0), transform.lossyScale);
			// Uses the camera that draws the object, falling back to the main camera.
			Vector2 point = (PPGraphicsCore.FindCameraFor(go) ?? Camera.main).WorldToScreenPoint(world);
			Input.FeedTouch(0, point, TouchPhase.Began);
			EngineLoop.Frame();
			Input.FeedTouch(0, point, TouchPhase.Ended);
			EngineLoop.Frames(frames);
		}

		public static void Tap(string name)
		{
			Tap(Find(name));
		}
	}
}
