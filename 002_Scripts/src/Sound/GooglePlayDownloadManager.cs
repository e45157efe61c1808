/*
 * States reported for an Obb download: setup and progress stages, pauses with their cause, then
 * failures. The values count up from Unknown at zero in declaration order.
 */
using UnityEngine;

#region Obb Download


namespace RalteNex.GooglePlay {
    public enum GooglePlayObbDownloaderState {
        Unknown,
        Idle, 
        FetchingUrl,
        Connecting,
        Downloading, 
        Completed,
        PausedNetworkUnavailable, 
        PausedByRequest, 
        PausedWifiDisabledNeedCellularPermission,
        PausedNeedCellularPermission, 
        PausedWifiDisabled, 
        PausedNeedWifi,
        PausedRoaming,
        PausedNetworkSetupFailure,
        PausedSdcardUnavailable,
        FailedUnlicensed, 
        FailedFetchingUrl,
        FailedSdcardFull,
        FailedCanceled,
        Failed
    };
}
#endregion
