using System.Net;

namespace WeldaVio.Helpers
{
    /// <summary>
    /// Creates the web requests of the program, with the user's session id when there is one.
    /// </summary>
    public static class WebRequestFactory
    {
        public const string SessionIdHeader = "GarveTec-User-Session-ID";

        public static HttpWebRequest CreateWebRequest(string url, string sessionId = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "WeldaVio/" + WeldaVioService.Version;
            if (!string.IsNullOrEmpty(sessionId))
                request.Headers.Add(SessionIdHeader, sessionId);
            return request;
        }
    }
}
