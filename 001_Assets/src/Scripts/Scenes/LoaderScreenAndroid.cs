/*
 * Android startup component. It initializes the platform configuration, configures the Google Play
 * licensing manager with a key string and a byte array, then loads the next scene in build order.
 * Handlers turn progress and state events from the expansion-file (OBB) downloader singleton into
 * a status message. OnGUI draws that message centered over the whole screen. When the download
 * completes, the state handler detaches both handlers and either restarts after a passing check or
 * asks the user to restart.
 */
using System;
using UnityEngine;
using RalteNex.GooglePlay;

public class LoaderScreenAndroid : MonoBehaviour
{
    public const String GooglePlayLicensingKey = "YOUR_GOOGLE_PLAY_LICENSING_PUBLIC_KEY";
    
    [NonSerialized]
    private GUIStyle _style;

    /// <summary>
    /// Written by the downloader handlers and read by OnGUI each frame; while it is null an empty
    /// label is drawn.
    /// </summary>
    [NonSerialized]
    private String _message;
  
    private void Start()
    {
        RalteNex.PlatformConfiguration.Initialize();

        GooglePlayLicensingManager.current.Configure(
            GooglePlayLicensingKey, new byte[] {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00
            });

        // Needs a scene after this one in the build settings, since the index is simply the
        // current one plus one.
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex + 1);
    }

    private void HandleProgress(object sender, GooglePlayObbDownloaderProgressEventArgs e)
    {
        // Rounds the remaining time to whole seconds so the {2:g} format shows no fraction: 83.6 s
        // becomes 84 s, shown as 0:01:24. {0:N0} and {1:N0} print the byte counts with group
        // separators and no decimals.
        TimeSpan eta = TimeSpan.FromSeconds(Math.Round(e.timeRemaining.TotalSeconds));
        _message = String.Format("Downloading cache file...\r\n{0:N0} / {1:N0}\r\nTime remaining: {2:g}\r\nSpeed: {3} KB/S", e.overallProgress, e.overallTotal, eta, e.currentSpeed);
    }

    private void HandleStateChanged(object sender, GooglePlayObbDownloaderStateChangedEventArgs e)
    {
        // Each listed state maps to a fixed message; any state not listed falls to the default
        // branch, which shows the state's name.
        switch(e.state)
        {
            case GooglePlayObbDownloaderState.Idle:
                _message = "Waiting...";
                break;
            case GooglePlayObbDownloaderState.FetchingUrl:
                _message = "Fetching URL...";
                break;
            case GooglePlayObbDownloaderState.Connecting:
                _message = "Connecting...";
                break;
            case GooglePlayObbDownloaderState.Downloading:
                _message = "Downloading cache file...";
                break;
            case GooglePlayObbDownloaderState.PausedNetworkUnavailable:
                _message = "Waiting for network...";
                break;
            case GooglePlayObbDownloaderState.PausedByRequest:
                _message = "Paused";
                break;
            case GooglePlayObbDownloaderState.PausedWifiDisabled:
                _message = "Wi-Fi is disabled. Waiting for cellular...";
                break;
            case GooglePlayObbDownloaderState.PausedNeedCellularPermission:
                _message = "Waiting for cellular...";
                break;
            case GooglePlayObbDownloaderState.PausedWifiDisabledNeedCellularPermission:
                _message = "Wi-Fi is disabled. Waiting...";
                break;
            case GooglePlayObbDownloaderState.PausedNeedWifi:
                _message = "Waiting for Wi-Fi...";
                break;
            case GooglePlayObbDownloaderState.PausedRoaming:
                _message = "Roaming mode. Waiting...";
                break;
            case GooglePlayObbDownloaderState.PausedSdcardUnavailable:
                _message = "Waiting for SD card...";
                break;
            case GooglePlayObbDownloaderState.FailedUnlicensed:
                _message = "Application is not licensed on Google Play";
                break;
            case GooglePlayObbDownloaderState.FailedFetchingUrl:
                _message = "Failed fetching URL";
                break;
            case GooglePlayObbDownloaderState.FailedSdcardFull:
                _message = "SD card is full";
                break;
            case GooglePlayObbDownloaderState.FailedCanceled:
                _message = "Canceled";
                break;
            case GooglePlayObbDownloaderState.Completed:
                // Both handlers are removed before the check so later events cannot overwrite the
                // final message.
                AutoSingletonBehaviour<GooglePlayObbDownloader>.current.Progress -= this.HandleProgress;
                AutoSingletonBehaviour<GooglePlayObbDownloader>.current.StateChanged -= this.HandleStateChanged;
                
                // A passing check restarts through the downloader; a failed one leaves a message
                // asking the user to restart by hand.
                if (AutoSingletonBehaviour<GooglePlayObbDownloader>.current.Check())
                {
                    _message = "Download complete. Restarting...";
                    AutoSingletonBehaviour<GooglePlayObbDownloader>.current.Restart();
                }
                else
                {
                    _message = "Cache file verification failed.\r\nPlease restart the application.";
                }
                break;
            default:
                _message = String.Format("Error ({0})\nTry rebooting your smartphone.", e.state.ToString());
                break;
        }
    }
    
    private void OnGUI()
    {
        var R = new Rect(0, 0, Screen.width, Screen.height);
        
        // Built on the first OnGUI call and then reused, because GUI.skin can only be read inside
        // OnGUI.
        if (this._style == null)
        {
            this._style = new GUIStyle(GUI.skin.label);
            this._style.fontSize = 20;
            this._style.alignment = TextAnchor.MiddleCenter;
        }

        GUI.color = Color.white;
        GUI.Label(R, _message ?? String.Empty, this._style);
    }
}
