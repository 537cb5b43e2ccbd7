/*
 * Drives the main popup menu: opening the PDF reader, launching account pages in the browser,
 * syncing profiles, re-hooking input, logging out and exiting. The constructor localizes the UI,
 * appends the service version to the Version label, hides LogOut when _service.IS_SOLMERIX is set,
 * and subscribes to the service's connectivity, login and OCR-request events. When the window is
 * shown or connectivity changes, UpdateWindow enables online-only items from
 * HasInternetConnection. The sync item moves its icon through Loading to Ticked or Error, and
 * _resetSyncTimer returns it to Default three seconds after a success.
 */
using WeldaVio.Helpers;
using WeldaVio.PDFReader;
using WeldaVio.Resources;
using WeldaVio.Xaml.Elements;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace WeldaVio.Windows.ContextMenuWindows
{
    /// <summary>
    /// Interaction logic for MenuContextMenuWindow.xaml
    /// </summary>
    public partial class MenuContextMenuWindow : Window
    {
        private WeldaVioService _service;
        public Thickness BorderMargin { get { return Border.Margin; } set { Border.Margin = value; } }
        /// <summary>
        /// Interval is 3000 ms; AutoReset keeps it firing every three seconds until Stop, and each
        /// firing only sets the icon back to Default again.
        /// </summary>
        private System.Timers.Timer _resetSyncTimer = new System.Timers.Timer(3000);

        public MenuContextMenuWindow(WeldaVioService service)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(service.ApplicationCulture);
            InitializeComponent();
            _service = service;
            Version.Content += " " + WeldaVioService.Version;

            if (_service.IS_SOLMERIX)
            {
                LogOut.Visibility = Visibility.Collapsed;
            }

            _resetSyncTimer.AutoReset = true;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the icon change is
            // marshalled to the UI thread with Dispatcher.Invoke.
            _resetSyncTimer.Elapsed += (sender, e) => {
                Dispatcher.Invoke(new Action(() =>
                {
                    SyncProfile.IconState = ContextMenuItemIconStates.Default;
                }));
            };

            _service.InternetConnectionStatusChanged += _service_InternetConnectionStatusChanged;
            _service.LoggedIn += _service_LoggedIn;
            _service.OCRRequestsFetched += _service_OnOCRRequestsFetched;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WeldaVioService.AddWindowToIgnoreList(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        }
        
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any pending reset is cancelled on every visibility change; on show, the icon returns
            // to Default unless a sync is loading, and while ProfileWorkHandler reports work
            // running both that reset and UpdateWindow are skipped.
            _resetSyncTimer.Stop();
            if ((bool)e.NewValue)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (ProfileWorkHandler.profileWorkRunning) return;
                    else if (SyncProfile.IconState != ContextMenuItemIconStates.Loading)
                    {
                        SyncProfile.IconState = ContextMenuItemIconStates.Default;
                    }
                    UpdateWindow();
                }));
            }
        }

        private void OpenPdf_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The reader opens on a background task, so the catch covers only starting the
                // task and Hide, while exceptions from OpenPDFReader itself surface on the task.
                Task.Factory.StartNew(() =>
                {
                    PDFReaderInstanceManager.OpenPDFReader(true);
                });
                Hide();
            }
            catch (Exception err)
            {
                Console.WriteLine("Can not open PDF Form" + Environment.NewLine + err.Message);
            }
            
        }
        
        /// <summary>
        /// Serializes application name, session id, machine id and the redirect path to JSON and
        /// percent-escapes it into one query value; for path "/" the JSON carries
        /// "redirectPath":"/".
        /// </summary>
        private string GenerateAccountUrl(string path)
        {
            var accountData = new Dictionary<string, string> {
                    { "application", "weldavio_windows" },
                    { "sessionId", WeldaVio.Core.ConfigurationManager.Configuration.SessionId },
                    { "machineId", WeldaVio.Core.ConfigurationManager.Configuration.MachineId },
                    { "redirectPath", path }
                };

            return WeldaVioService.WELDAVIO_SCHEME + "://services." + WeldaVioService.WELDAVIO_HOST + "/user/accountLogin?parameters=" + Uri.EscapeDataString(Newtonsoft.Json.JsonConvert.SerializeObject(accountData));
        }

        private void Dictionaries_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start with a URL hands it to the system's default handler, normally the
            // browser.
            System.Diagnostics.Process.Start(GenerateAccountUrl("/profile/aw/glossaries"));
        }

        private void SpellingHelp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(GenerateAccountUrl("/profile/aw/spelling"));
        }

        private void Account_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(GenerateAccountUrl("/"));
        }

        private void Help_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(WeldaVioService.WELDAVIO_SCHEME + "://services." + WeldaVioService.WELDAVIO_HOST + "/misc/weldavioWindowsHelp");
        }

        private void SyncProfile_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The Loading state guards against re-entry, so a second click during a sync is
            // ignored.
            if (SyncProfile.IconState == ContextMenuItemIconStates.Loading) return;
            SyncProfile.IconState = ContextMenuItemIconStates.Loading;
            // Stopping the timer keeps an earlier pending reset from replacing the Loading icon.
            _resetSyncTimer.Stop();

            // Refreshes profiles, then re-applies the configured profile name so the refreshed
            // data takes effect; success shows Ticked and starts the timer, while any exception
            // shows Error and leaves the timer stopped, so Error stays until the window is shown
            // again.
            ProfileWorkHandler.PerformProfileWork(() =>
            {
                try
                {
                    _service.UpdateProfiles();
                    _service.ChangeProfile(WeldaVio.Core.ConfigurationManager.Configuration.ProfileName);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        SyncProfile.IconState = ContextMenuItemIconStates.Ticked;
                    }));
                    _resetSyncTimer.Start();
                }
                catch
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        SyncProfile.IconState = ContextMenuItemIconStates.Error;
                    }));
                } }, this);
        }
        
        private void ReHook_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both hooks are reinstalled, keyboard first and then mouse.
            _service.ReHookKeyboardHook(false);
            _service.ReHookMouseHook();
        }

        private void Test_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _service.Test();
        }

        private void Minimize_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hides the owner window rather than this menu.
            Owner.Hide();
        }

        private void LogOut_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // When offline, the user must confirm; answering No returns before anything is closed
            // or hidden.
            if (!_service.HasInternetConnection)
            {
                if (System.Windows.MessageBox.Show(Translations.You_are_offline_log_out_anyway, Translations.SignOut, MessageBoxButton.YesNo) == MessageBoxResult.No) return;
            }
            Task.Factory.StartNew(() =>
            {
                // Logout runs only if CloseReaders returns true, yet the menu hides immediately
                // either way.
                if (PDFReaderInstanceManager.CloseReaders(true))
                {
                    _service.Logout();
                }
            });
            Hide();
        }

        private void Exit_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                if (PDFReaderInstanceManager.CloseReaders(true))
                {
                    // Shutdown is marshalled back to the UI thread; if CloseReaders returns false
                    // the application keeps running.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Application.Current.Shutdown();
                    }));
                }
            });
        }

        private void _service_InternetConnectionStatusChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(UpdateWindow));
        }

        private void _service_LoggedIn(object sender, UserEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Admin tools become visible only when the logged-in email equals one of three
                // fixed addresses, and are collapsed for everyone else.
                AdminTools.Visibility = _service.UserInfo.Email == "staff1@company.example" || _service.UserInfo.Email == "staff2@company.example" || _service.UserInfo.Email == "staff3@company.example"
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }));
        }

        private void _service_OnOCRRequestsFetched(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // OCR is shown only while quota remains: Total 10 with Used 9 shows it, Used 10
                // hides it, and Total 0 always hides it.
                if(_service.UserInfo.OCRRequests.Total > 0 && _service.UserInfo.OCRRequests.Used < _service.UserInfo.OCRRequests.Total)
                {
                    OCR.Visibility = Visibility.Visible;
                }
                else
                {
                    OCR.Visibility = Visibility.Collapsed;
                }
            }));
        }

        private void UpdateWindow()
        {
            // Nothing is updated while logged out, because the checks below read the user's
            // profile.
            if (!_service.IsLoggedIn) return;

            SnippingReader.IsEnabled = _service.HasInternetConnection;
            // Text-to-speech stays usable offline when the profile's reader voice has offline
            // status in OfflineContentManager.
            TextToSpeechFile.IsEnabled = _service.HasInternetConnection || WeldaVioService.OfflineContentManager.GetVoiceStatus(_service.Profile.ReaderVoice) == OfflineContent.OfflineContentManager.VoiceItemStatus.Offline;
            OCR.IsEnabled = _service.HasInternetConnection;
            Dictionaries.IsEnabled = _service.HasInternetConnection;
            SpellingHelp.IsEnabled = _service.HasInternetConnection;
            Account.IsEnabled = _service.HasInternetConnection;
            Help.IsEnabled = _service.HasInternetConnection;
            SyncProfile.IsEnabled = _service.HasInternetConnection;
        }
    }
}
