using System.Globalization;
using RalteNex.Extras;
using RalteNex.GA;

namespace RalteNex
{
	/// <summary>
	/// The device's extras for the game: its language and country, and the analytics events of the game's milestones.
	/// </summary>
	public class PlatformExtrasManager : GlobalSingleton<PlatformExtrasManager>
	{
		private const string Category = "game";

		public PlatformExtrasData data { get; private set; }

		protected override void DoAwake()
		{
			data = new PlatformExtrasData
			{
				systemLanguage = PlatformUtilities.GetSystemLanguageCode(),
				systemCountry = GetCountry(),
			};
		}

		private static string GetCountry()
		{
			try
			{
				return RegionInfo.CurrentRegion.TwoLetterISORegionName;
			}
			catch (System.ArgumentException)
			{
				return string.Empty;
			}
		}

		public void LogLaunchGame()
		{
			GoogleAnalytics.current.LogEvent(Category, "launch", data.systemLanguage, 0);
		}

		public void LogSuccessfulTutorial(string step)
		{
			GoogleAnalytics.current.LogEvent(Category, "tutorial", step, 0);
		}

		public void TrackNewGame()
		{
			GoogleAnalytics.current.LogEvent(Category, "new_game", data.systemCountry, 0);
		}
	}
}
