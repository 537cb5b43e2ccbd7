/*
 * Download item stages, valued 0 to 6, with NotStarted as the default of an unassigned status.
 */
namespace WeldaVio.OfflineContent
{
    public enum DownloadItemStatus
    {
        NotStarted,
        Downloading,
        Downloaded,
        Unzipping,
        Unzipped,
        Cancelled,
        Error
    }
}
