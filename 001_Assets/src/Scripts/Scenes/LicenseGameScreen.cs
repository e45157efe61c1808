/*
 * Shows the version label and a background fitted to the camera, waits until player data and
 * texture loading are done, then either opens battle_start directly or asks the Google Play
 * licensing manager to check the license. The license callback and a 15-second timeout coroutine
 * race each other. The shared _callbackInvoked flag lets only the first of them act, so a result
 * arriving after the timeout alert, or a timeout after a result, does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using BravelandOnline.Core;
using RalteNex;
using RalteNex.Extras;
using RalteNex.GooglePlay;

namespace BravelandOnline
{
    public class LicenseGameScreen : SingletonBehaviour<LicenseGameScreen>
    {
        public PPBackgroundArea background;
        public PPTextMesh versionLabel;

        private Loader _loader;
        private bool _callbackInvoked = false;

        private IEnumerator Start()
        {
            this.versionLabel.text = GameConfig.GetVersionString();
            this._loader = Loader.FinishLoading();

            this.ConfigureBackground(this.GetComponent<Camera>().orthographicSize);

            while (!Player.current.isLoaded)
                yield return null;

            yield return null;

            while (PPTextureManager.current.isLoading)
                yield return null;

            if (GameConfig.needCheckLicense)
            {
                GooglePlayLicensingManager.current.CheckLicense(this.OnLicenseCheck);

                StartCoroutine(this.LicenseCheckTimeoutCoroutine());
            }
            else
            {
                SceneManager.LoadScene("battle_start");
            }
        }

        private void OnLicenseCheck(bool result)
        {
            if (this._callbackInvoked)
                return;

            this._callbackInvoked = true;

            if (result)
            {
                SceneManager.LoadScene("battle_start");
            }
            else
            {
                this._loader.Hide();
                AlertPopup.Create(Localization.GetMessage("NewGameScreen.NoConnect")).onClose = (AlertPopup pop) =>
                {
                    Loader.LoadLevel("lobby");
                };
            }
        }

        private IEnumerator LicenseCheckTimeoutCoroutine()
        {
            yield return new WaitForSeconds(15f);

            if (this._callbackInvoked)
                yield break;

            this._callbackInvoked = true;

            AlertPopup.Create(Localization.GetMessage("NewGameScreen.NoConnect")).onClose = (AlertPopup pop) =>
            {
                Loader.LoadLevel("lobby");
            };
        }

        /// <summary>
        /// Crops the texture's UV rectangle to the camera aspect so the image is not stretched,
        /// then sizes the area to the view plus one unit on each side. Example: camera aspect 2.0
        /// and texture 1.5 gives t = 0.75 and uvArea (0, 0.125, 1, 0.75), the middle three quarters
        /// of the height. With orthographic size 5 (half the visible height), h = 12 and w = 22.
        /// </summary>
        private void ConfigureBackground(float newSize)
        {
            var aspectRatio = this.GetComponent<Camera>().aspect;

            var textureAspect = this.background.size.x / this.background.size.y;
            float h;
            float w;
            if (aspectRatio > textureAspect)
            {
                var t = textureAspect / aspectRatio;
                this.background.uvArea = new Rect(0, 0.5f * (1 - t), 1, t);
            }
            else
            {
                var t = aspectRatio / textureAspect;
                this.background.uvArea = new Rect(0.5f * (1 - t), 0, t, 1);
            }
            h = 2 * newSize + 2;
            w = 2 * aspectRatio * newSize + 2;

            this.background.backgroundSize = new Vector2(w, h);
        }
    }
}
