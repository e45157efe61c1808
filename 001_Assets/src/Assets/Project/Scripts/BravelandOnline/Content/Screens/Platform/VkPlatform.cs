/*
 * Links the game's account system to VK: the provider starts the VK session, asks VK for
 * authorization, and passes the resulting access token to the game server to register,
 * authenticate or continue a player. Each public entry point builds a nested operation object,
 * either subscribes it to VKManager's token and denial events or starts it as a coroutine on a
 * MonoBehaviour the caller supplies, and returns it right away. Callers then poll IsCompleted and
 * IsSuccessful. The provider's isProcessing flag is raised while a server call from an auth or
 * registration flow is pending. Other operations query VK for friends, the user's photo and group
 * joins, and merge VK data with server data where needed.
 */
using UnityEngine;
using System.Collections;
using System;
using LitJson;
using RalteNex;
using RalteNex.VK;
using System.Collections.Generic;
using BravelandOnline.Core;

namespace BravelandOnline
{
    /// <summary>
    /// Register provider backed by VK. Nearly every VK call goes through the shared
    /// GlobalSingleton&lt;VKManager&gt; instance, so all operations below see the same session and
    /// token.
    /// </summary>
    public class VKRegisterProvider : RegisterProvider
    {
        /// <summary>
        /// Access token that StartNewGame saves and NewGame later reads. It stays null until
        /// StartNewGame has run at least once.
        /// </summary>
        string _vkToken;

        public VKRegisterProvider()
        {
        }

        public override string trackingCode
        {
            get { return "vk"; }
        }

        /// <summary>
        /// Initializes VKManager with the app id from the server config, then asks it to restore an
        /// earlier session. isInitialized is set here without waiting for the wake-up result, and
        /// OnWakeUpSessionCompleted sets it again whatever state it receives.
        /// </summary>
        public override void DoAwake()
        {
            GlobalSingleton<VKManager>.current.Initialize(GameConfig.server.vkAppId, "5.53");
            GlobalSingleton<VKManager>.current.WakeUpSession();
            GlobalSingleton<VKManager>.current.receivedSessionWakeUp.AddListener(OnWakeUpSessionCompleted);
            isInitialized = true;
        }

        void OnWakeUpSessionCompleted(VKAuthorizationState result)
        {
            isInitialized = true;
        }

        /// <summary>
        /// Starts VK authorization with revoke set and the offline, friends and groups scopes. The
        /// outcome arrives only through VKManager's receivedNewToken or userDeniedAccess events, so
        /// callers subscribe to those before calling this.
        /// </summary>
        public void Connect()
        {
            Connect(true);
        }

        void Connect(bool revoke)
        {
            GlobalSingleton<VKManager>.current.Authorize(revoke, "offline", "friends", "groups");
        }

        /// <summary>
        /// Drops the VK authorization through VKManager.
        /// </summary>
        public override void Disconnect(bool notify)
        {
            notify &= GlobalSingleton<VKManager>.current.isLoggedIn;
            GlobalSingleton<VKManager>.current.Deauthorize();
        }

        /// <summary>
        /// Returns true while VK reports a login; otherwise it disconnects without notifying and
        /// returns false.
        /// </summary>
        private bool Check()
        {
            if (!GlobalSingleton<VKManager>.current.isLoggedIn)
            {
                Disconnect(false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a VK apps.sendRequest invite to the user with the given id. The reply is handled
        /// in OnInviteeCompleted.
        /// </summary>
        public void InviteFriend(string id, string name)
        {
            GlobalSingleton<VKManager>.current.Request(OnInviteeCompleted, "apps.sendRequest", "user_id", id, "type", "invite", "name", "invite");
        }

        void OnInviteResult(VKErrorCode error)
        {
        }

        /// <summary>
        /// Shows a dedicated alert when VK says the target is not a friend. It shows a generic
        /// alert for any other error except NoError and code -102, then passes the result to
        /// CheckResult for logging.
        /// </summary>
        void OnInviteeCompleted(VKRequestResult result)
        {
            var res = result.ErrorCode;
            if (res == VKErrorCode.UserIsNotFriend)
            {
                AlertPopup.Create(Localization.GetMessage("VKRegisterProvider.CantInviteFriends"));
            }
            else if (res != VKErrorCode.NoError && (int)res != -102)
                AlertPopup.Create(Localization.GetMessage("VKRegisterProvider.Error"));

            if (!CheckResult(ref result))
            {
                return;
            }
        }

        /// <summary>
        /// Returns true only for NoError. Every other code is logged as a warning with its numeric
        /// value, enum name and message, and the method then returns false whichever branch it
        /// takes.
        /// </summary>
        public bool CheckResult(ref VKRequestResult result)
        {
            if (result.ErrorCode == VKErrorCode.NoError)
                return true;

            Debug.LogWarningFormat("VK [{0}, {1}]: {2}", (int)result.ErrorCode, result.ErrorCode, result.Error);

            // Error 5 - Auth
            if (result.ErrorCode == VKErrorCode.AuthFailed)
            {
                return false;
            }

            if (result.ErrorCode == VKErrorCode.UserIsNotFriend)
            {
                return false;
            }

            return false;
        }
        
        /// <summary>
        /// Saves the token for NewGame, sets NewGameScreen.s_idProvider to 2 (the same value
        /// ConfigureButton passes to GetIcon) and loads the license_game level. AuthOperation calls
        /// this when the server answers invalid_credentials.
        /// </summary>
        public void StartNewGame(string token)
        {
            _vkToken = token;
            NewGameScreen.s_idProvider = 2;
            Loader.LoadLevel("license_game");
        }

        /// <summary>
        /// Runs LoginOperation on host and returns it before the coroutine has made progress, so
        /// the caller must poll its flags.
        /// </summary>
        public override RegisterProviderOperation Login(MonoBehaviour host, string oldSession)
        {
            LoginOperation operation = new LoginOperation(this);
            host.StartCoroutine(operation.Login(oldSession));
            return operation;
        }

        public override bool hasFriends
        {
            get { return true; }
        }

        /// <summary>
        /// Registers on the server with the token StartNewGame saved; the coroutine runs on mono.
        /// </summary>
        public override RegisterProviderOperation NewGame(MonoBehaviour mono)
        {
            var operation = new NewGameOperation(_vkToken);
            mono.StartCoroutine(operation.NewGame());
            return operation;
        }

        /// <summary>
        /// Listeners are attached before Connect so that the token produced by this authorization
        /// reaches the operation. When either event fires, the operation removes all listeners from
        /// both events.
        /// </summary>
        public override RegisterProviderOperation Register(MonoBehaviour mono, RegType type)
        {
            var operation = new RegOperation(this) { host = mono };
			GlobalSingleton<VKManager>.current.receivedNewToken.AddListener(operation.OnLoginCompleted);
			GlobalSingleton<VKManager>.current.userDeniedAccess.AddListener(operation.OnUserDeniedAccess);
			Connect();
            return operation;
        }

        /// <summary>
        /// Same wiring as Register, except that a new token leads to server authentication rather
        /// than registration.
        /// </summary>
        public override RegisterProviderOperation Authenticate(MonoBehaviour mono, RegType type)
        {
			var operation = new AuthOperation(this) { host = mono };
			GlobalSingleton<VKManager>.current.receivedNewToken.AddListener(operation.OnAuthCompleted);
			GlobalSingleton<VKManager>.current.userDeniedAccess.AddListener(operation.OnUserDeniedAccess);
			Connect();
            return operation;
        }

        /// <summary>
        /// Returns a ContinueOperation that is already completed and unsuccessful. ContinueGame
        /// reuses it and resets both flags before starting work.
        /// </summary>
        public override RegisterProviderOperation BeforeContinueGame(MonoBehaviour mono)
        {
            return new ContinueOperation(this) { IsSuccessful = false, IsCompleted = true };
        }

        /// <summary>
        /// Logs in straight away when VKManager already holds a usable token. Otherwise it first
        /// waits for a new authorization and only then logs in.
        /// </summary>
        public override RegisterProviderOperation ContinueGame(MonoBehaviour mono)
        {
            VKToken token = VKToken.Empty;
            var operation = (ContinueOperation)BeforeContinueGame(mono);
            operation.IsSuccessful = false;
            operation.IsCompleted = false;
            // A missing token and a token with an empty access string both count as having no
            // token.
            if (GlobalSingleton<VKManager>.current.GetCurrentToken(ref token) == false || string.IsNullOrEmpty(token.AccessToken))
            {
				// Here the event listeners only raise a flag. WaitForLoginToContinue polls that
				// flag each frame and then checks isLoggedIn before logging in.
				GlobalSingleton<VKManager>.current.receivedNewToken.AddListener(operation.OnAuthCompleted);
				GlobalSingleton<VKManager>.current.userDeniedAccess.AddListener(operation.OnUserDeniedAccess);
                mono.StartCoroutine(operation.WaitForLoginToContinue(mono));
                Connect();
            }
            else
            {
                mono.StartCoroutine(operation.ContinueGameAsVK());
            }
            return operation;
        }
        
        protected override void WantToRegister()
        {
            Loader.LoadLevel("lobby");
        }

        /// <summary>
        /// Shows the profile label in place of the register label and plays icon 2 before the base
        /// class configures the button.
        /// </summary>
        public override void ConfigureButton(PPButtonBase b, PPTextMesh register, PPTextMesh profile, PPSprite icon, Popup popup)
        {
            register.opacity = 0f;
            profile.opacity = 1f;
            icon.gameObject.SetActive(true);
            icon.Play(GetIcon(2));
            base.ConfigureButton(b, register, profile, icon, popup);
        }

        /// <summary>
        /// Loads the VkInvitePopup prefab from Resources and spawns it; the man argument is not
        /// used here.
        /// </summary>
        public override void InviteFriends(CityMan man)
        {
			Popup itemObj = Resources.Load<Popup>("Prefabs/VkInvitePopup");
			Popup.Spawn(itemObj);
        }

        /// <summary>
        /// FriendsOperation finishes inside GetFriends, so the operation returned here is already
        /// complete.
        /// </summary>
        public override RegisterProviderOperationFriends GetInvitees()
        {
            FriendsOperation operation = new FriendsOperation();
            operation.GetFriends();
            return operation;
        }

        /// <summary>
        /// Pages through VK friends with apps.getFriendsList, using index as the offset and count
        /// as the page size.
        /// </summary>
        public RegisterProviderOperationFriends GetFriendsFromIndex(int index, int count)
        {
            FriendsFromIndexOperation operation = new FriendsFromIndexOperation();
            operation.GetFriends(index, count);
            return operation;
        }

        /// <summary>
        /// The operation appends to the caller's friends list in place and runs its server request
        /// as a coroutine on host.
        /// </summary>
        public override RegisterProviderOperation GetAppUsersFriends(List<MyFriends> friends, MonoBehaviour host)
        {
            var operation = new AppUsersFriendsOperation(friends, host);
            operation.RequestToServerVk();
            return operation;
        }

        public override RegisterProviderOperationPhoto GetPhotoUser()
        {
            PhotoOperation operation = new PhotoOperation();
            operation.Request();
            return operation;
        }

        /// <summary>
        /// Both group-join operations check the VK login before sending any request.
        /// </summary>
        public override RegisterProviderOperation JoinPlatformGroup()
        {
            var operation = new JoinPlatformGroupOperation(this);
            operation.Request();
            return operation;
        }

        public override RegisterProviderOperation JoinGameGroup()
        {
            var operation = new JoinGameGroupOperation(this);
            operation.Request();
            return operation;
        }

        /// <summary>
        /// Server registration driven by a coroutine, using a VK token captured when the operation
        /// is built.
        /// </summary>
        class NewGameOperation : RegisterProviderOperation
        {
            private string _vkToken;

            public NewGameOperation(string vkToken)
            {
                _vkToken = vkToken;
                IsCompleted = false;
                IsSuccessful = false;
            }

            public IEnumerator NewGame()
            {
                // Polls the request once per frame until it leaves Working. The using block
                // disposes the request when the coroutine ends.
                using (RemoteRequestSecure r = Remote.current.RegisterVK(_vkToken))
                {
                    while (r.status == RemoteRequestStatus.Working)
                        yield return null;

                    if (r.status != RemoteRequestStatus.Success)
                    {
                        // The coroutine waits until the alert object is destroyed, which is
                        // Unity's null check on a UnityEngine.Object. IsCompleted therefore turns
                        // true only after the player dismisses the popup.
                        var pop = AlertPopup.Create(Localization.GetMessage("VKRegisterProvider.CantConnectAccount"));
                        {
                            while (pop)
                                yield return null;
                        }
                        IsCompleted = true;
                        IsSuccessful = false;
                    }
                    else
                    {
                        IsCompleted = true;
                        IsSuccessful = true;
                        // Success is reported to tracking only after both flags are set.
                        PlatformExtrasManager.current.TrackRegister();
                    }
                }
            }
        }

        /// <summary>
        /// Authentication flow. A VK token event triggers server AuthenticateVK, which leads either
        /// to a player login or, when the server rejects the credentials, to a hand-off to
        /// StartNewGame.
        /// </summary>
        class AuthOperation : RegisterProviderOperation
        {
            public MonoBehaviour host;
            private RegisterProvider _provider;

            public AuthOperation(RegisterProvider provider)
            {
                _provider = provider;
                IsCompleted = false;
                IsSuccessful = false;
            }

            /// <summary>
            /// The token argument is ignored and the current token is read from VKManager instead.
            /// RemoveAllListeners clears every subscriber of both events, not just this
            /// operation's.
            /// </summary>
            public void OnAuthCompleted(VKToken t)
            {
                GlobalSingleton<VKManager>.current.receivedNewToken.RemoveAllListeners();
                GlobalSingleton<VKManager>.current.userDeniedAccess.RemoveAllListeners();
                VKToken token = VKToken.Empty;
                if (GlobalSingleton<VKManager>.current.GetCurrentToken(ref token))
                {
                    // isProcessing stays true until OnAuthVKCompleted clears it when the server
                    // answers.
                    _provider.isProcessing = true;
                    Remote.current.AuthenticateVK(token.AccessToken).OnCompleted(OnAuthVKCompleted);
                }
            }

            public void OnUserDeniedAccess(VKError er)
            {
                GlobalSingleton<VKManager>.current.receivedNewToken.RemoveAllListeners();
                GlobalSingleton<VKManager>.current.userDeniedAccess.RemoveAllListeners();
                _provider.isProcessing = false;
                IsSuccessful = false;
                IsCompleted = true;
            }

            /// <summary>
            /// Three cases. Success runs the Login coroutine on host. invalid_credentials with a
            /// current token completes successfully and moves to license_game through StartNewGame.
            /// Anything else shows vk_unknown and fails.
            /// </summary>
            private void OnAuthVKCompleted(RemoteRequest rr)
            {
                RemoteRequestAuth r = (RemoteRequestAuth)rr;
                _provider.isProcessing = false;

                VKToken t = VKToken.Empty;

                if (r.status == RemoteRequestStatus.Success)
                {
                    host.StartCoroutine(Login(r));
                }
                else
                {
                    if(r.error.code == "invalid_credentials" && GlobalSingleton<VKManager>.current.GetCurrentToken(ref t))
                    {
                        // The flags are set before StartNewGame loads the next level, so pollers
                        // see a finished, successful operation.
                        IsSuccessful = true;
                        IsCompleted = true;
                        ((VKRegisterProvider)_provider).StartNewGame(t.AccessToken);
                        return;
                    }

                    LobbyScreen.ShowError("vk_unknown");

                    IsSuccessful = false;
                    IsCompleted = true;
                }
            }

            /// <summary>
            /// Steps through Player.current.Login and forwards each yielded value to Unity. On any
            /// result other than Success it first finishes logging out, then fails and shows
            /// update_required or cant_login. On success it loads main.
            /// </summary>
            private IEnumerator Login(RemoteRequestAuth r)
            {
                IPlayerLoginOperation e = Player.current.Login(r);
                while (e.MoveNext())
                {
                    yield return e.Current;
                }
                if (e.Result != PlayerLoginResult.Success)
                {
                    IEnumerator en = Player.current.Logout(RemoveMode.None);
                    while (en.MoveNext()) yield return null;
                    IsCompleted = true;
                    IsSuccessful = false;
                    LobbyScreen.ShowError(e.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login");
                    yield break;
                }
                IsSuccessful = true;
                IsCompleted = true;
                Loader.LoadLevel("main");
            }
        }

        /// <summary>
        /// Registration flow. A new VK token triggers server RegisterVK. If that VK account is
        /// already linked, the player is asked whether to switch to the existing account.
        /// </summary>
        class RegOperation : RegisterProviderOperation
        {
            public MonoBehaviour host;
            private RegisterProvider _provider;

            public RegOperation(RegisterProvider provider)
            {
                _provider = provider;
                IsCompleted = false;
                IsSuccessful = false;
            }

            public void OnLoginCompleted(VKToken t)
            {
                GlobalSingleton<VKManager>.current.receivedNewToken.RemoveAllListeners();
                GlobalSingleton<VKManager>.current.userDeniedAccess.RemoveAllListeners();
                VKToken token = VKToken.Empty;
                if (GlobalSingleton<VKManager>.current.GetCurrentToken(ref token))
                {
                    // isProcessing stays raised until OnRegisterVKCompleted or OnUserDeniedAccess
                    // lowers it.
                    _provider.isProcessing = true;
                    Remote.current.RegisterVK(token.AccessToken).OnCompleted(OnRegisterVKCompleted);
                }
            }

            public void OnUserDeniedAccess(VKError er)
            {
				GlobalSingleton<VKManager>.current.receivedNewToken.RemoveAllListeners();
				GlobalSingleton<VKManager>.current.userDeniedAccess.RemoveAllListeners();
                IsSuccessful = false;
                IsCompleted = true;
                _provider.isProcessing = false;
            }

            /// <summary>
            /// isProcessing is cleared first, whatever the outcome. After that, success, vk_in_use,
            /// invalid_token and any other error each lead to a different ending.
            /// </summary>
            private void OnRegisterVKCompleted(RemoteRequest r)
            {
                _provider.isProcessing = false;
                if (r.status == RemoteRequestStatus.Success)
                {
                    IsCompleted = true;
                    IsSuccessful = true;
                    PlatformExtrasManager.current.TrackRegister();
                    Loader.LoadLevel("main");
                }
                else if (r.error.code == "vk_in_use")
                {
                    // The prompt text is formatted with Player.current.level. Yes switches to the
                    // already linked account through ChangeUser, which sets the flags later. No
                    // fails the operation, closes the prompt and disconnects VK with notify set.
                    var pop = PromptPopup.Create(string.Format(Localization.GetMessage("VKRegisterProvider.ExistanceProgress"), Player.current.level), 1f, 1f);
                    pop.onResult = (p) =>
                    {
                        if (p.result == PromptPopupResult.Yes)
                        {
                            host.StartCoroutine(ChangeUser());
                        }
                        else
                        {
                            IsSuccessful = false;
                            IsCompleted = true;
                            p.Close();
                            _provider.Disconnect(true);
                        }
                    };
                }
                else if (r.error.code == "invalid_token")
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    LobbyScreen.ShowError("vk_unknown");
                }
                else
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                }
            }

            /// <summary>
            /// Authenticates with the current VK token and logs in through Player.current. Failure
            /// handling matches AuthOperation.Login: log out, fail, then show update_required or
            /// cant_login. Success loads main.
            /// </summary>
            IEnumerator ChangeUser()
            {
                var t = VKToken.Empty;
                GlobalSingleton<VKManager>.current.GetCurrentToken(ref t);
                {
                    using (RemoteRequestAuth auth = Remote.current.AuthenticateVK(t.AccessToken))
                    {
                        IPlayerLoginOperation e = Player.current.Login(auth);
                        while (e.MoveNext())
                        {
                            yield return e.Current;
                        }
                        if (e.Result != PlayerLoginResult.Success)
                        {
                            IEnumerator en = Player.current.Logout(RemoveMode.None);
                            while (en.MoveNext()) yield return null;
                            IsCompleted = true;
                            IsSuccessful = false;

                            LobbyScreen.ShowError(e.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login");
                            yield break;
                        }
                        IsSuccessful = true;
                        IsCompleted = true;
                        Loader.LoadLevel("main");
                    }
                }
            }
        }

        /// <summary>
        /// Continues a game as a VK player, either with the token already held or after waiting for
        /// a new authorization.
        /// </summary>
        class ContinueOperation : RegisterProviderOperation
        {
            private RegisterProvider _provider;
            /// <summary>
            /// Raised by either VK event and read by WaitForLoginToContinue. It is never reset, so
            /// each operation waits only once.
            /// </summary>
            private bool _isLoginFinished;

            public ContinueOperation(RegisterProvider _provider)
            {
                this._provider = _provider;
                IsSuccessful = false;
                IsCompleted = false;
            }

            /// <summary>
            /// Logout is called on the Player captured at the start, not on a fresh read of
            /// Player.current. Unlike the other login paths, success here does not load a level.
            /// </summary>
            public IEnumerator ContinueGameAsVK()
            {
                Player player = Player.current;
                var t = VKToken.Empty;
                GlobalSingleton<VKManager>.current.GetCurrentToken(ref t);
                {
                    using (RemoteRequestAuth auth = Remote.current.AuthenticateVK(t.AccessToken))
                    {
                        IPlayerLoginOperation e = Player.current.Login(auth);
                        while (e.MoveNext())
                        {
                            yield return e.Current;
                        }
                        if (e.Result != PlayerLoginResult.Success)
                        {
                            IEnumerator en = player.Logout(RemoveMode.None);
                            while (en.MoveNext()) yield return null;
                            IsCompleted = true;
                            IsSuccessful = false;
                            LobbyScreen.ShowError(e.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login");
                        }
                        else
                        {
                            IsCompleted = true;
                            IsSuccessful = true;
                        }
                    }
                }
            }

            public void OnAuthCompleted(VKToken arg0)
            {
                _isLoginFinished = true;
            }

            public void OnUserDeniedAccess(VKError arg0)
            {
                _isLoginFinished = true;
            }

            /// <summary>
            /// Polls once per frame until either event fires. It then logs in only if VKManager
            /// reports a login; otherwise it shows vk_unknown and completes with IsSuccessful still
            /// false from ContinueGame.
            /// </summary>
            public IEnumerator WaitForLoginToContinue(MonoBehaviour mono)
            {
                while (!_isLoginFinished)
                {
                    yield return null;
                }
                if (GlobalSingleton<VKManager>.current.isLoggedIn)
                {
                    mono.StartCoroutine(ContinueGameAsVK());
                }
                else
                {
                    LobbyScreen.ShowError("vk_unknown");
                    IsCompleted = true;
                }
            }
        }
        
        class LoginOperation : RegisterProviderOperation
        {
            private RegisterProvider _provider;

            public LoginOperation(RegisterProvider provider)
            {
                IsCompleted = false;
                IsSuccessful = false;
                _provider = provider;
            }

            /// <summary>
            /// Silent re-login. It fails at once, without a server call, when there is no current
            /// token, the access token is empty, or it equals oldSession. For example, with
            /// oldSession "abc" and a current token of "abc", it completes unsuccessfully
            /// immediately.
            /// </summary>
            public IEnumerator Login(string oldSession)
            {
                VKToken newToken = VKToken.Empty;
                if (GlobalSingleton<VKManager>.current.GetCurrentToken(ref newToken))
                {
                    if (string.IsNullOrEmpty(newToken.AccessToken) || oldSession == newToken.AccessToken)
                    {
                        IsCompleted = true;
                        IsSuccessful = false;
                        yield break;
                    }
                    using (RemoteRequestAuth auth = Remote.current.AuthenticateVK(newToken.AccessToken))
                    {
                        IPlayerLoginOperation e = Player.current.Login(auth);
                        while (e.MoveNext())
                        {
                            yield return e.Current;
                        }

                        // A PlayerLoginResult.Name result fails without logging out. Every other
                        // result that is not Success logs out before failing.
                        if (e.Result == PlayerLoginResult.Name)
                        {
                            IsCompleted = true;
                            IsSuccessful = false;
                            yield break;
                        }
                        else if (e.Result != PlayerLoginResult.Success)
                        {
                            IEnumerator en = Player.current.Logout(RemoveMode.None);
                            while (en.MoveNext()) yield return null;
                            IsCompleted = true;
                            IsSuccessful = false;
                            yield break;
                        }
                    }
                    // Reached only after a Success result; the request has already been disposed
                    // by the using block.
                    IsCompleted = true;
                    IsSuccessful = true;
                    yield break;
                }
                else
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    yield break;
                }
            }
        }

        /// <summary>
        /// Builds the friends list in three steps. It gets the VK friends who use the app, asks the
        /// server for their game profiles, then asks VK for the names of the ids the server did not
        /// return.
        /// </summary>
        class AppUsersFriendsOperation : RegisterProviderOperation
        {
            private List<MyFriends> _friends;
            /// <summary>
            /// Caps how many VK ids go to the server. For example, 80 app friends means only ids at
            /// positions 0 to 49 are read, and any zero ids among them are dropped.
            /// </summary>
            const int MaxCountFriends = 50;
            private MonoBehaviour _host;

            public AppUsersFriendsOperation(List<MyFriends> friends, MonoBehaviour host)
            {
                _friends = friends;
                _host = host;
                IsCompleted = false;
                IsSuccessful = false;
            }

            public void RequestToServerVk()
            {
                GlobalSingleton<VKManager>.current.Request(OnRequestFriendsCompleted, "friends.getAppUsers");
            }

            /// <summary>
            /// Any VK error fails the operation without touching the caller's list.
            /// </summary>
            private void OnRequestFriendsCompleted(VKRequestResult result)
            {
                VKErrorCode error = result.ErrorCode;
                if (error != VKErrorCode.NoError)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    return;
                }

                JArray ids = result.Response.Array();
                int count = Math.Min(ids.Count, MaxCountFriends);
                List<int> request = new List<int>(count);
                for (int i = 0; i < count; i++)
                {
                    int id = ids[i].Int();
                    if (id != 0)
                        request.Add(id);
                }

                // With no ids left, the caller's list is cleared and the operation succeeds. On
                // the other paths the list is appended to, not cleared.
                if (request.Count == 0)
                {
                    _friends.Clear();
                    IsCompleted = true;
                    IsSuccessful = true;
                    return;
                }
                _host.StartCoroutine(RequestToServer(request, _friends));
            }

            private IEnumerator RequestToServer(List<int> request, List<MyFriends> friends)
            {
                JArray results = null;

                using (RemoteRequestSecure r = Remote.current.GetFriendsVK(request))
                {
                    while (r.status == RemoteRequestStatus.Working)
                        yield return null;

                    // A missing friends array counts as a failure just like a failed request. The
                    // assignment inside the condition keeps the array for the loop below.
                    if (r.status != RemoteRequestStatus.Success || (results = ((JValue)r.result).Array("friends")) == null)
                    {
                        IsCompleted = true;
                        IsSuccessful = false;
                        yield break;
                    }
                }

                // An empty server result sets hasId, so every requested id then goes to VK for
                // names. Each entry with a nonzero vkId is removed from request, which leaves the
                // ids the server did not return. For example, request [10,20,30] with the server
                // returning vkId 20 leaves [10,30]. If the result is not empty but every vkId is
                // 0, no VK lookup follows.
                bool hasId = results.Count == 0;
                for (int i = 0; i < results.Count; i++)
                {
                    JValue idObj = results[i];
                    int vkId = idObj.Int("vkId");
                    if (vkId != 0)
                    {
                        hasId = true;
                        request.Remove(vkId);
                    }

                    // Every server entry is added, whether or not it carried a vkId.
                    friends.Add(new MyFriends()
                    {
                        name = idObj.String("name"),
                        id = idObj.Int("id"),
                        clanId = idObj.Int("clanId"),
                        clanName = idObj.String("clanName"),
                        rating = idObj.Int("rating"),
                        isSelf = false,
                    });
                }

                if (hasId && request.Count > 0)
                {
                    RequestToServerVkInfo(request);
                    yield break;
                }

                IsCompleted = true;
                IsSuccessful = true;
            }

            /// <summary>
            /// Joins the ids with commas and no trailing comma; for example, [10,30] becomes
            /// "10,30".
            /// </summary>
            private void RequestToServerVkInfo(List<int> request)
            {
                System.Text.StringBuilder ids = new System.Text.StringBuilder();
                for (int i = 0; i < request.Count; i++)
                {
                    ids.Append(request[i].ToString());
                    if (i < request.Count - 1)
                        ids.Append(",");
                }
                GlobalSingleton<VKManager>.current.Request(OnRequestInfoCompleted, "users.get", "user_ids", ids.ToString(), "fields", "first_name,last_name");
            }

            /// <summary>
            /// Entries from VK carry only a "first last" display name and a rating of 0; id and
            /// clan fields keep their defaults. A null array still completes successfully.
            /// </summary>
            private void OnRequestInfoCompleted(VKRequestResult result)
            {
                VKErrorCode error = result.ErrorCode;
                if (error != VKErrorCode.NoError)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    return;
                }

                JArray ids = result.Response.Array();
                if (ids != null)
                {
                    for (int i = 0; i < ids.Count; i++)
                    {
                        JObject o = ids[i].Object();
                        _friends.Add(new MyFriends()
                        {
                            name = o.String("first_name") + " " + o.String("last_name"),
                            rating = 0,
                            isSelf = false,
                        });
                    }
                }
                IsCompleted = true;
                IsSuccessful = true;
            }
        }

        /// <summary>
        /// Friend list for the invite flow that does not contact VK.
        /// </summary>
        class FriendsOperation : RegisterProviderOperationFriends
        {
            public FriendsOperation()
            {

            }

            /// <summary>
            /// Fills data with two placeholder entries that have empty id and name, one flagged
            /// female and one not, and completes successfully right away.
            /// </summary>
            public void GetFriends()
            {
				data = new FriendData[2]
				{
					new FriendData
					{
						id = String.Empty,
						invName = String.Empty,
						isFemale = true
					},
					new FriendData
					{
						id = String.Empty,
						invName = String.Empty,
						isFemale = false
					}
				};
				IsCompleted = true;
				IsSuccessful = true;
			}

            /// <summary>
            /// Turns a VK items array into FriendData entries. Items that are not objects are
            /// skipped. A null first or last name becomes empty, so a missing last name gives "Ann
            /// " with a trailing space.
            /// </summary>
            private void OnRequestInviteesCompleted(VKRequestResult result)
            {
                if (result.ErrorCode != VKErrorCode.NoError)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    return;
                }

                JArray items = result.Response.Array("items");
                if (items == null)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    return;
                }
				
				data = new FriendData[items.Count];

				for (int i = 0; i < items.Count; i++)
				{
					JObject eachItem = items[i].Object();
					if (eachItem == null)
					{
						continue;
					}

					data[i].id = eachItem.String("id") ?? string.Empty;

					string invName1 = eachItem.String("first_name") ?? string.Empty;
					string invName2 = eachItem.String("last_name") ?? string.Empty;
					data[i].invName = invName1 + " " + invName2;

                    // A sex value of 1 marks the friend as female; any other value gives false.
                    int sex = eachItem.Int("sex");
					data[i].isFemale = sex == 1;
				}
				
				IsCompleted = true;
				IsSuccessful = true;
			}
        }

        class FriendsFromIndexOperation : RegisterProviderOperationFriends
        {
            public FriendsFromIndexOperation()
            {

            }

            public void GetFriends(int index, int count)
            {
                // extended=1, together with the sex, photo_100 and photo_200 fields, makes each
                // item carry the values read in the callback below.
                GlobalSingleton<VKManager>.current.Request(OnRequestInviteesCompleted, "apps.getFriendsList", "extended", "1", "offset", index.ToString(), "count", count.ToString(), "fields", "sex,photo_100,photo_200");
            }

            private void OnRequestInviteesCompleted(VKRequestResult result)
            {
                if (result.ErrorCode != VKErrorCode.NoError)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    return;
                }

                JArray items = result.Response.Array("items");
                if (items == null)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    return;
                }

                // The array is sized to the item count, so index i in data matches index i in
                // items.
                data = new FriendData[items.Count];

                for (int i = 0; i < items.Count; i++)
                {
                    JObject eachItem = items[i].Object();
                    if (eachItem == null)
                    {
                        continue;
                    }

                    data[i].id = eachItem.String("id") ?? string.Empty;

                    string invName1 = eachItem.String("first_name") ?? string.Empty;
                    string invName2 = eachItem.String("last_name") ?? string.Empty;
                    data[i].invName = invName1 + " " + invName2;

                    int sex = eachItem.Int("sex");
                    data[i].isFemale = sex == 1;

                    // photo_100 and photo_200 become the normal and large avatar URLs; a missing
                    // URL becomes an empty string.
                    data[i].avaUrlNormal = eachItem.String("photo_100") ?? string.Empty;
                    data[i].avaUrlLarge = eachItem.String("photo_200") ?? string.Empty;
                }

                IsCompleted = true;
                IsSuccessful = true;
            }
        }

        class PhotoOperation : RegisterProviderOperationPhoto
        {
            public PhotoOperation()
            {
                IsCompleted = false;
                IsSuccessful = false;
                imageUrl = string.Empty;
                name = string.Empty;
            }

            public void Request()
            {
                // Asks users.get for the photo_100 and photo_200 fields; the callback reads the
                // first user in the response.
                GlobalSingleton<VKManager>.current.Request(OnVKUsersGet, "users.get", "fields", "photo_100,photo_200");
            }

            private void OnVKUsersGet(VKRequestResult result)
            {
                if (result.ErrorCode != VKErrorCode.NoError)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    return;
                }

                // An empty response fails, and name and imageUrl stay empty from the constructor.
                if (result.Response.Count() <= 0)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    return;
                }

                JObject res = result.Response.Object(0);
                string firstName = res.String("first_name") ?? string.Empty;
                string lastName = res.String("last_name") ?? string.Empty;
                // A full name over 20 characters, counting the space, is cut to the first name
                // plus the last initial and a dot. For example, a 9-letter first name and a
                // 17-letter last name give 27, which is over 20, so only the first letter of the
                // last name is kept. A last name of one letter is never shortened.
                if (firstName.Length + 1 + lastName.Length > 20 && lastName.Length > 1)
                {
                    name = firstName + " " + lastName[0] + ".";
                }
                else
                {
                    name = firstName + " " + lastName;
                }

                // Retina screens get photo_200 and others get photo_100. Success depends only on
                // ending up with a non-empty URL, even when the name is empty.
                imageUrl = AutoSingletonBehaviour<PPGraphicsCore>.current.isRetina
                    ? res.String("photo_200")
                    : res.String("photo_100");
                IsCompleted = true;
                IsSuccessful = !string.IsNullOrEmpty(imageUrl);
            }
        }

        /// <summary>
        /// Joins a fixed VK group with groups.join after confirming the VK login.
        /// </summary>
        class JoinPlatformGroupOperation : RegisterProviderOperation
        {
            private RegisterProvider _provider;

            public JoinPlatformGroupOperation(RegisterProvider provider)
            {
                IsCompleted = false;
                IsSuccessful = false;
                _provider = provider;
            }

            public void Request()
            {
                if(Check()) GlobalSingleton<VKManager>.current.Request(OnRequestJoinGroup,"groups.join", "group_id", "78616012");
                else
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                }
            }

            /// <summary>
            /// When CheckResult fails, the operation completes unsuccessfully and shows an alert.
            /// It succeeds only when the response equals 1; any other value leaves both flags as
            /// they are.
            /// </summary>
            private void OnRequestJoinGroup(VKRequestResult r)
            {
                if (!((VKRegisterProvider)_provider).CheckResult(ref r))
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    AlertPopup.Create("Не удалось вступить в группу 'Игры в Контакте'!");
                    return;
                }
                if (r.Response.Int() == 1) {
                    IsCompleted = true;
                    IsSuccessful = true;
                    AlertPopup.Create("Вы успешно вступили в группу 'Игры в Контакте'!");
                }
            }

            /// <summary>
            /// Same test as the provider's Check, but disconnects through the stored provider
            /// reference.
            /// </summary>
            private bool Check()
            {
                if (!GlobalSingleton<VKManager>.current.isLoggedIn)
                {
                    _provider.Disconnect(false);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Same flow as JoinPlatformGroupOperation, with a different group id and localized alert
        /// texts.
        /// </summary>
        class JoinGameGroupOperation : RegisterProviderOperation
        {
            private RegisterProvider _provider;

            public JoinGameGroupOperation(RegisterProvider provider)
            {
                IsCompleted = false;
                IsSuccessful = false;
                _provider = provider;
            }

            public void Request()
            {
                if (Check()) GlobalSingleton<VKManager>.current.Request(OnRequestJoinGroup, "groups.join", "group_id", "152023677");
                else
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                }
            }

            /// <summary>
            /// When CheckResult fails, it alerts and then fails. A response of 1 succeeds with an
            /// alert; any other value leaves both flags unchanged.
            /// </summary>
            private void OnRequestJoinGroup(VKRequestResult r)
            {
                if (!((VKRegisterProvider)_provider).CheckResult(ref r))
                {
                    AlertPopup.Create(Localization.GetMessage("VKRegisterProvider.CantSubscribe"));
                    IsCompleted = true;
                    IsSuccessful = false;
                    return;
                }
                if (r.Response.Int() == 1)
                {
                    IsCompleted = true;
                    IsSuccessful = true;
                    AlertPopup.Create(Localization.GetMessage("VKRegisterProvider.SubscribeSuccess"));
                }
            }

            private bool Check()
            {
                if (!GlobalSingleton<VKManager>.current.isLoggedIn)
                {
                    _provider.Disconnect(false);
                    return false;
                }
                return true;
            }
        }
    }
}
