using WeldaVio.Xaml.Elements;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;


namespace WeldaVio.Windows.ContextMenuWindows {
    
    
    /// <summary>
    /// ReadSettingsContextMenuWindow
    /// </summary>
    public partial class ReadSettingsContextMenuWindow : System.Windows.Window {
        
        private WeldaVioService _service;

        public System.Windows.Thickness BorderMargin {
            get {
                return Border.Margin;
            }
            set {
                Border.Margin = value;
            }
        }

        public ReadSettingsContextMenuWindow(WeldaVioService service) {
            // Set before InitializeComponent so the XAML's translations resolve in the
            // application's culture. This changes the culture of the whole calling thread.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(service.ApplicationCulture);
            InitializeComponent();
            _service = service;
            // Templates are applied up front, so icon states set before the window is shown reach
            // the template's visual states.
            foreach (object voiceItem in Voices.Children) {
                ((ContextMenuItem)voiceItem).ApplyTemplate();
            }
            Slider.ApplyTemplate();
            StopAfterSentence.ApplyTemplate();
            ScreenReader.ApplyTemplate();
            _service.ProfileChanged += new EventHandler<EventArgs>(_service_ProfileChanged);
            _service.InternetConnectionStatusChanged += new EventHandler<EventArgs>(_service_InternetConnectionStatusChanged);
        }

        /// <summary>
        /// Waits on a pool thread, checking every 50 ms, until profile work ends, then refreshes on
        /// the UI thread. The UI thread is never blocked.
        /// </summary>
        private void _service_ProfileChanged(object sender, EventArgs e) {
            Task.Factory.StartNew(() => {
                while (WeldaVio.Helpers.ProfileWorkHandler.profileWorkRunning) {
                    Thread.Sleep(50);
                }
                Dispatcher.BeginInvoke(new Action(() => UpdateWindow()));
            });
        }

        private void _service_InternetConnectionStatusChanged(object sender, EventArgs e) {
            Task.Factory.StartNew(() => {
                while (WeldaVio.Helpers.ProfileWorkHandler.profileWorkRunning) {
                    Thread.Sleep(50);
                }
                Dispatcher.BeginInvoke(new Action(() => UpdateWindow()));
            });
        }

        /// <summary>
        /// While logged out, the controls keep whatever they show.
        /// </summary>
        private void UpdateWindow() {
            if (!_service.IsLoggedIn) {
                return;
            }
            // Without the profile, every control is disabled and unchecked; the slider keeps its
            // value.
            bool profileAvailable = _service.IsProfileAvailable(WeldaVio.Core.ConfigurationManager.Configuration.ProfileName);
            Slider.IsEnabled = profileAvailable;
            if (profileAvailable) {
                Slider.Value = _service.Profile.ProsodyRate;
                SetSliderText(_service.Profile.ProsodyRate);
            }
            StopAfterSentence.IsEnabled = profileAvailable;
            StopAfterSentence.IconState = _service.Profile.ReadStopAfterSentence && profileAvailable ? ContextMenuItemIconStates.Checked : ContextMenuItemIconStates.None;
            ScreenReader.IsEnabled = profileAvailable;
            ScreenReader.IconState = _service.Profile.ScreenReader && profileAvailable ? ContextMenuItemIconStates.Checked : ContextMenuItemIconStates.None;
            // Voice items are matched by element Name. A null Name is looked up as "", because
            // ContainsKey throws on null.
            Dictionary<string, string> localeVoices = WeldaVio.TTS.Voices.GetByLocale(WeldaVio.Core.ConfigurationManager.Configuration.ProfileName);
            foreach (ContextMenuItem voiceItem in Voices.Children) {
                if (localeVoices.ContainsKey(voiceItem.Name ?? "")) {
                    voiceItem.Visibility = Visibility.Visible;
                    voiceItem.IconState = _service.Profile.ReaderVoice.Equals(voiceItem.Name) ? ContextMenuItemIconStates.Checked : ContextMenuItemIconStates.None;
                    // Usable online, or offline when the voice's status is Offline.
                    voiceItem.IsEnabled = _service.HasInternetConnection || WeldaVioService.OfflineContentManager.GetVoiceStatus(voiceItem.Name) == WeldaVio.OfflineContent.OfflineContentManager.VoiceItemStatus.Offline;
                } else {
                    voiceItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Bands include their upper bound: 62 gives "1", 100 gives "3", 150 gives "5". Zero or
        /// below, and above 200, show the loading text.
        /// </summary>
        private void SetSliderText(double value) {
            if (value > 0d && value <= 62d) {
                Slider.SliderTextContent = "1";
                return;
            }
            if (value > 62d && value <= 87d) {
                Slider.SliderTextContent = "2";
                return;
            }
            if (value > 87d && value <= 112d) {
                Slider.SliderTextContent = "3";
                return;
            }
            if (value > 112d && value <= 137d) {
                Slider.SliderTextContent = "4";
                return;
            }
            if (value > 137d && value <= 150d) {
                Slider.SliderTextContent = "5";
                return;
            }
            if (value > 150d && value <= 175d) {
                Slider.SliderTextContent = "6";
                return;
            }
            if (value > 175d && value <= 200d) {
                Slider.SliderTextContent = "7";
                return;
            }
            Slider.SliderTextContent = WeldaVio.Resources.Translations.LoadingEllipsis;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            WeldaVioService.AddWindowToIgnoreList(new WindowInteropHelper(this).Handle);
        }

        /// <summary>
        /// This also runs when UpdateWindow sets Value, since SliderControl raises on code changes
        /// too. The rate is truncated (99.7 becomes 99), and failures are ignored.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            SetSliderText(Slider.Value);
            WeldaVio.Helpers.ProfileWorkHandler.PerformProfileWork(new Action(() => {
                try {
                    _service.SetProsodyRate((int)e.NewValue);
                } catch {
                }
            }), this);
        }

        private void StopAfterSentence_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Loading shows until the work ends. The finally block redraws from the profile
            // whether the toggle succeeded or threw, going through the dispatcher to reach the UI
            // thread.
            StopAfterSentence.IconState = ContextMenuItemIconStates.Loading;
            WeldaVio.Helpers.ProfileWorkHandler.PerformProfileWork(new Action(() => {
                try {
                    _service.ToggleReadStopAfterSentence();
                } finally {
                    Dispatcher.Invoke(new Action(() => {
                        StopAfterSentence.IconState = _service.Profile.ReadStopAfterSentence && _service.IsProfileAvailable(WeldaVio.Core.ConfigurationManager.Configuration.ProfileName) ? ContextMenuItemIconStates.Checked : ContextMenuItemIconStates.None;
                    }));
                }
            }), this);
        }

        private void Voice_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            ContextMenuItem newVoice = (ContextMenuItem)sender;
            // Captured before the work runs, since the work refers to it later.
            string voiceName = newVoice.Name;
            // A voice's element is named after the voice. It is null when the profile's voice has
            // no item here.
            ContextMenuItem currentVoice = (ContextMenuItem)FindName(_service.Profile.ReaderVoice);
            if (newVoice.Name.Equals(currentVoice?.Name)) {
                return;
            }
            if (currentVoice != null) {
                currentVoice.IconState = ContextMenuItemIconStates.None;
            }
            newVoice.IconState = ContextMenuItemIconStates.Loading;
            WeldaVio.Helpers.ProfileWorkHandler.PerformProfileWork(new Action(() => {
                try {
                    _service.SetReaderVoice(voiceName);
                } finally {
                    Dispatcher.Invoke(new Action(() => {
                        newVoice.IconState = _service.Profile.ReaderVoice.Equals(voiceName) ? ContextMenuItemIconStates.Checked : ContextMenuItemIconStates.None;
                    }));
                }
            }), this);
        }

        private void ScreenReader_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            ContextMenuItem caller = (ContextMenuItem)sender;
            caller.IconState = ContextMenuItemIconStates.Loading;
            WeldaVio.Helpers.ProfileWorkHandler.PerformProfileWork(new Action(() => {
                try {
                    _service.ToggleScreenReader();
                } finally {
                    Dispatcher.Invoke(new Action(() => {
                        caller.IconState = _service.Profile.ScreenReader && _service.IsProfileAvailable(WeldaVio.Core.ConfigurationManager.Configuration.ProfileName) ? ContextMenuItemIconStates.Checked : ContextMenuItemIconStates.None;
                    }));
                }
            }), this);
        }
    }
}
