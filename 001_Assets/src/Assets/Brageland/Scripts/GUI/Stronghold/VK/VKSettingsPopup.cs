/*
 * Wires the buttons of a settings popup when it is configured. The register provider for the
 * player's cached register type is looked up once and used only if it is a VKRegisterProvider;
 * otherwise both group buttons do nothing. The profile button closes the popup and loads the
 * "lobby" level.
 */
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline {
    public class VKSettingsPopup : Popup {
        [SerializeField]
        private PPButtonBase _closeButton;
        [SerializeField]
        private PPButtonBase _profileButton;
        [SerializeField]
        private PPButtonBase _gameGroupButton;
        [SerializeField]
        private PPButtonBase _gamesGroupButton;

        protected override void OnConfigure() {
            var provider = RegisterProvider.GetRegisterProvider(
                Player.current.cache.registerType
                ) as VKRegisterProvider;
            _closeButton.Tap = CloseHandler;
            _profileButton.Tap = (b) => {
                Close();
                Loader.LoadLevel("lobby");
            };
            _gameGroupButton.Tap = (b) => {
                if (provider != null) {
                    provider.JoinGameGroup();
                }
            };
            _gamesGroupButton.Tap = (b) => {
                if (provider != null) {
                    provider.JoinPlatformGroup();
                }
            };
        }
    }
}
