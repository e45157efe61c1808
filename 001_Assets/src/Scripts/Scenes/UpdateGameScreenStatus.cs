namespace BravelandOnline
{
    /// <summary>Why the update screen is shown: an update is available (the client is too old), or the game can't go on.</summary>
    public enum UpdateGameScreenStatus
    {
        UpdateAvailable = 0,
        VersionTooOld = UpdateAvailable,
        Maintenance,
        ExceededOffline,
        Check,

        ServerMaintenance = Maintenance,
    }
}
