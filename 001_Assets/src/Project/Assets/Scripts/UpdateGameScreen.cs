/*
 * Shows either a prompt to update the app from the store or, when the static status holds another
 * value, an error message with a retry button. Start waits until the player and textures have
 * loaded, hides the loader, then picks the text and button handler from the status read on entry.
 * The background is sized past the camera view, with its UV area cropped to keep its proportions.
 */
using RalteNex;
using UnityEngine;
using BravelandOnline.Core;

namespace BravelandOnline
{
    public class UpdateGameScreen : SingletonBehaviour<UpdateGameScreen>
    {
        public const string sceneName = "update_game";

        /// <summary>
        /// Set before this scene opens. Zero leads to the store button, and any other value leads
        /// to an error message and retry.
        /// </summary>
        public static UpdateGameScreenStatus status = 0;

        public PPBackgroundArea background;

        public PPTextMesh versionLabel;

        public PPTextMesh label;

        public PPButtonBase button;

        public PPTextMesh buttonLabel;
        
        public static void LaunchUpdate()
        {
            // Tries the market: scheme first and opens the web store page only when that call
            // returns false.
            if (PlatformUtilities.OpenUrl("market://details?id=" + GameConfig.appId))
                return;

            PlatformUtilities.OpenUrl("https://play.google.com/store/apps/details?id=" + GameConfig.appId);
        }

        protected override void DoAwake()
        {
            // Starts game initialization when the scene is entered before the player is loaded.
            if (!Player.current.isLoaded)
                LoaderScreen.InitializeGame();
        }

        private System.Collections.IEnumerator Start()
        {
            // The status is read once, and the static field is set to UpdateAvailable for any
            // later visit.
            var _status = status;
            status = UpdateGameScreenStatus.UpdateAvailable;

            versionLabel.text = GameConfig.GetVersionString();

            var loader = Loader.FinishLoading();

            ConfigureBackground(GetComponent<Camera>().orthographicSize);

            // Waits for the player, then one more frame, then any texture loading, before hiding
            // the loader.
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

            if (_status != 0)
            {
                if (_status == UpdateGameScreenStatus.ServerMaintenance)
                {
                    label.text = Localization.GetMessage("UpdateGameScreen.TechIssues");
                }
                else if (_status == UpdateGameScreenStatus.ExceededOffline)
                {
                    label.text = Localization.GetMessage("UpdateGameScreen.OfflineGame");
                }
                else
                {
                    // Other statuses show one of two connection messages, chosen by whether the
                    // device has any network reachability.
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        label.text = Localization.GetMessage("UpdateGameScreen.CantConnect");
                    }
                    else
                    {
                        label.text = Localization.GetMessage("UpdateGameScreen.CantConnect2");
                    }
                }

                button.Tap = OnRetryTap;
                buttonLabel.text = Localization.GetMessage("UpdateGameScreen.Again");
            }
            else
            {
                button.Tap = OnTap;
            }
        }

        /// <summary>
        /// Example: orthographicSize 5, aspect 2, background 1.5 wide per 1 high. The screen is
        /// wider, so ratio is 0.75 and the UV rect (0, 0.125, 1, 0.75) crops top and bottom. Size
        /// becomes 22 by 12, with the +2 adding one unit beyond each edge.
        /// </summary>
        private void ConfigureBackground(float newSize)
        {
            var aspectRatio = GetComponent<Camera>().aspect;
            var backgroundSize = background.size;
            var scale = backgroundSize.x / backgroundSize.y;
            var h = 2f * newSize + 2f;
            var w = 2f * aspectRatio * newSize + 2f;
            if (aspectRatio > scale)
            {
                var ratio = scale / aspectRatio;
                background.uvArea = new Rect(0f, 0.5f * (1f - ratio), 1f, ratio);
            }
            else
            {
                var ratio = aspectRatio / scale;
                background.uvArea = new Rect(0.5f * (1f - ratio), 0f, ratio, 1f);
            }

            background.backgroundSize = new Vector2(w, h);
        }

        private void OnTap(PPButtonBase button)
        {
            LaunchUpdate();
        }

        private void OnRetryTap(PPButtonBase button)
        {
            LoaderScreen.Restart();
        }
    }
}
