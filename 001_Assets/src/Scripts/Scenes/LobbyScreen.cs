/*
 * Lobby setup: shows the version, hides the loader, and wires new game and continue, with continue
 * visible only when the player is online. It shows sign-in buttons only for available provider ids
 * and shows a stored error once.
 */
using System;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class LobbyScreen : SingletonBehaviour<LobbyScreen>
    {
        /// <summary>
        /// Set before the lobby loads; Start shows it once and clears it.
        /// </summary>
        public static string error;

        public PPTextMesh versionLabel;
        public PPButtonBase newGameButton;
        public PPButtonBase continueButton;
        public PPButtonBase[] signInButtons;

        private void Start()
        {
            versionLabel.text = GameConfig.GetVersionString();
            Loader.FinishLoading().Hide();

            newGameButton.Tap = b => Loader.LoadLevel("license_game");
            continueButton.gameObject.SetActive(Player.current.isOnline);
            continueButton.Tap = b => Loader.LoadLevel("main");

            var available = new List<int>();
            for (int i = 0; i < RegisterProvider.GetCountAvailableProvider(); i++)
                available.Add(RegisterProvider.GetIdAvailableProvider(i));
            foreach (var button in signInButtons)
            {
                // A button's Index is matched against the available provider ids, and unmatched
                // buttons are hidden.
                button.gameObject.SetActive(available.Contains(button.Index));
                button.Tap = b =>
                {
                    var provider = RegisterProvider.GetRegisterProvider(b.Index);
                    // Taps are ignored while that provider is still authenticating.
                    if (!provider.isProcessing)
                        provider.Authenticate(this, RegType.Login);
                };
            }

            if (error != null)
            {
                var code = error;
                // Cleared before ShowError so the message is not repeated on a later lobby start.
                error = null;
                ShowError(code);
            }
        }

        public static void ShowError(string code, Action onClose = null)
        {
            // The message key is "LobbyScreen." plus the code; onClose may be null.
            AlertPopup.Create(Localization.GetMessage("LobbyScreen." + code)).onClose = p =>
            {
                if (onClose != null)
                    onClose();
            };
        }
    }
}
