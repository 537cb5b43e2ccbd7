/*
 * Wraps the client's calls to a JSON-over-HTTP backend: login and sessions, licensing,
 * per-language profiles, word predictions, dictionary lookups, speech synthesis, OCR uploads and
 * usage statistics. Most public methods build a JObject of parameters and pass it to SendRequest,
 * which posts it as a form field named "parameters", parses the JSON reply, records any error
 * code, and retries once after extending the session when the server reports a missing or invalid
 * session id. The stats and OCR transfer methods post or upload on their own but share the same
 * cookie container, which carries the MID machine cookie that SendRequest copies back into
 * configuration after each call. Abbreviations, phonetic spellings and synthesized speech are
 * cached per instance, and the client's "sv-SE" locale is sent as the server's "se-SE" and mapped
 * back in replies. Failures reach callers as exceptions and through the OnConnectionError and
 * OnInvalidSessionIdError events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Threading;
using WeldaVio.Helpers;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using WeldaVio.NLP;
using WeldaVio.TTS;
using System.ComponentModel;
using WeldaVio.Exceptions;
using System.Globalization;
using System.Linq;
using System.Drawing.Imaging;
using ConfigurationManager = WeldaVio.Core.ConfigurationManager;

namespace WeldaVio.GarveTec_API
{
    public class ApiRequests {
        /// <summary>
        /// Sent as "product" in profile calls and as the GarveTec-Application header on OCR uploads.
        /// </summary>
        public const string ApplicationName = "weldavio_windows";
        /// <summary>
        /// SendRequest adds this as "version" to every profile-service request that does not
        /// already carry one.
        /// </summary>
        private const int PROFILE_VERSION = 3;
        /// <summary>
        /// SendRequest adds this as "version" to every prediction-service request that does not
        /// already carry one.
        /// </summary>
        private const int PREDICTION_VERSION = 6;
        /// <summary>
        /// Keypress and prediction statistics are posted here directly rather than through
        /// SendRequest, so they get no version field, no timeout override, no session retry and no
        /// error events.
        /// </summary>
        private const string STATS_URL = "https://stats.service-host.example/stats/insert";
        /// <summary>
        /// Chosen once in the constructor from WeldaVioService.IS_DEVELOPMENT and returned
        /// unchanged by GetThirdPartyLoginUrl for the UNIC provider.
        /// </summary>
        private readonly string UNIC_LOGIN_URL;
        /// <summary>
        /// Static keys into Events, one for each of the four public events, so each event's
        /// handlers sit in their own slot of the EventHandlerList.
        /// </summary>
        private static readonly object EventOnAPIRequestEnd = new object();
        private static readonly object EventOnAPIRequestStart = new object();
        private static readonly object EventOnConnectionError = new object();
        private static readonly object EventOnInvalidSessionIdError = new object();

        /// <summary>
        /// Code and message of the most recent error reply seen by SendRequest or
        /// GetThirdPartyLoginUrl; a later success does not clear them, and several callers throw
        /// with _errorCode after a non-success status.
        /// </summary>
        private string _errorCode;
        private string _errorMessage;

        /// <summary>
        /// Synthesize searches this list before calling the server, and each fresh synthesis
        /// appends one entry holding the returned audio URL.
        /// </summary>
        private List<TTSCachedResult> _ttsCachedResults = new List<TTSCachedResult>();

        /// <summary>
        /// Keyed by the server-side language code, after "sv-SE" has become "se-SE"; only
        /// successful replies are stored.
        /// </summary>
        private Dictionary<string, List<string>> _cachedAbbreviations = new Dictionary<string, List<string>>();
        private Dictionary<string, PhoneticSpellings> _cachedPhoneticSpellings = new Dictionary<string, PhoneticSpellings>();

        /// <summary>
        /// Shared by every request this instance makes, so cookies set by the server, including
        /// MID, carry from one call to the next.
        /// </summary>
        private CookieContainer _cookieJar = new CookieContainer();
        /// <summary>
        /// Cookies last read back for a request URL, set by SendRequest after each call and by
        /// GetThirdPartyLoginUrl; GetCookieByName reads from here.
        /// </summary>
        private CookieCollection _cookieCollection = new CookieCollection();

        /// <summary>
        /// Holds the handlers for the four custom events defined at the end of the class.
        /// </summary>
        private EventHandlerList Events = new EventHandlerList();

        public ApiRequests()
        {
            // The two URLs point at the same login endpoint and differ only in their query values;
            // the choice is fixed for the life of this instance.
            UNIC_LOGIN_URL = WeldaVioService.IS_DEVELOPMENT ? "https://sso.emu.dk/unilogin/login.cgi?id=UNILOGIN_APP_ID&path=DEV_RETURN_PATH&auth=DEV_AUTH_TOKEN" :
                                                               "https://sso.emu.dk/unilogin/login.cgi?id=UNILOGIN_APP_ID&path=PROD_RETURN_PATH&auth=PROD_AUTH_TOKEN";
            
            // Seeds the MID cookie from stored configuration on the base host before any request
            // is made, so the very first call already carries the machine id.
            _cookieJar.Add(new Uri(WeldaVioService.WELDAVIO_SCHEME + "://" + WeldaVioService.WELDAVIO_HOST), new Cookie("MID", ConfigurationManager.Configuration.MachineId, "/", WeldaVioService.WELDAVIO_HOST));
        }

        public void SetMachineId(string MID)
        {
            // Stores the id in configuration first, so the cookie below and any later
            // configuration read agree on it.
            ConfigurationManager.Configuration.MachineId = MID;
            _cookieJar.Add(new Uri(WeldaVioService.WELDAVIO_SCHEME + "://" + WeldaVioService.WELDAVIO_HOST), new Cookie("MID", ConfigurationManager.Configuration.MachineId, "/", WeldaVioService.WELDAVIO_HOST));
        }

        /// <summary>
        /// Returns the API key the server issues for a license key; any non-success status throws
        /// with the error code SendRequest recorded.
        /// </summary>
        public string ActivateSolmerixLicense(string licenseKey, bool isPortable)
        {
            JObject jParams = new JObject();
            jParams.Add("licenseKey", licenseKey);
            jParams.Add("isPortable", isPortable);

            JObject jResult = SendRequest("license", "activateSolmerixLicense", jParams);
            
            if ((string)jResult["status"] == "success")
            {
                // The key sits under data.apiKey in a success reply.
                return (string)jResult["data"]["apiKey"];
            }

            throw new Exception(_errorCode);
        }

        /// <summary>
        /// Returns the server's boolean verdict from the data field; any non-success status throws
        /// with the recorded error code.
        /// </summary>
        public bool UsernameAvailable(string username)
        {
            JObject jParams = new JObject();
            jParams.Add("username", username);

            JObject jResult = SendRequest("user", "usernameAvailable", jParams);

            if ((string)jResult["status"] == "success")
            {
                return (bool)jResult["data"];
            }

            throw new Exception(_errorCode);
        }

        /// <summary>
        /// On success, stores the returned session id in configuration before building the user, so
        /// later requests send it. Returns null when the reply is missing or the error code is
        /// USER_LOGIN_FAILED.
        /// </summary>
        public UserInfo Login(string username, string password, bool remember = false)
        {
            JObject jParams = new JObject();
            jParams.Add("username", username);
            jParams.Add("password", password);
            jParams.Add("remember", remember);

            JObject jResult = SendRequest("user", "login", jParams);

            if (jResult != null)
            {
                if ((string)jResult["status"] == "success")
                {
                    ConfigurationManager.Configuration.SessionId = (string)jResult["data"]["sessionId"];
                    return UserInfoFromJson((JObject)jResult["data"]["user"]);
                }
                else
                {
                    // USER_LOGIN_FAILED falls through to the null return; every other error code
                    // becomes an exception.
                    if (_errorCode != "USER_LOGIN_FAILED")
                    {
                        throw new Exception(_errorCode);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike Login, any status other than "error" counts as success and the session id is
        /// stored; an "error" status always throws.
        /// </summary>
        public UserInfo SolmerixLogin(string apiKey, bool isPortable)
        {
            JObject jParams = new JObject();
            jParams.Add("apiKey", apiKey);
            jParams.Add("isPortable", isPortable);

            JObject jResult = SendRequest("user", "solmerixLogin", jParams);
            
            if ((string)jResult["status"] == "error")
            {
                throw new Exception(_errorCode);
            }
            else
            {
                ConfigurationManager.Configuration.SessionId = (string)jResult["data"]["sessionId"];
                return UserInfoFromJson((JObject)jResult["data"]["user"]);
            }
        }

        /// <summary>
        /// The reply is ignored; only exceptions raised inside SendRequest reach the caller.
        /// </summary>
        public void Logout()
        {
            SendRequest("user", "logout");
        }

        /// <summary>
        /// Returns null instead of throwing when the reply is missing or not a success.
        /// </summary>
        public UserInfo GetUserInfo()
        {
            JObject jResult = SendRequest("user", "getUserInfo");

            if (jResult != null && (string)jResult["status"] == "success")
            {
                return UserInfoFromJson((JObject)jResult["data"]);
            }

            return null;
        }

        /// <summary>
        /// Builds the user from username, name and email, and attaches license info only when
        /// extraInfo holds a weldavioWindowsLicense object.
        /// </summary>
        public UserInfo UserInfoFromJson(JObject jUserInfo)
        {
            UserInfo userInfo = new UserInfo((string)jUserInfo["username"],
                                             (string)jUserInfo["name"],
                                             (string)jUserInfo["email"]);

            JObject jLicenseInfo = null;

            bool hasExtraInfo = false;
            // An InvalidCastException, thrown directly or wrapped as the inner exception, leaves
            // hasExtraInfo false; any other exception is rethrown.
            try
            {
                hasExtraInfo = jUserInfo["extraInfo"].HasValues;
            }
            catch (Exception jtex)
            {
                var invEx = jtex as InvalidCastException;
                if (invEx == null && jtex.InnerException as InvalidCastException == null) { throw; }
            }
            if (hasExtraInfo)
            {
                // A missing weldavioWindowsLicense leaves jLicenseInfo null, and the user is then
                // returned without license info.
                jLicenseInfo = (JObject)jUserInfo["extraInfo"]["weldavioWindowsLicense"];
            }
            
            if (jLicenseInfo != null)
            {
                // The expires text is parsed with the Danish culture, so it is read in that
                // culture's day-month-year order.
                LicenseInfo licenseInfo = new LicenseInfo((string)jLicenseInfo["description"],
                                                          (string)jLicenseInfo["product"],
                                                          (string)jLicenseInfo["licenseType"],
                                                          Convert.ToDateTime((string)jLicenseInfo["expires"], new CultureInfo("da-DK")),
                                                          (bool)jLicenseInfo["expired"],
                                                          (string)jLicenseInfo["status"]);

                // Every language code is copied as it stands, except "se-SE", which becomes the
                // client's "sv-SE".
                if (jLicenseInfo["settings"]["languages"] != null)
                {
                    foreach (JToken jLanguage in jLicenseInfo["settings"]["languages"])
                    {
                        // Convert Swedish language code.
                        string lang = (string)jLanguage;
                        licenseInfo.Settings.Languages.Add(lang == "se-SE" ? "sv-SE" : lang);
                    }
                }

                userInfo.AWLicenseInfo = licenseInfo;
            }

            return userInfo;
        }

        /// <summary>
        /// Returns the used and total OCR request counts, or null when the reply is missing or
        /// unsuccessful.
        /// </summary>
        public UserOCRRequests GetUserOCRRequests()
        {
            JObject jParams = new JObject();

            JObject jResult = SendRequest("ocr", "getOcrRequests", jParams);

            if (jResult != null && (string)jResult["status"] == "success")
            {
                return new UserOCRRequests((int)jResult["data"]["used"],
                                           (int)jResult["data"]["total"]);
            }

            return null;
        }

        /// <summary>
        /// The id is sent as "userSessionId"; a missing or unsuccessful reply counts as an invalid
        /// session.
        /// </summary>
        public bool ValidateSession(string sessionId)
        {
            JObject jParams = new JObject();
            jParams.Add("userSessionId", sessionId);

            JObject jResult = SendRequest("user", "validateSession", jParams);
            if (jResult != null && (string)jResult["status"] == "success")
            {
                return (bool)jResult["data"];
            }

            return false;
        }

        /// <summary>
        /// SendRequest calls this when a session error arrives. A failure while reading the reply
        /// gives false, but an exception thrown by SendRequest itself, such as a WebException,
        /// propagates because that call sits outside the try.
        /// </summary>
        public bool ExtendSession(string sessionId)
        {
            JObject jParams = new JObject();
            jParams.Add("sessionId", sessionId);

            JObject jResult = SendRequest("user", "extendSession", jParams);
            
            try
            {
                if (jResult != null && (string)jResult["status"] == "success")
                {
                    return (bool)jResult["data"];
                }
            }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Any non-success status throws with the recorded error code; on success nothing is
        /// returned.
        /// </summary>
        public void ForgotUsernameOrPassword(string email, string cultureCode)
        {
            JObject jParams = new JObject();
            jParams.Add("email", email);
            jParams.Add("locale", cultureCode);

            JObject jResult = SendRequest("user", "forgotUsernameOrPassword", jParams);

            if ((string)jResult["status"] != "success")
            {
                throw new Exception(_errorCode);
            }
        }

        /// <summary>
        /// Both names are mapped to the server code before sending; the result is true only for a
        /// success status.
        /// </summary>
        public bool CopyProfile(string profileName, string sourceProfileName)
        {
            // Convert Swedish language code.            
            if (profileName == "sv-SE") profileName = "se-SE";
            if (sourceProfileName == "sv-SE") sourceProfileName = "se-SE";

            JObject jParams = new JObject();
            jParams.Add("name", profileName);
            jParams.Add("sourceProfile", sourceProfileName);
            jParams.Add("product", ApiRequests.ApplicationName);

            JObject jResult = SendRequest("profile", "copyProfile", jParams);

            return (jResult != null && (string)jResult["status"] == "success");
        }

        /// <summary>
        /// Without a profile name the server returns every profile in one object whose property
        /// names are the profile names. Each one is parsed, its name and prediction language are
        /// mapped from "se-SE" to "sv-SE", and it is then added. Returns null on a missing or
        /// unsuccessful reply.
        /// </summary>
        public Profiles GetProfiles()
        {
            Profiles profiles = new Profiles();

            JObject jParams = new JObject();
            jParams.Add("product", ApiRequests.ApplicationName);

            JObject jResult = SendRequest("profile", "getProfileSettings", jParams);

            if (jResult != null && (string)jResult["status"] == "success")
            {
                foreach (var profile in jResult["data"])
                {
                    var jvProfile = (JProperty)profile;
                    string profileName = jvProfile.Name;
                    // Parsing still uses the server name, so any fallback values inside
                    // ParseJsonProfile are derived before the name is mapped.
                    var profileObj = ParseJsonProfile(profileName, (JObject)jvProfile.Value);
                    
                    // Convert Swedish language codes.
                    profileName = profileName == "se-SE" ? "sv-SE" : profileName;
                    if (profileObj.WordPredictionsLanguage == "se-SE")
                        profileObj.WordPredictionsLanguage = "sv-SE";

                    profiles.Add(profileName, profileObj);
                }

                return profiles;
            }

            return null;
        }

        /// <summary>
        /// Requests one profile by its server name. The prediction language is mapped to "sv-SE" in
        /// the JSON before parsing, but for Swedish the profileName handed to ParseJsonProfile
        /// stays "se-SE".
        /// </summary>
        public Profile GetProfile(string profileName)
        {
            // Convert Swedish language code.
            if (profileName == "sv-SE") profileName = "se-SE";

            JObject jParams = new JObject();
            jParams.Add("product", ApiRequests.ApplicationName);
            jParams.Add("profile", profileName);

            JObject jResult = SendRequest("profile", "getProfileSettings", jParams);

            if (jResult != null && (string)jResult["status"] == "success")
            {
                // Convert Swedish language codes.
                if ((string)jResult["data"]["wordPredictionsLanguage"] == "se-SE")
                    jResult["data"]["wordPredictionsLanguage"] = "sv-SE";

                return ParseJsonProfile(profileName, (JObject)jResult["data"]);
            }

            return null;
        }

        /// <summary>
        /// Reads each setting in its own try, so a missing or mistyped field falls back to a
        /// default without losing the others, and the outer catch keeps whatever was parsed if
        /// anything else throws. Casting an absent token to bool or int throws and lands in the
        /// catch, whereas casting it to string yields null; that is why the string fields check for
        /// null and throw explicitly to reach their defaults.
        /// </summary>
        private Profile ParseJsonProfile(string profileName, JObject JsonProfile)
        {
            Profile profile = new Profile();

            try
            {
                try { profile.WordPredictions = (bool)JsonProfile["wordPredictions"]; }
                catch { profile.WordPredictions = true; }
                
                // The fallback is the profile name with "sv-SE" turned into "se-SE"; e.g. a
                // profile "da-DK" with no stored language predicts in "da-DK".
                try
                {
                    if (JsonProfile["wordPredictionsLanguage"] == null) throw new NullReferenceException();
                    profile.WordPredictionsLanguage = (string)JsonProfile["wordPredictionsLanguage"];
                }
                catch { profile.WordPredictionsLanguage = (profileName == "sv-SE" ? "se-SE" : profileName); }
                
                try { profile.WordPredictionsContextIndependent = (bool)JsonProfile["wordPredictionsContextIndependent"]; }
                catch { profile.WordPredictionsContextIndependent = false; }

                // With no stored voice, the fallback is the key of the first entry
                // Voices.GetByLocale gives for the profile's locale ("se-SE" is read as "sv-SE"),
                // or an empty string when that key is null.
                try
                {
                    if (JsonProfile["readerVoice"] == null) throw new NullReferenceException();
                    profile.ReaderVoice = (string)JsonProfile["readerVoice"];
                }
                catch { profile.ReaderVoice = WeldaVio.TTS.Voices.GetByLocale(profileName == "se-SE" ? "sv-SE" : profileName).FirstOrDefault().Key ?? ""; }
                
                try
                {
                    if (JsonProfile["readLetters"] == null) throw new NullReferenceException();
                    profile.ReadLetters = (string)JsonProfile["readLetters"];
                }
                catch { profile.ReadLetters = "off"; }

                try { profile.ReadWords = (bool)JsonProfile["readWords"]; }
                catch { profile.ReadWords = false; }

                try { profile.ReadSentences = (bool)JsonProfile["readSentences"]; }
                catch { profile.ReadSentences = false; }

                try { profile.ReadStopAfterSentence = (bool)JsonProfile["readStopAfterSentence"]; }
                catch { profile.ReadStopAfterSentence = false; }

                try { profile.ScreenReader = (bool)JsonProfile["screenReader"]; }
                catch { profile.ScreenReader = false; }

                // Defaults to 100 when the value is absent or is not an integer.
                try { profile.ProsodyRate = (int)JsonProfile["prosodyRate"]; }
                catch { profile.ProsodyRate = 100;  }

                // Fetched, and cached, before the error types are read, so each default error type
                // can take its WordStart flag from the matching phonetic spelling.
                var phoneticSpellings = GetPhoneticSpellings(profile.WordPredictionsLanguage);
                try
                {
                    // Each property is a "from:to" key mapped to an enabled flag; e.g. "ph:f":
                    // true gives an enabled error type from "ph" to "f", with WordStart taken from
                    // the matching spelling, or true when none matches. An entry that fails to
                    // split or cast is skipped on its own.
                    foreach (var errorType in JsonProfile["defaultErrorTypes"])
                    {
                        var jvErrorType = (JProperty)errorType;

                        try
                        {
                            var fromTo = jvErrorType.Name.Split(':');
                            var ps = phoneticSpellings.GetPhoneticSpelling(fromTo[0], fromTo[1]);
                            profile.DefaultErrorTypes.Add(new ErrorType(
                                fromTo[0],
                                fromTo[1],
                                ps != null ? ps.WordStart : true,
                                (bool)jvErrorType.Value
                            ));
                        }
                        catch { }
                    }
                }
                catch { }

                // Custom types use the same "from:to" keys but always get WordStart true, since no
                // phonetic spelling is looked up for them.
                try
                {
                    foreach (var errorType in JsonProfile["customErrorTypes"])
                    {
                        var jvErrorType = (JProperty)errorType;

                        try
                        {
                            var fromTo = jvErrorType.Name.Split(':');
                            profile.CustomErrorTypes.Add(new ErrorType(
                                fromTo[0],
                                fromTo[1],
                                true,
                                (bool)jvErrorType.Value
                            ));
                        }
                        catch { }
                    }
                }
                catch { }

                // dictionaries
                try
                {
                    // Each property name is the dictionary's key, and its value holds enabled,
                    // name and entries.
                    foreach (var dict in JsonProfile["dictionaries"])
                    {
                        var jvDict = (JProperty)dict;

                        AWDictionary dictObj = new AWDictionary(jvDict.Name);
                        // If the enabled flag cannot be read, Enabled keeps this true, the name
                        // assignment is skipped, and the catch sets the name to "Parse failed".
                        dictObj.Enabled = true; // default
                        try
                        {
                            dictObj.Enabled = (bool)jvDict.Value["enabled"];
                            dictObj.Name = (string)jvDict.Value["name"];
                        }
                        catch { dictObj.Name = "Parse failed"; }

                        // The dictionary is added only after its entries loop finishes, so a
                        // dictionary whose entries are missing or not an array is left out of the
                        // profile.
                        try
                        {
                            foreach (var entry in (JArray)jvDict.Value["entries"])
                            {
                                string entryStr = (string)entry;

                                try
                                {
                                    dictObj.Entries.Add(entryStr);
                                }
                                catch { }
                            }

                            profile.Dictionaries.Add(dictObj);
                        }
                        catch { }
                    }
                }
                catch { }
            }
            catch { }

            return profile;
        }

        /// <summary>
        /// Sends one setting change as a single-item settings array and returns true only for a
        /// success status. OnAPIRequestStart is raised before the request and OnAPIRequestEnd after
        /// it, and these are the only places in the class that raise either event.
        /// </summary>
        public bool SetProfileSetting(string profile, string action, string property, string prototype, object value = null)
        {
            TriggerAPIRequestStart();

            // Convert Swedish language code
            if (profile == "sv-SE") profile = "se-SE";
            
            JObject jParams = new JObject();

            JArray jSettings = new JArray();
            JObject jSetting = new JObject();
            jSetting.Add("profile", profile);
            jSetting.Add("action", action);
            jSetting.Add("prototype", prototype);
            jSetting.Add("property", property);
            // The cast to dynamic makes the conversion to JToken be chosen from the value's
            // run-time type, so e.g. a boxed bool or int is written as a JSON boolean or number.
            jSetting.Add("value", (dynamic)value);
            jSettings.Add(jSetting);

            jParams.Add("product", ApiRequests.ApplicationName);
            jParams.Add("settings", jSettings);

            JObject jResult;
            try
            {
                jResult = SendRequest("profile", "setProfileSettings", jParams);
            }
            finally
            {
                // Raised on failure too, so listeners always leave their busy state.
                TriggerAPIRequestEnd();
            }

            return (jResult != null && (string)jResult["status"] == "success");
        }

        /// <summary>
        /// Returns the data string for the word in the given language, or null when the reply is
        /// missing or unsuccessful.
        /// </summary>
        public string DictionaryLookup(string language, string word)
        {
            JObject jParams = new JObject();
            jParams.Add("language", language);
            jParams.Add("word", word);

            JObject jResult = SendRequest("dictionary", "lookup", jParams);

            if (jResult != null && (string)jResult["status"] == "success")
            {
                return (string)jResult["data"];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Served from the cache after the first successful call for a language. A failed call
        /// returns an empty list without caching it, so the next call asks the server again.
        /// </summary>
        public List<string> GetAbbreviations(string language)
        {
            // Convert Swedish language code.
            if (language == "sv-SE") language = "se-SE";

            // The ?? guard keeps ContainsKey from throwing on a null language.
            if (_cachedAbbreviations.ContainsKey(language ?? ""))
            {
                return _cachedAbbreviations[language];
            }

            JObject jParams = new JObject();
            jParams.Add("language", language);

            JObject jResult = SendRequest("prediction", "getAbbreviations", jParams);

            List<string> abbreviations = new List<string>();
            if(jResult != null && (string)jResult["status"] == "success")
            {
                // The data array becomes the returned list and the cached list alike.
                abbreviations = jResult["data"].ToObject<List<string>>();

                _cachedAbbreviations.Add(language, abbreviations);
            }
            
            return abbreviations;
        }

        /// <summary>
        /// Works like GetAbbreviations: it caches per server language code only on success and
        /// returns an empty collection otherwise.
        /// </summary>
        public PhoneticSpellings GetPhoneticSpellings(string language)
        {
            // Convert Swedish language code.
            if (language == "sv-SE") language = "se-SE";

            if (_cachedPhoneticSpellings.ContainsKey(language ?? ""))
            {
                return _cachedPhoneticSpellings[language];
            }

            JObject jParams = new JObject();
            jParams.Add("language", language);

            JObject jResult = SendRequest("prediction", "getPhoneticSpellings", jParams);

            PhoneticSpellings phoneticSpellings = new PhoneticSpellings();
            if (jResult != null && (string)jResult["status"] == "success")
            {
                // Every item needs from, to, wordStart and category; a missing wordStart makes the
                // bool cast throw, and then nothing is cached.
                foreach (JObject jPhoneticSpelling in (JArray)jResult["data"])
                {
                    phoneticSpellings.Add(new PhoneticSpelling((string)jPhoneticSpelling["from"],
                                                               (string)jPhoneticSpelling["to"],
                                                               (bool)jPhoneticSpelling["wordStart"],
                                                               (string)jPhoneticSpelling["category"]));
                }

                _cachedPhoneticSpellings.Add(language, phoneticSpellings);
            }

            return phoneticSpellings;
        }

        /// <summary>
        /// Sends only the enabled error types, each as its ToString text, with custom transforms
        /// switched on. Returns null on a missing or unsuccessful reply.
        /// </summary>
        public PredictionResult GetPredictions(string text, string language, ErrorTypes errorTypes, bool retry = false)
        {
            // Convert Swedish language code.
            if (language == "sv-SE") language = "se-SE";

            JArray jErrorTypes = new JArray();

            // A null errorTypes sends an empty transforms array.
            if(errorTypes != null) {
                foreach (ErrorType errorType in errorTypes) {
                    if (errorType.Enabled)
                    {
                        string jErrorType = errorType.ToString();
                        jErrorTypes.Add(jErrorType);
                    }
                }
            }
                        
            JObject jParams = new JObject();
            jParams.Add("language", language);
            jParams.Add("text", text);
            jParams.Add("useCustomTransforms", true);
            jParams.Add("transforms", jErrorTypes);

            JObject jResult = this.SendRequest("prediction", "getPredictions", jParams);

            if (jResult != null && (string)jResult["status"] == "success")
            {
                PredictionResult predictionResult = new PredictionResult(text);
                // A success reply must contain both arrays, because the loops below iterate over
                // them.
                JArray jDictionaryPredictions = (JArray)jResult["data"]["dictionary"];
                JArray jSpeechModelPredictions = (JArray)jResult["data"]["speechModel"];

                foreach (JToken jDictionaryPrediction in jDictionaryPredictions)
                {
                    var val = (string)jDictionaryPrediction;

                    predictionResult.DictionaryPredictions.Add(val);
                }

                // Each speech-model prediction gets a fresh ErrorTypes built from its "from:to"
                // transforms, all enabled and with WordStart left null; e.g. ["ph:f"] becomes a
                // single type from "ph" to "f".
                foreach (JObject jSpeechModelPrediction in jSpeechModelPredictions)
                {
                    errorTypes = new ErrorTypes();

                    JArray jErrorTypesArray = (JArray)jSpeechModelPrediction["transforms"];
                    foreach (JToken jErrorType in jErrorTypesArray)
                    {
                        string jErrorTypeString = (string)jErrorType;
                        string[] fromTo = jErrorTypeString.Split(':');
                        errorTypes.Add(new ErrorType(fromTo[0], fromTo[1], null, true));
                    }

                    predictionResult.SpeechModelPredictions.Add(new Prediction((string)jSpeechModelPrediction["word"],
                                                                               errorTypes,
                                                                               (bool)jSpeechModelPrediction["isSpellCorrected"]));
                }

                return predictionResult;
            }

            return null;
        }

        /// <summary>
        /// A null text is treated as empty. A cached result is reused when the voice, text and rate
        /// match, and when marks are wanted only a cached entry with at least one mark qualifies;
        /// e.g. a result cached without marks is skipped for a marks request, and a new entry is
        /// appended.
        /// </summary>
        public TTSResult Synthesize(string voice, string text, int prosodyRate, bool getMarks)
        {
            text = text ?? "";

            var cachedResult = _ttsCachedResults.FirstOrDefault(t =>
                t.Voice == voice && t.Text == text && t.ProsodyRate == prosodyRate && (!getMarks || t.Marks.Count > 0)
            );

            if (cachedResult != null)
            {
                // Cache hits are returned as new MP3 URI results built from the stored text, marks
                // and URL, with no server call.
                return new UriTTSResult(
                    cachedResult.Text,
                    cachedResult.Marks,
                    TTS.Codec.MP3,
                    new Uri(cachedResult.Url)
                );
            }

            JObject jParams = new JObject();
            jParams.Add("voice", voice);
            jParams.Add("text", text);
            jParams.Add("marks", getMarks ? "1" : "0");
            jParams.Add("prosodyRate", prosodyRate);

            JObject jResult = SendRequest("tts", "synthesize", jParams);

            // A text-length error gets its own exception type; every other error code becomes a
            // generic TTSException.
            if ((string)jResult["status"] == "error")
            {
                if ((string)jResult["errorCode"] == "TTS_TEXT_LENGTH_EXCEEDED")
                {
                    throw new TTS.TextLengthExceededTTSException((string)jResult["errorCode"]);
                }

                throw new TTS.TTSException((string)jResult["errorCode"]);
            }

            var ttsMarks = new List<TTSMark>();
            if (getMarks)
            {
                // Marks are read only when requested; each one gives a text span and that span's
                // audio time and duration.
                JArray jMarks = (JArray)jResult["data"]["marks"];
                foreach (JObject jMark in jMarks)
                {
                    TTSMark ttsMark = new TTSMark();
                    ttsMark.TextIndex = (int)jMark["textIndex"];
                    ttsMark.TextLength = (int)jMark["textLength"];
                    ttsMark.AudioTime = (float)jMark["audioTime"];
                    ttsMark.AudioDuration = (float)jMark["audioDuration"];
                    ttsMarks.Add(ttsMark);
                }
            }

            // The URL is stored together with the marks read here, which is an empty list when
            // none were requested; this is what the cache test above relies on.
            _ttsCachedResults.Add(new TTSCachedResult((string)jResult["data"]["url"], voice, text, prosodyRate, ttsMarks));

            return new UriTTSResult(
                text,
                ttsMarks,
                TTS.Codec.MP3,
                new Uri((string)jResult["data"]["url"])
            );
        }

        /// <summary>
        /// Sends keypress timings as offsets from the first one; e.g. times 1000, 1250 and 1400
        /// become start 1000 with keypresses 0, 250 and 400. The list must not be empty: its first
        /// element is read before the try, so that exception reaches the caller, whereas every
        /// failure inside the try is swallowed.
        /// </summary>
        public void SendKeyPressStats(List<long> keypressTimes)
        {
            long keypressTimesStart = keypressTimes[0];

            JArray jKeypressTimes = new JArray();
            foreach (long keypressTime in keypressTimes)
            {
                jKeypressTimes.Add(keypressTime - keypressTimesStart);
            }

            JObject jDataParams = new JObject();
            jDataParams.Add("start", keypressTimesStart);
            jDataParams.Add("keypresses", jKeypressTimes);

            JObject jInsertStatsParams = new JObject();
            jInsertStatsParams.Add("event", "keypress");
            jInsertStatsParams.Add("data", jDataParams);
            // Milliseconds since the Unix epoch, taken from the UTC clock.
            jInsertStatsParams.Add("time", (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds);
            
            try
            {
                // The session id goes to the request factory here, since this path does not use
                // SendRequest.
                HttpWebRequest webRequest = WebRequestFactory.CreateWebRequest(STATS_URL, ConfigurationManager.Configuration.SessionId);
                webRequest.Method = "POST";
                webRequest.CookieContainer = this._cookieJar;
                webRequest.ContentType = "application/x-www-form-urlencoded";

                // The JSON is sent in a single form field named "data" and escaped for URL
                // encoding.
                string jsonRequest = "data=" + Uri.EscapeDataString(jInsertStatsParams.ToString(Formatting.None));
                byte[] requestData = System.Text.Encoding.UTF8.GetBytes(jsonRequest);
                webRequest.ContentLength = requestData.Length;
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(requestData, 0, requestData.Length);
                }
                // Fetching and closing the response completes the request and frees its
                // connection for the next one.
                webRequest.GetResponse().Close();
            }
            catch (WebException)
            {
                // Silent fail
            }
            catch (Exception)
            {
                // Silent fail
            }
        }

        /// <summary>
        /// Reports which predictions were offered, sending only the last three words of the current
        /// sentence as context. The question mark is removed from the separator set, so text after
        /// a '?' stays in the same sentence.
        /// </summary>
        public void SendWordPredictionStats(string textBeforePrediction, string language, PredictionResult predictionResult, PredictionType type, int index)
        {
            JObject jParams = new JObject();
            jParams.Add("language", language);
            jParams.Add("index", index);

            string lastSentence = textBeforePrediction.Split(Separators.SentenceSeparators.Where(s => s != '?').ToArray()).LastOrDefault();
            // Splits on every character that is not a word character, a dash, '*' or '?', and
            // empty pieces from adjacent separators count as words. E.g. "we like big dogs" gives
            // four words, so the loop drops "we" and "like big dogs" is sent.
            List<string> words = Regex.Split(lastSentence ?? "", @"[^\w\p{Pd}*?]").ToList();
            while (words.Count() > 3)
            {
                words.RemoveAt(0);
            }

            jParams.Add("text", string.Join(" ", words));

            JArray jPredictions = new JArray();
            // Speech-model predictions are tagged "s" when spell-corrected, with their error types
            // listed as "error:correct" strings, and "n" otherwise; dictionary predictions are
            // tagged "d".
            if (type == PredictionType.SpeechModel)
            {                
                foreach (Prediction prediction in predictionResult.SpeechModelPredictions)
                {
                    JObject jPrediction = new JObject();
                    jPredictions.Add(jPrediction);

                    jPrediction.Add("word", prediction.Word);
                    jPrediction.Add("type", prediction.IsSpellCorrected ? "s" : "n");

                    if (prediction.IsSpellCorrected)
                    {
                        JArray jPhoneticSpellings = new JArray();
                        foreach (ErrorType errorType in prediction.ErrorTypes)
                        {
                            jPhoneticSpellings.Add(errorType.Error + ":" + errorType.Correct);
                        }

                        jPrediction.Add("phoneticSpelling", jPhoneticSpellings);
                    }
                }
            }
            else
            {
                foreach (string dictionaryPrediction in predictionResult.DictionaryPredictions)
                {
                    JObject jDictionary = new JObject();
                    jPredictions.Add(jDictionary);

                    jDictionary.Add("word", dictionaryPrediction);
                    jDictionary.Add("type", "d");
                }
            }

            jParams.Add("predictions", jPredictions);

            JObject jInsertStatsParams = new JObject();
            jInsertStatsParams.Add("event", "insertPrediction");
            jInsertStatsParams.Add("data", jParams);
            jInsertStatsParams.Add("time", (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds);

            try
            {
                HttpWebRequest webRequest = WebRequestFactory.CreateWebRequest(STATS_URL, ConfigurationManager.Configuration.SessionId);
                webRequest.Method = "POST";
                webRequest.CookieContainer = this._cookieJar;
                webRequest.ContentType = "application/x-www-form-urlencoded";

                if (jInsertStatsParams != null)
                {
                    string jsonRequest = "data=" + Uri.EscapeDataString(jInsertStatsParams.ToString(Formatting.None));
                    byte[] requestData = System.Text.Encoding.UTF8.GetBytes(jsonRequest);
                    webRequest.ContentLength = requestData.Length;
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(requestData, 0, requestData.Length);
                    }
                }
                webRequest.GetResponse().Close();
            }
            catch (WebException)
            {
                // Silent fail
            }
            catch (Exception)
            {
                // Silent fail
            }
        }

        public void OCRForSingleFile(string locale, string filePath, string outputfile, string exportFormat, OCRProvider ocrProvider)
        {
            OCRForSingleFile(locale, filePath, null, outputfile, exportFormat, ocrProvider);
        }

        /// <summary>
        /// Uploads one file for OCR as a multipart form, then downloads the result to outputfile
        /// and asks the server to remove its copy, in that order. Any provider other than ABBYY is
        /// sent as "Google", and the password is included only when one is given. An error status
        /// in the upload reply throws with its code, and a WebException raises OnConnectionError
        /// before it is rethrown.
        /// </summary>
        public void OCRForSingleFile(string locale, string filePath, string password, string outputfile, string exportFormat, OCRProvider ocrProvider)
        {
            try
            {
                // The address is built from the same scheme and services host that SendRequest
                // uses.
                string url = WeldaVioService.WELDAVIO_SCHEME + "://" + "services." + WeldaVioService.WELDAVIO_HOST + "/" + "ocr" + "/" + "ocrFile";
                HttpFormUpload req = new HttpFormUpload(url);
                string fileUrl = "";
                req.CookieContainer = _cookieJar;
                // The app name and session travel in these headers, because the form upload does
                // not pass through SendRequest.
                req.Headers.Add("GarveTec-Application", ApiRequests.ApplicationName);
                req.Headers.Add("GarveTec-User-Session-ID", ConfigurationManager.Configuration.SessionId);
                JObject parameters = new JObject();
                JArray jLanguages = new JArray();
                jLanguages.Add(locale);
                parameters.Add("languages", jLanguages);
                parameters.Add("exportFormat", exportFormat);
                parameters.Add("provider", ocrProvider == OCRProvider.ABBYY ? "ABBYY" : "Google");
                if (password != null)
                {
                    parameters.Add("password", password);
                }
                // The options are sent as one compact JSON string in the "parameters" form field,
                // next to the file part.
                req.SetValue("parameters", parameters.ToString(Formatting.None));
                req.AttachFile("file", filePath);
                string jsonStr = "";

                using (var response = req.Submit())
                {
                    using (Stream dataStream = response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(dataStream, System.Text.Encoding.UTF8))
                            jsonStr = reader.ReadToEnd();
                    }
                }

                var json = Newtonsoft.Json.Linq.JObject.Parse(jsonStr);
                if ((string)json["status"] == "error")
                {
                    throw new Exception((string)json["errorCode"]);
                }
                // The data field is the server's file id, which is used for both the download and
                // the removal.
                fileUrl = (string)json["data"];

                JObject jResult = new JObject();
                jResult.Add("fileId", fileUrl);
                SendOCRDownloadFileRequest(outputfile, jResult);
                // The removal reply is not checked.
                SendRequest("ocr", "removeFile", jResult);
            }
            catch (WebException)
            {
                TriggerConnectionError();
                throw;
            }
        }

        /// <summary>
        /// Posts the parameters and streams the reply body to the output path in 8 KB chunks,
        /// creating the file or overwriting an existing one. It either returns true or throws, and
        /// a WebException also raises OnConnectionError.
        /// </summary>
        private bool SendOCRDownloadFileRequest(string outputFilePath, JObject parameters = null)
        {
            var url = WeldaVioService.WELDAVIO_SCHEME + "://" + "services." + WeldaVioService.WELDAVIO_HOST + "/" + "ocr" + "/" + "getFile";

            try
            {
                HttpWebRequest webRequest = WebRequestFactory.CreateWebRequest(url, ConfigurationManager.Configuration.SessionId);
                webRequest.Method = "POST";
                webRequest.CookieContainer = this._cookieJar;
                webRequest.ContentType = "application/x-www-form-urlencoded";

                if (parameters != null)
                {
                    string jsonRequest = "parameters=" + Uri.EscapeDataString(parameters.ToString(Formatting.None));
                    byte[] requestData = System.Text.Encoding.UTF8.GetBytes(jsonRequest);
                    webRequest.ContentLength = requestData.Length;
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(requestData, 0, requestData.Length);
                    }
                }

                // note - you *must* dispose the stream (i.e., call stream.Close()) in order to save the file
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (Stream output = File.Create(outputFilePath))
                {
                    var buffer = new byte[8 * 1024];
                    int len;
                    while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, len);
                    }
                }

                return true;
            }
            catch (WebException)
            {
                TriggerConnectionError();
                throw;
            }
        }

        /// <summary>
        /// UNIC returns the fixed URL from the constructor without making a request. Other
        /// providers ask the server, and on success the cookies for that endpoint are kept so
        /// GetCookieByName can read them afterwards; any other reply yields an empty string.
        /// </summary>
        public string GetThirdPartyLoginUrl(ThirdPartyLoginProvider thirdPartyLoginProvider)
        {
            if (thirdPartyLoginProvider == ThirdPartyLoginProvider.UNIC)
            {
                return UNIC_LOGIN_URL;
            } else {
                JObject parameters = new JObject(){
                                { "provider", thirdPartyLoginProvider.ToString() }
                            };
                JObject jResult = SendRequest("user", "getOpenIdLoginUrl", parameters);
                if ((string)jResult["status"] == "error")
                {
                    _errorCode = (string)jResult["errorCode"];
                    _errorMessage = (string)jResult["errorMessage"];
                }
                else
                {
                    // Refreshes the stored collection with the cookies for the login-URL endpoint;
                    // on success SendRequest has just stored the same set.
                    _cookieCollection = _cookieJar.GetCookies(new Uri(WeldaVioService.WELDAVIO_SCHEME + "://" + "services." + WeldaVioService.WELDAVIO_HOST + "/user/getOpenIdLoginUrl"));
                }

                if ((string)jResult["status"] == "success")
                {
                    return (string)jResult["data"];
                }
            }

            return "";
        }

        /// <summary>
        /// Returns null when the last stored collection has no cookie of that name.
        /// </summary>
        public string GetCookieByName(string cookie)
        {
            return _cookieCollection[cookie]?.Value;
        }

        public string StartOcrPdf(string filePath, string locale, List<int> pages)
        {
            return StartOcrPdf(filePath, null, locale, pages);
        }

        /// <summary>
        /// Uploads a PDF with its language, the requested page numbers and an optional password,
        /// and returns the reply's data field. An error status throws with its code, and a
        /// WebException raises OnConnectionError before it is rethrown.
        /// </summary>
        public string StartOcrPdf(string filePath, string password, string locale, List<int> pages)
        {
            try
            {
                string url = WeldaVioService.WELDAVIO_SCHEME + "://" + "services." + WeldaVioService.WELDAVIO_HOST + "/" + "ocr" + "/" + "ocrPdf";
                HttpFormUpload req = new HttpFormUpload(url);
                req.CookieContainer = _cookieJar;
                req.Headers.Add("GarveTec-Application", ApiRequests.ApplicationName);
                req.Headers.Add("GarveTec-User-Session-ID", ConfigurationManager.Configuration.SessionId);
                JObject parameters = new JObject();
                JArray jLanguages = new JArray();
                jLanguages.Add(locale);
                parameters.Add("languages", jLanguages);
                JArray jPages = new JArray();
                // The page numbers are copied in list order into a JSON array.
                foreach(var page in pages) {
                    jPages.Add(page);
                }
                parameters.Add("pages", jPages);
                if(password != null) {
                    parameters.Add("password", password);
                }
                req.SetValue("parameters", parameters.ToString(Formatting.None));
                req.AttachFile("file", filePath);
                string jsonStr = "";

                using (var response = req.Submit())
                {
                    using (Stream dataStream = response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(dataStream, System.Text.Encoding.UTF8))
                            jsonStr = reader.ReadToEnd();
                    }
                }

                var json = Newtonsoft.Json.Linq.JObject.Parse(jsonStr);
                if ((string)json["status"] == "error")
                {
                    throw new Exception((string)json["errorCode"]);
                }

                return (string)json["data"];
            }
            catch (WebException)
            {
                TriggerConnectionError();
                throw;
            }
        }

        /// <summary>
        /// Returns the reply's data string for the given file id; an error status throws with its
        /// code.
        /// </summary>
        public string GetOcrPdfStatus(string fileId)
        {
            JObject parameters = new JObject();
            parameters.Add("fileId", fileId);

            JObject jResult = SendRequest("ocr", "getOcrPdfStatus", parameters);
            if ((string)jResult["status"] == "error")
            {
                throw new Exception((string)jResult["errorCode"]);
            }

            return (string)jResult["data"];
        }

        /// <summary>
        /// An error status throws with its code; on success nothing is returned.
        /// </summary>
        public void CancelOcrPdf(string fileId)
        {
            JObject parameters = new JObject();
            parameters.Add("fileId", fileId);

            JObject jResult = SendRequest("ocr", "cancelOcrPdf", parameters);
            if ((string)jResult["status"] == "error")
            {
                throw new Exception((string)jResult["errorCode"]);
            }
        }

        /// <summary>
        /// Downloads the result for the file id into outputFilePath, writing the body as it arrives
        /// and testing the first chunk for the "%PDF-" signature. When the signature is absent, the
        /// written file is read back as JSON and an error status throws with its code.
        /// </summary>
        public void GetOcrPdf(string fileId, string outputFilePath)
        {
            string url = WeldaVioService.WELDAVIO_SCHEME + "://services." + WeldaVioService.WELDAVIO_HOST + "/ocr/getOcrPdf";

            try
            {
                HttpWebRequest webRequest = WebRequestFactory.CreateWebRequest(url, ConfigurationManager.Configuration.SessionId);
                webRequest.Method = "POST";
                webRequest.CookieContainer = this._cookieJar;
                webRequest.ContentType = "application/x-www-form-urlencoded";

                JObject parameters = new JObject();
                parameters.Add("fileId", fileId);

                string jsonRequest = "parameters=" + Uri.EscapeDataString(parameters.ToString(Formatting.None));
                byte[] requestData = System.Text.Encoding.UTF8.GetBytes(jsonRequest);
                webRequest.ContentLength = requestData.Length;
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(requestData, 0, requestData.Length);
                }

                int size = 0;
                // size counts the bytes written so far; only its zero value matters here, since it
                // marks the first read.
                bool isPdf = false;

                // note - you *must* dispose the stream (i.e., call stream.Close()) in order to save the file
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (Stream output = File.Create(outputFilePath))
                {
                    var buffer = new byte[8 * 1024];
                    int len;
                    while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if(size == 0) {
                            // Only the first read is tested: the buffer is decoded as ASCII and
                            // checked for the PDF header.
                            isPdf = Encoding.ASCII.GetString(buffer).StartsWith("%PDF-");
                        }

                        output.Write(buffer, 0, len);
                        size += len;
                    }
                }

                // A non-PDF body must parse as JSON, or JObject.Parse throws.
                if (!isPdf)
                {
                    string response = File.ReadAllText(outputFilePath);
                    var jResult = Newtonsoft.Json.Linq.JObject.Parse(response);
                    if ((string)jResult["status"] == "error")
                    {
                        throw new Exception((string)jResult["errorCode"]);
                    }
                }
            }
            catch (WebException)
            {
                TriggerConnectionError();
                throw;
            }
        }

        /// <summary>
        /// An error status throws with its code.
        /// </summary>
        public void RemoveOcrPdf(string fileId)
        {
            JObject parameters = new JObject();
            parameters.Add("fileId", fileId);

            JObject jResult = SendRequest("ocr", "removeOcrPdf", parameters);
            if ((string)jResult["status"] == "error")
            {
                throw new Exception((string)jResult["errorCode"]);
            }
        }

        /// <summary>
        /// The central request path for the JSON services: it posts the parameters as the
        /// "parameters" form field to services.&lt;host&gt;/&lt;service&gt;/&lt;action&gt; and
        /// returns the parsed reply, including error replies other than session errors. At most one
        /// retry happens per call, because the nested call passes retry true.
        /// </summary>
        private JObject SendRequest(string service, string action, JObject parameters = null, bool retry = false)
        {
            try
            {
                string url = WeldaVioService.WELDAVIO_SCHEME + "://" + "services." + WeldaVioService.WELDAVIO_HOST + "/" + service + "/" + action;

                // Profile and prediction requests always carry a version; an empty parameter
                // object is created when none was given.
                if (service == "profile")
                {
                    if (parameters == null)
                    {
                        parameters = new JObject();
                    }
                    if (parameters["version"] == null)
                    {
                        parameters.Add("version", PROFILE_VERSION);
                    }
                }

                if (service == "prediction")
                {
                    if (parameters == null)
                    {
                        parameters = new JObject();
                    }
                    if (parameters["version"] == null)
                    {
                        parameters.Add("version", PREDICTION_VERSION);
                    }
                }

                // The request factory receives the current session id from configuration on every
                // call, including the retry after an extension.
                HttpWebRequest webRequest = WebRequestFactory.CreateWebRequest(url, ConfigurationManager.Configuration.SessionId);
                webRequest.Method = "POST";
                // Speech synthesis gets 60 seconds, every other service 10.
                webRequest.Timeout = (service == "tts" ? 60000 : 10000);
                webRequest.CookieContainer = this._cookieJar;
                webRequest.ContentType = "application/x-www-form-urlencoded";

                // With no parameters, the POST goes out with an empty body.
                if (parameters != null)
                {
                    string jsonRequest = "parameters=" + Uri.EscapeDataString(parameters.ToString(Formatting.None));
                    byte[] requestData = System.Text.Encoding.UTF8.GetBytes(jsonRequest);
                    webRequest.ContentLength = requestData.Length;
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(requestData, 0, requestData.Length);
                    }
                }
              
                string jsonStr = "";

                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                using(Stream dataStream = response.GetResponseStream())
                {
                    using (var reader = new StreamReader(dataStream, System.Text.Encoding.UTF8))
                        jsonStr = reader.ReadToEnd();
                }

                // Keeps this URL's cookies for GetCookieByName and copies the MID cookie back into
                // configuration, so a machine id set by the server is kept.
                _cookieCollection = webRequest.CookieContainer.GetCookies(new Uri(url));
                ConfigurationManager.Configuration.MachineId = webRequest.CookieContainer.GetCookies(new Uri(WeldaVioService.WELDAVIO_SCHEME + "://" + WeldaVioService.WELDAVIO_HOST))["MID"].Value;

                var jResult = Newtonsoft.Json.Linq.JObject.Parse(jsonStr);
                
                // The error code and message are recorded for GetError, GetErrorMessage and the
                // callers that throw with them.
                if ((string)jResult["status"] == "error")
                {
                    _errorCode = (string)jResult["errorCode"];
                    _errorMessage = (string)jResult["errorMessage"];

                    // A session error of the extension request itself is returned to ExtendSession
                    // as a failed extension, so the two never call each other without end.
                    if ((_errorCode == "USER_SID_NOT_SET" || _errorCode == "USER_SID_INVALID") && action != "extendSession")
                    {
                        // Retries only if this is not already a retry, a non-blank session id is
                        // stored, and ExtendSession succeeds; e.g. USER_SID_INVALID on a first
                        // call with a stored id leads to one extension and one repeat. Otherwise
                        // the session error becomes an InvalidSessionIdException.
                        if (retry == false && 
                            ConfigurationManager.Configuration.SessionId != null && 
                            !new Regex("^\\s*$").Match(ConfigurationManager.Configuration.SessionId).Success &&
                            ExtendSession(ConfigurationManager.Configuration.SessionId)) {

                            // kør endnu et forsøg, men forhindre uendelig rekursion ved at sætte parametrene til true
                            return SendRequest(service, action, parameters, true);
                        }
                        else
                        {
                            throw new InvalidSessionIdException();
                        }
                    }
                    
                }
                // Error replies that are not session errors come back here too, so callers must
                // check the status themselves.
                return jResult;
            }
            catch (WebException)
            {
                // Connection failures raise OnConnectionError and are rethrown unchanged.
                TriggerConnectionError();
                throw;
            }
            catch (InvalidSessionIdException)
            {
                // Session failures raise OnInvalidSessionIdError before the exception propagates.
                TriggerInvalidSessionIdError();
                throw;
            }
            catch (Exception ex)
            {
                // Anything else, such as a JSON parse failure or a missing MID cookie, is logged
                // and rethrown.
                Logger.Log("APIRequest error:" + ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns the last recorded error code, which stays set even after later successful calls.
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
        /// Handlers are called with this instance as sender and a null EventArgs.
        /// </summary>
        private void TriggerAPIRequestStart()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventOnAPIRequestStart];
            if (handler != null)
            {
                handler(this, null);
            }
        }

        /// <summary>
        /// The handlers are stored in the EventHandlerList under a static key instead of in a
        /// delegate field.
        /// </summary>
        public event EventHandler<EventArgs> OnAPIRequestStart
        {

            add 
            {
                Events.AddHandler(EventOnAPIRequestStart, value);
            }
            remove
            {
                Events.RemoveHandler(EventOnAPIRequestStart, value);
            }
        }

        private void TriggerAPIRequestEnd()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventOnAPIRequestEnd];
            if (handler != null)
            {
                handler(this, null);
            }
        }

        public event EventHandler<EventArgs> OnAPIRequestEnd
        {

            add 
            {
                Events.AddHandler(EventOnAPIRequestEnd, value);
            }
            remove
            {
                Events.RemoveHandler(EventOnAPIRequestEnd, value);
            }
        }

        /// <summary>
        /// Raised by SendRequest and by the OCR upload and download methods whenever a WebException
        /// occurs.
        /// </summary>
        private void TriggerConnectionError()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventOnConnectionError];
            if (handler != null)
            {
                handler(this, null);
            }
        }

        public event EventHandler<EventArgs> OnConnectionError
        {
            add
            {
                Events.AddHandler(EventOnConnectionError, value);
            }
            remove
            {
                Events.RemoveHandler(EventOnConnectionError, value);
            }
        }

        /// <summary>
        /// Raised from SendRequest's catch when a session error could not be resolved by extending
        /// the session.
        /// </summary>
        private void TriggerInvalidSessionIdError()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventOnInvalidSessionIdError];
            if (handler != null)
            {
                handler(this, null);
            }
        }

        public event EventHandler<EventArgs> OnInvalidSessionIdError
        {
            add
            {
                Events.AddHandler(EventOnInvalidSessionIdError, value);
            }
            remove
            {
                Events.RemoveHandler(EventOnInvalidSessionIdError, value);
            }
        }

    }
}
