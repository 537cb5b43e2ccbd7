/*
 * Holds OCR request counts as used/total pairs, once for a user overall and once per license id; a
 * new UserOCRRequests starts with an empty per-license list for callers to fill.
 */
using System.Collections.Generic;

namespace WeldaVio.GarveTec_API
{
    public class UserOCRRequests
    {
        public int Used { get; set; }
        public int Total { get; set; }
        public List<LicenseOCRRequests> LicenseRequests { get; set; }

        public UserOCRRequests(int used, int total)
        {
            Used = used;
            Total = total;
            // Never null after construction, so callers can add entries directly.
            LicenseRequests = new List<LicenseOCRRequests>();
        }
    }

    public class LicenseOCRRequests
    {
        public int LicenseId { get; set; }
        public int Used { get; set; }
        public int Total { get; set; }

        public LicenseOCRRequests(int licenseId, int used, int total)
        {
            LicenseId = licenseId;
            Used = used;
            Total = total;
        }
    }
}
