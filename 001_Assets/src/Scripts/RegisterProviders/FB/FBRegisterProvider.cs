/*
 * Lets the player sign up, sign in, resume a session and fetch friends or an avatar through
 * Facebook login and the game server. A login starts with Connect, which clears isLoginFinished
 * and asks the SDK for read permission. The SDK callback sets the flag, and coroutines started on
 * a caller-supplied MonoBehaviour poll it each frame before handing off to a nested operation
 * object. Each operation begins with IsCompleted and IsSuccessful false and sets both when done,
 * so callers poll the returned object instead of getting a callback. Server calls go through
 * Remote.current with the current access token string, and the provider's shared isProcessing flag
 * is raised while such a request is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;
using LitJson;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using UnityEngine.UI;
using BravelandOnline;

public class FBRegisterProvider : RegisterProvider
{
    #region data

    /// <summary>
    /// Cleared by Connect and set by the SDK login callback; every wait coroutine spins on it, so
    /// it only says that the SDK answered, not that the login succeeded.
    /// </summary>
    private bool isLoginFinished;

    #endregion

    #region overrides

    public override string trackingCode { get { return "fb"; } }

    /// <summary>
    /// Reached from AuthOperation when the server answers invalid_credentials for a non-empty
    /// token; the provider id goes into a static field of NewGameScreen, so it outlives the level
    /// load that follows.
    /// </summary>
    public void StartNewGame(string token)
    {
        NewGameScreen.s_idProvider = 3;
        Loader.LoadLevel("license_game");
    }

    /// <summary>
    /// Returns at once with a pending operation. The AuthOperation constructor raises isProcessing
    /// before Connect runs, and WaitForLogin picks between server authentication and denial once
    /// the SDK callback has fired.
    /// </summary>
    public override RegisterProviderOperation Authenticate(MonoBehaviour mono, RegType type)
    {
        var result = new AuthOperation(this) { host = mono };
        Connect();
        mono.StartCoroutine(WaitForLogin(result));
        return result;
    }

    IEnumerator WaitForLogin(AuthOperation r)
    {
        // Polled once per frame; because the flag is also set on cancel or error, FB.IsLoggedIn
        // decides the branch below.
        while (!isLoginFinished) { yield return null; }

        if (FB.IsLoggedIn)
        {
            r.OnAuthCompleted();
        }
        else
        {
            r.OnUserDeniedAccess();
        }
    }

    public void Connect()
    {
        Connect(true);
    }

    /// <summary>
    /// The parameter is not read; both overloads behave the same.
    /// </summary>
    void Connect(bool nitify)
    {
        // Must be cleared before the SDK call, or a flag left true by an earlier login would let a
        // new wait coroutine pass at once.
        isLoginFinished = false;
        var uiScope = new List<string>();
        uiScope.Add("user_friends");
        // Only the user_friends read permission is requested, which is the permission the
        // /me/friends call in AppUsersFriendsOperation depends on.
        FB.LogInWithReadPermissions(uiScope, OnFBLogin);
    }

    void OnFBLogin(ILoginResult result)
    {
        // Any result, including cancellation or error, counts as finished; the waiting coroutines
        // read FB.IsLoggedIn to tell them apart.
        isLoginFinished = true;
    }

    public override void Disconnect(bool notify)
    {
        notify &= FB.IsLoggedIn;
        FB.LogOut();

    }

    /// <summary>
    /// Returns whether the SDK still has a logged-in user; if not, it also logs out without
    /// notification so the SDK state is reset.
    /// </summary>
    bool Check()
    {
        if (!FB.IsLoggedIn)
        {
            Disconnect(false);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns an already finished, unsuccessful ContinueOperation; ContinueGame reuses it as its
    /// own operation and resets both flags to pending.
    /// </summary>
    public override RegisterProviderOperation BeforeContinueGame(MonoBehaviour mono)
    {
        return new ContinueOperation(this) { IsSuccessful = false, IsCompleted = true };
    }

    /// <summary>
    /// Hides the register label and shows the profile label and the provider icon before the base
    /// class finishes configuring the button.
    /// </summary>
    public override void ConfigureButton(PPButtonBase b, PPTextMesh register, PPTextMesh profile, PPSprite icon, Popup popup)
    {
        register.opacity = 0f;
        profile.opacity = 1f;
        icon.gameObject.SetActive(true);
        icon.Play(GetIcon(3));
        base.ConfigureButton(b, register, profile, icon, popup);
    }

    public override RegisterProviderOperation ContinueGame(MonoBehaviour mono)
    {
        var result = (ContinueOperation)BeforeContinueGame(mono);
        result.IsSuccessful = false;
        result.IsCompleted = false;
        // Without a cached token a fresh SDK login must come first; with one, the server session
        // is resumed directly.
        if (AccessToken.CurrentAccessToken == null)
        {
            Connect();
            mono.StartCoroutine(WaitForLoginToContinue(result, mono));
        }
        else
            mono.StartCoroutine(result.ContinueGameAsFB());


        return result;
    }

    IEnumerator WaitForLoginToContinue(ContinueOperation result, MonoBehaviour mono)
    {
        while (!isLoginFinished) { yield return null; }

        if (FB.IsLoggedIn)
        {
            mono.StartCoroutine(result.ContinueGameAsFB());
        }
        else
        {
            // Login declined: the operation ends with IsSuccessful still false, as set in
            // ContinueGame.
            result.IsCompleted = true;
        }
    }

    public override void DoAwake()
    {
        try
        {
            // isInitialized is normally set by OnInitCompleted; if FB.Init throws, the catch sets
            // it at once so the flag still becomes true.
            FB.Init(GameConfig.server.fbAppId, cookie: true, logging: true, status: true, xfbml: false, frictionlessRequests: true, javascriptSDKLocale: "en_US", onInitComplete: OnInitCompleted);
        }
        catch { isInitialized = true; }
    }

    void OnInitCompleted()
    {
        isInitialized = true;
    }

    public override RegisterProviderOperation GetAppUsersFriends(List<MyFriends> friends, MonoBehaviour host)
    {
        // The caller's list is filled in place by the operation, so the caller should read it only
        // after IsCompleted turns true.
        var result = new AppUsersFriendsOperation(friends, host);
        result.RequestToServerFB();
        return result;


    }

    public override RegisterProviderOperationFriends GetInvitees()
    {
        // GetFriends fills its data synchronously, so the returned operation is already complete.
        var result = new FriendsOperation();
        result.GetFriends();
        return result;
    }

    public override RegisterProviderOperationPhoto GetPhotoUser()
    {
        var result = new PhotoOperation();
        result.Request();
        return result;
    }

    public override void InviteFriends(CityMan man)
    {

        // Shows a yes/no prompt; only a Yes answer opens the game's page through
        // PlatformUtilities.
        var message = RalteNex.Localization.GetMessage("FBRegisterProvider.OpenGroup");
        var prompt = PromptPopup.Create(message, 1f, 1f);
        prompt.onResult = p =>
        {
            if (p.result == PromptPopupResult.Yes)
            {
                PlatformUtilities.OpenUrl("https://www.facebook.com/examplegamepage/");
            }
        };
    }

    public void InviteFriend(string id, string name)
    {
        // Sends an SDK mobile app invite with a fixed app link and no preview image.
        FB.Mobile.AppInvite(
            new Uri("https://fb.me/APP_LINK_ID"),
            null);

    }

    /// <summary>
    /// Returns null instead of an operation, so callers must accept a null result.
    /// </summary>
    public override RegisterProviderOperation JoinPlatformGroup()
    {
        return null;
    }

    public override RegisterProviderOperation JoinGameGroup()
    {

        // Opens the page right away and returns null, so there is no operation to wait on.
        PlatformUtilities.OpenUrl("https://www.facebook.com/examplegamepage/");

        return null;
    }

    public override RegisterProviderOperation Login(MonoBehaviour host, string oldSession)
    {
        // The coroutine runs on the host; the returned operation is the caller's only signal of
        // completion.
        var result = new LoginOperation(this);
        host.StartCoroutine(result.Login(oldSession));
        return result;
    }

    public override bool hasFriends { get { return true; } }

    public override RegisterProviderOperation NewGame(MonoBehaviour mono)
    {
        // The token is captured at call time, and NewGameOperation reads its TokenString, so a
        // login must already have produced a token.
        var result = new NewGameOperation(AccessToken.CurrentAccessToken);
        mono.StartCoroutine(result.NewGame());


        return result;
    }

    public override RegisterProviderOperation Register(MonoBehaviour mono, RegType type)
    {
        // Same flow as Authenticate, except that after a successful SDK login the server is asked
        // to register rather than authenticate.
        var result = new RegOperation(this) { host = mono };
        Connect();
        mono.StartCoroutine(WaitForLoginToReg(result));
        return result;
    }

    IEnumerator WaitForLoginToReg(RegOperation result)
    {
        while (!isLoginFinished) { yield return null; }

        if (FB.IsLoggedIn)
        {
            result.OnLoginCompleted();
        }
        else
        {
            result.OnUserDeniedAccess();
        }
    }

    /// <summary>
    /// Registers a new server account for the Facebook token. When the server reports that the
    /// token is already linked, it offers to sign in to that existing account through ChangeUser.
    /// </summary>
    class RegOperation : RegisterProviderOperation
    {
        /// <summary>
        /// Must be set before the server reply arrives, since the prompt's Yes branch starts
        /// ChangeUser on it.
        /// </summary>
        public MonoBehaviour host;
        RegisterProvider _provider;

        public RegOperation(RegisterProvider provider)
        {
            _provider = provider;
            IsCompleted = false;
            IsSuccessful = false;
        }

        public void OnLoginCompleted()
        {
            // The server request is made only when the SDK holds a token.
            if (AccessToken.CurrentAccessToken != null)
            {
                _provider.isProcessing = true;
                Remote.current.RegisterFB(AccessToken.CurrentAccessToken.TokenString).OnCompleted(OnRegisterVKCompleted);
            }
        }
        public void OnUserDeniedAccess()
        {
            IsSuccessful = false;
            IsCompleted = true;
            _provider.isProcessing = false;
        }
        /// <summary>
        /// Handles the registration reply: success loads the main level, fb_in_use asks whether to
        /// switch accounts, invalid token shows an alert, and any other error just ends
        /// unsuccessfully.
        /// </summary>
        void OnRegisterVKCompleted(RemoteRequest r)
        {
            _provider.isProcessing = false;
            if (r.status == RemoteRequestStatus.Complete)
            {
                IsCompleted = true;
                IsSuccessful = true;
                Loader.LoadLevel("main");
            }
            else if (r.error.code == "fb_in_use")
            {
                var message = RalteNex.Localization.GetMessage("FBRegisterProvider.ExistanceProgress");
                var r2 = Player.current.level;
                // The prompt text is the localized message followed by the player's level and a
                // question mark; for example, level 12 gives the message followed by "12?".
                var running = message + r2 + "?";

                var prompt = PromptPopup.Create(running, 1f, 1f);
                prompt.onResult = p =>
                {
                    if (p.result == PromptPopupResult.Yes)
                    {
                        // Yes: the operation stays pending while ChangeUser signs in to the
                        // account already tied to this token.
                        host.StartCoroutine(ChangeUser());
                    }
                    else
                    {
                        IsSuccessful = false;
                        IsCompleted = true;
                        p.Close();
                        // No: the Facebook session is also logged out, so the next attempt starts
                        // with a fresh SDK login.
                        _provider.Disconnect(true);
                    }
                };

            }
            else if (r.error.code == "invalid token")
            {
                IsCompleted = true;
                IsSuccessful = false;
                AlertPopup.Create(Localization.GetMessage("FBRegisterProvider.CantConnect"));
            }
            else
            {

                IsCompleted = true;
                IsSuccessful = false;
            }
        }

        IEnumerator ChangeUser()
        {
            // Read again here because the prompt may be answered some time after the registration
            // reply.
            var fbToken = AccessToken.CurrentAccessToken;
            if (fbToken == null)
            {
                IsCompleted = true;
                IsSuccessful = false;
                yield break;
            }
            _provider.isProcessing = true;
            // The using block disposes the request however the coroutine exits, including the
            // early yield break paths.
            using (var r = Remote.current.AuthenticateFB(fbToken.TokenString))
            {
                while (r.status == RemoteRequestStatus.Working) { yield return null; }

                _provider.isProcessing = false;

                if (r.error != null)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    ProcessError(r);
                    yield break;
                }
                // Player.current.Login is an enumerator whose Current values are yielded through,
                // so the host coroutine waits on whatever it waits on; Result is read only after
                // MoveNext returns false.
                var login = Player.current.Login(r);
                while (login.MoveNext())
                {
                    yield return login.Current;
                }


                if (login.Result != PlayerLoginResult.Success)
                {
                    // A failed login clears the partly set up player session before the error is
                    // shown; update_required is reported apart from every other failure.
                    var logout = Player.current.Logout(RemoveMode.None);
                    while (logout.MoveNext())
                    {
                        yield return null;
                    }
                    IsCompleted = true;
                    IsSuccessful = false;
                    LobbyScreen.ShowError(login.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login");
                    yield break;
                }

                IsSuccessful = true;
                IsCompleted = true;
                Loader.LoadLevel("main");
            }
        }
    }

    /// <summary>
    /// Registers the captured token with the server. On failure it shows an alert and finishes only
    /// after that alert is gone.
    /// </summary>
    class NewGameOperation : RegisterProviderOperation
    {
        AccessToken _fbToken;

        public NewGameOperation(AccessToken fbToken)
        {
            _fbToken = fbToken;
            IsCompleted = false;
            IsSuccessful = false;
        }

        public IEnumerator NewGame()
        {
            using (var r = Remote.current.RegisterFB(_fbToken.TokenString))
            {
                while (r.status == BravelandOnline.Core.RemoteRequestStatus.Working) { yield return null; }
                if (r.status != RemoteRequestStatus.Complete)
                {
                    var pop = AlertPopup.Create(Localization.GetMessage("FBRegisterProvider.CantConnectAccount"));

                    // pop is a Unity object, so it tests false once destroyed; the operation stays
                    // pending until the player closes the alert.
                    while (pop) { yield return null; }

                    IsCompleted = true;
                    IsSuccessful = false;
                    yield break;
                }
            }

            IsCompleted = true;
            IsSuccessful = true;
        }
    }

    /// <summary>
    /// Authenticates an existing server account for the Facebook token and then loads the player,
    /// falling through to the new-game level when the server has no matching account.
    /// </summary>
    class AuthOperation : RegisterProviderOperation
    {
        public MonoBehaviour host;
        RegisterProvider _provider;

        public AuthOperation(RegisterProvider provider)
        {
            _provider = provider;
            IsCompleted = false;
            IsSuccessful = false;
            // Raised in the constructor because Authenticate builds this object just before
            // starting the SDK login.
            _provider.isProcessing = true;
        }

        public void OnAuthCompleted()
        {
            _provider.isProcessing = true;
            // Reached only after FB.IsLoggedIn was true, so the current token is expected to be
            // present.
            Remote.current.AuthenticateFB(AccessToken.CurrentAccessToken.TokenString)
                .OnCompleted(OnAuthFBCompleted);
        }

        public void OnUserDeniedAccess()
        {
            _provider.isProcessing = false;
            IsSuccessful = false;
            IsCompleted = true;
        }
        void OnAuthFBCompleted(RemoteRequest rr)
        {
            // The cast expects the completed request to be a RemoteRequestAuth, which Login passes
            // on to Player.current.Login.
            var r = (RemoteRequestAuth)rr;
            _provider.isProcessing = false;
            if (r.status == RemoteRequestStatus.Complete)
            {
                host.StartCoroutine(Login(r));
            }
            else
            {
                // invalid_credentials with a non-empty token is treated as a first visit: the
                // operation reports success and hands over to the new-game level instead of
                // logging in.
                if (r.error.code == "invalid_credentials")
                {
                    var fbToken = AccessToken.CurrentAccessToken.TokenString;

                    if (!string.IsNullOrEmpty(fbToken))
                    {
                        IsSuccessful = true;
                        IsCompleted = true;
                        ((FBRegisterProvider)_provider).StartNewGame(fbToken);
                        return;
                    }
                }
                // Any other error, or an empty token, ends unsuccessfully after a connection
                // alert.
                AlertPopup.Create(Localization.GetMessage("FBRegisterProvider.CantConnect"));

                IsSuccessful = false;
                IsCompleted = true;
            }
        }
        /// <summary>
        /// Runs the player login on the host and loads the main level only when it succeeds.
        /// </summary>
        IEnumerator Login(RemoteRequestAuth r)
        {

            var login = Player.current.Login(r);
            while (login.MoveNext())
            {
                yield return login.Current;
            }

            if (login.Result != PlayerLoginResult.Success)
            {
                var logout = Player.current.Logout(RemoveMode.None);
                while (logout.MoveNext())
                {
                    yield return null;
                }
                IsCompleted = true;
                IsSuccessful = false;
                LobbyScreen.ShowError(login.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login");
                yield break;
            }

            IsSuccessful = true;
            IsCompleted = true;
            Loader.LoadLevel("main");
        }
    }

    /// <summary>
    /// Resumes a server session from a stored session id plus the current token. Unlike the other
    /// operations it loads no level and reports failures through LobbyScreen.error codes rather
    /// than popups.
    /// </summary>
    class LoginOperation : RegisterProviderOperation
    {
        RegisterProvider _provider;

        public LoginOperation(RegisterProvider provider)
        {
            IsCompleted = false;
            IsSuccessful = false;
            _provider = provider;
        }

        public IEnumerator Login(string oldSession)
        {
            var token = AccessToken.CurrentAccessToken;
            if (token == null || string.IsNullOrEmpty(token.TokenString))
            {
                // Without a token the Facebook link is reported as lost before the operation
                // finishes.
                LobbyScreen.error = "fb_disconnected";
                IsCompleted = true;
                IsSuccessful = false;
                yield break;
            }

            using (var r = Remote.current.AuthenticateFB(token.TokenString, oldSession))
            {
                while (r.status == RemoteRequestStatus.Working) { yield return null; }

                if (r.error != null)
                {
                    if (r.error.code == "invalid_credentials")
                    {
                        // invalid_credentials: the local save is deleted during logout, and the
                        // lobby is told wipe_server.
                        var wait = Player.current.Logout(RemoveMode.SaveDelete);
                        while (wait.MoveNext()) { yield return wait.Current; }
                        LobbyScreen.error = "wipe_server";
                    }
                    else if (r.error.code == "invalid_token")
                    {
                        // invalid_token also deletes the local save, then logs out of the SDK
                        // through Disconnect so the next attempt needs a fresh login.
                        var wait = Player.current.Logout(RemoveMode.SaveDelete);
                        while (wait.MoveNext()) { yield return wait.Current; }
   
                        LobbyScreen.error = "fb_disconnected";
                         _provider.Disconnect(true);
                    }
                    else if (r.error.code == "prev_session")
                    {
                        // prev_session keeps local data; only the error code is set.
                        LobbyScreen.error = "prev_session";
                    }
                    else
                    {
                        LobbyScreen.error = "fb_unknown";
                    }
                    IsCompleted = true;
                    IsSuccessful = false;
                    yield break;
                }

                var login = Player.current.Login(r);
                while (login.MoveNext())
                {
                    yield return login.Current;
                }

                if (login.Result != PlayerLoginResult.Success)
                {
                    var logout = Player.current.Logout(RemoveMode.None);
                    while (logout.MoveNext())
                    {
                        yield return null;
                    }
                    IsCompleted = true;
                    IsSuccessful = false;
                    // Same failure handling as the other logins, but the code goes into
                    // LobbyScreen.error instead of ShowError.
                    LobbyScreen.error = login.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login";
                    yield break;
                }

                IsCompleted = true;
                IsSuccessful = true;
            }
        }
    }

    /// <summary>
    /// Continues a saved game by authenticating the current token with the server, logging the
    /// player in and loading the main level.
    /// </summary>
    class ContinueOperation : RegisterProviderOperation
    {
        RegisterProvider _provider;
        

        public ContinueOperation(RegisterProvider _provider)
        {
            this._provider = _provider;
            IsSuccessful = false;
            IsCompleted = false;
        }

        public IEnumerator ContinueGameAsFB()
        {
            // Raised before the token check and lowered both on the empty-token path and once the
            // server replies.
            _provider.isProcessing = true;
            var player = Player.current;
            string token = string.Empty;
            
            if (AccessToken.CurrentAccessToken != null)
            {
                token = AccessToken.CurrentAccessToken.TokenString;
            }
            if (string.IsNullOrEmpty(token))
            {
                AlertPopup.Create(Localization.GetMessage("FBRegisterProvider.CantConnect2"));
                _provider.isProcessing = false;
                IsCompleted = true;
                IsSuccessful = false;
                yield break;
            }
            using (var rr = Remote.current.AuthenticateFB(token))
            {
                while (rr.status == RemoteRequestStatus.Working) { yield return null; }
                _provider.isProcessing = false;
                if (rr.error != null)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    ProcessError(rr);
                    yield break;
                }

                // Uses the player captured at the start of the coroutine, while the failure path
                // logs out Player.current.
                var login = player.Login(rr);
                while (login.MoveNext())
                {
                    yield return login.Current;
                }

                if (login.Result != PlayerLoginResult.Success)
                {
                    var logout = Player.current.Logout(RemoveMode.None);
                    while (logout.MoveNext())
                    {
                        yield return null;
                    }
                    IsCompleted = true;
                    IsSuccessful = false;
                    LobbyScreen.ShowError(login.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login");
                    yield break;
                }
            }
            IsCompleted = true;
            IsSuccessful = true;
            Loader.LoadLevel("main");
        }

     
    }

    /// <summary>
    /// Fetches the user's Facebook friends, sends their ids to the server, then merges the server's
    /// records with Facebook-only friends into the caller's list.
    /// </summary>
    class AppUsersFriendsOperation : RegisterProviderOperation
    {
        List<MyFriends> _friends;
        const int MaxCountFriends = 50;
        MonoBehaviour _host;

        public AppUsersFriendsOperation(List<MyFriends> friends, MonoBehaviour host)
        {
            _friends = friends;
            _host = host;
            IsCompleted = false;
            IsSuccessful = false;
        }

        public void RequestToServerFB()
        {
            FB.API("/me/friends", HttpMethod.GET, OnRequestFriendsCompleted);
        }

        void OnRequestFriendsCompleted(IResult result)
        {
            // A response without a dictionary counts as a successful empty result and leaves the
            // list unchanged.
            if (result.ResultDictionary == null)
            {
                IsCompleted = true;
                IsSuccessful = true;
                return;
            }
            string errorText = result.Error;
            if (!String.IsNullOrEmpty(errorText))
            {
                IsCompleted = true;
                IsSuccessful = false;
                return;
            }

            var items = GetFriends(result);
            if (items.Count == 0)
            {
                // Zero Facebook friends clears the caller's list; the other branches only append
                // to it.
                _friends.Clear();
                IsCompleted = true;
                IsSuccessful = true;
                return;
            }
            _host.StartCoroutine(RequestToServer(items, _friends));

        }

        List<KeyValuePair<string, string>> GetFriends(IResult result)
        {
            if (result.ResultDictionary == null)
            {
                return new List<KeyValuePair<string, string>>();
            }
            IDictionary<string, object> responseDictionary = result.ResultDictionary;
            var data = new List<object>();
            int count = 0;
            // The Graph reply holds friends under data as a list of objects with id and name; a
            // missing key or another value type throws here.
            data = (List<object>)responseDictionary["data"];
            var items = new List<KeyValuePair<string, string>>();
            while (count < data.Count)
            {
                Dictionary<string, object> friendData = (Dictionary<string, object>)data[count];
                string fbId = (string)friendData["id"];
                string name = (string)friendData["name"];
                items.Add(new KeyValuePair<string, string>(fbId, name));
                count++;
            }

            return items;
        }

        IEnumerator RequestToServer(List<KeyValuePair<string, string>> items, List<MyFriends> friends)
        {
            JArray results;
            // Only the Facebook ids are sent; the names stay here for friends the server does not
            // return.
            using (var r = Remote.current.GetFriendsFB(items.ConvertAll(x => x.Key)))
            {
                while (r.status == RemoteRequestStatus.Working) { yield return null; }

                // The results assignment runs only when the request completed, because the ||
                // check stops at the first true operand.
                if (r.status != RemoteRequestStatus.Complete || (results = r.result.Array("friends")) == null)
                {
                    IsCompleted = true;
                    IsSuccessful = false;
                    yield break;
                }
            }

            // hasId starts true for an empty server reply and otherwise becomes true once any
            // entry has an fbId. For example, with Facebook friends A, B and C and a server entry
            // with B's fbId, B is removed from items and A and C are appended below; if no server
            // entry has an fbId, nothing is appended.
            var hasId = results.Count == 0;
            for (int i = 0; i < results.Count; i++)
            {
                var item = results[i];
                var fbId = item.String("fbId");
                if (!string.IsNullOrEmpty(fbId))
                {
                    hasId = true;
                    // Removes the matching Facebook entry so it is not appended again as a
                    // Facebook-only friend; the break stops after one match.
                    for (int j = items.Count - 1; j >= 0; j--)
                    {
                        if (items[j].Key == fbId)
                        {
                            items.RemoveAt(j);
                            break;
                        }
                    }
                }
                // Every server entry is added, whether or not it carries an fbId.
                friends.Add(new MyFriends()
                {
                    name = item.String("name"),
                    id = item.Int("id"),
                    rating = item.Int("rating"),
                    clanId = item.Int("clanId"),
                    clanName = item.String("clanName"),
                    isSelf = false
                });
            }

            if (hasId && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Facebook-only friends get just their Facebook name and rating 0; id and the
                    // clan fields keep their defaults.
                    friends.Add(new MyFriends()
                    {
                        name = items[i].Value,
                        rating = 0,
                        isSelf = false
                    });
                }
            }

            IsCompleted = true;
            IsSuccessful = true;
        }
    }

    class FriendsOperation : RegisterProviderOperationFriends
    {
        public FriendsOperation()
        {
        }

        /// <summary>
        /// Fills two fixed entries with empty id and name, one marked female and one not, and
        /// completes at once.
        /// </summary>
        public void GetFriends()
        {
            this.data = new FriendData[] {new FriendData()
            {
                id =string.Empty,
                invName = string.Empty,
                isFemale = true
            },
            new FriendData()
            {
                id =string.Empty,
                invName = string.Empty,
                isFemale = false
            }};
            IsCompleted = true;
            IsSuccessful = true; 
        }

        /// <summary>
        /// Maps a Graph reply holding a data list of id and name objects into this.data, marking
        /// every entry female.
        /// </summary>
        void OnRequestInviteesCompleted(IResult result)
        {
            if (result.ResultDictionary == null)
            {
                IsCompleted = true;
                IsSuccessful = false;
                return;
            }
            if (result.Error != null)
            {
                IsCompleted = true;
                IsSuccessful = false;
                return;
            }
            if (result.RawResult.Contains("error"))
            {
                return;
            }
            var arr = (List<object>)((Dictionary<string, object>)result.ResultDictionary)["data"];
            if (arr == null)
            {
                IsCompleted = true;
                IsSuccessful = false;
                return;
            }
            // data is replaced with an array of the reply's length before its entries are filled.
            this.data = new FriendData[arr.Count];
            for (int i = 0; i < arr.Count; i++)
            {
                var dict = (Dictionary<string, object>)arr[i];
                var pic = new Dictionary<string, object>();
                if (pic != null)
                {
                    data[i].id = (string)dict["id"] ?? string.Empty;
                    var name = (string)dict["name"] ?? string.Empty;
                    data[i].invName = name;
                    data[i].isFemale = true;
                }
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
            // redirect=0 makes the Graph API answer with JSON carrying data.url instead of the
            // image itself, for a 200 by 200 picture.
            FB.API("/me/picture?redirect=0&height=200&width=200&type=normal", HttpMethod.GET, OnFBPhotoGet);
        }

        void OnFBPhotoGet(IResult result)
        {
            if (result.ResultDictionary == null)
            {
                IsCompleted = true;
                IsSuccessful = false;
                return;
            }
            if (result.Error != null)
            {
                IsCompleted = true;
                IsSuccessful = false;
                return;
            }

            if (result.ResultDictionary.Count <= 0)
            {
                IsCompleted = true;
                IsSuccessful = false;
                return;
            }

            string response = result.RawResult;
            // RawResult is parsed again with MiniJSON to reach the nested data.url value.
            Dictionary<string, object> dict = Json.Deserialize(response) as Dictionary<string, object>;
            string avatarUrl = string.Empty;
            object pto;
            dict.TryGetValue("data", out pto);
            avatarUrl = (string)((Dictionary<string, object>)pto)["url"];
            var idBig = AutoSingletonBehaviour<PPGraphicsCore>.current.isRetina;
            var avatarUrl2 = idBig ? avatarUrl : avatarUrl;
            imageUrl = avatarUrl2;

            IsCompleted = true;
            // Success depends only on getting a non-empty URL; name keeps the empty value set in
            // the constructor.
            IsSuccessful = !string.IsNullOrEmpty(imageUrl);
        }
    }

        /// <summary>
        /// This provider answers a registration request from the base class by loading the lobby
        /// level.
        /// </summary>
        protected override void WantToRegister()
        {
            Loader.LoadLevel("lobby");
        }

    #endregion
}
