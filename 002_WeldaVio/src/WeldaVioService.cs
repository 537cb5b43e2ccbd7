using System;
using System.IO;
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
        private static readonly System.Collections.Generic.HashSet<IntPtr> _ignoredWindows = new System.Collections.Generic.HashSet<IntPtr>();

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
        /// <summary>The signed-in user, kept in the configuration across runs.</summary>
        public UserInfo UserInfo { get { return Configuration.UserInfo; } }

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
            NlpManager = new NlpManager(this);
            OfflineContentManager = new OfflineContentManager(this, DATA_DIRECTORY);
        }

        /// <summary>
        /// Frees the offline prediction data, so that dictionary files can be replaced or removed.
        /// </summary>
        public void UninitializeNlpManager()
        {
            NlpManager.Uninitialize();
        }
    }
}
