/*
 * Wraps a Java OBB downloader instance. Check, Download and Restart drive it, app pause
 * disconnects it and resume reconnects it. The Java side reports back by calling the two callback
 * methods, which raise StateChanged and Progress. The event arguments copy their values out of the
 * Java data, so handlers may keep them after returning.
 */
using System;

using UnityEngine;

namespace RalteNex.GooglePlay {
    public class GooglePlayObbDownloader : AutoSingletonBehaviour<GooglePlayObbDownloader>
    {
        AndroidJavaObject _downloader;

        public event EventHandler<GooglePlayObbDownloaderStateChangedEventArgs> StateChanged;
        public event EventHandler<GooglePlayObbDownloaderProgressEventArgs> Progress;

        protected override void DoAwake()
        {
            _downloader = new AndroidJavaObject("com.belsafen.tech.googleplay.obb.ObbDownloader");
        }

        protected override void DoDestroy()
        {
            if(_downloader != null) {
                _downloader.Dispose();
                _downloader = null;
            }

            // Clearing both events on destroy drops every subscriber reference held by this
            // object.
            StateChanged = null;
            Progress = null;
        }

        public bool Check()
        {
            return _downloader.Call<bool>("check");
        }
        public void Download()
        {
            _downloader.Call("download");
        }
        public void Restart()
        {
            _downloader.Call("restart");
        }

        protected override string ResolveGameObjectName()
        {
            return "PPGooglePlayObbDownloader";
        }

        void OnApplicationPause(bool pause)
        {
            _downloader.Call(pause ? "disconnect" : "connect");
        }

        void _PPGooglePlay_Callback_DownloadStateChanged(string newState)
        {
            if(StateChanged != null) {
                // The state arrives as a decimal string, and int.Parse throws on non-numeric text.
                // Any integer is cast to the enum as it is.
                StateChanged(this, new GooglePlayObbDownloaderStateChangedEventArgs((GooglePlayObbDownloaderState)int.Parse(newState)));
            }
        }
        void _PPGooglePlay_Callback_DownloadProgress(string notificationId)
        {
            // The data wrapper is disposed as soon as the handlers return, so they must rely on
            // the event args, which have already copied the values.
            using(var data = UnityPluginManager.Android.RecoverData(notificationId)) {
                if(Progress != null) {
                    Progress(this, new GooglePlayObbDownloaderProgressEventArgs(data));
                }
            }
        }
    }

    public class GooglePlayObbDownloaderStateChangedEventArgs : EventArgs
    {
        public GooglePlayObbDownloaderStateChangedEventArgs(GooglePlayObbDownloaderState state)
        {
            this.state = state;
        }

        public GooglePlayObbDownloaderState state { get; private set; }
    }

    public class GooglePlayObbDownloaderProgressEventArgs : EventArgs
    {
        public GooglePlayObbDownloaderProgressEventArgs(AndroidJavaObject data)
        {
            // The remaining time is read as milliseconds, and the speed is read as a float.
            overallTotal = data.Get<long>("mOverallTotal");
            overallProgress = data.Get<long>("mOverallProgress");
            timeRemaining = TimeSpan.FromMilliseconds(data.Get<long>("mTimeRemaining"));
            currentSpeed = data.Get<float>("mCurrentSpeed");
        }

        public long overallTotal { get; private set; }
        public long overallProgress { get; private set; }
        public TimeSpan timeRemaining { get; private set; }
        public float currentSpeed { get; private set; }
    }
}
