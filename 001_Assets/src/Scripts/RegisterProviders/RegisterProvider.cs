/*
 * Base class and registry for sign-in providers. A static array, built on first use, is indexed by
 * the integer value of RegisterProviderType. It always holds the base provider and email, and
 * holds VK or FB only when the server config has the matching app id, leaving null otherwise.
 * Lookups fall back to the None slot for bad or empty ids, and each instance finds its own id by
 * its position in the array. Most base virtuals complete at once. Login and ContinueGame run a
 * token re-authentication coroutine that ends by logging the player in or setting a lobby error.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
    public class RegisterProvider
    {
        /// <summary>
        /// Null until Initialize runs and again after the application quits, so each static lookup
        /// calls Initialize first.
        /// </summary>
        private static RegisterProvider[] s_providers;

        /// <summary>
        /// Parallel to s_providers by index; slot 0 has no icon.
        /// </summary>
        private static readonly string[] s_icons = { null, "icon_email", "icon_vk", "icon_fb" };

        /// <summary>
        /// Only slot 2 opens a settings popup from ConfigureButton; the other slots fall through to
        /// WantToRegister.
        /// </summary>
        private static readonly string[] s_settingsPopups = { null, null, "Popups/VKSettingsPopup", null };

        public bool isInitialized { get; protected set; }

        public bool isProcessing { get; set; }

        public virtual string trackingCode
        {
            get { return "none"; }
        }

        public virtual bool hasFriends
        {
            get { return false; }
        }

        public static void Initialize()
        {
            // The array and the quitting handler are set up only once, until Quit clears them.
            if (s_providers != null)
                return;
            var server = GameConfig.server;
            s_providers = new RegisterProvider[]
            {
                new RegisterProvider(),
                new EmailRegisterProvider(),
                string.IsNullOrEmpty(server.vkAppId) ? null : new VKRegisterProvider(),
                string.IsNullOrEmpty(server.fbAppId) ? null : new FBRegisterProvider(),
            };
            // Quit clears the array and unsubscribes, so a later Initialize rebuilds the array and
            // subscribes again.
            Application.quitting += Quit;
            // DoAwake runs after the array is assigned, so a provider that reads its own id during
            // DoAwake finds itself.
            for (int i = 0; i < s_providers.Length; i++)
            {
                if (s_providers[i] != null)
                    s_providers[i].DoAwake();
            }
        }

        private static void Quit()
        {
            Application.quitting -= Quit;
            s_providers = null;
        }

        public static RegisterProvider GetRegisterProvider(int id)
        {
            Initialize();
            // Negative, too large or unconfigured ids all map to the None slot. For example, id 3
            // without an fbAppId returns that slot's provider.
            if (id < 0 || id >= s_providers.Length || s_providers[id] == null)
                id = (int)RegisterProviderType.None;
            return s_providers[id];
        }

        public static RegisterProvider GetRegisterProvider(RegisterProviderType type)
        {
            return GetRegisterProvider((int)type);
        }

        public static int GetCountAvailableProvider()
        {
            Initialize();
            int count = 0;
            // Starts at 1 to skip the base provider in slot 0 and counts only configured
            // providers.
            for (int i = 1; i < s_providers.Length; i++)
            {
                if (s_providers[i] != null)
                    count++;
            }
            return count;
        }

        public static int GetIdAvailableProvider(int index)
        {
            Initialize();
            for (int i = 1; i < s_providers.Length; i++)
            {
                // The index counts down across configured providers only, because the null check
                // short-circuits the decrement. For example, with VK missing, index 1 returns 3,
                // the FB slot.
                if (s_providers[i] != null && index-- == 0)
                    return i;
            }
            // An index past the configured count falls back to the None id.
            return (int)RegisterProviderType.None;
        }

        public static string GetText(int id)
        {
            // The enum cast builds the key from the member name, for example
            // RegisterProvider.Email.
            return Localization.GetMessage("RegisterProvider." + (RegisterProviderType)id);
        }

        public static string GetIcon(int id)
        {
            // Reads s_icons without calling Initialize and returns null for out-of-range ids.
            return id >= 0 && id < s_icons.Length ? s_icons[id] : null;
        }

        private int id
        {
            // A linear search by reference, which gives -1 for an instance that is not in the
            // current array.
            get { return System.Array.IndexOf(s_providers, this); }
        }

        public virtual void DoAwake()
        {
            isInitialized = true;
        }

        public virtual RegisterProviderOperation Login(MonoBehaviour host, string oldSession)
        {
            var result = new RegisterProviderOperation();
            host.StartCoroutine(LoginWithToken(result, oldSession));
            return result;
        }

        private IEnumerator LoginWithToken(RegisterProviderOperation result, string oldSession)
        {
            var player = Player.current;
            // Without a stored remote token there is nothing to re-authenticate, so the operation
            // completes without success and no request is sent.
            if (string.IsNullOrEmpty(player.cache.remoteToken))
            {
                result.IsCompleted = true;
                yield break;
            }

            isProcessing = true;
            // The using block disposes the request when the coroutine ends, including on the early
            // yield break paths.
            using (var r = Remote.current.Authenticate(oldSession))
            {
                // Polls once per frame until the request leaves the Working state.
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;
                isProcessing = false;

                if (r.error != null)
                {
                    // Rejected credentials or token trigger a logout with SaveDelete and report
                    // wipe_server; other errors keep the save.
                    if (r.error.code == "invalid_credentials" || r.error.code == "invalid_token")
                    {
                        var wait = player.Logout(RemoveMode.SaveDelete);
                        while (wait.MoveNext())
                            yield return wait.Current;
                        LobbyScreen.error = "wipe_server";
                    }
                    else
                    {
                        // prev_session is passed through as is; any other code becomes cant_login.
                        LobbyScreen.error = r.error.code == "prev_session" ? "prev_session" : "cant_login";
                    }
                    result.IsCompleted = true;
                    yield break;
                }

                var login = player.Login(r);
                while (login.MoveNext())
                    yield return login.Current;

                // A failed login after a successful authentication logs out without deleting the
                // save.
                if (login.Result != PlayerLoginResult.Success)
                {
                    var logout = player.Logout(RemoveMode.None);
                    while (logout.MoveNext())
                        yield return null;
                    LobbyScreen.error = login.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login";
                    result.IsCompleted = true;
                    yield break;
                }
            }
            // Reached only when both authentication and login succeeded.
            result.IsSuccessful = true;
            result.IsCompleted = true;
        }

        public virtual RegisterProviderOperation NewGame(MonoBehaviour mono)
        {
            // In the base class, NewGame and BeforeContinueGame succeed at once, while
            // Authenticate and Register complete without success.
            return new RegisterProviderOperation { IsCompleted = true, IsSuccessful = true };
        }

        public virtual RegisterProviderOperation Authenticate(MonoBehaviour mono, RegType type)
        {
            return new RegisterProviderOperation { IsCompleted = true };
        }

        public virtual RegisterProviderOperation Register(MonoBehaviour mono, RegType type)
        {
            return new RegisterProviderOperation { IsCompleted = true };
        }

        public virtual void Disconnect(bool notify)
        {
        }

        public virtual RegisterProviderOperation BeforeContinueGame(MonoBehaviour mono)
        {
            return new RegisterProviderOperation { IsCompleted = true, IsSuccessful = true };
        }

        public virtual RegisterProviderOperation ContinueGame(MonoBehaviour mono)
        {
            // Continuing re-authenticates with the current remote session token passed as
            // oldSession.
            return Login(mono, Remote.current.remoteSessionToken);
        }

        public virtual void ConfigureButton(PPButtonBase b, PPTextMesh register, PPTextMesh profile, PPSprite icon, Popup popup)
        {
            b.Tap = button =>
            {
                // The id is looked up at tap time. Ids up to None, including -1 for an instance
                // not in the array, go straight to WantToRegister without closing the popup.
                if (id <= (int)RegisterProviderType.None)
                {
                    WantToRegister();
                }
                else if (s_settingsPopups[id] != null)
                {
                    // Closes the calling popup before spawning the provider's settings popup from
                    // Resources.
                    popup.Close();
                    Popup.Spawn(Resources.Load<Popup>(s_settingsPopups[id]));
                }
                else
                {
                    popup.Close();
                    WantToRegister();
                }
            };
        }

        protected virtual void WantToRegister()
        {
            var chooser = (SelectRegTypePopup)Popup.Spawn(Resources.Load<SelectRegTypePopup>("Popups/SelectRegTypePopup"));
            chooser.type = RegType.Register;
            // The result callback registers through whichever provider the chooser returns, hosted
            // on the player's host behaviour.
            chooser.onResult = p => p.provider.Register(Player.current.hostBehaviour, RegType.Register);
        }

        public virtual RegisterProviderOperation GetAppUsersFriends(List<MyFriends> friends, MonoBehaviour host)
        {
            return new RegisterProviderOperation { IsCompleted = true, IsSuccessful = true };
        }

        public virtual RegisterProviderOperationFriends GetInvitees()
        {
            // Returns an empty invitee list that is already complete.
            return new RegisterProviderOperationFriends { IsCompleted = true, data = new FriendData[0] };
        }

        public virtual RegisterProviderOperationPhoto GetPhotoUser()
        {
            return new RegisterProviderOperationPhoto { IsCompleted = true };
        }

        public virtual void InviteFriends(CityMan man)
        {
        }

        public virtual RegisterProviderOperation JoinPlatformGroup()
        {
            // The base provider returns null here rather than a completed operation.
            return null;
        }

        public virtual RegisterProviderOperation JoinGameGroup()
        {
            return null;
        }

        protected static void ProcessError(RemoteRequestAuth r)
        {
            // Expects r.error to be set. An invalid version asks for an update, prev_session and
            // not-authenticated pass through unchanged, and every other code shows cant_login.
            var code = r.error.code;
            if (code == Remote.ErrorInvalidVersion)
                LobbyScreen.ShowError("update_required");
            else if (code == "prev_session" || code == Remote.ErrorNotAuthenticated)
                LobbyScreen.ShowError(code);
            else
                LobbyScreen.ShowError("cant_login");
        }
    }
}
