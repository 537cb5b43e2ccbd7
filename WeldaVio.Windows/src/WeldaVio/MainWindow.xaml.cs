/*
 * Runs the application's startup and sign-in flow while a splash window on its own UI thread shows
 * progress, then reacts to the service's login, logout and session events. Init loads
 * configuration, creates the service, and checks connectivity and updates. It then builds the
 * login and toolbar windows, hooks the service events and tries auto-login. If auto-login fails it
 * shows the plain or Solmerix login form. A successful login validates the licence, prepares
 * profiles and shows the toolbar. Closing tears down the extra UI threads, with a timed forced
 * kill as a fallback.
 */
using WeldaVio.Core;
using WeldaVio.Exceptions;
using WeldaVio.Helpers;
using WeldaVio.GarveTec_API;
using WeldaVio.PDFReader;
using WeldaVio.Resources;
using WeldaVio.Windows;
using WeldaVio.Windows.LoginWindows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using ConfigurationManager = WeldaVio.Core.ConfigurationManager;

namespace WeldaVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private fields
        private WeldaVioService _service;
        private SplashWindow _splashWindow;
        private Dispatcher _splashWindowDispatcher;
        private SolmerixActivationWindow _solmerixActivationWindow;
        private LoginWindow _loginWindow;
        private SolleriaLoginWindow _solleriaLoginWindow;
        private ThirdPartyLoginWindow _uniCLoginWindow;
        private ThirdPartyLoginWindow _googleLoginWindow;
        private ThirdPartyLoginWindow _feideLoginWindow;
        private ThirdPartyLoginWindow _office365LoginWindow;
        private ToolbarWindow _toolbarWindow;
        private PredictionsWindow _predictionsWindow;
        private ScreenReaderOverlayWindow _screenReaderOverlayWindow;
        private Thread _predictionsWindowThread;
        private Thread _splashWindowThread;
        private string _pdfToOpen;
        private Dictionary<string, string> _tldCultureCodes = new Dictionary<string, string>
        {
            { "dk", "da-DK" },
            { "de", "de-DE" },
            { "au", "en-AU" },
            { "uk", "en-GB" },
            { "gov", "en-US" },
            { "mil", "en-US" },
            { "us", "en-US" },
            { "es", "es-ES" },
            { "fr", "fr-FR" },
            { "it", "it-IT" },
            { "no", "nb-NO" },
            { "nl", "nl-NL" },
            { "se", "sv-SE" },
        };
        #endregion
        #region Constructor
        #endregion
        public MainWindow()
        {
            Logger.Log("Initializing.");
            this.InitializeComponent();
            this.Init();
        }
        #region Public methods

        /// <summary>
        /// Opens a PDF handed over by a later launch of the program. Input is ignored unless
        /// someone is logged in and the path ends in ".pdf", compared case-insensitively.
        /// </summary>
        public void Activate(string pdfToOpen)
        {
            if (!_service.IsLoggedIn) return;
            if (string.IsNullOrWhiteSpace(pdfToOpen)) return;
            if (!pdfToOpen.ToLower().EndsWith(".pdf")) return;

            PDFReaderInstanceManager.OpenDocument(pdfToOpen.ToString(), "");
        }

        #endregion
        #region Initialization
        /// <summary>
        /// The order matters: configuration must exist before the update check reads
        /// UpdateRemindDate, and the main window must have been shown before it can be set as Owner
        /// of the other windows. Service events are hooked before auto-login, because a successful
        /// auto-login shows nothing here and the toolbar appears only through the LoggedIn handler.
        /// </summary>
        public async void Init()
        {
            /*------------------------/
            /   CONFIG INIT           /
            /------------------------*/
            var isPortable = (System.Configuration.ConfigurationManager.AppSettings["IsPortable"] ?? "").ToLower() == "true";
            // A missing setting counts as false, the same as for IsPortable.
            var isSolmerix     = (System.Configuration.ConfigurationManager.AppSettings["IsSolmerix"]     ?? "").ToLower() == "true";
            // Portable installs get the Portable configuration type and all others Dynamic. This
            // must run before ConfigurationManager.Configuration is read further down.
            ConfigurationManager.InstantiateConfiguration(isPortable ? ConfigurationManager.ConfigurationType.Portable : ConfigurationManager.ConfigurationType.Dynamic);

            /*----------------------------/
            /   SPLASH WINDOW INIT       /
            /----------------------------*/
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(int.MaxValue));
            // The window is shown far above the visible area so it counts as shown, which WPF
            // requires before it can act as Owner, without appearing to the user.
            Top = -20000;
            Show();
            // The splash window runs on its own STA thread with its own dispatcher, so it keeps
            // rendering while this thread waits or is blocked. From here on it is reached only
            // through _splashWindowDispatcher.
            _splashWindowThread = ThreadFactory.StartNewWithDispatcherBackground("SplashWindow", new Action(() =>
            {
                _splashWindowDispatcher = Dispatcher.CurrentDispatcher;
                _splashWindow = new SplashWindow();
                _splashWindow.SetMessage(Translations.Starting);
                _splashWindow.Show();
            }), ApartmentState.STA);
            Logger.Log("SplashWindow opened.");

            /*----------------------------/
            /   WELDAVIO SERVICE INIT    /
            /----------------------------*/
            _service = new WeldaVioService(isPortable: isPortable, isSolmerix: isSolmerix);
            Logger.Log("WeldaVioService instantiated.");

            /*----------------------------/
            /   INTERNET CHECK            /
            /----------------------------*/
            SetSplashWindowMessage(Translations.Checking_internet_connection);
            // Defaults to connected and is overwritten by the background check. The await
            // guarantees the value is read only after that check has finished.
            bool hasInternetConnection = true;
            await Task.Factory.StartNew(new Action(() =>
            {
                hasInternetConnection = _service.GetInternetConnectionStatus();
            }));
            Logger.Log($"Internet connection checked ({(hasInternetConnection ? "connected" : "disconnected")}).");

            /*-------------------------------/
            /   VERSION CONTROL/UPDATE      /
            /-------------------------------*/
            var autoUpdateState = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Solleria\WeldaVio", "AutoUpdate", null);
            // The update check runs only when online and when the AutoUpdate value is absent or a
            // non-zero integer. A value of 0, or any non-integer value, skips it.
            if (hasInternetConnection && (autoUpdateState == null || ((autoUpdateState is int) && (int)autoUpdateState != 0)))
            {
                // A postponed update sets the remind date into the future, so no check is made
                // until that date has passed.
                if (DateTime.Now > ConfigurationManager.Configuration.UpdateRemindDate)
                {
                    SetSplashWindowMessage(Translations.Searching_for_updates);
                    var isNewVersion = await VersionControl.IsNewVersionAvailable(WeldaVioService.Version);
                    if (isNewVersion)
                    {
                        Logger.Log("Update available.");
                        // The splash is hidden while the modal update dialog is shown, then shown
                        // again afterwards.
                        _splashWindowDispatcher.Invoke(new Action(() => { _splashWindow.Hide(); }));
                        var updateWindow = new UpdateWindow(_service);
                        updateWindow.Owner = this;
                        updateWindow.ShowDialog();
                        // Yes opens the installer download and shuts the application down. The
                        // return stops the rest of startup from running.
                        if (updateWindow.Result == MessageBoxResult.Yes)
                        {
                            Logger.Log("Update download started.");
                            if (_service.IS_SOLMERIX)
                                Process.Start(new ProcessStartInfo("https://downloads.example/applications/weldavio/windows/SolmerixWeldaVioInstaller_DA.Latest.msi"));
                            else
                                Process.Start(new ProcessStartInfo(Translations.WeldaVio_latest_download_link));
                            Application.Current.Shutdown();
                            return;
                        }
                        else if (updateWindow.Result == MessageBoxResult.No)
                        {
                            Logger.Log("Update postponed.");
                            // No stores the chosen postpone time, which becomes the next
                            // UpdateRemindDate.
                            ConfigurationManager.Configuration.UpdateRemindDate = updateWindow.PostponeTime;
                        }
                        else
                        {
                            // Any other result stores nothing, so the next start will ask again.
                            Logger.Log("Update cancelled.");
                        }
                        _splashWindowDispatcher.Invoke(new Action(() => { _splashWindow.Show(); }));
                        updateWindow.Close();
                    }
                }
            }
            Logger.Log("VersionControl done.");

            // Initialize windows
            SetSplashWindowMessage(Translations.Initializing);
            // The PDF reader manager is given the service before any window or login can open a
            // document.
            PDFReaderInstanceManager.SetWeldaVioService(_service);
            _solmerixActivationWindow = new SolmerixActivationWindow(_service);
            _solleriaLoginWindow = new SolleriaLoginWindow(_service);
            _uniCLoginWindow   = new ThirdPartyLoginWindow(_service, ThirdPartyLoginProvider.UNIC          , Translations.UNIC_login);
            _googleLoginWindow = new ThirdPartyLoginWindow(_service, ThirdPartyLoginProvider.Google        , Translations.Google_login);
            _feideLoginWindow  = new ThirdPartyLoginWindow(_service, ThirdPartyLoginProvider.SolleriaFeide  , Translations.Feide_login);
            _office365LoginWindow = new ThirdPartyLoginWindow(_service, ThirdPartyLoginProvider.SolleriaMicrosoft, Translations.Office365_login);
            // Setting Owner relies on the earlier Show of this window.
            _solleriaLoginWindow.Owner = this;
            _uniCLoginWindow.Owner    = this;
            _googleLoginWindow.Owner  = this;
            _feideLoginWindow.Owner   = this;
            _office365LoginWindow.Owner = this;
            // The main login window receives the provider windows, so it is the only entry point
            // the rest of this class shows.
            _loginWindow       = new LoginWindow(_service, _solleriaLoginWindow, _uniCLoginWindow, _googleLoginWindow, _feideLoginWindow, _office365LoginWindow);
            _loginWindow.Owner = this;

            _screenReaderOverlayWindow = new ScreenReaderOverlayWindow(_service, this);
            _toolbarWindow = new ToolbarWindow(_service);
            _toolbarWindow.Owner = this;
            // Closing the toolbar ends the whole application.
            _toolbarWindow.Closed += (object sender, EventArgs e) =>
            {
                Application.Current.Shutdown();
            };
            // The predictions window lives on its own STA dispatcher thread. It must be reached
            // through that thread, as Window_Closing does.
            _predictionsWindowThread = ThreadFactory.StartNewWithDispatcherBackground("PredictionsWindow", new Action(() =>
            {
                _predictionsWindow = new PredictionsWindow(_service);
            }), ApartmentState.STA);

            // Register events
            _service.LoggedIn += _weldaVioService_LoggedIn;
            _service.LoggedOut += _weldaVioService_LoggedOut;
            _service.InvalidSessionIdError += _service_InvalidSessionIdError;

            // Hide window
            Hide();


            // Deprecated languages are reported on the splash thread so the splash window can own
            // the message box. Each culture name becomes a resource key by replacing "-" with "_",
            // so "de-DE" looks up "de_DE". Lookups that throw are skipped.
            if (WeldaVioService.OfflineContentManager.DeprecatedLanguages.Count() > 0)
            {
                _splashWindowDispatcher.Invoke(new Action(() =>
                {
                    var resourceManager = new ResourceManager("WeldaVio.Resources.Translations", Assembly.GetExecutingAssembly());
                    List<string> deprecatedLanguages = new List<string>();
                    foreach (var lang in WeldaVioService.OfflineContentManager.DeprecatedLanguages.ToArray())
                    {
                        try
                        {
                            deprecatedLanguages.Add(resourceManager.GetString(lang.Replace("-", "_")));
                        } catch (Exception) { }
                    }

                    MessageBox.Show(_splashWindow, string.Format(Translations.Languages_deprecated_download_new, String.Join(", ", deprecatedLanguages)), Translations.Languages_deprecated, MessageBoxButton.OK);
                    // Removal happens after the user has acknowledged the message, so the notice
                    // appears only once.
                    WeldaVioService.OfflineContentManager.RemoveDeprecatedLanguages();
                }));
            }
            _service.Initialize();
            Logger.Log("WeldaVioService initialized");
            SetSplashWindowMessage(Translations.Signing_in);

            // Do auto-login or show login form
            var args = Environment.GetCommandLineArgs();
            // args[0] is the executable, so only the first real argument is checked. It is kept
            // until a login succeeds.
            if (args.Length > 1 && !String.IsNullOrWhiteSpace(args[1]) && args[1].ToLower().EndsWith(".pdf"))
            {
                _pdfToOpen = args[1];
            }
            // Auto-login runs off the UI thread. UI work inside the task is therefore marshalled
            // through Dispatcher.Invoke.
            await Task.Factory.StartNew(() =>
            {
                bool autoLoggedIn = false;
                try
                {
                    autoLoggedIn = _service.AutoLogin();
                } catch (Exception e) {
                    // Network failures just fall through to the manual sign-in form. Any other
                    // auto-login error deactivates the Solmerix licence and passes the exception
                    // message to the activation window as an error code.
                    if (e is NoInternetConnectionException || e is WebException)
                    {
                    }
                    else
                    {
                        _service.DeactivateSolmerixLicense();
                        _solmerixActivationWindow.SetErrorMessageFromCode(e.Message);
                    }
                }
                if (!autoLoggedIn)
                {
                    Logger.Log("Not logged in - showing login/solmerix activation window.");
                    // A manual sign-in does not open the file that was passed at startup.
                    _pdfToOpen = null;
                    
                    HideSplashWindow();
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (_service.IS_SOLMERIX)
                        {
                            _solmerixActivationWindow.Show();
                        }
                        else
                        {
                            _loginWindow.Show();
                        }
                    }));
                }

            });
        }
        #endregion
        #region Private methods
        /// <summary>
        /// These helpers run synchronously on the splash thread, because the splash window can only
        /// be touched from the thread that created it.
        /// </summary>
        private void ShowSplashWindow() { _splashWindowDispatcher.Invoke(new Action(() => { _splashWindow.Show(); })); }
        private void HideSplashWindow() { _splashWindowDispatcher.Invoke(new Action(()=> { _splashWindow.Hide(); })); }
        private void SetSplashWindowMessage(string message) { _splashWindowDispatcher.Invoke(new Action(() => { _splashWindow.SetMessage(message); })); }
        #endregion
        #region UserInformation Events
        /// <summary>
        /// Each licence check throws with a translated message, which the catch shows on the login
        /// or activation form. An EmptyUserInfo throws with an empty message, so the form appears
        /// without error text. The handler may run off the UI thread, for example when raised
        /// during auto-login on the background task, hence the Dispatcher.Invoke calls.
        /// </summary>
        private void _weldaVioService_LoggedIn(object sender, UserEventArgs e)
        {
            try
            {
                if (_service.UserInfo is EmptyUserInfo) throw new Exception("");
                if (_service.UserInfo.AWLicenseInfo == null) throw new Exception(Translations.NoLicense);
                if (_service.UserInfo.AWLicenseInfo.Expired) throw new Exception(Translations.LicenseExpired);
                if (_service.UserInfo.AWLicenseInfo.Status != "enabled") throw new Exception(Translations.LicenseDisabled);
                if (_service.UserInfo.AWLicenseInfo.Settings.Languages.Count == 0) throw new Exception(Translations.LicenseNoLang);

                ShowSplashWindow();
                SetSplashWindowMessage(Translations.Fetching_your_settings);

                try
                {
                    // A failed refresh is ignored. Missing profiles are still created below for
                    // every licensed language.
                    _service.UpdateProfiles();
                }
                catch (Exception) { }
                foreach (var lang in _service.UserInfo.AWLicenseInfo.Settings.Languages)
                {
                    // A null language is looked up as the empty string.
                    if (!_service.Profiles.ContainsKey(lang ?? ""))
                    {
                        try
                        {
                            _service.CreateProfile(lang);
                        }
                        catch (Exception)
                        {
                            // A profile that cannot be created aborts the login through the catch,
                            // with an empty message and so no error text.
                            throw new Exception("");
                        }
                    }
                }

                // Candidates in priority order are the saved profile, the installed UI culture,
                // the e-mail domain culture, "en-GB" and the first licensed language. The first
                // one that is both an existing profile and licensed wins. For example, if the
                // saved "de-DE" is not licensed but the OS culture "sv-SE" is licensed and has a
                // profile, "sv-SE" is chosen. If none qualifies, the profile is left unchanged.
                var pList = new List<string>();
                pList.Add(ConfigurationManager.Configuration.ProfileName);
                pList.Add(CultureInfo.InstalledUICulture.Name);
                var tld = _tldCultureCodes.FirstOrDefault(kvp => _service.UserInfo.Email.ToLower().EndsWith("." + kvp.Key));
                pList.Add(tld.Value ?? "");
                pList.Add("en-GB");
                pList.Add(_service.UserInfo.AWLicenseInfo.Settings.Languages.FirstOrDefault());

                foreach (var p in pList)
                {
                    if (_service.Profiles.ContainsKey(p)
                        && _service.UserInfo.AWLicenseInfo.Settings.Languages.Contains(p))
                    {
                        _service.ChangeProfile(p);
                        break;
                    }
                }


                // OCR requests are fetched in the background without waiting, and any failure is
                // ignored.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        _service.GetOCRRequests();
                    }
                    catch (Exception) { }
                });

                Dispatcher.Invoke(new Action(() =>
                {
                    HideSplashWindow();
                    _toolbarWindow.Show();
                }));
                // The PDF given at startup is opened once, then cleared so later logins do not
                // reopen it.
                if (!string.IsNullOrWhiteSpace(_pdfToOpen))
                {
                    PDFReaderInstanceManager.OpenDocument(_pdfToOpen, "");
                    _pdfToOpen = null;
                }

            } catch (Exception ex){
                // Any failure logs the user out and returns to the matching form. A non-empty
                // message is shown as the error.
                Dispatcher.Invoke(new Action(() =>
                {
                    _service.Logout();
                    HideSplashWindow();
                    if (_service.IS_SOLMERIX)
                    {
                        _solmerixActivationWindow.Show();
                        if (!String.IsNullOrEmpty(ex.Message)) _solmerixActivationWindow.SetErrorMessage(ex.Message);
                    }
                    else
                    {

                        _loginWindow.Show();
                        if (!String.IsNullOrEmpty(ex.Message)) _loginWindow.SetErrorMessage(ex.Message);
                    }
                }));
            }
        }

        /// <summary>
        /// For Solmerix a silent re-login is tried first. On success, or on a network error, the
        /// method returns with the toolbar left as it was. Only other errors close the readers and
        /// show the activation window.
        /// </summary>
        private void _weldaVioService_LoggedOut(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() => {
                if (_service.IS_SOLMERIX)
                {
                    try
                    {
                        _service.SolmerixLogin();
                        return;
                    }
                    catch(Exception ex)
                    {
                        if (ex is NoInternetConnectionException || ex is WebException) return;
                        else
                        {
                            // The error code is passed on, and execution then falls through to
                            // close the readers and show the activation window.
                            _solmerixActivationWindow.SetErrorMessageFromCode(ex.Message);
                        }
                    }
                }
                // The document readers are closed and the toolbar hidden before the sign-in form
                // is shown again.
                PDFReaderInstanceManager.CloseReaders(true);
                _toolbarWindow.Hide();
                if (_service.IS_SOLMERIX)
                {
                    _solmerixActivationWindow.Show();
                }
                else
                {
                    _loginWindow.Show();
                }
            }));
        }

        /// <summary>
        /// This handler only sets the expiry text on the login form and does not show the form
        /// itself.
        /// </summary>
        void _service_InvalidSessionIdError(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                _loginWindow.SetErrorMessage(Translations.Your_session_has_expired);
            }));
        }
        #endregion
        #region Closing events
        /// <summary>
        /// KillApp starts first as a watchdog: if teardown takes more than 5000 ms, the process is
        /// killed. Windows on other threads are closed through their own dispatchers, and then each
        /// thread's Shutdown is called. The null checks cover closing before Init has created those
        /// windows.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            KillApp(5000);
            Logger.Log("Closing _splashWindow...");
            // Dispatcher.FromThread finds the splash thread's dispatcher, because the window can
            // only be closed on the thread that owns it.
            Dispatcher.FromThread(_splashWindowThread).Invoke(new Action(() => { _splashWindow.Close(); }));
            _splashWindowThread.Shutdown();
            Logger.Log("Closed _splashWindow.");
            _loginWindow?.Close();
            _uniCLoginWindow?.Close();
            _toolbarWindow?.Close();
            _screenReaderOverlayWindow?.Close();
            if (_predictionsWindowThread != null)
            {
                Logger.Log("Closing PredictionsWindow...");
                Dispatcher.FromThread(_predictionsWindowThread).Invoke(new Action(() =>
                {
                    _predictionsWindow.Close();
                }));
                _predictionsWindowThread.Shutdown();
                Logger.Log("PredictionsWindow closed.");
            }
            PDFReaderInstanceManager.Close();
            _service.Close();
        }
        /// <summary>
        /// This handler shows the toolbar window again.
        /// </summary>
        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            _toolbarWindow.Show();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // The application shuts down only when CloseReaders returns true. Otherwise it keeps
            // running.
            if (PDFReaderInstanceManager.CloseReaders(true)) Application.Current.Shutdown();
        }

        /// <summary>
        /// Starts a fire-and-forget task that sleeps for timeout milliseconds and then force-kills
        /// every process with this assembly's image name. For example, an assembly named "WeldaVio"
        /// gives "taskkill -f -im weldavio.exe". Logging has its own try block so a logging failure
        /// cannot prevent the kill, and all other exceptions are swallowed.
        /// </summary>
        private void KillApp(int timeout)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(timeout);
                    try { Logger.Log("Killing application"); }
                    catch { }
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName       = "taskkill",
                        Arguments      = "-f -im " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name.ToLower() + ".exe",
                        UseShellExecute       = false,
                        CreateNoWindow = true
                    });
                }
                catch { }
            });
        }
        #endregion
    }
}
