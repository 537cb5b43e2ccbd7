/*
 * Runs a floating WPF toolbar that starts and stops reading aloud, opens settings, language and
 * menu popups, runs dictionary lookups and keeps a set of companion windows docked beneath it. The
 * constructor builds every companion window up front, some on their own STA threads with their own
 * dispatchers, and wires service events (mouse, playback, profile, logout, connectivity) to
 * handlers that marshal UI work onto the owning dispatcher. UpdateWindow maps profile and
 * connection state onto the buttons, while UpdateAttachmentWindowGeometries and
 * OpenContextMenuWindow place the docked and popup windows relative to the toolbar. Mouse events
 * from the service toggle the no-activate window style around presses on the play, stop, loading
 * and lookup buttons.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WeldaVio.Core;
using WeldaVio.Helpers;
using WeldaVio.Interop;
using WeldaVio.Windows.ContextMenuWindows;
using WeldaVio.Resources;
using WeldaVio.TTS;
using WeldaVio.Readers;
using WeldaVio.Xaml.Elements;
using System.Windows.Forms;
using Form = System.Windows.Forms.Form;

namespace WeldaVio.Windows
{
    /// <summary>
    /// Interaction logic for ToolbarWindow.xaml
    /// </summary>
    public partial class ToolbarWindow : Window
    {
        private readonly WeldaVioService _service;
        private Thread _dictionaryWindowThread;
        private Thread _readAloudWindowThread;
        private Thread _snippingReaderThread;
        private bool inDrag;
        /// <summary>
        /// True from the moment a read is requested or the service reports playback started, until
        /// playback stops or the read request finishes; PlayBtn_Click uses it to refuse a second
        /// read.
        /// </summary>
        private bool _isPlaying;
        /// <summary>
        /// Snapshot of _isPlaying taken on every service mouse-down, so a press made while playing
        /// cannot start a new read on release even if playback stopped in between.
        /// </summary>
        private bool _isPlayingOnMouseDown;
        /// <summary>
        /// Set by clicking the lookup loading button; the background lookup task checks it on the
        /// UI thread and drops its result when set. Reset at the start of each lookup.
        /// </summary>
        private bool _dictionaryLookUpCancelled;
        /// <summary>
        /// Time the IE PDF notice was last shown. It starts as the default DateTime, so the first
        /// notice always qualifies in PlayBtn_Click.
        /// </summary>
        private DateTime _latestPDFMessage;

        private DictionaryWindow _dictionaryWindow;
        private OCRWindow _ocrWindow;
        private LogWindow _logWindow;
        private MenuContextMenuWindow _menuWindow;
        private ReadSettingsContextMenuWindow _readWindow;
        private WriteSettingsContextMenuWindow _writeWindow;
        private LanguageContextMenuWindow _languageWindow;
        private ReconnectWindow _reconnectWindow;
        private ReadAloudWindow _readAloudWindow;
        private SnippingReaderWindow _snippingReaderWindow;
        private TextToSpeechFileWindow _textToSpeechFileWindow;
        /// <summary>
        /// Companion windows docked under the toolbar; _attachmentWindow_IsVisibleChanged keeps at
        /// most one of them visible at a time, and logout hides them all.
        /// </summary>
        private List<Window> _attachmentWindows = new List<Window>();
        /// <summary>
        /// Culture code to localized display name. UpdateWindow treats a profile missing from this
        /// map as unknown and leaves the toolbar unchanged, which also keeps the _flagIcons lookup
        /// from missing since both maps hold the same 20 codes.
        /// </summary>
        private Dictionary<string, string> _languageNames;
        /// <summary>
        /// Profiles for which the dictionary lookup button is shown; for every other profile
        /// UpdateWindow hides it.
        /// </summary>
        private readonly List<String> _dictionaryCultureCodes = new List<String> { "da-DK", "nb-NO", "nn-NO", "sv-SE" };
        /// <summary>
        /// Culture code to the key of a flag Viewbox in this window's resources, read in
        /// UpdateWindow. Both Norwegian variants share one flag.
        /// </summary>
        private readonly Dictionary<string, string> _flagIcons = new Dictionary<string, string>
            {
                { "ar-EG", "arabic" },
                { "cy-WA", "wales" },
                { "da-DK", "denmark" },
                { "de-DE", "germany" },
                { "en-AU", "australia" },
                { "en-GB", "united-kingdom" },
                { "en-US", "united-states" },
                { "en-WA", "englishwelsh" },
                { "es-ES", "spain" },
                { "es-US", "spainamerican" },
                { "fr-FR", "france" },
                { "fr-CA", "frenchcanada" },
                { "is-IS", "iceland" },
                { "it-IT", "italy" },
                { "nb-NO", "norway" },
                { "nn-NO", "norway" },
                { "nl-NL", "netherlands" },
                { "pl-PL", "poland" },
                { "ro-RO", "romania" },
                { "sv-SE", "sweden" }
            };
        private IntPtr _handle;
        /// <summary>
        /// Win32 extended-style values used with Get/SetWindowLong: GWL_EXSTYLE selects the
        /// extended style word, WS_EX_TOOLWINDOW keeps the window off the taskbar and Alt+Tab, and
        /// WS_EX_NOACTIVATE stops clicks from activating it.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        /// <summary>
        /// Bit mask with every bit set except WS_EX_NOACTIVATE; AND-ing the style with it clears
        /// only that flag and leaves the rest untouched.
        /// </summary>
        private const int WS_EX_NOACTIVATE_OFF = ~WS_EX_NOACTIVATE;
        /// <summary>
        /// Button under the cursor at the last service left-button press; together with
        /// _loadingButton it tells the matching mouse-up to restore activation. Both are cleared on
        /// that mouse-up.
        /// </summary>
        private WeldaVio.Xaml.Elements.ToolbarButton _mouseDownButton;
        private GifImage _loadingButton;
        /// <summary>
        /// One-shot 10 ms timer created on first use; it moves keyboard focus to FocusOutElement
        /// shortly after a toolbar button press ends.
        /// </summary>
        private System.Timers.Timer _focusOutTimer;
        /// <summary>
        /// True while a geometry update is queued on the dispatcher; further requests are dropped
        /// until that queued update has run.
        /// </summary>
        private bool _ignoreResize;

        /// <summary>
        /// Exposes the margin of the named Border element, used by OpenContextMenuWindow to offset
        /// popups from the toolbar edge.
        /// </summary>
        public Thickness BorderMargin
        {
            get { return Border.Margin; }
            set { Border.Margin = value; }
        }

        public ToolbarWindow(WeldaVioService service)
        {
            // The UI culture is set before InitializeComponent so that the XAML built here and the
            // Translations strings looked up below come out in the application language.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(service.ApplicationCulture);
            InitializeComponent();

            _service = service;

            // ProfileWorkHandler is initialised here and closed in Window_Closed, bracketing the
            // toolbar's lifetime.
            ProfileWorkHandler.Init();

            // Built here rather than as a field initializer because the display names come from
            // Translations and so depend on the culture set above.
            _languageNames = new Dictionary<string, string>
                {
                    { "ar-EG", Translations.Arabic },
                    { "cy-WA", Translations.Welsh },
                    { "da-DK", Translations.Danish },
                    { "de-DE", Translations.German },
                    { "en-AU", Translations.EnglishAustralian },
                    { "en-GB", Translations.EngelskBritish },
                    { "en-US", Translations.EnglishAmerican },
                    { "en-WA", Translations.EnglishWelsh },
                    { "es-ES", Translations.Spanish },
                    { "es-US", Translations.SpanishAmerican },
                    { "fr-FR", Translations.French },
                    { "fr-CA", Translations.FrenchCanadian },
                    { "is-IS", Translations.Icelandic },
                    { "it-IT", Translations.Italian },
                    { "nl-NL", Translations.Dutch },
                    { "nb-NO", Translations.NorwegianBokmaal },
                    { "nn-NO", Translations.NorwegianNynorsk },
                    { "pl-PL", Translations.Polish },
                    { "ro-RO", Translations.Romanian },
                    { "sv-SE", Translations.Swedish }
                };

            // ApplyTemplate builds each button's control template now, so its templated visuals
            // exist before the first UpdateWindow sets labels, flags and states.
            PlayBtn.ApplyTemplate();
            ReadSettingsBtn.ApplyTemplate();
            WriteSettingsBtn.ApplyTemplate();
            DictionaryLookUpBtn.ApplyTemplate();
            LanguageBtn.ApplyTemplate();
            ReconnectBtn.ApplyTemplate();
            MenuBtn.ApplyTemplate();

            // Create all top-level windows in advance to ensure there are no issue related
            // to inactive windows that are created for the first time
            _logWindow = new LogWindow(_service);
            _ocrWindow = new OCRWindow(_service);
            // The dictionary window lives on its own STA thread with its own dispatcher; from here
            // on every access to it goes through _dictionaryWindow.Dispatcher.
            _dictionaryWindowThread = ThreadFactory.StartNewWithDispatcherBackground(
                "DictionaryWindow",
                () => _dictionaryWindow = new DictionaryWindow(_service),
                ApartmentState.STA);
            _menuWindow = new MenuContextMenuWindow(_service);
            _readWindow = new ReadSettingsContextMenuWindow(_service);
            _writeWindow = new WriteSettingsContextMenuWindow(_service);
            _languageWindow = new LanguageContextMenuWindow(_service);

            // These are thread's top-level windows; move them to avoid flashing
            // which is actually an effect of these windows not being active
            _menuWindow.Left = _readWindow.Left = _writeWindow.Left = _languageWindow.Left = -10000;
            _menuWindow.Top = _readWindow.Top = _writeWindow.Top = _languageWindow.Top = -10000;

            // Forces rendering of window and its style
            _menuWindow.Show();
            _readWindow.Show();
            _writeWindow.Show();
            _languageWindow.Show();
            _menuWindow.Hide();
            _readWindow.Hide();
            _writeWindow.Hide();
            _languageWindow.Hide();

            _reconnectWindow = new ReconnectWindow(_service);
            _textToSpeechFileWindow = new TextToSpeechFileWindow(_service);
            // The read-aloud and snipping reader windows also run on dedicated STA threads; code
            // that touches them uses Dispatcher.FromThread on the matching thread or the window's
            // own Dispatcher.
            _readAloudWindowThread = ThreadFactory.StartNewWithDispatcherBackground(
                "ReadAloudWindow",
                () => _readAloudWindow = new ReadAloudWindow(_service),
                ApartmentState.STA);
            _snippingReaderThread = ThreadFactory.StartNewWithDispatcherBackground(
                "SnippingReader",
                () => _snippingReaderWindow = new SnippingReaderWindow(_service),
                ApartmentState.STA);

            // The four docked windows are registered so visibility changes can be coordinated
            // across them, whatever thread each one runs on.
            _attachmentWindows.Add(_reconnectWindow);
            _attachmentWindows.Add(_readAloudWindow);
            _attachmentWindows.Add(_textToSpeechFileWindow);
            _attachmentWindows.Add(_snippingReaderWindow);

            // Service events may be raised off the UI thread, so each handler below marshals its
            // UI work through a dispatcher.
            _service.MouseDown += _service_MouseDown;
            _service.MouseUp += _service_MouseUp;
            _service.PlaybackStarted += _service_PlaybackStarted;
            _service.PlaybackStopped += _service_PlaybackStopped;
            _service.PlaybackLoading += _service_PlaybackLoading;
            _service.ProfileChanged += _service_ProfileChanged;
            _service.LoggedOut += _service_LoggedOut;
            _service.InternetConnectionStatusChanged += _service_InternetConnectionStatusChanged;

            // Button events
            _menuWindow.SnippingReader.PreviewMouseLeftButtonUp += SnippingReader_PreviewMouseLeftButtonUp;
            _menuWindow.TextToSpeechFile.PreviewMouseLeftButtonUp += TextToSpeechFile_PreviewMouseLeftButtonUp;
            _menuWindow.OCR.PreviewMouseLeftButtonUp += OCR_PreviewMouseLeftButtonUp;
            _menuWindow.Log.PreviewMouseLeftButtonUp += Log_PreviewMouseLeftButtonUp;

            // Deactivation is what closes each popup: clicking anywhere else deactivates it and
            // its handler unchecks the toolbar button and hides the window.
            _menuWindow.Deactivated += _menuWindow_Deactivated;
            _readWindow.Deactivated += _readWindow_Deactivated;
            _writeWindow.Deactivated += _writeWindow_Deactivated;
            _languageWindow.Deactivated += _languageWindow_Deactivated;
            _languageWindow.LanguageClicked += _languageWindow_LanguageClicked;

            // Subscribe to attachment window events to manage position and size
            _reconnectWindow.IsVisibleChanged += _attachmentWindow_IsVisibleChanged;
            _reconnectWindow.LocationChanged += _attachmentWindow_LocationChanged;
            _reconnectWindow.SizeChanged += _attachmentWindow_SizeChanged;
            _readAloudWindow.IsVisibleChanged += _attachmentWindow_IsVisibleChanged;
            _readAloudWindow.LocationChanged += _attachmentWindow_LocationChanged;
            _readAloudWindow.SizeChanged += _attachmentWindow_SizeChanged;
            _snippingReaderWindow.IsVisibleChanged += _attachmentWindow_IsVisibleChanged;
            _snippingReaderWindow.LocationChanged += _attachmentWindow_LocationChanged;
            _snippingReaderWindow.SizeChanged += _attachmentWindow_SizeChanged;
            _textToSpeechFileWindow.IsVisibleChanged += _attachmentWindow_IsVisibleChanged;
            _textToSpeechFileWindow.LocationChanged += _attachmentWindow_LocationChanged;
            _textToSpeechFileWindow.SizeChanged += _attachmentWindow_SizeChanged;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists only once the window has been created, so the handle, the
            // service ignore-list entry and the tool-window style are all set here rather than in
            // the constructor.
            _handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            WeldaVioService.AddWindowToIgnoreList(_handle);
            WinApi.SetWindowLong(_handle, GWL_EXSTYLE, WinApi.GetWindowLong(_handle, GWL_EXSTYLE) | WS_EX_TOOLWINDOW);

            // Set owners on all windows to ensure they always draw above
            _logWindow.Owner = this;
            _ocrWindow.Owner = this;
            _menuWindow.Owner = this;
            _readWindow.Owner = this;
            _writeWindow.Owner = this;
            _languageWindow.Owner = this;

            _reconnectWindow.Owner = this;
            _textToSpeechFileWindow.Owner = this;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On show, the refresh is queued with BeginInvoke so it runs after the visibility
            // change has finished; the stop button is reset to its hidden, unchecked state.
            if ((bool)e.NewValue)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateWindow();
                    StopBtn.Visibility = Visibility.Hidden;
                    StopBtn.IsChecked = false;
                }));
            }
            else
            {
                // On hide, the dictionary window is hidden synchronously on its own thread.
                _dictionaryWindow.Dispatcher.Invoke(new Action(() =>
                {
                    _dictionaryWindow.Hide();
                }));
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            UpdateAttachmentWindowGeometries();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAttachmentWindowGeometries();
        }

        /// <summary>
        /// Windows on this thread are closed directly. Each threaded window is closed through its
        /// own thread's dispatcher and waited for with Invoke before that thread is shut down, so
        /// the close runs while the dispatcher still processes work.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            _logWindow.Close();
            _ocrWindow.Close();
            _menuWindow.Close();
            _readWindow.Close();
            _writeWindow.Close();
            _languageWindow.Close();
            _reconnectWindow.Close();
            _textToSpeechFileWindow.Close();

            Logger.Log("Closing _dictionaryWindow...");
            Dispatcher.FromThread(_dictionaryWindowThread).Invoke(new Action(_dictionaryWindow.Close));
            _dictionaryWindowThread.Shutdown();
            Logger.Log("Closed _dictionaryWindow.");

            Logger.Log("Closing _readAloudWindow...");
            Dispatcher.FromThread(_readAloudWindowThread).Invoke(new Action(_readAloudWindow.Close));
            _readAloudWindowThread.Shutdown();
            Logger.Log("Closed _readAloudWindow.");

            Logger.Log("Closing _snippingReaderWindow...");
            Dispatcher.FromThread(_snippingReaderThread).Invoke(new Action(_snippingReaderWindow.Close));
            _snippingReaderThread.Shutdown();
            Logger.Log("Closed _snippingReaderWindow.");

            ProfileWorkHandler.Close();
        }

        /// <summary>
        /// Playback shows one of three button states: loading shows only LoadingBtn, started shows
        /// StopBtn checked, stopped shows PlayBtn. Invoke is synchronous, so the toolbar reflects
        /// the new state before the service continues.
        /// </summary>
        private void _service_PlaybackLoading(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                PlayBtn.Visibility = Visibility.Hidden;
                LoadingBtn.Visibility = Visibility.Visible;
                StopBtn.Visibility = Visibility.Hidden;
                StopBtn.IsChecked = false;
            }));
        }

        private void _service_PlaybackStarted(object sender, EventArgs e)
        {
            // The flag is set before the dispatcher call so a click arriving while the UI update
            // is pending already sees playback as running.
            _isPlaying = true;
            this.Dispatcher.Invoke(new Action(() =>
            {
                PlayBtn.Visibility = Visibility.Hidden;
                LoadingBtn.Visibility = Visibility.Hidden;
                StopBtn.Visibility = Visibility.Visible;
                StopBtn.IsChecked = true;
            }));
        }

        private void _service_PlaybackStopped(object sender, EventArgs e)
        {
            _isPlaying = false;
            this.Dispatcher.Invoke(new Action(() =>
            {
                PlayBtn.Visibility = Visibility.Visible;
                LoadingBtn.Visibility = Visibility.Hidden;
                StopBtn.Visibility = Visibility.Hidden;
                StopBtn.IsChecked = false;
            }));
        }

        /// <summary>
        /// Runs for every left press seen by the service, not only those on the toolbar;
        /// IsMouseOver picks which button, if any, is under the cursor. A press on a button sets
        /// WS_EX_NOACTIVATE so the click does not activate the toolbar.
        /// </summary>
        private void _service_MouseDown(object sender, System.Windows.Forms.HandledMouseEventArgs e)
        {
            _isPlayingOnMouseDown = _isPlaying;

            if (e.Button == MouseButtons.Left)
            {
                if (PlayBtn.IsMouseOver)
                {
                    _mouseDownButton = PlayBtn;
                }
                else if (LoadingBtn.IsMouseOver)
                {
                    _loadingButton = LoadingBtn;
                }
                else if (StopBtn.IsMouseOver)
                {
                    _mouseDownButton = StopBtn;
                }
                else if (DictionaryLookUpBtn.IsMouseOver)
                {
                    _mouseDownButton = DictionaryLookUpBtn;
                }
                else if (DictionaryLookUpLoadingBtn.IsMouseOver)
                {
                    _loadingButton = DictionaryLookUpLoadingBtn;
                }

                if (_mouseDownButton != null || _loadingButton != null)
                {
                    // Prevent focus change
                    WinApi.SetWindowLong(_handle, GWL_EXSTYLE, WinApi.GetWindowLong(_handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
                }
            }
        }

        /// <summary>
        /// Only undoes the mouse-down work when a button press was recorded; other mouse-ups are
        /// ignored.
        /// </summary>
        private void _service_MouseUp(object sender, System.Windows.Forms.HandledMouseEventArgs e)
        {
            if (_mouseDownButton != null || _loadingButton != null)
            {
                // Restore ability to focus
                WinApi.SetWindowLong(_handle, GWL_EXSTYLE, WinApi.GetWindowLong(_handle, GWL_EXSTYLE) & WS_EX_NOACTIVATE_OFF);
                _mouseDownButton = null;
                _loadingButton = null;

                // The timer fires on a thread-pool thread, so its handler queues the focus move
                // onto the UI dispatcher.
                if (_focusOutTimer == null)
                {
                    _focusOutTimer = new System.Timers.Timer(10);
                    _focusOutTimer.AutoReset = false;
                    _focusOutTimer.Elapsed += (elapsedSender, evt) => Dispatcher.BeginInvoke(new Action(() => FocusOutElement.Focus()));
                }

                // Stop then Start restarts the 10 ms countdown, so quick repeated clicks produce a
                // single focus move after the last one.
                _focusOutTimer.Stop();
                _focusOutTimer.Start();
            }
        }

        /// <summary>
        /// inDrag is set before DragMove so the following left-button-up is known to end a drag of
        /// the toolbar.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            inDrag = true;
            e.Handled = true;
            DragMove();
        }

        /// <summary>
        /// After a drag, the window is snapped back fully onto the screen it overlaps most. All
        /// geometry is converted from WPF units to device pixels with the composition transform,
        /// since Screen bounds are in pixels; at 150% scaling, Left = 100 becomes 150 px.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (inDrag)
            {
                inDrag = false;
                e.Handled = true;

                // Check if this window is off screen
                var source = PresentationSource.FromVisual(this);
                var dpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                var dpiScaleY = source.CompositionTarget.TransformToDevice.M22;
                var thisWidth = this.Width * dpiScaleX;
                var thisHeight = this.Height * dpiScaleY;
                var thisLeft = this.Left * dpiScaleX;
                var thisTop = this.Top * dpiScaleY;
                var thisRight = thisLeft + thisWidth;
                var thisBottom = thisTop + thisHeight;
                var maxIntersectionArea = 0.0;
                System.Windows.Forms.Screen screenWithBiggestIntersection = null;

                // Only screens the window's rectangle touches are considered; the overlap area
                // decides which screen wins. A window 300x100 px half on one monitor and half on
                // another gets 15000 px² on each and the first in AllScreens order is kept,
                // because the test is strictly greater.
                for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
                {
                    System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.AllScreens[i];
                    var screenLeft = screen.Bounds.X;
                    var screenTop = screen.Bounds.Y;
                    var screenRight = screenLeft + screen.Bounds.Width;
                    var screenBottom = screenTop + screen.Bounds.Height;
                    if (thisLeft <= screenRight &&
                        thisRight >= screenLeft &&
                        thisTop <= screenBottom &&
                        thisBottom >= screenTop)
                    {
                        // Find the biggest screen part this window is on
                        var intersectionArea =
                            (Math.Min(thisRight, screenRight) - Math.Max(thisLeft, screenLeft)) *
                            (Math.Min(thisBottom, screenBottom) - Math.Max(thisTop, screenTop));

                        if (intersectionArea > maxIntersectionArea)
                        {
                            maxIntersectionArea = intersectionArea;
                            screenWithBiggestIntersection = screen;
                        }
                    }
                }

                // Check if there is no screen for this window
                if (screenWithBiggestIntersection == null)
                {
                    // This window is off-screen
                    return;
                }

                // Check if the area of the window intersecting with the biggest screen is smaller than the area of the window itself
                if (maxIntersectionArea < (thisHeight * thisWidth))
                {
                    // This window is off-screen
                    var screenLeft = screenWithBiggestIntersection.Bounds.X;
                    var screenTop = screenWithBiggestIntersection.Bounds.Y;
                    var screenRight = screenLeft + screenWithBiggestIntersection.Bounds.Width;
                    var screenBottom = screenTop + screenWithBiggestIntersection.Bounds.Height;

                    // Left and right are checked exclusively, so a window wider than the screen is
                    // aligned to the left edge; the same holds for top and bottom. Shifts are
                    // divided back by the scale: at 1.5, a right edge 80 px past the screen moves
                    // Left by 53.3 units.
                    if (thisLeft < screenLeft)
                    {
                        // Off-screen on left
                        this.Left = screenLeft / dpiScaleX;
                    }
                    // Check if right part of the window is off-screen
                    else if (thisRight > screenRight)
                    {
                        this.Left = this.Left - ((thisRight - screenRight) / dpiScaleX);
                    }

                    // Check if the top part of the window is off-screen
                    if (thisTop < screenTop)
                    {
                        // Off-screen on top
                        this.Top = screenTop / dpiScaleY;
                    }
                    // Check if bottom part of the window is off-screen
                    else if (thisBottom > screenBottom)
                    {
                        this.Top = this.Top - ((thisBottom - screenBottom) / dpiScaleY);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Starts reading unless playback was running now or at the last mouse press. It first
        /// handles the IE PDF case, then reads either directly from the last non-ignored window or
        /// from text shown in the read-aloud or snipping reader window.
        /// </summary>
        private async void PlayBtn_Click(object sender, MouseButtonEventArgs e)
        {
            if (_isPlaying == true || _isPlayingOnMouseDown)
            {
                return;
            }

            try
            {
                // Check for user opening Internet Explorer and clicking play to read a PDF.
                if (_service.SelectedPDF_Url_In_IE != null)
                {
                    // Only URLs containing "pdf" get the notice; any URL checked here is cleared
                    // afterwards so the check does not repeat for it.
                    if (_service.SelectedPDF_Url_In_IE.Contains("pdf"))
                    {
                        string message = Translations.If_you_want_PDF_to_work_better_with_WeldaVio;
                        message += Translations.download_it_and_open_it_in_the_WeldaVio_PDF_Viewer_instead;
                        string messageBoxTitle = Translations.PDFinIENotSupported;

                        var timeSinceLastMessage = DateTime.Now - this._latestPDFMessage;
                        double daysSinceLastMessage = timeSinceLastMessage.TotalDays;
                        
                        // Show the message box if message hasn't been shown in the last hour or the last day
                        if (timeSinceLastMessage.Hours > 0 || daysSinceLastMessage > 1)
                        {
                            this._latestPDFMessage = DateTime.Now;
                            
                            // A temporary TopMost WinForms form owns the message box so it appears
                            // above other windows; disposing it afterwards removes it.
                            using (var owner = new Form { TopMost = true })
                                System.Windows.Forms.MessageBox.Show(
                                    owner,
                                    message,
                                    messageBoxTitle,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                        }

                        _service.ClearPDFURL();
                    }
                }
            }
            catch (Exception pdfException)
            {
                Console.WriteLine("Can not open IE PDF" + Environment.NewLine + pdfException.Message);
            }

            // Marks reading as busy for the whole request; the finally block clears it whether
            // reading succeeds or throws.
            _isPlaying = true;

            try
            {
                // The awaits resume on this window's UI thread, so the button-state reads below
                // are on the thread that owns the toolbar.
                var lastReader = await _service.GetLastNonIgnoredWindowReaderAsync();
                // A reader that can select reads straight from the source window; the read-aloud
                // window is hidden on its own thread unless the user is working in it.
                if (lastReader.CanSelect)
                {
                    Dispatcher.FromThread(this._readAloudWindowThread)
                        .Invoke(new Action(() =>
                        {
                            // Hide the read aloud window unless the user is using it for reading
                            if (!this._readAloudWindow.IsActive)
                            {
                                this._readAloudWindow.Hide();
                            }
                        }));
                    await _service.ReadFromLastNonIgnoredWindowAsync(lastReader);
                }
                else
                {
                    // Otherwise the selection text is copied into the read-aloud window, which is
                    // shown, focused and read with a null reader; with no selection an
                    // already-visible snipping reader, then read-aloud window, is brought forward
                    // and read instead. With neither visible nothing is read.
                    var selectedText = lastReader.ReadSelection();
                    if (!string.IsNullOrEmpty(selectedText))
                    {
                        Dispatcher.FromThread(this._readAloudWindowThread)
                            .Invoke(new Action(() =>
                            {
                                // Launch the read aloud window
                                this._readAloudWindow.Show();
                                this._readAloudWindow.ReadAloudTextBox.Text = selectedText;
                                this._readAloudWindow.ReadAloudTextBox.CaretIndex = 0;
                                this._readAloudWindow.UpdateLayout();

                                // Bring read aloud window on top of other windows
                                this._readAloudWindow.Activate();
                                this._readAloudWindow.ReadAloudTextBox.Focus();
                            }));
                        await _service.ReadFromLastNonIgnoredWindowAsync(null);
                    }
                    else if (_snippingReaderWindow.IsVisible)
                    {
                        Dispatcher.FromThread(this._snippingReaderThread)
                            .Invoke(new Action(() =>
                            {
                                // Ensure the snipping reader windows is on top
                                this._snippingReaderWindow.Activate();
                                this._snippingReaderWindow.SnippingReaderTextBox.Focus();
                            }));
                        await _service.ReadFromLastNonIgnoredWindowAsync(null);
                    }
                    else if (_readAloudWindow.IsVisible)
                    {
                        Dispatcher.FromThread(this._readAloudWindowThread)
                            .Invoke(new Action(() =>
                            {
                                // Ensure the read aloud window is on top
                                this._readAloudWindow.Activate();
                                this._readAloudWindow.ReadAloudTextBox.Focus();
                            }));
                        await _service.ReadFromLastNonIgnoredWindowAsync(null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported with BeginInvoke so the message box does not block this
                // handler; a text-length error gets its own message, anything else shows the
                // exception message in the generic error text.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (ex is WeldaVio.TTS.TextLengthExceededTTSException)
                        {
                            System.Windows.MessageBox.Show(this, Translations.You_have_selected_too_much_text_try_selecting_less, Translations.Error);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(this, 
                                string.Format(Translations.Unexpected_error_with_code, ex.Message), 
                                Translations.Error);
                        }
                    }));
            }
            finally
            {
                _isPlaying = false;
            }
        }

        /// <summary>
        /// The loading and stop buttons both simply ask the service to stop; the playback events
        /// then reset the button states.
        /// </summary>
        private void LoadingButton_Click(object sender, MouseButtonEventArgs e)
        {
            this._service.StopReading();
        }

        private void StopBtn_Click(object sender, MouseButtonEventArgs e)
        {
            this._service.StopReading();
        }

        /// <summary>
        /// The press is marked handled so the button does not toggle itself; opening sets the
        /// checked state, while pressing it with the popup open only unchecks it and leaves hiding
        /// to the popup's Deactivated handler. The write, language and menu buttons follow the same
        /// pattern.
        /// </summary>
        private void ReadSettingsBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ReadSettingsBtn.IsEnabled)
            {
                e.Handled = true;

                if (!_readWindow.IsVisible)
                {
                    OpenContextMenuWindow(_readWindow, ReadSettingsBtn);
                    ReadSettingsBtn.IsChecked = true;
                }
                else
                {
                    ReadSettingsBtn.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Hide is queued with BeginInvoke so it runs after the Deactivated notification has
        /// finished rather than during it.
        /// </summary>
        private void _readWindow_Deactivated(object sender, EventArgs e)
        {
            ReadSettingsBtn.IsChecked = false;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _readWindow.Hide();
            }));
        }

        private void WriteSettingsBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (WriteSettingsBtn.IsEnabled)
            {
                e.Handled = true;

                if (!_writeWindow.IsVisible)
                {
                    OpenContextMenuWindow(_writeWindow, WriteSettingsBtn);
                    WriteSettingsBtn.IsChecked = true;
                }
                else
                {
                    WriteSettingsBtn.IsChecked = false;
                }
            }
        }

        private void _writeWindow_Deactivated(object sender, EventArgs e)
        {
            WriteSettingsBtn.IsChecked = false;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _writeWindow.Hide();
            }));
        }

        /// <summary>
        /// Nothing happens without a profile. Otherwise the button swaps to its loading twin while
        /// a background task fetches and checks the selection, then the result is applied on the UI
        /// thread.
        /// </summary>
        private void DictionaryLookUpBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ConfigurationManager.Configuration.ProfileName == null)
            {
                return;
            }

            _dictionaryLookUpCancelled = false;
            DictionaryLookUpBtn.Visibility = Visibility.Collapsed;
            DictionaryLookUpLoadingBtn.Visibility = Visibility.Visible;

            Task.Factory.StartNew(new Action(() =>
            {
                string error = null;

                string selectedText = _service.GetSelectedText();

                if (selectedText != null)
                {
                    // Remove preceding and trailing symbols; leave parenthesis and such
                    selectedText = Regex.Replace(selectedText, @"(^[^\w‐‒–—―-]+|[^\w‐‒–—―-]+$)", m => "");
                }

                // The trimmed text must contain a word character and no whitespace: "ord" passes,
                // "to ord" fails with the one-word error, empty or symbol-only text fails with the
                // mark-a-word error.
                if (!string.IsNullOrEmpty(selectedText) &&
                    Regex.Match(selectedText, @"\w").Success)
                {
                    if (Regex.Match(selectedText, @"\s").Success)
                    {
                        error = Translations.MarkMaxOneWord;
                    }
                }
                else
                {
                    // No characters were selected
                    error = Translations.MarkAWord;
                }

                // Invoke runs the rest on the toolbar's thread; a cancelled lookup leaves the
                // buttons as the cancel handler set them and shows nothing.
                Dispatcher.Invoke(new Action(() =>
                {
                    if (_dictionaryLookUpCancelled)
                    {
                        return;
                    }

                    DictionaryLookUpBtn.Visibility = Visibility.Visible;
                    DictionaryLookUpLoadingBtn.Visibility = Visibility.Hidden;

                    if (!string.IsNullOrEmpty(error))
                    {
                        System.Windows.MessageBox.Show(this, error, Translations.Error);
                    }
                    else
                    {
                        // The lookup URI is built and navigated on the dictionary window's own
                        // thread, since that window can only be used there.
                        _dictionaryWindow.Dispatcher.Invoke(new Action(() =>
                        {
                            // Lookup which is a Uri
                            Uri path = _service.DictionaryLookup(selectedText);

                            _dictionaryWindow.Show();
                            _dictionaryWindow.NavigateTo(path.ToString());
                        }));
                    }
                }));
            }));
        }

        /// <summary>
        /// Cancelling only sets the flag and restores the button; the background task still runs to
        /// completion and its result is discarded.
        /// </summary>
        private void DictionaryLookUpLoadingBtn_Click(object sender, MouseButtonEventArgs e)
        {
            _dictionaryLookUpCancelled = true;
            DictionaryLookUpBtn.Visibility = Visibility.Visible;
            DictionaryLookUpLoadingBtn.Visibility = Visibility.Hidden;
        }

        private void LanguageBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (LanguageBtn.IsEnabled)
            {
                e.Handled = true;

                if (!_languageWindow.IsVisible)
                {
                    OpenContextMenuWindow(_languageWindow, LanguageBtn);
                    LanguageBtn.IsChecked = true;
                }
                else
                {
                    LanguageBtn.IsChecked = false;
                }
            }
        }

        private void _languageWindow_Deactivated(object sender, EventArgs e)
        {
            LanguageBtn.IsChecked = false;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _languageWindow.Hide();
            }));
        }

        /// <summary>
        /// After a language is picked, the language button is replaced by a loading indicator until
        /// UpdateWindow runs again and restores it.
        /// </summary>
        private void _languageWindow_LanguageClicked(object sender, EventArgs e)
        {
            LanguageBtn.Visibility = Visibility.Hidden;
            LoadingGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// If the connection is already back, a refresh hides the reconnect button; otherwise the
        /// reconnect window is shown through its dispatcher.
        /// </summary>
        private void ReconnectBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_service.HasInternetConnection)
            {
                UpdateWindow();
            }
            else
            {
                _reconnectWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _reconnectWindow.Show();
                    }));
            }
        }

        private void MenuBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MenuBtn.IsEnabled)
            {
                e.Handled = true;

                if (!_menuWindow.IsVisible)
                {
                    OpenContextMenuWindow(_menuWindow, MenuBtn);
                    MenuBtn.IsChecked = true;
                }
                else
                {
                    MenuBtn.IsChecked = false;
                }
            }
        }

        private void _menuWindow_Deactivated(object sender, EventArgs e)
        {
            MenuBtn.IsChecked = false;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _menuWindow.Hide();
            }));
        }

        /// <summary>
        /// The menu closes first; the snipping reader is shown through its own thread's dispatcher,
        /// and any error raised here is logged rather than rethrown.
        /// </summary>
        private void SnippingReader_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _menuWindow.Hide();

                _snippingReaderWindow.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _snippingReaderWindow.Show();
                }));
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
        }

        private void TextToSpeechFile_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _menuWindow.Hide();
            _textToSpeechFileWindow.Show();
        }

        private void OCR_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _menuWindow.Hide();
            // A minimized but visible OCR window is restored; in every other case Show is called.
            if(_ocrWindow.IsVisible && _ocrWindow.WindowState == WindowState.Minimized)
            {
                _ocrWindow.WindowState = WindowState.Normal;
            }
            else
            {
                _ocrWindow.Show();
            }
        }

        private void Log_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _logWindow.Show();
        }

        /// <summary>
        /// Runs for any docked window. When one becomes visible, the others are hidden, each on its
        /// own dispatcher; the sender check runs inside the queued action, so the window that just
        /// appeared is never hidden by its own event.
        /// </summary>
        private void _attachmentWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Ensure the other toolbar windows isn't visible
                foreach (var attachmentWindow in _attachmentWindows)
                {
                    attachmentWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (attachmentWindow != sender)
                        {
                            attachmentWindow.Hide();
                        }
                    }));
                }
            }

            // Update other attachment windows geometry since they might adjust
            // when a window is shown/hidden
            UpdateAttachmentWindowGeometries();
        }

        private void _attachmentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAttachmentWindowGeometries();
        }

        private void _attachmentWindow_LocationChanged(object sender, EventArgs e)
        {
            UpdateAttachmentWindowGeometries();
        }

        /// <summary>
        /// Profile and connectivity changes only queue a refresh of the toolbar on the UI thread.
        /// </summary>
        private void _service_ProfileChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateWindow();
            }));
        }

        /// <summary>
        /// Logging out hides the dictionary window on its thread, cancels and hides OCR on this
        /// thread, then queues a hide for every docked window.
        /// </summary>
        private void _service_LoggedOut(object sender, EventArgs e)
        {
            this._dictionaryWindow.Dispatcher.Invoke(new Action(() => 
                {
                    this._dictionaryWindow.Hide();
                }));

            this.Dispatcher.Invoke(new Action(() =>
                {
                    this._ocrWindow.CancelOCR();
                    this._ocrWindow.Hide();
                }));

            foreach (var attachmentWindow in _attachmentWindows)
            {
                attachmentWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        attachmentWindow.Hide();
                    }));
            }
        }

        private void _service_InternetConnectionStatusChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateWindow();
                }));
        }

        /// <summary>
        /// Refreshes buttons from login, profile and connection state, and returns early when not
        /// logged in or the profile is empty or not one of the known culture codes. An unavailable
        /// profile disables play, settings and lookup but leaves the menu enabled.
        /// </summary>
        private void UpdateWindow()
        {
            var profileName = ConfigurationManager.Configuration.ProfileName;
            if (!_service.IsLoggedIn ||
                String.IsNullOrEmpty(profileName) ||
                !_languageNames.ContainsKey(profileName))
            {
                return;
            }

            try
            {
                var profileAvailable = _service.IsProfileAvailable(profileName);
                LanguageBtn.LanguageButtonLabelContent = _languageNames[profileName];
                // The flag comes from this window's resources by the key in _flagIcons, e.g. nb-NO
                // gives "norway".
                LanguageBtn.LanguageButtonFlagSource = Resources[_flagIcons[profileName]] as Viewbox;
                LoadingGrid.Visibility = Visibility.Hidden;
                LanguageBtn.Visibility = Visibility.Visible;

                PlayBtn.IsEnabled = profileAvailable;
                ReadSettingsBtn.IsEnabled = profileAvailable;
                WriteSettingsBtn.IsEnabled = profileAvailable;
                // Lookup is shown only for the Nordic cultures in _dictionaryCultureCodes and
                // hidden, not collapsed, otherwise so the layout keeps its slot.
                DictionaryLookUpBtn.Visibility = _dictionaryCultureCodes.Contains(profileName) ? Visibility.Visible : Visibility.Hidden;
                DictionaryLookUpBtn.IsEnabled = profileAvailable;

                ReconnectBtn.Visibility = _service.HasInternetConnection ? Visibility.Hidden : Visibility.Visible;

                MenuBtn.IsEnabled = true;
            }
            catch (Exception e)
            {
                Logger.Log("ToolbarWindow.UpdateWindow() exception: " + e);
            }
        }

        /// <summary>
        /// Docks every visible companion window under the toolbar. Calls arriving while an update
        /// is queued are dropped, because moving and resizing those windows raises events that call
        /// back here.
        /// </summary>
        private void UpdateAttachmentWindowGeometries()
        {
            if (_ignoreResize)
            {
                return;
            }

            // Prevent "feedback loop"
            _ignoreResize = true;

            try
            {
                // The work is queued, and the flag is cleared only at the end of the queued
                // action, so all requests until then collapse into this one update.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Position the attachment windows at the edge of the toolbar window
                    if (_reconnectWindow.IsVisible)
                    {
                        // The companion's top meets the toolbar's bottom visible edge: with Top
                        // 100, Height 80 and a border margin of 10, top is 170, minus the
                        // companion's own top margin. The reconnect window is inset 25 on each
                        // side, so a 400-wide toolbar gives it width 350.
                        double top = Top + Height - Border.Margin.Top;
                        double left = Left + 25;
                        double width = Width - 25 * 2;

                        // Positions are computed on the toolbar's thread and assigned on the
                        // companion's own thread with Invoke, since each window may only be
                        // changed by its dispatcher.
                        _reconnectWindow.Dispatcher.Invoke(new Action(() =>
                            {
                                _reconnectWindow.Top = top - _reconnectWindow.BorderMargin.Top;
                                _reconnectWindow.Left = left;
                                _reconnectWindow.Width = width;
                            }));
                    }

                    if (_readAloudWindow.IsVisible)
                    {
                        // The read-aloud, snipping reader and text-to-speech file windows use a 10
                        // unit inset instead: a 400-wide toolbar gives them width 380.
                        double top = Top + Height - Border.Margin.Top;
                        double left = Left + 10;
                        double width = Width - 10 * 2;

                        _readAloudWindow.Dispatcher.Invoke(new Action(() =>
                            {
                                _readAloudWindow.Top = top - _readAloudWindow.BorderMargin.Top;
                                _readAloudWindow.Left = left;
                                _readAloudWindow.Width = width;
                            }));
                    }

                    if (_snippingReaderWindow.IsVisible)
                    {
                        double top = Top + Height - Border.Margin.Top;
                        double left = Left + 10;
                        double width = Width - 10 * 2;

                        _snippingReaderWindow.Dispatcher.Invoke(new Action(() =>
                            {
                                _snippingReaderWindow.Top = top - _snippingReaderWindow.BorderMargin.Top;
                                _snippingReaderWindow.Left = left;
                                _snippingReaderWindow.Width = width;
                            }));
                    }

                    if (_textToSpeechFileWindow.IsVisible)
                    {
                        double top = Top + Height - Border.Margin.Top;
                        double left = Left + 10;
                        double width = Width - 10 * 2;

                        _textToSpeechFileWindow.Dispatcher.Invoke(new Action(() =>
                            {
                                _textToSpeechFileWindow.Top = top - _textToSpeechFileWindow.BorderMargin.Top;
                                _textToSpeechFileWindow.Left = left;
                                _textToSpeechFileWindow.Width = width;
                            }));
                    }

                    _ignoreResize = false;
                }));
            }
            catch(Exception e)
            {
                Logger.Log("ToolbarWindow.UpdateContextMenuGeometries() exception: " + e);
            }
        }

        /// <summary>
        /// Places a popup just below the given toolbar button and shows it, flipping it above the
        /// button when it would run off the bottom of the screen and pulling it left when it would
        /// run off the right.
        /// </summary>
        private void OpenContextMenuWindow(Window window, System.Windows.Controls.Control button)
        {
            // UpdateLayout refreshes ActualWidth and ActualHeight before they are used; the larger
            // of actual and set size is taken.
            window.UpdateLayout();

            double left = 0;
            double top = 0;

            // Calc the size of the screen in pixels
            var screen = System.Windows.Forms.Screen.FromHandle(_handle);
            double dpi = 1;
            using (var temp = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                // The factor is 96 divided by the system DPI, so at 144 DPI it is 0.667 and a 2880
                // px wide screen becomes 1920 units.
                dpi = 96 / temp.DpiX;
            }

            // Transform WPF geometry into pixels
            var screenRect = new Rect(
                new Point(screen.Bounds.Left * dpi, screen.Bounds.Top * dpi),
                new Size(screen.Bounds.Width * dpi, screen.Bounds.Height * dpi));

            // Find menu button offset to use when moving context menu
            Thickness margin = new Thickness();
            // The popup's Border margin is the transparent band around its visible frame;
            // subtracting it lines the visible frame up with the button rather than the window
            // edge.
            var border = (System.Windows.Controls.Border)window.FindName("Border");
            if (border != null)
            {
                margin = border.Margin;
            }

            var windowWidth = Math.Max(window.ActualWidth, window.Width);
            var windowHeight = Math.Max(window.ActualHeight, window.Height);

            // Button coordinates are translated into toolbar coordinates and added to the
            // toolbar's position; the top uses the button's bottom edge.
            left = Left + button.TranslatePoint(new Point(0, 0), this).X - margin.Left + 2;
            top = Top + button.TranslatePoint(new Point(0, button.Height), this).Y - margin.Top;

            double bottom = top + windowHeight - margin.Bottom;
            double right = left + windowWidth - margin.Right;

            // The above-button position is only taken if it stays below the screen's top edge;
            // otherwise the popup stays below even though it overflows.
            if (bottom > screenRect.Bottom)
            {
                // Move the window up so it will appear above the clicked button
                var topAbove = Top - button.TranslatePoint(new Point(0, 0), this).Y - windowHeight + margin.Bottom + margin.Top + this.BorderMargin.Top + 4;
                if (topAbove > screenRect.Top)
                {
                    top = topAbove;
                }
            }

            // Right overflow pins the popup to the screen's right edge: on a 1920 wide screen with
            // a 300 wide popup and a left margin of 10, left becomes 1625.
            if (right > screenRect.Right)
            {
                // Move the window to the left so it will appear inside the screen
                left = screenRect.Right - windowWidth + margin.Left - 5;
            }

            window.Top = top;
            window.Left = left;
            window.Show();
        }
    }
}
