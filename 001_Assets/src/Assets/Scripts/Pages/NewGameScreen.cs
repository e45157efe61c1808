/*
 * Runs the faction-choice screen for starting a new game. DoAwake starts game initialization if
 * the player isn't loaded, and Start waits for the player and textures before binding the three
 * faction buttons. A tap runs StartNewGame, which sets up the local player, asks the remote for a
 * new game and logs in with its reply. It then stores the token, runs the register provider picked
 * by s_idProvider, saves the cache and loads the opening comic. Remote and login failures show an
 * alert and return to the lobby.
 */
using System;
using LitJson;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
	public class NewGameScreen : SingletonBehaviour<NewGameScreen>
	{
#pragma warning disable
		public PPBackgroundArea background;
		public InvalidCredentialsPopup invalidCredentialsPrototype;

		public PPButtonBase knightsButton;
		public PPButtonBase academyButton;
		public PPButtonBase piratesButton;

		/// <summary>
		/// Chooses which RegisterProvider runs after login; StartNewGame resets it to 0 right after
		/// reading it.
		/// </summary>
		public static int s_idProvider = 0;
#pragma warning restore

		protected override void DoAwake()
		{
			if (!Player.current.isLoaded)
			{
				LoaderScreen.InitializeGame();
			}
		}

		IEnumerator Start()
		{
			PPSoundManager.current.PlayMusic(Tables.CityMusic[UnityEngine.Random.Range(0, Tables.CityMusic.Length)], true);

			PlatformExtrasManager.current.LogSuccessfulTutorial("start_tutorial");

			Loader loader = Loader.FinishLoading();

			ConfigureBackground(GetComponent<Camera>().orthographicSize);

			while (!Player.current.isLoaded)
			{
				yield return null;
			}

			yield return null;

			while (PPTextureManager.current.isLoading)
			{
				yield return null;
			}

			loader.Hide();

			// Buttons are bound only after the player and textures have loaded and the loader is
			// hidden.
			knightsButton.Tap = b => StartCoroutine(StartNewGame(CreatureFaction.Knights));
			academyButton.Tap = b => StartCoroutine(StartNewGame(CreatureFaction.Northern));
			piratesButton.Tap = b => StartCoroutine(StartNewGame(CreatureFaction.Pirates));
		}

		IEnumerator StartNewGame(CreatureFaction faction)
		{
			// Disabling every button stops a second tap from starting a parallel run; the
			// remote-error and login-failure paths leave for the lobby instead of re-enabling
			// them.
			knightsButton.IsEnabled = false;
			academyButton.IsEnabled = false;
			piratesButton.IsEnabled = false;

			LoadingPopup loader = LoadingPopup.Create(Localization.GetMessage("NewGameScreen.Connection"), 0.5f, 1f);

			var p = Player.current;

			var newGameRoutine = p.StartNewGame(faction);
			// Pumping the nested enumerator by hand passes its yields through this coroutine and
			// keeps the object, so loginRoutine.Result can be read once it finishes.
			while (newGameRoutine.MoveNext())
			{
				yield return newGameRoutine.Current;
			}

			// The using block disposes the request on every exit, including the yield break paths.
			using (var r = Remote.current.NewGame(faction))
			{
				while (r.status == RemoteRequestStatus.Working)
				{
					yield return null;
				}

				if (r.error != null)
				{
					loader.Close();

					// A version_conflict gets the force-update message and any other error gets a
					// generic one; either way, closing the alert loads the lobby.
					if (r.error.code == "version_conflict")
					{
						AlertPopup.Create(Localization.GetMessage("NewGameScreen.ForceUpdate")).onClose = pop => Loader.LoadLevel("lobby");
					}
					else
					{
						AlertPopup.Create(Localization.GetMessage("NewGameScreen.CantStartNewGame")).onClose = pop => Loader.LoadLevel("lobby");
					}
					yield break;
				}

                var loginRoutine = p.Login(r);
                while (loginRoutine.MoveNext())
                {
                    yield return loginRoutine.Current;
                }

                if(loginRoutine.Result != PlayerLoginResult.Success)
                {
                    // The player is logged out before the error shows; UpdateRequired maps to
                    // update_required and every other result to cant_login.
                    var logoutRoutine = Player.current.Logout(RemoveMode.None);

                    while (logoutRoutine.MoveNext())
                    {
                        yield return null;
                    }

                    LobbyScreen.ShowError(loginRoutine.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login", () =>
                    {
                        Loader.LoadLevel("lobby");
                    });

                    yield break;
                }

				p.cache.remoteToken = r.result.String("token");
			}

			PlatformExtrasManager.current.TrackNewGame();

			RegisterProvider provider = RegisterProvider.GetRegisterProvider(s_idProvider);

			RegisterProviderOperation result = provider.NewGame(this);

			s_idProvider = 0;

			while (!result.IsCompleted)
			{
				yield return null;
			}

			// A failed provider only closes the popup; the cache is still saved and the comic
			// still loads.
			if (!result.IsSuccessful)
			{
				loader.Close();
			}

			var op = SaveManager.current.SaveCache(p);


			while (!op.IsCompleted)
			{
				yield return null;
			}

			Loader.LoadLevel("comics_start");
		}

		void ConfigureBackground(float newSize)
		{
			float cameraAspect = GetComponent<Camera>().aspect;
			Vector2 bgSize = background.size;
			float bgAspect = bgSize.x / bgSize.y;

			float height = 2.0f * newSize + 2;            //  base height has offset = -1    this causes a 1 pixel gap at the top of the screen.  Add 2 to the height to prevent this
			float width = 2.0f * cameraAspect * newSize + 2;//  base width has offset = -1     this causes a 1 pixel gap at the left/right of the screen.  Add 2 to the width to prevent this


			// The background is cropped around its centre to fill the camera. For a 16:9 camera
			// over a 4:3 image, k = 0.75 and the UV rect is (0, 0.125, 1, 0.75), so rows are
			// trimmed top and bottom; a narrower camera trims columns instead.
			if (cameraAspect > bgAspect)
			{
				float k = bgAspect / cameraAspect;
				background.uvArea = new Rect(0, 0.5f * (1 - k), 1, k);
			}
			else
			{
				float k = cameraAspect / bgAspect;
				background.uvArea = new Rect(0.5f * (1 - k), 0, k, 1);
			}

			background.backgroundSize = new Vector2(width, height);
		}
	}
}
