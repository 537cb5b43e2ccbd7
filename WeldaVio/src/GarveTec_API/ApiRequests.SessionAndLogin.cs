/*
 * Handles login, logout and user lookup for the service, and keeps the machine id in step with a
 * cookie container. The constructor and SetMachineId both put the configured machine id into the
 * shared cookie jar as an MID cookie. Login posts the credentials, stores the returned session id
 * in the configuration and maps the returned user.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using WeldaVio.Configuration;
using WeldaVio.Helpers;
using Newtonsoft.Json.Linq;

namespace WeldaVio.GarveTec_API
{
    public partial class ApiRequests
    {
        private const string STATS_URL = "http://stats.example/stats/insert";

        private IConfiguration _configuration;
        private string _errorCode;
        private string _errorMessage;
        private string _application = "weldavio_windows";
        private string _product = "WeldaVio Windows";
        private int _profileVersion = 2;

        private System.Net.CookieContainer _cookieJar = new CookieContainer();
        private EventHandlerList Events = new System.ComponentModel.EventHandlerList();

        public ApiRequests(IConfiguration configuration)
        {
            _configuration = configuration;
            // The machine id goes into the jar when the object is built, scoped to the service
            // host and its root path.
            _cookieJar.Add(new System.Uri("https://service.example"), new Cookie("MID", _configuration.MachineId, "/", "service.example"));
        }

        public UserInfo Login(string username, string password, bool remember = false)
        {
            JObject data = new JObject();
            data.Add("username", username);
            data.Add("password", password);
            data.Add("remember", remember);
            dynamic result = SendRequest("login", data);

            // A null response and any status other than "success" both return null, so the caller
            // cannot tell a failed request from rejected credentials.
            if (
                result != null &&
                result.status == "success"
                )
            {
                // The session id is kept on the configuration, not on this object.
                _configuration.SessionId = (string)result.data.userSessionId;
                return UserInfoFromJson(result.data.user);
            }
            else
            {
                return null;
            }
        }

        public void Logout()
        {
            SendRequest("logout");
        }

        public void SetMachineId(string MID)
        {
            _configuration.MachineId = MID;
            // Adding a cookie with the same name, domain and path replaces the earlier MID value
            // in the jar.
            _cookieJar.Add(new System.Uri("https://service.example"), new Cookie("MID", _configuration.MachineId, "/", "service.example"));
        }

        public UserInfo GetUserInfo()

        {
            dynamic result = SendRequest("getUserInfo");
            if (
                result != null &&
                (string)result.status == "success"
                )
            {
                // Unlike in Login, the user fields sit directly under data, not under a nested
                // user key.
                return UserInfoFromJson(result.data);
            }
            else
            {
                return null;
            }
        }
    }
}
