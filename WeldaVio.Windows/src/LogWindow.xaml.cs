/*
 * Keeps at most the latest 200 messages from Logger and shows them as a scrolling list of bordered
 * text rows. A handler subscribed in the constructor adds each message to a locked list and marks
 * the view dirty. A long-running background task wakes once a second and, while the window is
 * visible, copies the list and posts a rebuild of the panel to the UI dispatcher. Clearing empties
 * the list and renders at once, and closing the window stops the loop and waits for it to finish.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WeldaVio.Helpers;

namespace WeldaVio.Windows {
    public partial class LogWindow {
        private readonly WeldaVioService _service;
        /// <summary>
        /// Shared between logging threads and the render loop, so it is only read or changed under
        /// its own lock.
        /// </summary>
        private readonly List<string> _logEntries = new List<string>();
        /// <summary>
        /// False means entries changed since the last render. It starts true, so nothing is drawn
        /// before the first message arrives.
        /// </summary>
        private bool _rendered = true;
        /// <summary>
        /// Set on close; the render loop checks it before each pass.
        /// </summary>
        private bool _shuttingDown;
        private Task _renderThread;
        /// <summary>
        /// Kept in a field so the delegate subscribed to Logger.OnLogEntryAdded stays reachable as
        /// this exact instance.
        /// </summary>
        private EventHandler<LogEventArgs> _weldaVioService_OnLogEntryAddedHandler;

        public LogWindow(WeldaVioService service) {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(service.ApplicationCulture);

            InitializeComponent();

            _service = service;
            _weldaVioService_OnLogEntryAddedHandler = (_weldaVioService_OnLogEntryAdded);
            Logger.OnLogEntryAdded += _weldaVioService_OnLogEntryAddedHandler;

            // LongRunning asks the scheduler for a dedicated thread, since this loop runs for the
            // window's whole life and sleeps most of the time.
            _renderThread = Task.Factory.StartNew(() => {
                while (!_shuttingDown) {
                    if (IsVisible) {
                        RenderLogEntries();
                    }
                    Thread.Sleep(1000);
                }
            }, TaskCreationOptions.LongRunning);
        }

        void RenderLogEntries() {
            // Skips the work when nothing changed since the last pass, so an idle log costs only
            // this check.
            if (_rendered) {
                return;
            }

            // Reset before the copy is taken, so an entry added during the copy marks the view
            // dirty again and is drawn on the next pass.
            _rendered = true;

            List<string> logEntries;
            // The snapshot taken under the lock gives the dispatcher callback its own list while
            // new entries keep arriving.
            lock (_logEntries)
                logEntries = _logEntries.ToArray().ToList();

            // Every pass rebuilds all rows on the UI thread at Background priority, after
            // higher-priority UI work.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                LogEntries.Children.Clear();

                foreach (var logEntry in logEntries) {
                    // create border
                    var border = new Border();
                    border.Padding = new Thickness(4);
                    border.BorderThickness = new Thickness(0, 0, 0, 1);
                    border.BorderBrush = (Brush) new BrushConverter().ConvertFromString(
                        "#eee");
                    LogEntries.Children.Add(border);

                    // create panel to put inside border
                    var panel = new StackPanel();
                    border.Child = panel;

                    // text log entries

                    var textBlock = new TextBlock {Text = logEntry};
                    textBlock.Foreground = (Brush) new BrushConverter().ConvertFrom("#000000");
                    panel.Children.Add(textBlock);
                }

                LogScroll.ScrollToBottom();
            }));
        }

        private void _weldaVioService_OnLogEntryAdded(object sender, LogEventArgs e) {
            // Entries come from any thread, so the list is changed and copied under its lock.
            lock (_logEntries) {
                _logEntries.Add(e.Message);
                // Trims the oldest entries. Example: adding the 201st entry makes the count 201,
                // so 201 - 200 + 1 = 2 entries are removed, leaving 199.
                if (_logEntries.Count() > 200) _logEntries.RemoveRange(0, _logEntries.Count() - 200 + 1);
            }
            // Only marks the view dirty; the render loop draws the change within about a second.
            _rendered = false;
        }

        private void ClickClear(object sender, RoutedEventArgs e) {
            lock (_logEntries)
                _logEntries.Clear();
            _rendered = false;
            // Renders right away instead of waiting for the next loop pass.
            RenderLogEntries();
        }

        private void ClickClose(object sender, RoutedEventArgs e) {
            Hide();
        }

        private void MouseDownWindow(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }


        private void Window_Closed(Object sender, EventArgs e) {
            _shuttingDown = true;
            // Blocks the closing thread until the loop sees the flag, which can take up to one
            // sleep of about a second.
            _renderThread.Wait();
        }
    }
}
