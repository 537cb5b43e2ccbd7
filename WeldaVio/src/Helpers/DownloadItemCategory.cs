/*
 * Download lifecycle statuses, from pending through unzipped, cancelled or error, and the
 * dictionary or voice item kinds.
 */
using System.Collections.Generic;

namespace WeldaVio.Helpers
{
    public enum DownloadItemStatus
    {
        Pending,
        Downloading,
        Downloaded,
        Unzipping,
        Unzipped,
        Cancelled,
        Error
    }

    public enum DownloadItemType
    {
        Dictionary,
        Voice
    }
}
