/*
 * Social popup with three actions: close, join the game group through the provider for the
 * player's registration type, or open the registration-type chooser in register mode and close
 * itself.
 */
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
    public class SocialPopup : Popup
    {
        [SerializeField]
        private PPButtonBase _closeButton;
        [SerializeField]
        private PPButtonBase _groupButton;
        [SerializeField]
        private PPButtonBase _registerButton;
        [SerializeField]
        private SelectRegTypePopup _selectRegTypePopupPrototype;

        protected override void OnConfigure()
        {
            _closeButton.Tap = CloseHandler;
            _groupButton.Tap = b => RegisterProvider.GetRegisterProvider(player.cache.registerType).JoinGameGroup();
            _registerButton.Tap = b =>
            {
                SelectRegTypePopup popup = (SelectRegTypePopup)Spawn(_selectRegTypePopupPrototype);
                // Set right after Spawn, before the chooser's Start runs.
                popup.type = RegType.Register;
                Close();
            };
        }
    }
}
