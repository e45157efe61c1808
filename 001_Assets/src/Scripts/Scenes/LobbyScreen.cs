using System;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// The lobby: where a player without a game starts a new one, or a player whose sign-in failed sees why
	/// (LobbyScreen.error, set before the lobby is loaded).
	/// </summary>
	public class LobbyScreen : SingletonBehaviour<LobbyScreen>
	{
		public static string error;

		public PPTextMesh versionLabel;
		public PPButtonBase newGameButton;
		public PPButtonBase continueButton;

		private void Start()
		{
			versionLabel.text = GameConfig.GetVersionString();
			Loader.FinishLoading().Hide();

			newGameButton.Tap = b => Loader.LoadLevel("license_game");
			continueButton.gameObject.SetActive(Player.current.isOnline);
			continueButton.Tap = b => Loader.LoadLevel("main");

			if (error != null)
			{
				var code = error;
				error = null;
				ShowError(code);
			}
		}

		public static void ShowError(string code, Action onClose = null)
		{
			AlertPopup.Create(Localization.GetMessage("LobbyScreen." + code)).onClose = p =>
			{
				if (onClose != null)
					onClose();
			};
		}
	}
}
