/*
 * Lets the user pick an area of the screen, runs OCR on the captured image through the service,
 * shows the recognized text and then calls the service's read method. A private status value
 * drives UpdateWindow, which hides every panel and button and then shows only those for the
 * current stage. Each handler sets the status first and then calls UpdateWindow, through the
 * dispatcher when it runs on a worker. Showing the window starts a snip. The snipping tool's
 * AreaSelected event moves through OCRing to Done or ReadyNoText, and its Canceled event returns
 * to Ready. A lost connection or a logout cancels a snip that is still in progress.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using WeldaVio.Core;
using WeldaVio.Interop;
using WeldaVio.GarveTec_API;
using WeldaVio.Resources;
using WeldaVio.TTS;

// ReSharper disable once CheckNamespace
namespace WeldaVio.Windows
{
    public partial class SnippingReaderWindow
    {
        private readonly WeldaVioService _service;
        private IntPtr _handle;
        /// <summary>
        /// Current stage; worker code in SnippingTool_AreaSelected writes it, and UpdateWindow and
        /// the key and service handlers read it on the UI thread.
        /// </summary>
        private SnippingStatus _status;

        public Thickness BorderMargin
        {
            get { return SnippingReaderBorder.Margin; }
            set { SnippingReaderBorder.Margin = value; }
        }

        public SnippingReaderWindow(WeldaVioService service)
        {
            InitializeComponent();
            _service = service;
            _service.InternetConnectionStatusChanged += _service_InternetConnectionStatusChanged;
            _service.LoggedOut += _service_LoggedOut;
            SnippingTool.AreaSelected += SnippingTool_AreaSelected;
            SnippingTool.Canceled += SnippingTool_Canceled;
        }

        /// <summary>
        /// Every control is first reset (collapsed, separator visible), so a control added to the
        /// window must also be added to this reset list or it keeps the visibility of the previous
        /// stage.
        /// </summary>
        private void UpdateWindow()
        {
            SnippingReaderNoText.Visibility = Visibility.Collapsed;
            SnippingReaderStartText.Visibility = Visibility.Collapsed;
            OCRStackPanel.Visibility = Visibility.Collapsed;
            SnippingReaderTextBoxScrollViewer.Visibility = Visibility.Collapsed;

            ButtonsSeparator.Visibility = Visibility.Visible;
            BtnNewScreenRead.Visibility = Visibility.Collapsed;
            BtnCancelSnippingReader.Visibility = Visibility.Collapsed;
            BtnCloseSnippingReader.Visibility = Visibility.Collapsed;

            switch (_status)
            {
                case SnippingStatus.Ready:
                    // Ready is the only stage that hides the separator above the buttons.
                    ButtonsSeparator.Visibility = Visibility.Collapsed;
                    BtnNewScreenRead.Visibility = Visibility.Visible;
                    BtnCloseSnippingReader.Visibility = Visibility.Visible;
                    break;

                case SnippingStatus.ReadyNoText:
                    SnippingReaderNoText.Visibility = Visibility.Visible;
                    BtnNewScreenRead.Visibility = Visibility.Visible;
                    BtnCloseSnippingReader.Visibility = Visibility.Visible;
                    break;

                case SnippingStatus.Snipping:
                    SnippingReaderStartText.Visibility = Visibility.Visible;
                    BtnCancelSnippingReader.Visibility = Visibility.Visible;
                    break;

                case SnippingStatus.OCRing:
                    OCRStackPanel.Visibility = Visibility.Visible;
                    BtnCancelSnippingReader.Visibility = Visibility.Visible;
                    break;

                case SnippingStatus.Done:
                    SnippingReaderTextBoxScrollViewer.Visibility = Visibility.Visible;
                    BtnNewScreenRead.Visibility = Visibility.Visible;
                    BtnCloseSnippingReader.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// The caller's UpdateWindow has already switched to the Snipping view; because the caller
        /// returns before the 50 ms pause ends, the dispatcher is free to lay that view out before
        /// Snip runs, and Activate then brings the window back to the front.
        /// </summary>
        private void StartSnipping()
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(50);
                Dispatcher.Invoke(new Action(() =>
                {
                    SnippingTool.Snip();
                    Activate();
                }));
            });
        }

        private void BtnNewSnippingRead_Click(object sender, RoutedEventArgs e)
        {
            _status = SnippingStatus.Snipping;
            UpdateWindow();
            StartSnipping();
        }

        private void BtnCloseSnippingReader_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the window; showing it again starts a new snip through
            // Window_IsVisibleChanged.
            Hide();
        }

        private void BtnCancelSnippingReader_Click(object sender, RoutedEventArgs e)
        {
            SnippingTool.Cancel();
            Hide();
        }

        /// <summary>
        /// Runs OCR on a pool task so the UI thread stays free; UI work is sent back through the
        /// dispatcher at each step.
        /// </summary>
        private void SnippingTool_AreaSelected(object sender, AreaSelectedEventArgs e)
        {
            Task.Factory.StartNew(async () =>
            {
                // The first temp file receives the PNG image and the second receives the OCR
                // output; the finally block deletes both whether OCR succeeds or fails.
                var text = Path.GetTempFileName();
                var outputText = Path.GetTempFileName();
                try
                {
                    _status = SnippingStatus.OCRing;

                    e.Image.Save(text, ImageFormat.Png);

                    // BeginInvoke queues the OCRing view without making the worker wait for it.
                    Dispatcher.BeginInvoke(new Action(UpdateWindow));

                    // Maps the profile name to an OCR language: for example "en-US" becomes
                    // "en-GB", "fr-CA" becomes "fr-FR", the eight listed codes pass through
                    // unchanged, and anything else, including null, falls to "en-GB".
                    var language = ConfigurationManager.Configuration.ProfileName;
                    switch (language)
                    {
                        case "en-AU":
                        case "en-US":
                        case "en-WA":
                            language = "en-GB";
                            break;

                        case "fr-CA":
                            language = "fr-FR";
                            break;

                        case "es-US":
                            language = "es-ES";
                            break;

                        case "da-DK": break;
                        case "de-DE": break;
                        case "en-GB": break;
                        case "es-ES": break;
                        case "fr-FR": break;
                        case "it-IT": break;
                        case "nl-NL": break;
                        case "sv-SE": break;

                        default:
                            language = "en-GB";
                            break;
                    }

                    string outputString = null;
                    _service.OCRForSingleFile(language, text, outputText, "text", OCRProvider.Google);
                    // Lines are joined with "\n", so lines "A" and "B" become "A\nB"; an empty
                    // output file gives "" and leads to ReadyNoText.
                    outputString = string.Join("\n", File.ReadAllLines(outputText));

                    if (string.IsNullOrEmpty(outputString))
                    {
                        _status = SnippingStatus.ReadyNoText;
                        Dispatcher.BeginInvoke(new Action(UpdateWindow));
                    }
                    else
                    {
                        _status = SnippingStatus.Done;
                        // Invoke blocks until the text box is filled, scrolled to the start and
                        // focused, so the read call below starts only after the text is on screen.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            UpdateWindow();
                            SnippingReaderTextBox.Text = outputString;
                            SnippingReaderTextBox.CaretIndex = 0;
                            UpdateLayout();
                            Activate();
                            SnippingReaderTextBox.Focus();
                        }));

                        try
                        {
                            // This call has its own catch, so a failure here keeps the Done view
                            // and the recognized text and only shows a message box.
                            var reader = await _service.ReadFromLastNonIgnoredWindowAsync(null);
                        }
                        catch (Exception ex)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Text that is too long gets its own message; any other exception
                                // shows its Message inside the generic error text.
                                if (ex is TextLengthExceededTTSException)
                                {
                                    MessageBox.Show(this, Translations.You_have_selected_too_much_text_try_selecting_less, Translations.Error);
                                }
                                else
                                {
                                    MessageBox.Show(this, string.Format(Translations.Unexpected_error_with_code, ex.Message), Translations.Error);
                                }
                            }));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed OCR, image save or read of its result returns the window to the
                    // start and says why.
                    _status = SnippingStatus.Ready;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UpdateWindow();
                        MessageBox.Show(this, string.Format(Translations.Unexpected_error_with_code, ex.Message), Translations.Error);
                    }));
                }
                finally
                {
                    // File.Delete does not throw when a file is missing, so these calls are
                    // harmless even if the image was never written.
                    File.Delete(text);
                    File.Delete(outputText);
                }
            });
        }


        /// <summary>
        /// Queued through the dispatcher so that UpdateWindow runs on the UI thread.
        /// </summary>
        private void SnippingTool_Canceled(object sender, EventArgs e)
        {
            _status = SnippingStatus.Ready;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateWindow();
            }));
        }

        private void _service_InternetConnectionStatusChanged(object sender, EventArgs e)
        {
            // Only a lost connection matters, and only while snipping; an OCR already running goes
            // on.
            if (!_service.HasInternetConnection)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_status == SnippingStatus.Snipping)
                    {
                        SnippingTool.Cancel();
                    }
                }));
            }
        }

        private void _service_LoggedOut(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A logout cancels only a snip in progress; the status is checked on the UI
                // thread.
                if (_status == SnippingStatus.Snipping)
                {
                    SnippingTool.Cancel();
                }
            }));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle exists only once the window is loaded; bit 0x80 is added to the value at
            // index -20 and the other bits are kept.
            _handle = new WindowInteropHelper(this).Handle;
            WinApi.SetWindowLong(_handle, -20, WinApi.GetWindowLong(_handle, -20) | 0x80);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Every time the window becomes visible, it goes straight to Snipping and starts a new
            // snip; hiding does nothing here.
            if ((bool)e.NewValue)
            {
                _status = SnippingStatus.Snipping;
                UpdateWindow();
                StartSnipping();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape is handled only while snipping; in other stages this handler ignores it.
            if (_status == SnippingStatus.Snipping && e.Key == Key.Escape)
            {
                SnippingTool.Cancel();
                Hide();
            }
        }

        private enum SnippingStatus
        {
            Ready,
            ReadyNoText,
            Snipping,
            OCRing,
            Done
        }
    }
}
