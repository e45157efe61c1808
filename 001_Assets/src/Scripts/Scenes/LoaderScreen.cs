/*
 * Runs the loader scene. The static TryLogin, InitializeGame and Restart methods record the return
 * scene and mode in static fields, then load "loader", whose Start coroutine reads and clears
 * them. Start waits for player data, loads the local save and fetches the remote config. It sends
 * the user to update_game when the API or client version is unsupported, or when the server can't
 * be reached and there is no usable save. With a usable save it may continue the saved session,
 * even offline within a time limit. Otherwise it runs the register provider login and picks the
 * return scene, main or the lobby.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BravelandOnline.Core;
using RalteNex;
using RalteNex.Extras;
using RalteNex.GooglePlay;
using UnityEngine.SceneManagement;

namespace BravelandOnline
{
    public class LoaderScreen : MonoBehaviour
    {
        public PPBackgroundArea background;
        /// <summary>
        /// Static so the values survive the change to the loader scene; Start consumes and resets
        /// each one, so a later plain load of the scene runs a full login.
        /// </summary>
        private static string s_sceneToReturn;
        private static bool s_initializeOnly;
		private static bool s_restart;


        private void Awake()
        {
            GlobalSingleton<IapManager>.Initialize();
            Screen.fullScreen = true;
        }

        private IEnumerator Start()
        {
            PlatformConfiguration.Initialize();

            var returnTo = s_sceneToReturn;
            s_sceneToReturn = null;
            var initializeOnly = s_initializeOnly;
            s_initializeOnly = false;
			var restart = s_restart;
			s_restart = false;

            Loader.FinishLoading();

            LobbyScreen.error = null;
            CityScreen.isStartGame = true;

			// On restart an already-loaded player is restarted first, then GameConfig; the wait
			// loop below applies either way.
			if (restart)
			{
				if (Player.current.isLoaded)
					yield return Player.current.Restart();
				GameConfig.Restart();
			}
				
            while (!Player.current.isLoaded)
                yield return null;

            GlobalSingleton<PlatformExtrasManager>.Initialize();
            RegisterProvider.Initialize();
            PlatformExtrasManager.current.LogLaunchGame();

            ISaveManagerLoadResult saveData = SaveManager.current.Load();
            while (!saveData.IsCompleted)
                yield return null;

            // A save counts only if loading succeeded, the session token is not blank and it holds
            // data; otherwise saveData becomes null and later steps treat the player as having no
            // local session.
            if (!saveData.IsSuccessful || saveData.SessionToken.IsNullOrWhiteSpace() || !saveData.HasData)
            {
                saveData = null;
            }

            var isOffline = false;
            using (var r = Remote.current.GetConfig())
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                if (r.status == RemoteRequestStatus.Success)
                {
                    GameConfig.Load(r.result);

                    // Unsupported when the client API version is missing from the server list or
                    // the client build is below the server minimum. An initialize-only request
                    // with a return scene skips the redirect and carries on.
                    if (Array.IndexOf(GameConfig.serverApiVersions, GameConfig.CLIENT_API_VERSION) < 0 || GameConfig.clientVersion < GameConfig.serverMinClientVersion)
                    {
                        if (!initializeOnly || string.IsNullOrEmpty(returnTo))
                        {
                            // Example: server versions {3, 4} give maxv 4, so client API 5 means
                            // Maintenance (client ahead of server) and client API 2 means
                            // VersionTooOld.
                            int maxv = -1;
                            for (var i = 0; i < GameConfig.serverApiVersions.Length; ++i)
                                maxv = Mathf.Max(GameConfig.serverApiVersions[i], maxv);

                            UpdateGameScreen.status = GameConfig.CLIENT_API_VERSION > maxv ? UpdateGameScreenStatus.Maintenance : UpdateGameScreenStatus.VersionTooOld;
                            SceneManager.LoadScene("update_game");
                            yield break;
                        }
                    }
                }
                else
                {
                    // These four codes mean the server could not serve the request rather than
                    // rejecting it; only with one of them and a usable save does loading go on
                    // offline.
                    if (r.error.code == "http_error" || r.error.code == "invalid_response" || r.error.code == "server_error" || r.error.code == "maintenance")
                    {
                        isOffline = true;
                    }

                    if (saveData == null || !isOffline)
                    {
                        if (!initializeOnly || string.IsNullOrEmpty(returnTo))
                        {
                            // Any other error, or no usable save, leads to update_game:
                            // Maintenance for "maintenance", otherwise Check.
                            UpdateGameScreen.status = r.error.code == "maintenance" ? UpdateGameScreenStatus.Maintenance : UpdateGameScreenStatus.Check;
                            SceneManager.LoadScene("update_game");
                            yield break;
                        }
                    }
                }
            }

            if (saveData != null)
            {
                // The saved session is continued when the config request failed with an offline
                // code or CheckImportant returns true; isOffline is cleared because the
                // ContinueGame result decides from here.
                if (isOffline || saveData.CheckImportant())
                {
                    isOffline = false;
                    using (var r = Remote.current.ContinueGame(saveData.SessionToken))
                    {
                        while (r.status == RemoteRequestStatus.Working)
                            yield return null;

                        // Network-type failures still log in from the local save, so play can go
                        // on offline.
                        if (r.status == RemoteRequestStatus.Success || r.error.code == "http_error" || r.error.code == "invalid_response" || r.error.code == "server_error" || r.error.code == "maintenance")
                        {
                            // Stepped by hand, passing each yielded value on, so the same
                            // enumerator is kept and its Result can be read below.
                            var op = Player.current.Login(saveData, r);
                            while (op.MoveNext())
                                yield return op.Current;

                            if (r.status != RemoteRequestStatus.Success)
                            {
                                var dateSaveUtc = Player.current.lastTimeSaveUtc;
                                var timeCurrent = DateTime.UtcNow;
                                
                                // 432000 seconds is five days. Example: if the last save was six
                                // days ago and the server is unreachable, the player is logged out
                                // and sent to update_game with ExceededOffline.
                                if (dateSaveUtc + TimeSpan.FromSeconds(432000d) < timeCurrent)
                                {
                                    var logout = Player.current.Logout(RemoveMode.None);
                                    while (logout.MoveNext())
                                        yield return null;
                                    
                                    UpdateGameScreen.status = UpdateGameScreenStatus.ExceededOffline;
                                    SceneManager.LoadScene("update_game");
                                    yield break;
                                }

                            }

                            if (op.Result != PlayerLoginResult.Success)
                            {
                                var logout = Player.current.Logout(RemoveMode.None);
                                while (logout.MoveNext())
                                    yield return null;

                                // UpdateRequired maps to "update_required"; every other failed
                                // login result maps to "cant_login".
                                LobbyScreen.error = op.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login";
                                SceneManager.LoadScene("lobby");
                                yield break;
                            }

                            Player.current.Save(false);
                            // Opens the recorded return scene, or main when none was recorded.
                            SceneManager.LoadScene(returnTo.IfEmpty("main"));
                            yield break;
                        }
                        else
                        {
                            if (r.error.code == "not_authenticated")
                            {
                                LobbyScreen.error = "not_authenticated";
                                SceneManager.LoadScene("lobby");
                                yield break;
                            }
                            else
                            {
                                LobbyScreen.error = "cant_continue";
                                SceneManager.LoadScene("lobby");
                                yield break;
                            }
                        }
                    }
                }
            }


            // An initialize-only request with a return scene ends here, after config and save
            // handling but without a provider login.
            if (initializeOnly && !string.IsNullOrEmpty(returnTo))
            {
                SceneManager.LoadScene(returnTo);
                yield break;
            }

            yield return StartCoroutine(this.Login(saveData != null ? saveData.SessionToken : null));

            // Goes to the game only when online and either a register provider type is set or a
            // return scene was recorded; otherwise the lobby.
            if (Player.current.isOnline && (Player.current.cache.registerType != RegisterProviderType.None || !string.IsNullOrEmpty(returnTo)))
            {
                SceneManager.LoadScene(returnTo.IfEmpty("main"));
            }
            else
            {
                SceneManager.LoadScene("lobby");
            }

        }

        #region Public methods

        /// <summary>
        /// Reloads the loader for a full login, then returns to the current scene.
        /// </summary>
        public static void TryLogin()
        {
            s_sceneToReturn = SceneManager.GetActiveScene().name;
            s_initializeOnly = false;
            s_restart = false;
            SceneManager.LoadScene("loader");
        }

        /// <summary>
        /// Reloads the loader to fetch config and handle the save, then returns to the current
        /// scene without a fresh login when possible.
        /// </summary>
        public static void InitializeGame()
        {
            s_sceneToReturn = SceneManager.GetActiveScene().name;
            s_initializeOnly = true;
            s_restart = false;
            SceneManager.LoadScene("loader");
        }

		/// <summary>
		/// Clears the return scene, so after the restart flow the player lands on main or the
		/// lobby.
		/// </summary>
		public static void Restart()
		{
			s_sceneToReturn = null;
			s_initializeOnly = false;
			s_restart = true;
			Loader.LoadLevel("loader");
		}
        #endregion

        private IEnumerator Login(string oldSessionToken)
        {
            var provider = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);

            // If the provider is not initialized this waits a single frame, then starts its login
            // and polls until it reports completion.
            if (!provider.isInitialized)
                yield return null;

            var op = provider.Login(this, oldSessionToken);
            while (!op.IsCompleted)
                yield return null;
        }

        /// <summary>
        /// Recursively sets the layer on this object and every descendant, depth first; going
        /// through children in reverse order does not change the result.
        /// </summary>
        private static void SetLayer(Transform transform, int layer)
        {
            transform.gameObject.layer = layer;

            for (var i = transform.childCount - 1; i >= 0; --i)
                SetLayer(transform.GetChild(i), layer);
        }
    }
}
