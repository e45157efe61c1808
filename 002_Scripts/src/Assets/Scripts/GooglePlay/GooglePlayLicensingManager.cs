/*
 * Runs license checks through a static Java class. Configure sets its public key and salt.
 * CheckLicense stores the callback under the id that the check returns, and the Java side answers
 * by calling the licensing callback method with that id. The latest decisive status is kept for
 * isLicensed.
 */
using System;

using UnityEngine;

namespace RalteNex.GooglePlay {
    public sealed class GooglePlayLicensingManager : GlobalSingletonBehaviour<GooglePlayLicensingManager>
    {
        AndroidJavaClass _plugin;
        bool _lastLicenseCheck = true;

        /// <summary>
        /// When Unity's genuine check is available and reports a modified app, the answer is false.
        /// Otherwise the last stored result is used, and that starts as true.
        /// </summary>
        public bool isLicensed { get { return !Application.genuineCheckAvailable || Application.genuine ? _lastLicenseCheck : false; } }

        protected override void DoAwake()
        {
            _plugin = new AndroidJavaClass("com.belsafen.tech.googleplay.GooglePlayLicensing");
        }
        protected override void DoDestroy()
        {
            _plugin.Dispose();
            _plugin = null;
        }
        protected override string ResolveGameObjectName()
        {
            return "PPGooglePlayLicensingManager";
        }

        public void Configure(string base64Lvl, byte[] salt)
        {
            _plugin.SetStatic("BASE64_PUBLIC_KEY", base64Lvl);
            _plugin.SetStatic("SALT", salt);
        }
        public void CheckLicense(Action<bool> callback)
        {
            UnityPluginManager.StoreCallback(_plugin.CallStatic<string>("checkLicense"), callback);
        }

        void _PPGooglePlay_Callback_LicensingCheck(string notificationId)
        {
            var callback = UnityPluginManager.ExtractCallback<Action<bool>>(notificationId);
            using(var result = _plugin.CallStatic<AndroidJavaObject>("getCheckLicenseResult", notificationId)) {
                var statusCode = result.Get<int>("status");
                // A status of 0 leaves the previous result unchanged; a positive status means
                // licensed and a negative one means not. Example: -1 followed by 0 gives false
                // both times.
                if(statusCode != 0)
                    _lastLicenseCheck = statusCode > 0;

                if(callback != null)
                    callback(_lastLicenseCheck);
            }
        }
    }
}
