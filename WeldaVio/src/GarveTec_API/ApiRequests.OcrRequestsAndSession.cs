/*
 * Sends named requests through SendRequest and turns the dynamic JSON replies into typed results:
 * the user's OCR request usage, broken down per license, and whether a session id is still valid.
 * Both request methods treat a null reply or any status other than "success" as failure, returning
 * zero counts or false. A separate helper makes an uppercase hex MD5 digest of a string.
 */
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace WeldaVio.GarveTec_API
{
    public partial class ApiRequests
    {
        public UserOCRRequests GetUserOCRRequests()
        {
            JObject jsonObj = new JObject();
            dynamic ret = SendRequest("getOcrRequests", jsonObj, null);
            if (ret != null && (string)ret.status == "success")
            {
                int ocrRequestsUsed = (int)ret.data.used;
                int ocrRequestsTotal = (int)ret.data.total;
                var userOCRRequests = new UserOCRRequests(ocrRequestsUsed, ocrRequestsTotal);

                // Each entry of data.licenseRequests becomes one LicenseOCRRequests added to the
                // user totals read just above.
                foreach (dynamic licenseOCRRequest in (JArray)ret.data.licenseRequests)
                {
                    int licenseId = (int)licenseOCRRequest.licenseId;
                    int licenseOcrRequestsUsed = (int)licenseOCRRequest.ocrRequestsUsed;
                    int licenseOcrRequestsTotal = (int)licenseOCRRequest.ocrRequestsTotal;
                    var licenseOCRRequests = new LicenseOCRRequests(licenseId, licenseOcrRequestsUsed, licenseOcrRequestsTotal);
                    userOCRRequests.LicenseRequests.Add(licenseOCRRequests);
                }
                return userOCRRequests;
            }
            // On failure the result is a usage of 0 out of 0 with no license entries.
            return new UserOCRRequests(0, 0);
        }

        public bool ValidateSession(string sessionId)
        {
            JObject jsonObj = new JObject {
                { "userSessionId", sessionId }
            };
            dynamic ret = SendRequest("validateSession", jsonObj, null);
            if (ret != null && (string)ret.status == "success")
            {
                // On success the data field itself holds the boolean answer.
                return (bool)ret.data;
            }
            return false;
        }

        public string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns any non-ASCII character into '?' before hashing.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes);
            md5.Dispose();

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                // "X2" writes each byte as two uppercase hex digits, so byte 10 becomes "0A" and
                // the 16-byte digest becomes 32 characters.
                sb.Append(hashBytes[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
