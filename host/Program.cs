/*
 * Drives the engine from a console. It loads settings.json from beside the binary, and arguments
 * override the data path, server and first scene. Each pass of the main loop first runs every
 * command typed on standard input, then steps one frame. A background thread fills a blocking
 * queue so the loop never waits on input. Frames are paced to the wall clock unless --fast is
 * given. Step and the scene-change handler share two static fields, so each scene's screen is
 * printed once: after it has settled, or before it is left if it never settled.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Braveland.Host
{
	/// <summary>
	/// Starts the game as the Unity player does: build scene 0 (or the scene named on the command line), then one frame
	/// after another in real time. Typed commands: dump, tap NAME, type NAME TEXT, key KEYCODE, wait SECONDS, quit.
	/// Each screen is printed once it has settled.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The number of frames a new scene runs before its dump; at 30 fps that is 1.5 seconds.
		/// </summary>
		const int SettleFrames = 45;

		public static int Main(string[] args)
		{
			var root = FindRoot();
			var hostSettings = HostSettings.Load(Path.Combine(AppContext.BaseDirectory, "settings.json"));
			string scene = null;
			foreach (var a in args)
			{
				// Substring drops the prefixes "--data=" (7 characters) and "--server=" (9
				// characters).
				if (a.StartsWith("--data=")) hostSettings.dataPath = a.Substring(7);
				else if (a.StartsWith("--server=")) hostSettings.server = a.Substring(9);
				else if (!a.StartsWith("--")) scene = a;
			}
			var settings = hostSettings.ToEngineSettings(root);
			// --fast must match exactly, while --data= and --server= match by prefix.
			bool fast = Array.IndexOf(args, "--fast") >= 0;

			EngineLoop.Start(settings);
			// Attached before LoadFirstScene, so the handler is in place for the first scene load.
			EngineLoop.SceneChanging += next =>
			{
				// Dumps the outgoing scene only if Step never printed it, then resets both fields
				// so the next scene counts its frames from zero.
				var active = SceneManager.GetActiveScene().name;
				if (active != null && active != s_shownScene)
					Console.Write(ScreenDump.Dump());
				s_shownScene = null;
				s_sceneFrames = 0;
			};
			// With no scene argument, the first scene in the settings is loaded; an empty list
			// throws here.
			EngineLoop.LoadFirstScene(scene ?? settings.Scenes[0]);

			var commands = new BlockingCollection<string>();
			// A background thread, so a blocked ReadLine does not keep the process alive. It stops
			// adding when input ends.
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null)
					commands.Add(line);
			}) { IsBackground = true };
			reader.Start();

			var clock = Stopwatch.StartNew();
			double simulated = 0;
			while (!EngineLoop.QuitRequested)
			{
				string command;
				// All queued commands run in order before the next frame; quit makes Run return
				// false, which shuts down and exits with 0.
				while (commands.TryTake(out command))
				{
					if (!Run(command.Trim()))
					{
						EngineLoop.Shutdown();
						return 0;
					}
				}

				Step();
				// simulated is game time run so far. When it is ahead of the wall clock, the
				// thread sleeps the difference: 10 frames of 1/30 s after 0.2 s of real time
				// sleeps about 0.133 s.
				simulated += Time.unscaledDeltaTime;
				var ahead = simulated - clock.Elapsed.TotalSeconds;
				if (!fast && ahead > 0)
					Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
			EngineLoop.Shutdown();
			return 0;
		}

		/// <summary>
		/// Shared by Step and the scene-change handler: the scene already printed, and the frames
		/// run so far by the scene not yet printed.
		/// </summary>
		static string s_shownScene;
		static int s_sceneFrames;

		/// <summary>One frame; a screen is printed once its scene has run SettleFrames frames.</summary>
		static void Step()
		{
			EngineLoop.Frame();
			var active = SceneManager.GetActiveScene().name;
			// Once a scene is printed, its counter stays at zero until a scene change clears
			// s_shownScene.
			if (active == s_shownScene)
			{
				s_sceneFrames = 0;
				return;
			}
			// The 45th frame of a scene not yet printed prints it.
			if (++s_sceneFrames >= SettleFrames)
			{
				s_shownScene = active;
				s_sceneFrames = 0;
				Console.Write(ScreenDump.Dump());
			}
		}

		static bool Run(string command)
		{
			if (command.Length == 0)
				return true;
			// Splits into at most three parts, so "type Name hello world" gives "type", "Name" and
			// "hello world". The command is trimmed and non-empty, so parts[0] exists.
			var parts = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			switch (parts[0])
			{
				case "quit":
					return false;
				case "dump":
					Console.Write(ScreenDump.Dump());
					break;
				case "wait":
					float seconds;
					// Parsed with the invariant culture, so "0.5" works under any system locale.
					if (parts.Length < 2 || !float.TryParse(parts[1], System.Globalization.CultureInfo.InvariantCulture, out seconds))
					{
						Console.WriteLine("usage: wait SECONDS");
						break;
					}
					// "wait 2" at 30 fps steps 60 frames; the cast truncates, so "wait 0.01" steps
					// none. These frames are not added to the main loop's simulated time, so they
					// run unpaced.
					for (int i = (int)(seconds * FrameRate()); i > 0 && !EngineLoop.QuitRequested; i--)
						Step();
					break;
				case "tap":
				case "type":
					// The object is tapped at its TapPoint, with the touch beginning on one frame
					// and ending on the next.
					var go = parts.Length > 1 ? ScreenDump.Find(parts[1]) : null;
					if (go == null)
					{
						Console.WriteLine("no active object named '" + (parts.Length > 1 ? parts[1] : "") + "'");
						break;
					}
					var point = ScreenDump.TapPoint(go);
					Input.FeedTouch(0, point, TouchPhase.Began);
					Step();
					Input.FeedTouch(0, point, TouchPhase.Ended);
					Step();
					// "type" taps the same way, then feeds the text on a third frame.
					if (parts[0] == "type" && parts.Length > 2)
					{
						Input.FeedString(parts[2]);
						Step();
					}
					break;
				case "key":
					KeyCode key;
					// Key names are case-insensitive; Enum.TryParse also accepts numeric values.
					if (parts.Length < 2 || !Enum.TryParse(parts[1], true, out key))
					{
						Console.WriteLine("usage: key KEYCODE");
						break;
					}
					// The key goes down on one frame and comes up on the next.
					Input.FeedKey(key, true);
					Step();
					Input.FeedKey(key, false);
					Step();
					break;
				default:
					Console.WriteLine("commands: dump, tap NAME, type NAME TEXT, key KEYCODE, wait SECONDS, quit");
					break;
			}
			return true;
		}

		/// <summary>
		/// Falls back to 30 when no positive target frame rate is set.
		/// </summary>
		static int FrameRate()
		{
			return Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
		}

		/// <summary>
		/// Walks up from the binary's folder to the folder holding Braveland.sln; if none is found,
		/// it uses the current directory.
		/// </summary>
		static string FindRoot()
		{
			var dir = AppContext.BaseDirectory;
			while (dir != null && !File.Exists(Path.Combine(dir, "Braveland.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir ?? Directory.GetCurrentDirectory();
		}
	}
}
