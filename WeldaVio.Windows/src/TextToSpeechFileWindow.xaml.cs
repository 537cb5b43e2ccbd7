/*
 * Turns text selected in another window into an audio file. The Start button gets the selection
 * from the service, synthesizes it on a worker and saves it in the Personal folder under a
 * timestamped name, then opens Explorer with the file selected. A private status drives
 * UpdateWindow, which hides the window once the file is done. When the window loads, its handle is
 * registered on the service's ignore list. While the left button is held down over Start, the
 * service's mouse events set bit 0x8000000 at index -20, and they clear it on release.
 * CreateFilePath keeps asking for a folder until the target can be written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using WeldaVio.Interop;
using WeldaVio.GarveTec_API;
using WeldaVio.Resources;
using WeldaVio.TTS;
using CodecEnum = WeldaVio.TTS.Codec;

// ReSharper disable once CheckNamespace
namespace WeldaVio.Windows
{
    public partial class TextToSpeechFileWindow
    {
        private readonly WeldaVioService _service;
        /// <summary>
        /// Non-null only between a left press over Start and the next mouse up; MouseUp uses it to
        /// know that the bit must be cleared.
        /// </summary>
        private System.Windows.Controls.Button _mouseDownButton;
        private Brush _originalBrush;
        private TextToSpeechFileWindow.TTSStatus _status;
        private FontWeight _originalWeight;
        
        public Thickness BorderMargin
        {
            get { return TextToSpeechBorder.Margin; }
            set { TextToSpeechBorder.Margin = value; }
        }

        private IntPtr _handle = IntPtr.Zero;

        public TextToSpeechFileWindow(WeldaVioService service)
        {
            InitializeComponent();
            _service = service;
            _service.MouseUp += _service_MouseUp;
            _service.MouseDown += _service_MouseDown;
            StartButtonIcon.ApplyTemplate();
            _originalBrush = TextToSpeechStartText.Foreground;
            // The weight is captured once here so that Ready can undo the DemiBold set by
            // NoClipBoardChange.
            _originalWeight = TextToSpeechStartText.FontWeight;
        }

        /// <summary>
        /// Every control is reset to visible buttons and hidden messages; only Creating hides the
        /// buttons, and Done hides the whole window.
        /// </summary>
        private void UpdateWindow()
        {
            TextToSpeechStartText.Visibility = Visibility.Collapsed;
            TextLengthExceededErrorText.Visibility = Visibility.Collapsed;
            UnexpectedErrorText.Visibility = Visibility.Collapsed;
            MakingAudioFileStackPanel.Visibility = Visibility.Collapsed;
            ButtonsSeparator.Visibility = Visibility.Visible;
            StartButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;

            switch (_status)
	        {
                case TTSStatus.Ready:
                    TextToSpeechStartText.Visibility = Visibility.Visible;
                    TextToSpeechStartText.FontWeight = _originalWeight;
                    break;

                case TTSStatus.Creating:
                    MakingAudioFileStackPanel.Visibility = Visibility.Visible;
                    ButtonsSeparator.Visibility = Visibility.Collapsed;
                    StartButton.Visibility = Visibility.Collapsed;
                    CancelButton.Visibility = Visibility.Collapsed;
                    break;

                case TTSStatus.NoClipBoardChange:
                    TextToSpeechStartText.Visibility = Visibility.Visible;
                    TextToSpeechStartText.FontWeight = FontWeights.DemiBold;
                    break;

                case TTSStatus.TextLengthExceededError:
                    TextLengthExceededErrorText.Visibility = Visibility.Visible;
                    break;

                case TTSStatus.UnexpectedError:
                    UnexpectedErrorText.Visibility = Visibility.Visible;
                    break;

                case TTSStatus.Done:
                    // After Done hides the window, the next show resets the status to Ready
                    // through Window_IsVisibleChanged.
                    Hide();
                    break;
	        }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _handle = new WindowInteropHelper(this).Handle;
            // _handle stays IntPtr.Zero until this runs; the mouse handlers and CreateFilePath
            // depend on it.
            WeldaVioService.AddWindowToIgnoreList(_handle);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                _status = TTSStatus.Ready;
                UpdateWindow();
            }
        }

        /// <summary>
        /// This handler runs on the UI thread; synthesis and download run on a worker while the
        /// window shows its progress. The file is written only after the complete result has
        /// been obtained.
        /// </summary>
        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            _status = TTSStatus.Creating;
            UpdateWindow();


            // The clipboard is cleared before the selection is fetched; a null, empty or
            // whitespace result returns early, before the try, and shows the start text in
            // DemiBold.
            System.Windows.Clipboard.Clear();
            var text = _service.GetSelectedText();
            if (string.IsNullOrWhiteSpace(text))
            {
                _status = TTSStatus.NoClipBoardChange;
                UpdateWindow();
                return;
            }

            // The path is chosen, possibly through folder dialogs, before synthesis; the extension
            // is appended once the codec is known.
            var filePath = CreateFilePath();
            try
            {
                // Synthesis runs on the thread pool; the result is disposed after the file is
                // written and before Explorer opens.
                using (var result = await Task.Run(() => _service.Synthesize(text)))
                {
                    // we need to set an extension based on the response
                    // ELSE we get that windows has no idea what to do with the file
                    filePath += result.SoundCodec == CodecEnum.MP3 ? ".mp3" : ".wav";

                    if (result is UriTTSResult)
                    {
                        using (var wc = new WebClient())
                        {
                            await wc.DownloadFileTaskAsync((result as UriTTSResult).Uri, filePath);
                        }
                    }
                    else if (result is StreamTTSResult)
                    {
                        // we read the stream in it's entirety first to ensure we only ever write a fully generated file
                        using (var ms = new MemoryStream())
                        {
                            (result as StreamTTSResult).Stream.CopyTo(ms);
                            File.WriteAllBytes(filePath, ms.ToArray());
                        }
                    }
                    else
                    {
                        // Any other result type ends in the generic error path, so the window
                        // shows UnexpectedError.
                        throw new Exception("Unsupported type of " + typeof(TTSResult).ToString());
                    }
                }

                // The path is quoted, so the spaces in the caption and timestamp stay part of one
                // /select argument.
                Process.Start("explorer.exe", string.Format("/select,\"{0}\"", filePath));
                _status = TTSStatus.Done;
            }
            catch (TextLengthExceededTTSException)
            {
                _status = TTSStatus.TextLengthExceededError;
            }
            catch (Exception ex)
            {
                // The error text is set before the status, so the finally block's UpdateWindow
                // shows the new message.
                Dispatcher.Invoke(new Action(() => { UnexpectedErrorText.Text = string.Format(Translations.Unexpected_error_with_code, ex.Message); }));
                _status = TTSStatus.UnexpectedError;
            }
            finally
            {
                // Runs on every outcome of the try; on Done the queued UpdateWindow hides the
                // window.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateWindow();
                }));
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
        private void _service_MouseDown(object sender, HandledMouseEventArgs e)
        {
            // Only a left press while the pointer is over Start sets the bit and remembers the
            // button.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && StartButton.IsMouseOver)
            {
                _mouseDownButton = StartButton;
                WinApi.SetWindowLong(_handle, -20, WinApi.GetWindowLong(_handle, -20) | 0x8000000);
            }
        }

        private void _service_MouseUp(object sender, HandledMouseEventArgs e)
        {
            if (_mouseDownButton != null)
            {
                WinApi.SetWindowLong(_handle, -20, WinApi.GetWindowLong(_handle, -20) & ~0x8000000);
                _mouseDownButton = null;
            }
        }

        /// <summary>
        /// Builds "caption yyyy-MM-dd HH.mm.ss" in the Personal folder. The loop repeats until the
        /// folder exists, the name is free and a write probe succeeds. A cancelled dialog keeps the
        /// old folder and simply tries again. The NativeWindow wrapper makes this window the owner
        /// of the dialog.
        /// </summary>
        private string CreateFilePath()
        {
            var window = new NativeWindow();
            window.AssignHandle(_handle); // assign the handle for win32 dialog 

            // building the filepath without extension since we don't know the extension yet
            // the extension will be lated added by the StartButton.Click 
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var caption = Translations.Audio_file_from_AW;
            var filePath = Path.Combine(folderPath, caption + " " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"));
            while (!Directory.Exists(folderPath) || File.Exists(filePath) || !HasWritePermission(filePath))
            {
                var fbd = new FolderBrowserDialog();
                var result = fbd.ShowDialog(window);
                if (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
                {
                    folderPath = fbd.SelectedPath;
                }
                // The timestamp is recomputed on each pass, so a name clash can clear once the
                // clock moves on.
                filePath = Path.Combine(folderPath, caption + " " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"));
            }
            return filePath;
        }

        /// <summary>
        /// Writes probe text to the target path itself, reads it back and deletes it, so the path
        /// is free again afterwards; any exception gives false.
        /// </summary>
        private bool HasWritePermission(string filePath)
        {
            try
            {
                var test = "This is a test";
                File.WriteAllText(filePath, test);
                var read = File.ReadAllText(filePath);
                File.Delete(filePath);
                return test == read;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private enum TTSStatus
        {
            Ready,
            Creating,
            NoClipBoardChange,
            TextLengthExceededError,
            UnexpectedError,
            Done
        }
    }
}
