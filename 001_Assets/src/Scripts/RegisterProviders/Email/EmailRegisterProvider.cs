/*
 * Email sign-up and sign-in for the register provider system. Register and Authenticate each mark
 * the provider busy, spawn a popup from Resources and return an operation that the popup callbacks
 * complete later; cancelling completes it without success. A successful registration stores the
 * entered name in the player cache, saves the cache and reports the registration to tracking.
 * Authentication runs the player login on the given MonoBehaviour. On failure it logs out and
 * shows a lobby error; on success it loads the main level.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class EmailRegisterProvider : RegisterProvider
    {
        public override string trackingCode
        {
            get { return "email"; }
        }

        public override RegisterProviderOperation Register(MonoBehaviour mono, RegType type)
        {
            var result = new RegisterProviderOperation();
            isProcessing = true;
            var popup = (RegisterEmailPopup)Popup.Spawn(Resources.Load<RegisterEmailPopup>("Popups/RegisterEmailPopup"));
            popup.onRegister = (p, r) =>
            {
                isProcessing = false;
                Player.current.cache.name = p.nameInput;
                // The cache file is written immediately, so the new name persists on disk.
                SaveManager.current.SaveCache(Player.current);
                PlatformExtrasManager.current.TrackRegister();
                result.IsSuccessful = true;
                result.IsCompleted = true;
            };
            popup.onCancel = p =>
            {
                isProcessing = false;
                result.IsCompleted = true;
            };
            return result;
        }

        public override RegisterProviderOperation Authenticate(MonoBehaviour mono, RegType type)
        {
            var result = new RegisterProviderOperation();
            isProcessing = true;
            var popup = (AuthenticateEmailPopup)Popup.Spawn(Resources.Load<AuthenticateEmailPopup>("Popups/AuthenticateEmailPopup"));
            // Login runs as a coroutine on mono, so the operation completes only when that
            // coroutine ends, and isProcessing stays set until the login returns.
            popup.onAuthenticate = (p, r) => mono.StartCoroutine(Login(result, r));
            popup.onCancel = p =>
            {
                isProcessing = false;
                result.IsCompleted = true;
            };
            return result;
        }

        private IEnumerator Login(RegisterProviderOperation result, RemoteRequestAuth r)
        {
            var login = Player.current.Login(r);
            // Steps the login enumerator by hand and forwards whatever it yields, so waits inside
            // it still take effect.
            while (login.MoveNext())
                yield return login.Current;
            isProcessing = false;

            if (login.Result != PlayerLoginResult.Success)
            {
                // A failed login is undone with RemoveMode.None, unlike the SaveDelete used when
                // the server rejects a token.
                var logout = Player.current.Logout(RemoveMode.None);
                while (logout.MoveNext())
                    yield return null;
                result.IsCompleted = true;
                // UpdateRequired gets its own message; every other failure shows cant_login.
                LobbyScreen.ShowError(login.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login");
                yield break;
            }

            result.IsSuccessful = true;
            result.IsCompleted = true;
            // The operation is marked complete before the level load starts.
            Loader.LoadLevel("main");
        }

        public override void ConfigureButton(PPButtonBase b, PPTextMesh register, PPTextMesh profile, PPSprite icon, Popup popup)
        {
            // Shows the profile label and the email icon in place of the register label, then lets
            // the base class wire the tap.
            register.opacity = 0f;
            profile.opacity = 1f;
            icon.gameObject.SetActive(true);
            icon.Play(GetIcon((int)RegisterProviderType.Email));
            base.ConfigureButton(b, register, profile, icon, popup);
        }

        protected override void WantToRegister()
        {
            // Overrides the base chooser. Because the email slot has no settings popup, a tap on
            // its button closes the popup and returns to the lobby level.
            Loader.LoadLevel("lobby");
        }
    }
}
