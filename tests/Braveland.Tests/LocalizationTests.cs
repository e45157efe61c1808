/*
 * Checks the static Localization: message lookup from the locale files, the fallback to English,
 * the marking of missing keys, and how the chosen locale is kept in PlayerPrefs. The locale is
 * shared static state, so tests that change it set English back in finally.
 */
using RalteNex;
using UnityEngine;
using Xunit;

namespace Braveland.Tests
{
	public class LocalizationTests
	{
		[Fact]
		public void MessagesAndFormatsComeFromTheLocaleFiles()
		{
			TestEngine.Start();
			Localization.currentLocale = SystemLanguage.English;
			Assert.Equal("Retry", Localization.GetMessage("UpdateGameScreen.Again"));
			Assert.Equal("The password must have at least 6 characters.", Localization.GetMessageFormat("RegisterEmailPopup.PasswordValidation", 6));
		}

		[Fact]
		public void ChosenLocaleIsKeptInPlayerPrefsUntilTheSystemLanguageIsChosen()
		{
			var settings = TestEngine.Start();
			try
			{
				Localization.currentLocale = SystemLanguage.English;
				Localization.currentLocale = SystemLanguage.Russian;
				// A chosen locale is saved under the Language key as a two-letter code.
				Assert.Equal("ru", PlayerPrefs.GetString("Language"));

				settings.Language = SystemLanguage.Japanese;
				// Unknown means the system language: currentLocale then reads the settings'
				// Japanese, and the saved key is removed.
				Localization.currentLocale = SystemLanguage.Unknown;
				Assert.Equal(SystemLanguage.Japanese, Localization.currentLocale);
				Assert.False(PlayerPrefs.HasKey("Language"));
			}
			finally
			{
				Localization.currentLocale = SystemLanguage.English;
			}
		}

		// Rules

		[Fact]
		public void MissingKeyComesBackMarkedAsMissing()
		{
			TestEngine.Start();
			Localization.currentLocale = SystemLanguage.English;
			Assert.Equal("<color=red>UpdateGameScreen.NoSuchText</color>", Localization.GetMessage("UpdateGameScreen.NoSuchText"));
			// GetMessageDefault returns the given text instead of the red marking.
			Assert.Equal("Later", Localization.GetMessageDefault("UpdateGameScreen.NoSuchText", "Later"));
		}

		[Fact]
		public void LocaleWithoutTheKeyFallsBackToEnglish()
		{
			TestEngine.Start();
			Localization.currentLocale = SystemLanguage.Russian;
			try
			{
				Assert.Equal(SystemLanguage.Russian, Localization.currentLocale);
				Assert.Equal("Retry", Localization.GetMessage("UpdateGameScreen.Again"));
			}
			finally
			{
				Localization.currentLocale = SystemLanguage.English;
			}
		}
	}
}
