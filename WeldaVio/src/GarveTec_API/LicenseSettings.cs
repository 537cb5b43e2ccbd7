/*
 * Plain data holders for a license: LicenseInfo stores its description, product, type, expiry
 * date, expired flag and status as given, and starts with a LicenseSettings whose Languages list
 * is empty.
 */
using System.Collections.Generic;

namespace WeldaVio.GarveTec_API
{
    public class LicenseSettings
    {
        public List<string> Languages;

        public LicenseSettings()
        {
            Languages = new List<string>();
        }
    }

    public class LicenseInfo
    {
        public string Description;
        public string Product;
        public System.DateTime Expires;
        public string LicenseType;
        public bool Expired;
        public string Status;
        public LicenseSettings Settings;

        public LicenseInfo(string description, string product, string licenseType, System.DateTime expires, bool expired, string status)
        {
            Description = description;
            Product = product;
            LicenseType = licenseType;
            Expires = expires;
            // Expired is stored exactly as passed in; nothing here compares Expires with the
            // current time.
            Expired = expired;
            Status = status;
            Settings = new LicenseSettings();
        }
    }
}
