using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WeldaVio.GarveTec_API;
using WeldaVio.Interop;

namespace WeldaVio.Windows
{
    /// <summary>
    /// The word-prediction pop-up: shows the service's predictions for the word being typed
    /// below the caret, without taking the focus; a click inserts the word.
    /// </summary>
    public class PredictionsWindow : Window
    {
        /// <summary>
        /// Win32 extended-style index. NOACTIVATE keeps the focus in the application being typed
        /// in; TOOLWINDOW keeps the window out of Alt+Tab.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int WS_EX_TOOLWINDOW = 0x80;

        private readonly WeldaVioService _service;
        private readonly StackPanel _words = new StackPanel();

        public PredictionsWindow(WeldaVioService service)
        {
            _service = service;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            Content = new Border { BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray, Background = System.Windows.Media.Brushes.White, Child = _words };
            SourceInitialized += (sender, e) =>
            {
                var handle = new WindowInteropHelper(this).Handle;
                WeldaVioService.AddWindowToIgnoreList(handle);
                // The flags are OR-ed into the existing extended styles, so the styles WPF set are
                // kept.
                WinApi.SetWindowLong(handle, GWL_EXSTYLE, WinApi.GetWindowLong(handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW);
            };
            _service.PredictionsUpdated += (sender, e) => Dispatcher.BeginInvoke(new Action(() => ShowPredictions(e)));
            _service.LoggedOut += (sender, e) => Dispatcher.BeginInvoke(new Action(Hide));
        }

        private void ShowPredictions(PredictionsEventArgs e)
        {
            _words.Children.Clear();
            var result = e.PredictionResult;
            // index counts within each list separately, and restarts for dictionary words. A
            // dictionary word already among the speech-model words is not shown again.
            int index = 0;
            foreach (var word in result.SpeechModelPredictions.Select(p => p.Word))
                _words.Children.Add(WordButton(word, PredictionType.SpeechModel, index++));
            index = 0;
            if (_service.Configuration.DictionaryPredictionsVisible)
                foreach (var word in result.DictionaryPredictions.Where(w => !result.SpeechModelPredictions.Any(p => p.Word == w)))
                    _words.Children.Add(WordButton(word, PredictionType.Dictionary, index++));

            // Hidden when there is nothing to offer or no word is being typed.
            if (_words.Children.Count == 0 || result.LastWord.Length == 0)
            {
                Hide();
                return;
            }
            // The caret is in screen pixels, the window in WPF units.
            double zoom = WinApi.GetWindowsZoom();
            Left = e.CaretPosition.X / zoom;
            // Placed 4 pixels below the caret: with zoom 1.5 and caret Y 300, Top is 304 / 1.5 ≈
            // 202.67.
            Top = (e.CaretPosition.Y + 4) / zoom;
            Show();
        }

        private Button WordButton(string word, PredictionType type, int index)
        {
            var button = new Button { Content = word, HorizontalContentAlignment = HorizontalAlignment.Left, Padding = new Thickness(6, 2, 6, 2), BorderThickness = new Thickness(0), Background = System.Windows.Media.Brushes.White };
            button.Click += (sender, e) =>
            {
                // Hidden before inserting, so the pop-up is gone while the word goes in.
                Hide();
                _service.InsertPrediction(word, type, index);
            };
            return button;
        }
    }
}
