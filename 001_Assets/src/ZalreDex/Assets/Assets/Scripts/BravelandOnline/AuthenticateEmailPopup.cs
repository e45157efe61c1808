/*
 * Email sign-in popup. Sign-in checks that the trimmed email and the password are not empty, hides
 * the error, blocks the sign-in button and sends the credentials with the current session token.
 * OnAuthenticateCompleted unblocks the button; it passes a successful result to onAuthenticate and
 * closes, or maps the server error code to a message or to the invalid-credentials popup. The
 * reset button asks the server to send a password for the trimmed email. Errors appear in one text
 * field, shown or hidden through its opacity.
 */
using System;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using UnityEngine.UI;

namespace BravelandOnline
{
    public class AuthenticateEmailPopup : Popup
    {
        [SerializeField]
        private PPButtonBase _closeButton;
        [SerializeField]
        private PPSpriteButton _signInButton;
        [SerializeField]
        private PPButtonBase _resetButton;
        [SerializeField]
        private InputField _emailInput;
        [SerializeField]
        private InputField _passwordInput;
        [SerializeField]
        private PPTextMesh _errorText;

        /// <summary>
        /// Receives the popup and the result cast to RemoteRequestAuth, and is called before the
        /// popup closes.
        /// </summary>
        public Action<AuthenticateEmailPopup, RemoteRequestAuth> onAuthenticate { get; set; }

        /// <summary>
        /// Called only from the close button, not when sign-in succeeds.
        /// </summary>
        public Action<Popup> onCancel { get; set; }

        protected override void OnConfigure()
        {
            _closeButton.Tap = b =>
            {
                if (onCancel != null)
                {
                    onCancel(this);
                }
                Close();
            };
            _signInButton.Tap = b =>
            {
                string email = _emailInput.text.Trim();
                if (email.Length == 0)
                {
                    ShowError("RegisterEmailPopup.EnterEmail");
                }
                else if (string.IsNullOrEmpty(_passwordInput.text))
                {
                    // The password is checked and sent untrimmed, unlike the email.
                    ShowError("RegisterEmailPopup.EnterPassword");
                }
                else
                {
                    _errorText.opacity = 0f;
                    // Blocked so that a second tap cannot send another request while this one
                    // runs; OnAuthenticateCompleted re-enables it on every outcome.
                    _signInButton.ShouldReceiveInput = false;
                    Remote.current.AuthenticateEmail(email, _passwordInput.text, Remote.current.remoteSessionToken).OnCompleted(OnAuthenticateCompleted);
                }
            };
            _resetButton.Tap = b =>
            {
                string email = _emailInput.text.Trim();
                if (email.Length == 0)
                {
                    ShowError("RegisterEmailPopup.EnterEmail");
                    return;
                }
                Remote.current.ResetEmailPassword(email).OnCompleted(r =>
                {
                    if (r.status == RemoteRequestStatus.Success)
                    {
                        AlertPopup.Create(Localization.GetMessage("AuthenticateEmailPopup.PasswordSent"));
                    }
                    else
                    {
                        // An unknown email ("not_found") gets the same message as wrong sign-in
                        // data.
                        ShowError(r.error.code == "not_found" ? "AuthenticateEmailPopup.WrongData" : "RegisterEmailPopup.UnknownError");
                    }
                });
            };
        }

        private void OnAuthenticateCompleted(RemoteRequest r)
        {
            _signInButton.ShouldReceiveInput = true;
            if (r.status == RemoteRequestStatus.Success)
            {
                if (onAuthenticate != null)
                {
                    onAuthenticate(this, (RemoteRequestAuth)r);
                }
                Close();
            }
            else if (r.error.code == "invalid_credentials")
            {
                // This popup stays open under the invalid-credentials alert, so the user can try
                // again.
                Spawn(Resources.Load<InvalidCredentialsPopup>("Popups/InvalidCredentialsPopup"));
            }
            else if (r.error.code == "invalid_input")
            {
                ShowError("AuthenticateEmailPopup.WrongData");
            }
            else
            {
                ShowError("RegisterEmailPopup.UnknownError");
            }
        }

        private void ShowError(string message)
        {
            // Message keys are localized first, then wrapped at 48.
            _errorText.text = PPText.Wrap(Localization.GetMessage(message), 48);
            _errorText.opacity = 1f;
        }
    }
}
