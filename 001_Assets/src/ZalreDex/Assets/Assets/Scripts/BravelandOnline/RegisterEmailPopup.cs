/*
 * Runs an email-registration form with name, email, password and confirmation fields. On the
 * register tap the fields are checked locally in a fixed order, and the first failure shows one
 * localized error. When every check passes, the error is hidden and the register button is locked.
 * Then either the CheckMail coroutine polls a CheckEmail request, or a RegisterEmail request
 * reports to OnRegisterEmailCompleted, depending on checkMode. Success reaches the owner through
 * onRegister, failures go back through ShowError, and each failure path unlocks the button.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;
using UnityEngine.UI;

namespace BravelandOnline
{
    public class RegisterEmailPopup : Popup
    {
        [SerializeField]
        private PPButtonBase _closeButton;
        [SerializeField]
        private PPSpriteButton _registerButton;
        [SerializeField]
        private InputField _nameInput;
        [SerializeField]
        private InputField _emailInput;
        [SerializeField]
        private InputField _passwordInput;
        [SerializeField]
        private InputField _passwordConfirmationInput;
        [SerializeField]
        private PPTextMesh _errorText;

        /// <summary>
        /// Returns null when the field is unassigned or its text is empty, so callers test for null
        /// rather than for an empty string; whitespace-only text is returned unchanged. emailInput
        /// and passwordInput follow the same rule.
        /// </summary>
        public string nameInput
        {
            get
            {
                if (this._nameInput == null || string.IsNullOrEmpty(this._nameInput.text))
                    return null;
                return this._nameInput.text;
            }
        }

        public string emailInput
        {
            get
            {
                if (this._emailInput == null || string.IsNullOrEmpty(this._emailInput.text))
                    return null;
                return this._emailInput.text;
            }
        }

        public string passwordInput
        {
            get
            {
                if (this._passwordInput == null || string.IsNullOrEmpty(this._passwordInput.text))
                    return null;
                return this._passwordInput.text;
            }
        }

        /// <summary>
        /// Read at the moment of a valid register tap; true sends the form to CheckMail instead of
        /// the RegisterEmail request.
        /// </summary>
        public bool checkMode { get; set; }

        /// <summary>
        /// Called with the popup and the finished request on success from either path; in check
        /// mode the request sits inside a using block and is disposed right after this call
        /// returns, so handlers should read it before returning.
        /// </summary>
        public Action<RegisterEmailPopup, RemoteRequest> onRegister { get; set; }

        public Action<Popup> onCancel { get; set; }

        protected override void OnConfigure()
        {
            // The cancel callback runs before Close, so the owner sees the popup while it is still
            // open.
            this._closeButton.Tap = b =>
            {
                if (this.onCancel != null)
                    this.onCancel((Popup)this);
                this.Close();
            };
            // Each check returns on failure, so only the first problem is reported: name, then
            // email, then password, then confirmation.
            this._registerButton.Tap = b =>
            {
                string str = null;
                str = this._nameInput.text;
                if (PPText.IsNullOrWhiteSpace(str))
                {
                    this.ShowError("name_required", (JObject)null);
                }
                else
                {
                    // Length and characters are judged on the trimmed copy, so "  ab " counts as
                    // length 2; with a minimum of 3 it is rejected as invalid_name.
                    string input1 = str.Trim();
                    // The pattern allows only spaces and word characters, so "ab-c" fails while
                    // "ab c" passes.
                    if ((long)input1.Length < (long)GameConfig.minNameLength || !Regex.IsMatch(input1, "^[ \\w]*$"))
                    {
                        // An empty JObject is passed rather than null because ShowError calls
                        // extra.Int for this code, with GameConfig.minNameLength as its second
                        // argument.
                        this.ShowError("invalid_name", new JObject());
                    }
                    else
                    {
                        string input2 = this._emailInput.text;
                        if (PPText.IsNullOrWhiteSpace(input2))
                        {
                            this.ShowError("email_required", (JObject)null);
                        }
                        else
                        {
                            // The email is trimmed before the case-insensitive pattern match, so
                            // surrounding spaces do not cause a rejection.
                            string input3 = input2.Trim();
                            if (!Regex.IsMatch(input3, "^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase))
                            {
                                this.ShowError("invalid_email", (JObject)null);
                            }
                            else
                            {
                                string input4 = this._passwordInput.text;
                                // The password is not trimmed and only an empty field counts as
                                // missing, so leading or trailing spaces are part of it.
                                if (string.IsNullOrEmpty(input4))
                                {
                                    this.ShowError("password_required", (JObject)null);
                                }
                                else
                                {
                                    // Characters must fall in the range \x20 to \x7E, printable
                                    // ASCII including space, so "pass word" passes the character
                                    // test but any non-ASCII letter fails it.
                                    if ((long)input4.Length < (long)GameConfig.minPasswordLength || !Regex.IsMatch(input4, "^[\\x20-\\x7E]*$"))
                                    {
                                        this.ShowError("invalid_password", new JObject());
                                    }
                                    else
                                    {
                                        // The confirmation field's raw text must match exactly,
                                        // with no trimming or case folding.
                                        if (input4 != this._passwordConfirmationInput.text)
                                        {
                                            this.ShowError("password_mismatch", (JObject)null);
                                        }
                                        else
                                        {
                                            // Locking the button blocks a second submission while
                                            // a request is in flight; CheckMail on error or
                                            // OnRegisterEmailCompleted unlocks it.
                                            this._errorText.opacity = 0.0f;
                                            this._registerButton.keepPressed = true;
                                            this._registerButton.ShouldReceiveInput = false;
                                            if (this.checkMode)
                                                this.StartCoroutine(this.CheckMail());
                                            else
                                                GlobalSingleton<Remote>.current.RegisterEmail(this._nameInput.text, this._emailInput.text, this._passwordInput.text).OnCompleted(new Action<RemoteRequest>(this.OnRegisterEmailCompleted));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };
        }

        private IEnumerator CheckMail()
        {
            using (RemoteRequestUnsecure r = GlobalSingleton<Remote>.current.CheckEmail(this._emailInput.text, this._nameInput.text, this._passwordInput.text))
            {
                // Polls once per frame until the request leaves the Working status.
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;
                if (r.error != null)
                {
                    this.ShowError(r.error.code, r.error.extra);
                    this._registerButton.keepPressed = false;
                    this._registerButton.ShouldReceiveInput = true;
                    yield break;
                }
                // On success the button stays locked and the popup stays open; the onRegister
                // handler decides what happens next.
                if (this.onRegister != null)
                    this.onRegister(this, (RemoteRequest)r);
            }
        }

        public void OnTextChanged()
        {
            this._errorText.opacity = 0.0f;
        }

        private void OnRegisterEmailCompleted(RemoteRequest r)
        {
            // Success needs both a Success status and a true "success" flag in the result; the
            // owner is notified and the popup closed only after the confirmation alert is
            // dismissed.
            if (r.status == RemoteRequestStatus.Success && r.result.Bool("success"))
            {
                AlertPopup.Create(Localization.GetMessage("RegisterEmailPopup.RecoverConfirmationCode")).onClose = p =>
                {
                    if (this.onRegister != null)
                        this.onRegister(this, r);
                    this.Close();
                };
            }
            else if (r.error != null)
            {
                // A not_authenticated error shows a separate alert and closes the popup without
                // calling onRegister.
                if (r.error.code == "not_authenticated")
                    AlertPopup.Create(Localization.GetMessage("RegisterEmailPopup.NewGame")).onClose = p => this.Close();
                else
                    this.ShowError(r.error.code, r.error.extra);
            }
            else
                this.ShowError("unknown", (JObject)null);
            // Runs in every branch, including success, so the button is live again while the
            // confirmation alert is showing.
            this._registerButton.keepPressed = false;
            this._registerButton.ShouldReceiveInput = true;
        }

        /// <summary>
        /// Maps local and server error codes to localized messages, and any unrecognised code falls
        /// back to the unknown-error text. Only invalid_password and invalid_name read extra, to
        /// fill the minimum length into their format string.
        /// </summary>
        private void ShowError(string errorCode, JObject extra)
        {
            string str;
            if (errorCode == "invalid_input")
                str = Localization.GetMessage("AuthenticateEmailPopup.WrongData");
            else if (errorCode == "invalid_password")
                str = string.Format(Localization.GetMessage("RegisterEmailPopup.PasswordValidation"), (object)extra.Int("minPasswordLength", GameConfig.minPasswordLength));
            else if (errorCode == "already_registered")
                str = Localization.GetMessage("RegisterEmailPopup.UserAlreadyReg");
            else if (errorCode == "email_in_use")
                str = Localization.GetMessage("RegisterEmailPopup.EmailOccupied");
            else if (errorCode == "name_already_set")
                str = Localization.GetMessage("RegisterEmailPopup.NotChangeName");
            else if (errorCode == "name_required")
                str = Localization.GetMessage("RegisterEmailPopup.EnterName");
            else if (errorCode == "invalid_name")
                str = string.Format(Localization.GetMessage("RegisterEmailPopup.NameValidation"), (object)extra.Int("minNameLength", GameConfig.minNameLength));
            else if (errorCode == "name_occupied")
                str = Localization.GetMessage("RegisterEmailPopup.NameNotAvailable");
            else if (errorCode == "email_required")
                str = Localization.GetMessage("RegisterEmailPopup.EnterEmail");
            else if (errorCode == "invalid_email")
                str = Localization.GetMessage("RegisterEmailPopup.EnterCorrectEmail");
            else if (errorCode == "password_required")
                str = Localization.GetMessage("RegisterEmailPopup.EnterPassword");
            else if (errorCode == "password_mismatch")
                str = Localization.GetMessage("RegisterEmailPopup.PasswordsNotMatch");
            else
                str = Localization.GetMessage("RegisterEmailPopup.UnknownError");
            // The message is wrapped at 48 characters and made visible; OnTextChanged and a valid
            // submit hide it again by setting opacity to 0.
            this._errorText.text = PPText.Wrap(str, 48);
            this._errorText.opacity = 1f;
        }
    }
}
