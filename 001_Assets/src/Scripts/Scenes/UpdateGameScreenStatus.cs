/*
 * Aliases share values: VersionTooOld equals UpdateAvailable, and ServerMaintenance equals
 * Maintenance.
 */
namespace BravelandOnline
{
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
