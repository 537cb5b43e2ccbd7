// Stand-in for the WeldaVio web service: accounts, sessions, sign-in and licences. Sign-in
// checks the password the stand-in holds, and a signed-in user has no valid licence (it has
// expired), so the program refuses the account as it would any unlicensed one. Solmerix licence
// activation and Solmerix sign-in always refuse.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WeldaVio.Stubs.Server
{
    public class Account
    {
        public string Username;
        public string Password;
        public string Name;
        public string Email;
        public int OcrUsed;
        public int OcrTotal = 3;
        /// <summary>Profiles by product, then by profile name.</summary>
        public Dictionary<string, Dictionary<string, JObject>> Profiles = new Dictionary<string, Dictionary<string, JObject>>();
    }

    public class Session
    {
        public Account Account;
        public bool Expired;
    }

    public partial class StubServer
    {
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();

        public StubServer()
        {
            AddAccount("tester", "tester-password", "Test User", "tester@example.org");
        }

        public Account AddAccount(string username, string password, string name, string email)
        {
            lock (_lock)
            {
                var account = new Account { Username = username, Password = password, Name = name, Email = email };
                _accounts[username] = account;
                return account;
            }
        }

        /// <summary>Lets a session run out, as the service does after a while.</summary>
        public void ExpireSession(string sessionId)
        {
            lock (_lock)
                _sessions[sessionId].Expired = true;
        }

        private JObject License(Call call)
        {
            // Licence keys are not sold through the stand-in: every key is refused.
            return Error("LICENSE_LICENSE_KEY_INVALID");
        }

        private JObject User(Call call)
        {
            var p = call.Parameters;
            switch (call.Action)
            {
                case "usernameAvailable":
                    return Success(!_accounts.ContainsKey((string)p["username"] ?? ""));
                case "login":
                    Account account;
                    if (!_accounts.TryGetValue((string)p["username"] ?? "", out account) || account.Password != (string)p["password"])
                        return Error("USER_LOGIN_FAILED");
                    return Success(NewSession(account));
                case "solmerixLogin":
                    return Error("API_KEY_INVALID");
                case "logout":
                    _sessions.Remove(call.SessionId);
                    return Success(true);
                case "getUserInfo":
                    return Success(UserJson(call.Account));
                case "validateSession":
                    Session session;
                    return Success(_sessions.TryGetValue((string)p["userSessionId"] ?? "", out session) && !session.Expired);
                case "extendSession":
                    if (!_sessions.TryGetValue((string)p["sessionId"] ?? "", out session))
                        return Success(false);
                    session.Expired = false;
                    return Success(true);
                case "forgotUsernameOrPassword":
                    string email = (string)p["email"] ?? "";
                    if (email == "")
                        return Error("USER_EMAIL_NOT_SET");
                    if (!email.Contains("@"))
                        return Error("USER_EMAIL_INVALID");
                    if (!_accounts.Values.Any(a => a.Email == email))
                        return Error("USER_EMAIL_UNKNOWN");
                    return Success(true);
                case "getOpenIdLoginUrl":
                    return Success(call.BaseUrl + "/user/openIdLogin?provider=" + Uri.EscapeDataString((string)p["provider"] ?? ""));
                default:
                    return Error("ACTION_UNKNOWN");
            }
        }

        /// <summary>A new session of the account, as a sign-in answers it.</summary>
        private JObject NewSession(Account account)
        {
            string sessionId = Guid.NewGuid().ToString("N");
            _sessions[sessionId] = new Session { Account = account };
            return new JObject { { "sessionId", sessionId }, { "user", UserJson(account) } };
        }

        /// <summary>
        /// The page a third-party sign-in ends on: the result as URL-escaped JSON, a new session
        /// of the test account for a provider the service knows, an error code for any other.
        /// </summary>
        private byte[] OpenIdLoginPage(string provider)
        {
            var result = new[] { "Google", "SolleriaFeide", "SolleriaMicrosoft" }.Contains(provider)
                ? Success(NewSession(_accounts["tester"]))
                : Error("USER_OPENID_PROVIDER_INVALID");
            return System.Text.Encoding.UTF8.GetBytes(Uri.EscapeDataString(result.ToString(Newtonsoft.Json.Formatting.None)));
        }

        /// <summary>
        /// The user as the service describes it; the WeldaVio licence it reports has expired.
        /// </summary>
        private static JObject UserJson(Account account)
        {
            var expires = DateTime.Today.AddDays(-1);
            return new JObject
            {
                { "username", account.Username },
                { "name", account.Name },
                { "email", account.Email },
                { "extraInfo", new JObject
                    {
                        { "weldavioWindowsLicense", new JObject
                            {
                                { "description", "Trial" },
                                { "product", "weldavio_windows" },
                                { "licenseType", "trial" },
                                { "expires", expires.ToString("dd-MM-yyyy") },
                                { "expired", true },
                                { "status", "expired" },
                                { "settings", new JObject { { "languages", new JArray() } } }
                            }
                        }
                    }
                }
            };
        }

        private JObject Application(Call call)
        {
            return Success(LatestVersion);
        }
    }
}
