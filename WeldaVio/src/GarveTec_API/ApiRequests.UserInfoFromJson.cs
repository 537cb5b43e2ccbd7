/*
 * Builds a UserInfo from a parsed JSON user record. When its extraInfo holds a
 * "weldavioWindowsLicense" object, it also attaches a LicenseInfo built from that object,
 * including its language list.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace WeldaVio.GarveTec_API
{
    public partial class ApiRequests
    {
        public UserInfo UserInfoFromJson(dynamic jUserInfo)
        {
            var userInfo = new UserInfo((string) jUserInfo.username, (string) jUserInfo.name, (string) jUserInfo.email);
            // An empty extraInfo object has no values, so the user is returned without license
            // info.
            if (((JToken) jUserInfo.extraInfo).HasValues)
            {
                dynamic jLicenseInfo = ((JObject) jUserInfo.extraInfo)["weldavioWindowsLicense"];
                if (jLicenseInfo != null)
                {
                    // The expiry string is parsed with Danish culture rules, so the day comes
                    // before the month.
                    var licenseInfo = new LicenseInfo((string) jLicenseInfo.description,
                        (string) jLicenseInfo.product,
                        (string) jLicenseInfo.licenseType,
                        Convert.ToDateTime((string) jLicenseInfo.expires, new CultureInfo("da-DK")),
                        (bool) jLicenseInfo.expired,
                        (string) jLicenseInfo.status);
                    if (jLicenseInfo.settings.languages != null)
                    {
                        foreach (string lang in jLicenseInfo.settings.languages)
                        {
                            // "se-SE" is rewritten to "sv-SE", the standard culture name for
                            // Swedish; every other code is copied unchanged.
                            if (lang == "se-SE")
                                licenseInfo.Settings.Languages.Add("sv-SE");
                            else
                                licenseInfo.Settings.Languages.Add(lang);
                        }
                    }
                    userInfo.AWLicenseInfo = licenseInfo;
                }
            }
            return userInfo;
        }
    
    }
}
