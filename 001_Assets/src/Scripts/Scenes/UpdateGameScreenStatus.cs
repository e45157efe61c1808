namespace BravelandOnline
{
    /// <summary>Why the update screen is shown.</summary>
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
