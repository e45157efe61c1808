using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Braveland.Tests
{
	/// <summary>Starts a fresh player session on the game's and the tests' Resources folders.</summary>
	public static class TestEngine
	{
		public static readonly string Root = FindRoot();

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
				DataPath = Path.Combine(Path.GetTempPath(), "braveland-tests", Guid.NewGuid().ToString("N")),
				NetworkGraceMilliseconds = 2000,
			};
			settings.ResourcesPaths.Add(Path.Combine(Root, "tests", "Braveland.Tests", "Resources"));
			settings.ResourcesPaths.Add(Path.Combine(Root, "001_Assets", "Resources"));
			settings.ResourcesPaths.Add(Path.Combine(Root, "002_Scripts", "Resources"));
			settings.Scenes.AddRange(scenes);
			EngineLoop.Start(settings);
			return settings;
		}
	}
}
