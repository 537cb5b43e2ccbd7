using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using WeldaVio.Helpers;
using WeldaVio.Core;
using WeldaVio.GarveTec_API;
using WeldaVio.NLP;
using WeldaVio.OfflineContent;
using ConfigurationManager = WeldaVio.Core.ConfigurationManager;

namespace WeldaVio
{
    /// <summary>
    /// The program's central service: it holds the configuration, the web service client, the
    /// language tools and the offline content, and is what every window works through.
    /// </summary>
    public partial class WeldaVioService
    {
        /// <summary>
        /// Scheme and host of the web service, from the appSettings WeldaVioScheme and
        /// WeldaVioHost of the program's config file.
        /// </summary>
        public static readonly string WELDAVIO_SCHEME = System.Configuration.ConfigurationManager.AppSettings["WeldaVioScheme"] ?? "https";
        public static readonly string WELDAVIO_HOST = System.Configuration.ConfigurationManager.AppSettings["WeldaVioHost"] ?? "garvetec.example";
#if DEBUG
        public const bool IS_DEVELOPMENT = true;
#else
        public const bool IS_DEVELOPMENT = false;
#endif
        public static readonly Version Version = typeof(WeldaVioService).Assembly.GetName().Version;
        public static OfflineContentManager OfflineContentManager { get; private set; }
        private static readonly HashSet<IntPtr> _ignoredWindows = new HashSet<IntPtr>();

        /// <summary>
        /// Marks one of the program's own windows, so that reading aloud never takes its text.
        /// </summary>
        public static void AddWindowToIgnoreList(IntPtr hWnd)
        {
            lock (_ignoredWindows)
                _ignoredWindows.Add(hWnd);
        }

        public readonly bool IS_SOLMERIX;
        public readonly bool IsPortable;
        /// <summary>
        /// Where offline content and OCR files are kept: beside the program when portable, else in
        /// the user's local application data.
        /// </summary>
        public readonly string DATA_DIRECTORY;

        public IConfiguration Configuration { get { return ConfigurationManager.Configuration; } }
        public ApiRequests ApiRequests { get; private set; }
        public NlpManager NlpManager { get; private set; }
        /// <summary>The signed-in user, kept in the configuration across runs; an EmptyUserInfo when nobody is.</summary>
        public UserInfo UserInfo { get { return Configuration.UserInfo ?? new EmptyUserInfo(); } }
        public bool HasInternetConnection { get; private set; } = true;

        public event EventHandler<UserEventArgs> LoggedIn;
        public event EventHandler<EventArgs> LoggedOut;
        public event EventHandler<EventArgs> InvalidSessionIdError;
        public event EventHandler<EventArgs> InternetConnectionStatusChanged;
        public event EventHandler<EventArgs> ProfileChanged;
        public event EventHandler<EventArgs> OCRRequestsFetched;

        public WeldaVioService(bool isPortable, bool isSolmerix)
        {
            IsPortable = isPortable;
            IS_SOLMERIX = isSolmerix;
            if (ConfigurationManager.Configuration == null)
                ConfigurationManager.InstantiateConfiguration(isPortable ? ConfigurationManager.ConfigurationType.Portable : ConfigurationManager.ConfigurationType.Standard);

            DATA_DIRECTORY = isPortable
                ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WeldaVio");
            Directory.CreateDirectory(DATA_DIRECTORY);

            ApiRequests = new ApiRequests();
            ApiRequests.OnConnectionError += (sender, e) => UpdateInternetConnectionStatus(false);
            ApiRequests.OnInvalidSessionIdError += (sender, e) =>
            {
                // The session has run out for good: the user is signed out, then told why.
                Configuration.SessionId = "";
                Logout();
                InvalidSessionIdError?.Invoke(this, EventArgs.Empty);
            };
            NlpManager = new NlpManager(this);
            OfflineContentManager = new OfflineContentManager(this, DATA_DIRECTORY);
            OfflineContentManager.OnConnectionError += (sender, e) => UpdateInternetConnectionStatus(false);
        }

        #region Session

        public bool IsLoggedIn
        {
            get { return !(UserInfo is EmptyUserInfo) && !string.IsNullOrEmpty(Configuration.SessionId); }
        }

        private void OnLoggedIn(UserInfo userInfo)
        {
            Configuration.UserInfo = userInfo;
            LoggedIn?.Invoke(this, new UserEventArgs { UserInfo = userInfo });
        }

        /// <summary>
        /// Signs in with the service. False when the service refuses the name or password; the
        /// licence is checked by the LoggedIn handlers.
        /// </summary>
        public bool Login(string username, string password, bool remember)
        {
            var userInfo = ApiRequests.Login(username, password, remember);
            if (userInfo == null)
                return false;
            OnLoggedIn(userInfo);
            return true;
        }

        /// <summary>
        /// Signs in with what was stored: the Solmerix API key, or a session the service still
        /// accepts. False when there is none.
        /// </summary>
        public bool AutoLogin()
        {
            if (IS_SOLMERIX)
            {
                if (SolmerixApiKey == null)
                    return false;
                SolmerixLogin();
                return true;
            }

            string sessionId = Configuration.SessionId;
            if (string.IsNullOrWhiteSpace(sessionId))
                return false;
            if (!ApiRequests.ValidateSession(sessionId))
            {
                Configuration.SessionId = "";
                Configuration.UserInfo = null;
                return false;
            }
            var userInfo = ApiRequests.GetUserInfo();
            if (userInfo == null)
                return false;
            OnLoggedIn(userInfo);
            return true;
        }

        public void Logout()
        {
            try
            {
                if (!string.IsNullOrEmpty(Configuration.SessionId))
                    ApiRequests.Logout();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Logout at the service failed.");
            }
            Configuration.SessionId = "";
            Configuration.UserInfo = null;
            LoggedOut?.Invoke(this, EventArgs.Empty);
        }

        public bool UsernameAvailable(string username)
        {
            return ApiRequests.UsernameAvailable(username);
        }

        public void ForgotUsernameOrPassword(string email, string cultureCode)
        {
            ApiRequests.ForgotUsernameOrPassword(email, cultureCode);
        }

        public string GetThirdPartyLoginUrl(ThirdPartyLoginProvider provider)
        {
            return ApiRequests.GetThirdPartyLoginUrl(provider);
        }

        /// <summary>
        /// Signs in with what the third-party sign-in page handed back: the service's answer with
        /// the session and the user. False when it reports an error.
        /// </summary>
        public bool LoginFromThirdPartyServices(JObject thirdPartyDetails)
        {
            if ((string)thirdPartyDetails["status"] != "success")
                return false;
            Configuration.SessionId = (string)thirdPartyDetails["data"]["sessionId"];
            OnLoggedIn(ApiRequests.UserInfoFromJson((JObject)thirdPartyDetails["data"]["user"]));
            return true;
        }

        public string GetCookieByName(string name)
        {
            return ApiRequests.GetCookieByName(name);
        }

        public void SetMachineId(string machineId)
        {
            ApiRequests.SetMachineId(machineId);
        }

        private string SolmerixApiKeyPath
        {
            get { return Path.Combine(DATA_DIRECTORY, "SolmerixApiKey.txt"); }
        }

        /// <summary>The API key the service handed out for the activated Solmerix licence.</summary>
        private string SolmerixApiKey
        {
            get { return File.Exists(SolmerixApiKeyPath) ? File.ReadAllText(SolmerixApiKeyPath) : null; }
        }

        public void ActivateSolmerixLicense(string licenseKey)
        {
            File.WriteAllText(SolmerixApiKeyPath, ApiRequests.ActivateSolmerixLicense(licenseKey, IsPortable));
        }

        public void SolmerixLogin()
        {
            string apiKey = SolmerixApiKey;
            if (apiKey == null)
                throw new Exception("API_KEY_INVALID");
            Configuration.UserInfo = null;
            OnLoggedIn(ApiRequests.SolmerixLogin(apiKey, IsPortable));
        }

        public void DeactivateSolmerixLicense()
        {
            if (File.Exists(SolmerixApiKeyPath))
                File.Delete(SolmerixApiKeyPath);
        }

        #endregion

        #region Profiles and settings

        public Profiles Profiles
        {
            get { return Configuration.Profiles ?? new Profiles(); }
        }

        /// <summary>The current profile; a profile with the defaults when it is not available.</summary>
        public Profile Profile
        {
            get
            {
                Profile profile;
                return Profiles.TryGetValue(Configuration.ProfileName, out profile) ? profile : (_defaultProfile = _defaultProfile ?? new Profile());
            }
        }
        private Profile _defaultProfile;

        /// <summary>The language of the windows: the current profile's, else British English.</summary>
        public string ApplicationCulture
        {
            get { return string.IsNullOrEmpty(Configuration.ProfileName) ? "en-GB" : Configuration.ProfileName; }
        }

        public bool IsProfileAvailable(string profileName)
        {
            return Profiles.ContainsKey(profileName ?? "");
        }

        public void UpdateProfiles()
        {
            var profiles = ApiRequests.GetProfiles();
            if (profiles == null)
                throw new Exception(ApiRequests.GetError());
            Configuration.Profiles = profiles;
        }

        /// <summary>Creates the language's profile at the service with its defaults.</summary>
        public void CreateProfile(string profileName)
        {
            if (!ApiRequests.CopyProfile(profileName, ""))
                throw new Exception(ApiRequests.GetError());
            var profiles = Profiles;
            profiles[profileName] = ApiRequests.GetProfile(profileName);
            Configuration.Profiles = profiles;
        }

        public void ChangeProfile(string profileName)
        {
            Configuration.ProfileName = profileName;
            ProfileChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends one setting of the current profile to the service and, once it is stored there,
        /// keeps it in the profile.
        /// </summary>
        private void SetProfileSetting<T>(string property, string prototype, T value, Action<Profile, T> apply)
        {
            if (!ApiRequests.SetProfileSetting(Configuration.ProfileName, "set", property, prototype, value))
                throw new Exception(ApiRequests.GetError());
            var profiles = Profiles;
            if (profiles.ContainsKey(Configuration.ProfileName))
            {
                apply(profiles[Configuration.ProfileName], value);
                Configuration.Profiles = profiles;
            }
        }

        public void SetProsodyRate(int prosodyRate)
        {
            SetProfileSetting("prosodyRate", "int", prosodyRate, (p, v) => p.ProsodyRate = v);
        }

        public void SetReaderVoice(string voice)
        {
            SetProfileSetting("readerVoice", "string", voice, (p, v) => p.ReaderVoice = v);
        }

        /// <summary>"name", "sound" or "off".</summary>
        public void SetReadLetters(string readLetters)
        {
            SetProfileSetting("readLetters", "string", readLetters, (p, v) => p.ReadLetters = v);
        }

        public void ToggleWordPrediction()
        {
            SetProfileSetting("wordPredictions", "bool", !Profile.WordPredictions, (p, v) => p.WordPredictions = v);
        }

        public void ToggleWordPredictionContextIndependent()
        {
            SetProfileSetting("wordPredictionsContextIndependent", "bool", !Profile.WordPredictionsContextIndependent, (p, v) => p.WordPredictionsContextIndependent = v);
        }

        public void ToggleReadWords()
        {
            SetProfileSetting("readWords", "bool", !Profile.ReadWords, (p, v) => p.ReadWords = v);
        }

        public void ToggleReadSentences()
        {
            SetProfileSetting("readSentences", "bool", !Profile.ReadSentences, (p, v) => p.ReadSentences = v);
        }

        public void ToggleReadStopAfterSentence()
        {
            SetProfileSetting("readStopAfterSentence", "bool", !Profile.ReadStopAfterSentence, (p, v) => p.ReadStopAfterSentence = v);
        }

        public void ToggleScreenReader()
        {
            SetProfileSetting("screenReader", "bool", !Profile.ScreenReader, (p, v) => p.ScreenReader = v);
            UpdateScreenReader();
        }

        /// <summary>Profiles whose language has no word prediction (no prediction dictionary); built on first use.</summary>
        public List<string> NoWordPredictionLanguages
        {
            get { return _noWordPredictionLanguages.Value; }
        }

        private static readonly Lazy<List<string>> _noWordPredictionLanguages = new Lazy<List<string>>(() =>
            OfflineContentManager.Languages.Keys.Concat(new[] { "ar-EG" }).Where(l => !OfflineContentHelper.IsValidDictionary(l)).ToList());

        /// <summary>Profiles whose voices have the letter sounds embedded in the program.</summary>
        public List<string> ReadLetterLanguages
        {
            get { return _readLetterLanguages; }
        }

        private static readonly List<string> _readLetterLanguages = FindReadLetterLanguages();

        private static List<string> FindReadLetterLanguages()
        {
            const string prefix = "WeldaVio.Resources.Sound_files.";
            var voices = typeof(WeldaVioService).Assembly.GetManifestResourceNames()
                .Where(n => n.StartsWith(prefix))
                .Select(n => n.Substring(prefix.Length).Split('.')[0]);
            return OfflineContentManager.Languages.Where(l => l.Value.Intersect(voices).Any()).Select(l => l.Key).ToList();
        }

        #endregion

        #region OCR, dictionary and speech

        /// <summary>Fetches the user's OCR quota into UserInfo.</summary>
        public void GetOCRRequests()
        {
            var userInfo = Configuration.UserInfo;
            var requests = ApiRequests.GetUserOCRRequests();
            if (userInfo == null || requests == null)
                return;
            userInfo.OCRRequests = requests;
            Configuration.UserInfo = userInfo;
            OCRRequestsFetched?.Invoke(this, EventArgs.Empty);
        }

        public void OCRForSingleFile(string locale, string filePath, string outputFile, string exportFormat, OCRProvider ocrProvider)
        {
            OCRForSingleFile(locale, filePath, null, outputFile, exportFormat, ocrProvider);
        }

        /// <summary>OCRs the file into outputFile; the quota is fetched again after it.</summary>
        public void OCRForSingleFile(string locale, string filePath, string password, string outputFile, string exportFormat, OCRProvider ocrProvider)
        {
            ApiRequests.OCRForSingleFile(locale, filePath, password, outputFile, exportFormat, ocrProvider);
            GetOCRRequests();
        }

        /// <summary>The dictionary page of the word in the current profile's language.</summary>
        public Uri DictionaryLookup(string word)
        {
            string url = ApiRequests.DictionaryLookup(Configuration.ProfileName, word);
            if (url == null)
                throw new Exception(ApiRequests.GetError());
            return new Uri(url);
        }

        /// <summary>
        /// The text spoken in the current profile's voice and speed: by the offline engine when the
        /// voice is downloaded, as TTSPlayer chooses, else by the web service.
        /// </summary>
        public TTSResult Synthesize(string text)
        {
            string voice = Profile.ReaderVoice;
            if (OfflineContentManager.OfflineVoices.Contains(voice))
            {
                string voiceFolder = Path.Combine(OfflineContentManager.VoicesFolder, voice);
                return new TTS.IvonaApi().Synthesize(voice, Path.Combine(voiceFolder, OfflineContentHelper.VoiceDllSubFolder, OfflineContentHelper.GetVoiceDllFilename(voice)),
                    Path.Combine(voiceFolder, OfflineContentHelper.GetVoiceVoxFilename(voice)), text, Profile.ProsodyRate);
            }
            return ApiRequests.Synthesize(voice, text, Profile.ProsodyRate, true);
        }

        #endregion

        #region Connection and life cycle

        /// <summary>True when the web service answers at all; kept as the connection status.</summary>
        public bool GetInternetConnectionStatus()
        {
            bool hasInternetConnection = true;
            try
            {
                var request = WebRequestFactory.CreateWebRequest(WELDAVIO_SCHEME + "://services." + WELDAVIO_HOST + "/");
                request.Method = "HEAD";
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                }
            }
            catch (WebException ex)
            {
                hasInternetConnection = ex.Response != null;
            }
            UpdateInternetConnectionStatus(hasInternetConnection);
            return hasInternetConnection;
        }

        public void UpdateInternetConnectionStatus(bool hasInternetConnection)
        {
            if (HasInternetConnection == hasInternetConnection)
                return;
            HasInternetConnection = hasInternetConnection;
            InternetConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Reconnect()
        {
            GetInternetConnectionStatus();
        }

        /// <summary>
        /// Starts what runs while the program runs: the offline prediction data when a dictionary
        /// is downloaded, the keyboard and mouse hooks and the screen reader.
        /// </summary>
        public void Initialize()
        {
            if (OfflineContentManager.OfflineDictionaries.Count > 0)
                NlpManager.Initialize();
            ReHookKeyboardHook(true);
            ReHookMouseHook();
            ProfileChanged += (sender, e) => SetAbbreviations();
            ProfileChanged += (sender, e) => UpdateScreenReader();
            LoggedOut += (sender, e) => UpdateScreenReader();
            UpdateScreenReader();
        }

        public void Close()
        {
            StopReading();
            UnhookKeyboardHook();
            UnhookMouseHook();
            ScreenReader.Disable();
            OfflineContentManager.Close();
            UninitializeNlpManager();
        }

        #endregion

        /// <summary>
        /// Frees the offline prediction data, so that dictionary files can be replaced or removed.
        /// </summary>
        public void UninitializeNlpManager()
        {
            NlpManager.Uninitialize();
        }

        /// <summary>
        /// Hands the prediction language's abbreviations to the running offline language tools,
        /// once somebody is signed in.
        /// </summary>
        internal void SetAbbreviations()
        {
            if (!NlpManager.OfflinePredictionInitialized || !IsLoggedIn)
                return;
            try
            {
                NlpManager.SetAbbreviations(ApiRequests.GetAbbreviations(Profile.WordPredictionsLanguage));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Abbreviations could not be fetched.");
            }
        }
    }
}
