/*
 * Sends one API action to the remote service as a form-encoded POST and returns the parsed JSON
 * reply, or null on failure. SendRequest picks a route segment from the action name, attaches the
 * session id and the shared cookie jar, stores the machine id cookie and records the error fields
 * of an error reply for GetError and GetErrorMessage. Request-start, request-end and
 * connection-error notifications are kept in the component's Events list under static keys, and
 * the Trigger methods call whatever handlers are registered there.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Windows.Forms;
using WeldaVio.Configuration;
using WeldaVio.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Dynamic;
using System.Net;
using System.Text;
using Ionic.Zip;
using System.IO;

/*
 * DESCRIPTION:
 * This class interfaces with a JSON-based API, for handling logging into user
 * accounts, user settings and dictionary lookups.
 */

namespace WeldaVio.GarveTec_API
{
    public partial class ApiRequests
    {
        /// <summary>
        /// the return type, null in case of connection error or JSON error
        /// </summary>
        private JObject SendRequest(string action, JObject parameters = null, string sessionId = null)
        {
            try
            {
                string host = "https://services.garvetec.dk";

                // check if custom sessionId is 
                if (sessionId == null)
                {
                    // An explicit sessionId overrides the configured one for this call only; the
                    // configuration is not changed.
                    sessionId = _configuration.SessionId;
                }

                // The action must match one of these names exactly to pick its route segment; the
                // final URL is base + segment + "/" + action, so "lookup" goes to the dictionary
                // route.
                List<string> actionsInUser = new List<string>()
                {"login", "logout", "validateSession", "getUserInfo", "getOcrRequests", "forgotPassword", "forgotUsername", "forgotUsernameOrPassword"};
                List<string> actionsInProfile = new List<string>()
                {
                    "copyProfile",
                    "getProfileSettings",
                    "setProfileSettings",
                };
                List<string> actionsInDictionary = new List<string>()
                {
                "lookup"
                };
                if (actionsInUser.Find((string str) => str == action) != null)
                {
                    host += "/user";
                }
                else if (actionsInProfile.Find((string str) => str == action) != null)
                {
                    host += "/profile";
                    // Profile actions always carry the profile version as an extra "version" key,
                    // written into the caller's JObject itself.
                    parameters.Add("version", _profileVersion);
                }
                else if (actionsInDictionary.Find((string str) => str == action) != null)
                {
                    host += "/dictionary";
                }
                else
                {
                    // An unlisted action returns null before any network call, and no event is
                    // raised.
                    return null;
                }
                host = host + "/" + action;
                var request = WebRequestFactory.CreateWebRequest(host, sessionId);
                request.Method = "POST";
                // Every request uses the same cookie container, so cookies set by one reply are
                // sent with later requests.
                request.CookieContainer = _cookieJar;
                request.ContentType = "application/x-www-form-urlencoded";

                if (parameters != null)
                {
                    // The whole JSON object is sent compactly as one escaped form field; for
                    // example {"a":1} becomes parameters=%7B%22a%22%3A1%7D.
                    string post = "parameters=" + Uri.EscapeDataString(parameters.ToString(Newtonsoft.Json.Formatting.None));
                    byte[] bytes = Encoding.UTF8.GetBytes(post);
                    request.ContentLength = bytes.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }

                string text = "";
                // HttpWebRequest throws WebException for non-success HTTP statuses as well as for
                // network failures, so both end in the connection-error branch.
                using (var httpResponse = (HttpWebResponse)request.GetResponse())
                {
                    using (var dataStream = httpResponse.GetResponseStream())
                    using (var reader = new StreamReader(dataStream, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }
                }

                // Reads the "MID" cookie for the main domain after every successful response; a
                // reply that sets none keeps the stored machine id.
                Cookie machineIdCookie = request.CookieContainer.GetCookies(new Uri("https://garvetec.dk"))["MID"];
                if (machineIdCookie != null)
                    _configuration.MachineId = machineIdCookie.Value;

                // Text that is not a JSON object makes Parse throw, which the generic catch turns
                // into null without raising the connection-error event.
                JObject result = JObject.Parse(text);

                // The error fields are written only for error replies, so after a later successful
                // call they still hold the previous error.
                if ((string) result["status"] == "error")
                {
                    _errorCode = (string) result["errorCode"];
                    _errorMessage = (string) result["errorMessage"];
                }

                return result;
            }
            catch (WebException)
            {
                // Subscribers to OnConnectionError are told of the failure, while the caller only
                // sees null.
                TriggerConnectionError();
                return null;
            }
            catch (Exception e)
            {
                // Non-network failures, such as a parse error, are only written to the console.
                Console.WriteLine("APIRequest error:" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the errorCode of the last reply whose status was "error", or null if none has
        /// arrived yet.
        /// </summary>
        public string GetError()
        {
            return _errorCode;
        }

        public string GetErrorMessage()
        {
            return _errorMessage;
        }

        /// <summary>
        /// Key objects that identify each event's handler list inside Events; each is used by one
        /// Trigger method and one event.
        /// </summary>
        private static readonly Object EventOnAPIRequestEnd = new Object();
        private static readonly Object EventOnAPIRequestStart = new Object();
        private static readonly Object EventOnConnectionError = new Object();

        private void TriggerAPIRequestStart()
        {
            EventHandler<EventArgs> evt = (EventHandler<EventArgs>) Events[EventOnAPIRequestStart];
            if (evt != null)
            {
                // Handlers receive null instead of an EventArgs instance, so they must not read
                // members of the argument.
                evt(this, null);
            }
        }

        public event EventHandler<EventArgs> OnAPIRequestStart
        {
            add { this.Events.AddHandler(EventOnAPIRequestStart, value); }
            remove { this.Events.RemoveHandler(EventOnAPIRequestStart, value); }
        }

        private void TriggerAPIRequestEnd()
        {
            EventHandler<EventArgs> evt = (EventHandler<EventArgs>) Events[EventOnAPIRequestEnd];
            if (evt != null)
            {
                evt(this, null);
            }
        }

        public event EventHandler<EventArgs> OnAPIRequestEnd
        {
            add { this.Events.AddHandler(EventOnAPIRequestEnd, value); }
            remove { this.Events.RemoveHandler(EventOnAPIRequestEnd, value); }
        }

        private void TriggerConnectionError()
        {
            EventHandler<EventArgs> evt = (EventHandler<EventArgs>) Events[EventOnConnectionError];
            if (evt != null)
            {
                evt(this, null);
            }
        }

        public event EventHandler<EventArgs> OnConnectionError
        {
            add { this.Events.AddHandler(EventOnConnectionError, value); }
            remove { this.Events.RemoveHandler(EventOnConnectionError, value); }
        }
    }
}
