/*
 * Forwards ad commands to a static Java class that is opened on awake and released on destroy. No
 * results come back by callback, so interstitial readiness has to be polled through
 * isInterstitialLoaded.
 */
using UnityEngine;

namespace RalteNex.GooglePlay {
    public sealed class GooglePlayAdsManager : Singleton<GooglePlayAdsManager>
    {
        AndroidJavaClass _plugin;

        /// <summary>
        /// _plugin is null before this runs and after DoDestroy, so every other member needs the
        /// object to be awake.
        /// </summary>
        protected override void DoAwake()
        {
            _plugin = new AndroidJavaClass("com.belsafen.tech.googleplay.GooglePlayAds");
        }
        protected override void DoDestroy()
        {
            _plugin.Dispose();
            _plugin = null;
        }
        protected override string ResolveGameObjectName()
        {
            return "PPGooglePlayAdsManager";
        }

        public bool isInterstitialLoaded { get { return _plugin.CallStatic<bool>("isInterstitialLoaded"); } }
        /// <summary>
        /// Writes the id straight into a static Java field, whereas CreateAd takes its own id as an
        /// argument.
        /// </summary>
        public void Configure(string adUnitId)
        {
            _plugin.SetStatic("AD_UNIT_ID", adUnitId);
        }
        public void AddTestDevice(string deviceId)
        {
            _plugin.CallStatic("addTestDevice", deviceId);
        }
        public void PreloadInterstitial()
        {
            _plugin.CallStatic("preloadInterstitial");
        }
        public void ShowInterstitial(bool onlyOnce)
        {
            _plugin.CallStatic("showInterstitial", onlyOnce);
        }
        public void CreateAd(string adUnitId, bool bottom)
        {
            _plugin.CallStatic("createAd", adUnitId, bottom);
        }
        public void ShowAd()
        {
            _plugin.CallStatic("showAd");
        }
        public void HideAd()
        {
            _plugin.CallStatic("hideAd");
        }
        public void DestroyAd()
        {
            _plugin.CallStatic("destroyAd");
        }
    }

}
