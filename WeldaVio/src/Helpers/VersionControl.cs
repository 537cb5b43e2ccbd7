using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WeldaVio.GarveTec_API;

namespace WeldaVio.Helpers
{
    /// <summary>
    /// Asks the web service for the newest version of the program.
    /// </summary>
    public static class VersionControl
    {
        /// <summary>
        /// True when the service names a newer version than the given one; false when it names
        /// none or cannot be reached.
        /// </summary>
        public static Task<bool> IsNewVersionAvailable(Version version)
        {
            // Runs the blocking request as a task, so the caller gets a Task to wait on.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    var request = WebRequestFactory.CreateWebRequest(WeldaVioService.WELDAVIO_SCHEME + "://services." + WeldaVioService.WELDAVIO_HOST + "/application/getLatestVersion");
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    // The body is a single form field, parameters, holding the JSON
                    // percent-escaped; for example {"product":"X"} is sent as
                    // parameters=%7B%22product%22%3A%22X%22%7D.
                    byte[] body = Encoding.UTF8.GetBytes("parameters=" + Uri.EscapeDataString(new JObject { { "product", ApiRequests.ApplicationName } }.ToString(Formatting.None)));
                    request.ContentLength = body.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);

                    JObject result;
                    using (var response = request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        result = JObject.Parse(reader.ReadToEnd());

                    Version latest;
                    // A missing status or data, or a version that does not parse, gives false; an
                    // equal version does not count as newer.
                    return (string)result["status"] == "success" && Version.TryParse((string)result["data"], out latest) && latest > version;
                }
                catch (Exception ex)
                {
                    // Any failure, whether network or parsing, is logged and read as no newer
                    // version.
                    Logger.LogException(ex, "Version check failed.");
                    return false;
                }
            });
        }
    }
}
